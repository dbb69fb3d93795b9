// Stand-in for NGUI: UIToggle, a check box or (with a group) a radio button; fires onChange with UIToggle.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	/// <summary>The toggle whose onChange delegates are running.</summary>
	public static UIToggle current;

	private static List<UIToggle> s_active = new List<UIToggle>();

	/// <summary>Toggles of the same non-zero group are exclusive.</summary>
	public int group = 0;
	/// <summary>The widget shown (alpha 1) while the toggle is on and hidden (alpha 0) while it is off.</summary>
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private bool m_isActive = true;
	private int m_enableOrder;
	private bool m_started = false;

	/// <summary>Before Start, setting the value sets the state the toggle starts in.</summary>
	public bool value
	{
		get { return m_started ? m_isActive : startsActive; }
		set
		{
			if (!m_started)
			{
				startsActive = value;
			}
			else if (group == 0 || value || optionCanBeNone)
			{
				Set(value, true);
			}
		}
	}

	/// <summary>Order of the last activation among clickables; a later one was shown later.</summary>
	internal int enableOrder { get { return m_enableOrder; } }

	protected virtual void OnEnable()
	{
		s_active.Add(this);
		m_enableOrder = NGUIHost.NextEnableOrder();
	}

	protected virtual void OnDisable()
	{
		s_active.Remove(this);
	}

	protected virtual void Start()
	{
		m_started = true;
		m_isActive = !startsActive;
		Set(startsActive, false);
	}

	/// <summary>The click message: flips the toggle (a radio button that is on stays on).</summary>
	protected virtual void OnClick()
	{
		if (!enabled || (group != 0 && value && !optionCanBeNone))
		{
			return;
		}
		value = !value;
	}

	private void Set(bool state, bool notify)
	{
		if (m_isActive == state)
		{
			return;
		}
		if (state && group != 0)
		{
			foreach (UIToggle other in s_active.ToArray())
			{
				if (other == this || other == null || other.group != group)
				{
					continue;
				}
				if (other.m_started)
				{
					other.Set(false, notify);
				}
				else
				{
					other.startsActive = false;
				}
			}
		}
		m_isActive = state;
		if (activeSprite != null)
		{
			activeSprite.alpha = state ? 1f : 0f;
		}
		if (notify)
		{
			UIToggle previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}
}

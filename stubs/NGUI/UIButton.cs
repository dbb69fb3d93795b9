// Stand-in for NGUI: UIButton, a clickable widget that runs its onClick delegates with UIButton.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick delegates are running.</summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] protected string m_normalSprite;
	[SerializeField] protected string m_hoverSprite;
	[SerializeField] protected string m_pressedSprite;
	[SerializeField] protected string m_disabledSprite;
	[SerializeField] protected bool m_isEnabled = true;

	private int m_enableOrder;

	/// <summary>False when the component is disabled, the button was disabled or its collider is off.</summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled || !m_isEnabled)
			{
				return false;
			}
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
		set
		{
			m_isEnabled = value;
			Collider c = GetComponent<Collider>();
			if (c != null)
			{
				c.enabled = value;
			}
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	public string normalSprite
	{
		get { return m_normalSprite; }
		set { m_normalSprite = value; ApplySprite(); }
	}

	public string hoverSprite
	{
		get { return m_hoverSprite; }
		set { m_hoverSprite = value; ApplySprite(); }
	}

	public string pressedSprite
	{
		get { return m_pressedSprite; }
		set { m_pressedSprite = value; ApplySprite(); }
	}

	/// <summary>Order of the last activation among buttons; a later one was shown later.</summary>
	internal int enableOrder { get { return m_enableOrder; } }

	protected override void Awake()
	{
		base.Awake();
		UISprite sprite = targetWidget as UISprite;
		if (string.IsNullOrEmpty(m_normalSprite) && sprite != null)
		{
			m_normalSprite = sprite.spriteName;
		}
		if (!m_isEnabled)
		{
			SetState(State.Disabled, true);
		}
	}

	protected virtual void OnEnable()
	{
		m_enableOrder = NGUIHost.NextEnableOrder();
	}

	protected override void SetState(State state, bool instant)
	{
		base.SetState(state, instant);
		ApplySprite();
	}

	private void ApplySprite()
	{
		UISprite sprite = targetWidget as UISprite;
		if (sprite == null)
		{
			return;
		}
		string name;
		switch (m_state)
		{
			case State.Hover: name = m_hoverSprite; break;
			case State.Pressed: name = m_pressedSprite; break;
			case State.Disabled: name = m_disabledSprite; break;
			default: name = m_normalSprite; break;
		}
		if (string.IsNullOrEmpty(name))
		{
			name = m_normalSprite;
		}
		if (!string.IsNullOrEmpty(name))
		{
			sprite.spriteName = name;
		}
	}

	/// <summary>The click message (sent by UICamera to the clicked object): runs onClick if the button is enabled.</summary>
	protected virtual void OnClick()
	{
		if (!isEnabled)
		{
			return;
		}
		UIButton previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = previous;
		}
	}
}

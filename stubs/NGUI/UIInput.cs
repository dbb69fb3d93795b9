// Stand-in for NGUI: UIInput, a text field (value, default text, focus) that fires onChange and onSubmit with UIInput.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	/// <summary>The input whose onChange or onSubmit delegates are running.</summary>
	public static UIInput current;
	/// <summary>The input that has the focus.</summary>
	public static UIInput selection;

	/// <summary>The label showing the value, or the default text while the value is empty.</summary>
	public UILabel label;
	public int characterLimit = 0;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	/// <summary>Checks each character typed in.</summary>
	public OnValidate onValidate;

	[SerializeField] protected string m_value = "";
	[SerializeField] protected string m_defaultText;

	public string value
	{
		get { return m_value; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit)
			{
				v = v.Substring(0, characterLimit);
			}
			if (v == m_value)
			{
				return;
			}
			m_value = v;
			UpdateLabel();
			Fire(onChange);
		}
	}

	public string defaultText
	{
		get { return m_defaultText; }
		set
		{
			m_defaultText = value;
			UpdateLabel();
		}
	}

	/// <summary>Selecting or deselecting sends OnSelect(bool) to the input's object, as NGUI does on focus changes.</summary>
	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (value == isSelected)
			{
				return;
			}
			if (value)
			{
				if (selection != null)
				{
					selection.isSelected = false;
				}
				selection = this;
				UICamera.Notify(gameObject, "OnSelect", true);
			}
			else
			{
				selection = null;
				UICamera.Notify(gameObject, "OnSelect", false);
			}
		}
	}

	protected virtual void Awake()
	{
		if (label == null)
		{
			label = GetComponentInChildren<UILabel>();
		}
		if (m_defaultText == null && label != null)
		{
			m_defaultText = label.text;
		}
		UpdateLabel();
	}

	protected virtual void OnDisable()
	{
		if (selection == this)
		{
			selection = null;
		}
	}

	public void RemoveFocus()
	{
		isSelected = false;
	}

	public void Submit()
	{
		Fire(onSubmit);
	}

	private void UpdateLabel()
	{
		if (label != null)
		{
			label.text = string.IsNullOrEmpty(m_value) ? (m_defaultText ?? "") : m_value;
		}
	}

	private void Fire(List<EventDelegate> list)
	{
		UIInput previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = previous;
		}
	}
}

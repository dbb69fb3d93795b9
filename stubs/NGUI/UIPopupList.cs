// Stand-in for NGUI: UIPopupList, a drop-down list of items (with data) whose value change fires onChange with UIPopupList.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
	/// <summary>The list whose onChange delegates are running.</summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string m_selectedItem;

	public string value
	{
		get { return m_selectedItem; }
		set
		{
			if (m_selectedItem == value)
			{
				return;
			}
			m_selectedItem = value;
			UIPopupList previous = current;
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

	/// <summary>The data added with the selected item.</summary>
	public object data
	{
		get
		{
			int index = items.IndexOf(m_selectedItem);
			return (index >= 0 && index < itemData.Count) ? itemData[index] : null;
		}
	}

	public void Clear()
	{
		items.Clear();
		itemData.Clear();
	}

	public void AddItem(string text)
	{
		AddItem(text, null);
	}

	public void AddItem(string text, object data)
	{
		items.Add(text);
		itemData.Add(data);
	}
}

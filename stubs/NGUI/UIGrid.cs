// Stand-in for NGUI: UIGrid, lays out its (active) children in cells of a fixed size, in rows or columns.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>Cells in a row (or a column, when vertical) before the next one starts; 0 means no limit.</summary>
	public int maxPerLine = 0;
	public bool hideInactive = true;
	/// <summary>Lays the grid out on its next Update.</summary>
	public bool repositionNow = false;

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>The children laid out, in their order (active ones only when hideInactive is set).</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = NGUIMath.Children(transform);
		if (hideInactive)
		{
			list.RemoveAll(child => !child.gameObject.activeSelf);
		}
		switch (sorting)
		{
			case Sorting.Alphabetic:
				return list.OrderBy(t => t.name, System.StringComparer.Ordinal).ToList();
			case Sorting.Horizontal:
				return list.OrderBy(t => t.localPosition.x).ToList();
			case Sorting.Vertical:
				return list.OrderByDescending(t => t.localPosition.y).ToList();
		}
		return list;
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int x = 0;
		int y = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			float z = t.localPosition.z;
			t.localPosition = (arrangement == Arrangement.Horizontal) ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

// Stand-in for NGUI: UITable, lays out its (active) children in rows and columns sized by their widgets' bounds.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
	}

	/// <summary>Cells in a row before the next row starts; 0 puts every child in one row.</summary>
	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;
	/// <summary>Lays the table out on its next Update.</summary>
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

	private List<Transform> GetChildList()
	{
		List<Transform> list = NGUIMath.Children(transform);
		if (hideInactive)
		{
			list.RemoveAll(child => !child.gameObject.activeSelf);
		}
		return (sorting == Sorting.Alphabetic) ? list.OrderBy(t => t.name, System.StringComparer.Ordinal).ToList() : list;
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int count = list.Count;
		int cols = (columns > 0) ? columns : Mathf.Max(count, 1);
		int rows = (count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[Mathf.Max(rows, 1)];
		for (int i = 0; i < count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
		}
		float y = 0f;
		for (int row = 0; row < rows; ++row)
		{
			float x = 0f;
			for (int col = 0; col < cols && row * cols + col < count; ++col)
			{
				int i = row * cols + col;
				Bounds b = bounds[i];
				Transform t = list[i];
				float px = x + padding.x - b.min.x;
				// Down: each row's top edge below the previous one; Up: each row's bottom edge above it.
				float py = (direction == Direction.Down) ? -(y + padding.y) - b.max.y : (y + padding.y) - b.min.y;
				t.localPosition = new Vector3(px, py, t.localPosition.z);
				x += colWidth[col] + padding.x * 2f;
			}
			y += rowHeight[row] + padding.y * 2f;
		}
	}
}

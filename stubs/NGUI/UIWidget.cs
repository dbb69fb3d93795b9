// Stand-in for NGUI: UIWidget, a rectangle of the UI with colour, alpha, size, depth and pivot. Nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public delegate void OnDimensionsChanged();

	/// <summary>Called when the width or height changes.</summary>
	public OnDimensionsChanged onChange;

	[SerializeField] protected Color m_color = Color.white;
	[SerializeField] protected Pivot m_pivot = Pivot.Center;
	[SerializeField] protected int m_width = 100;
	[SerializeField] protected int m_height = 100;
	[SerializeField] protected int m_depth = 0;

	public Color color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public override float alpha
	{
		get { return m_color.a; }
		set
		{
			Color c = m_color;
			c.a = value;
			color = c;
		}
	}

	public Pivot pivot
	{
		get { return m_pivot; }
		set { m_pivot = value; }
	}

	public int width
	{
		get { return m_width; }
		set { SetDimensions(value, m_height); }
	}

	public int height
	{
		get { return m_height; }
		set { SetDimensions(m_width, value); }
	}

	public int depth
	{
		get { return m_depth; }
		set { m_depth = value; }
	}

	public Vector2 localSize
	{
		get { return new Vector2(m_width, m_height); }
	}

	/// <summary>Where the pivot sits in the rectangle: (0,0) bottom-left to (1,1) top-right.</summary>
	internal Vector2 pivotOffset
	{
		get
		{
			int col = (int)m_pivot % 3;
			int row = (int)m_pivot / 3;
			return new Vector2(col * 0.5f, 1f - row * 0.5f);
		}
	}

	/// <summary>The rectangle's corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.</summary>
	internal Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * m_width;
			float y0 = -po.y * m_height;
			float x1 = x0 + m_width;
			float y1 = y0 + m_height;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	protected void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, 0);
		h = Mathf.Max(h, 0);
		if (w != m_width || h != m_height)
		{
			m_width = w;
			m_height = h;
			if (onChange != null)
			{
				onChange();
			}
		}
	}

	/// <summary>NGUI redraws a changed widget; nothing is drawn here.</summary>
	public virtual void MarkAsChanged()
	{
	}

	/// <summary>Snaps the widget's position to whole units, as its native size is drawn pixel for pixel.</summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
	}
}

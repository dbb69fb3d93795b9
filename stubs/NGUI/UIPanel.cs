// Stand-in for NGUI: UIPanel, a group of widgets with an alpha, a depth (draw order) and a clipping region. Nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	public enum RenderQueue
	{
		Automatic,
		StartAt,
		Explicit,
	}

	public RenderQueue renderQueue = RenderQueue.Automatic;
	public int startingRenderQueue = 3000;
	public int sortingOrder = 0;

	[SerializeField] protected float m_alpha = 1f;
	[SerializeField] protected int m_depth = 0;
	/// <summary>The clipping region: center (x, y) and size (z, w); a zero size clips nothing.</summary>
	[SerializeField] protected Vector4 m_clipRange = new Vector4(0f, 0f, 0f, 0f);
	[SerializeField] protected Vector2 m_clipOffset = Vector2.zero;

	public override float alpha
	{
		get { return m_alpha; }
		set { m_alpha = Mathf.Clamp01(value); }
	}

	/// <summary>Panels of a higher depth are drawn over those of a lower one.</summary>
	public int depth
	{
		get { return m_depth; }
		set { m_depth = value; }
	}

	public Vector4 baseClipRegion
	{
		get { return m_clipRange; }
		set { m_clipRange = value; }
	}

	/// <summary>Shifts the clipping region; a scroll view moves the panel one way and the clip offset the other.</summary>
	public Vector2 clipOffset
	{
		get { return m_clipOffset; }
		set { m_clipOffset = value; }
	}

	internal bool hasClipping
	{
		get { return m_clipRange.z > 0f && m_clipRange.w > 0f; }
	}

	/// <summary>The size of the clipping region, or of the screen in UI units when the panel does not clip.</summary>
	public Vector2 GetViewSize()
	{
		if (hasClipping)
		{
			return new Vector2(m_clipRange.z, m_clipRange.w);
		}
		float height = Screen.height;
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		if (root != null && Screen.height > 0)
		{
			height = root.activeHeight;
		}
		float width = (Screen.height > 0) ? height * Screen.width / Screen.height : Screen.width;
		return new Vector2(width, height);
	}

	/// <summary>The center of the view in the panel's own space.</summary>
	internal Vector2 viewCenter
	{
		get { return new Vector2(m_clipRange.x + m_clipOffset.x, m_clipRange.y + m_clipOffset.y); }
	}
}

// Stand-in for NGUI: UIScrollView, content moved inside its panel's clipping region (the panel moves, the clip offset follows).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public Movement movement = Movement.Horizontal;
	/// <summary>The speed the content keeps after a drag; dragging is not simulated, so only code sets it.</summary>
	public Vector3 currentMomentum = Vector3.zero;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	internal bool canMoveHorizontally
	{
		get { return movement != Movement.Vertical; }
	}

	internal bool canMoveVertically
	{
		get { return movement != Movement.Horizontal; }
	}

	/// <summary>Moves the content so that its top-left corner is at the view's top-left corner.</summary>
	public void ResetPosition()
	{
		currentMomentum = Vector3.zero;
		UIPanel p = panel;
		if (p == null)
		{
			return;
		}
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
		if (b.size == Vector3.zero)
		{
			return;
		}
		Vector2 size = p.GetViewSize();
		Vector2 center = p.viewCenter;
		float dx = canMoveHorizontally ? (center.x - size.x * 0.5f) - b.min.x : 0f;
		float dy = canMoveVertically ? (center.y + size.y * 0.5f) - b.max.y : 0f;
		MoveRelative(new Vector3(dx, dy, 0f));
	}

	/// <summary>A finger drag over the content moves it along the allowed directions.</summary>
	internal void Drag(Vector2 screenDelta)
	{
		Vector3 rel = UICamera.ScreenToLocalDelta(transform, screenDelta);
		MoveRelative(new Vector3(canMoveHorizontally ? rel.x : 0f, canMoveVertically ? rel.y : 0f, 0f));
	}

	/// <summary>After a drag: a child centered by a UICenterOnChild, else the content kept inside the view.</summary>
	internal void DragFinished()
	{
		UICenterOnChild center = GetComponentInChildren<UICenterOnChild>();
		if (center != null)
		{
			center.Recenter();
			return;
		}
		UIPanel p = panel;
		if (p == null)
		{
			return;
		}
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
		Vector2 size = p.GetViewSize();
		Vector2 center2 = p.viewCenter;
		Vector2 viewMin = center2 - size * 0.5f;
		Vector2 viewMax = center2 + size * 0.5f;
		float dx = canMoveHorizontally ? Constrain(b.min.x, b.max.x, viewMin.x, viewMax.x, true) : 0f;
		float dy = canMoveVertically ? Constrain(b.min.y, b.max.y, viewMin.y, viewMax.y, false) : 0f;
		if (dx != 0f || dy != 0f)
		{
			MoveRelative(new Vector3(dx, dy, 0f));
		}
	}

	/// <summary>The move that brings content [min, max] inside the view on one axis; content smaller than the view goes to its start (left, or top).</summary>
	private static float Constrain(float min, float max, float viewMin, float viewMax, bool startIsMin)
	{
		if (max - min <= viewMax - viewMin)
		{
			return startIsMin ? viewMin - min : viewMax - max;
		}
		if (min > viewMin)
		{
			return viewMin - min;
		}
		if (max < viewMax)
		{
			return viewMax - max;
		}
		return 0f;
	}

	/// <summary>Moves the content by an amount of the panel's own space.</summary>
	internal void MoveRelative(Vector3 relative)
	{
		Transform t = transform;
		t.localPosition += NGUIMath.Mul(relative, t.localScale);
		UIPanel p = panel;
		if (p != null)
		{
			p.clipOffset = p.clipOffset - new Vector2(relative.x, relative.y);
		}
	}
}

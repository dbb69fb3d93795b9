// Stand-in for NGUI: UIDragDropItem, an item dragged by the finger out of its grid or table and dropped on a surface.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction
	{
		None,
		Horizontal,
		Vertical,
		PressAndHold,
	}

	/// <summary>The direction a drag must start in to take the item; other drags go to the scroll view.</summary>
	public Restriction restriction = Restriction.None;
	public bool interactable = true;

	/// <summary>True between the start of a drag and its release.</summary>
	protected bool mDragging = false;

	private float m_pressTime;
	private Transform m_parent;
	private Collider m_collider;
	private UIDragScrollView m_dragScrollView;

	/// <summary>Nothing to do each frame: drags come as messages from UICamera.</summary>
	protected virtual void Update()
	{
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			m_pressTime = Time.unscaledTime;
		}
	}

	/// <summary>The drag-start message: takes the item if it is interactable and the drag goes its way.</summary>
	protected virtual void OnDragStart()
	{
		if (!enabled || !interactable || mDragging)
		{
			return;
		}
		Vector2 d = UICamera.totalDelta;
		switch (restriction)
		{
			case Restriction.Horizontal:
				if (Mathf.Abs(d.x) < Mathf.Abs(d.y)) return;
				break;
			case Restriction.Vertical:
				if (Mathf.Abs(d.y) < Mathf.Abs(d.x)) return;
				break;
			case Restriction.PressAndHold:
				if (Time.unscaledTime - m_pressTime < 1f) return;
				break;
		}
		mDragging = true;
		m_parent = transform.parent;
		// The item's collider is off while it moves, so the drop finds the surface under it.
		m_collider = GetComponent<Collider>();
		if (m_collider != null)
		{
			m_collider.enabled = false;
		}
		m_dragScrollView = GetComponent<UIDragScrollView>();
		if (m_dragScrollView != null)
		{
			m_dragScrollView.enabled = false;
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (mDragging)
		{
			transform.localPosition += UICamera.ScreenToLocalDelta(transform.parent, delta);
		}
	}

	protected virtual void OnDragEnd()
	{
		StopDragging(UICamera.hoveredObject);
	}

	/// <summary>Ends the drag as a release on the surface.</summary>
	public virtual void StopDragging(GameObject go = null)
	{
		if (mDragging)
		{
			mDragging = false;
			OnDragDropRelease(go);
		}
	}

	/// <summary>Puts the item back in its grid or table, which lays it out again.</summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mDragging = false;
		if (m_collider != null)
		{
			m_collider.enabled = true;
			m_collider = null;
		}
		if (m_dragScrollView != null)
		{
			m_dragScrollView.enabled = true;
			m_dragScrollView = null;
		}
		if (m_parent == null)
		{
			return;
		}
		if (transform.parent != m_parent)
		{
			transform.parent = m_parent;
		}
		UIGrid grid = m_parent.GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.repositionNow = true;
		}
		UITable table = m_parent.GetComponent<UITable>();
		if (table != null)
		{
			table.repositionNow = true;
		}
		m_parent = null;
	}
}

// Stand-in for NGUI: UIDragScrollView, passes the drags on its object to the scroll view above it.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	protected virtual void Start()
	{
		if (scrollView == null)
		{
			scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (enabled && scrollView != null)
		{
			scrollView.currentMomentum = Vector3.zero;
			scrollView.Drag(delta);
		}
	}

	protected virtual void OnDragEnd()
	{
		if (enabled && scrollView != null)
		{
			scrollView.DragFinished();
		}
	}
}

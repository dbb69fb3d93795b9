// Stand-in for NGUI: UICenterOnChild, springs the scroll view above it so that one of its children is at the view's center.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	/// <summary>Called when the spring has brought the child to the center.</summary>
	public SpringPanel.OnFinished onFinished;
	/// <summary>Called when a child is chosen to be centered.</summary>
	public OnCenterCallback onCenter;

	private GameObject m_centeredObject;

	public GameObject centeredObject
	{
		get { return m_centeredObject; }
	}

	protected virtual void Start()
	{
		Recenter();
	}

	/// <summary>Centers the active child closest to the view's center.</summary>
	internal void Recenter()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		UIPanel panel = (sv != null) ? sv.panel : null;
		if (panel == null)
		{
			return;
		}
		Vector2 center = panel.viewCenter;
		Transform closest = null;
		float best = float.MaxValue;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeInHierarchy)
			{
				continue;
			}
			Vector3 p = NGUIMath.ToSpaceOf(panel.transform, child, Vector3.zero);
			float d = (new Vector2(p.x, p.y) - center).sqrMagnitude;
			if (d < best)
			{
				best = d;
				closest = child;
			}
		}
		if (closest != null)
		{
			CenterOn(closest);
		}
	}

	public void CenterOn(Transform target)
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		UIPanel panel = (sv != null) ? sv.panel : null;
		if (target == null || panel == null)
		{
			return;
		}
		Transform panelTrans = panel.transform;
		Vector3 p = NGUIMath.ToSpaceOf(panelTrans, target, Vector3.zero);
		Vector2 center = panel.viewCenter;
		Vector3 offset = new Vector3(sv.canMoveHorizontally ? p.x - center.x : 0f, sv.canMoveVertically ? p.y - center.y : 0f, 0f);
		sv.currentMomentum = Vector3.zero;
		m_centeredObject = target.gameObject;
		SpringPanel.Begin(panel.gameObject, panelTrans.localPosition - NGUIMath.Mul(offset, panelTrans.localScale), springStrength).onFinished = onFinished;
		if (onCenter != null)
		{
			onCenter(m_centeredObject);
		}
	}
}

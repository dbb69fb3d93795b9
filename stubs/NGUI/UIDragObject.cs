// Stand-in for NGUI: UIDragObject, moves its target (or its own object) with the finger drags on its object.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public Transform target;
	/// <summary>Scales the movement on each axis (0 locks the axis).</summary>
	public Vector3 dragMovement = Vector3.one;

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!enabled)
		{
			return;
		}
		Transform t = (target != null) ? target : transform;
		Vector3 move = NGUIMath.Mul(UICamera.ScreenToLocalDelta(t.parent, delta), dragMovement);
		t.localPosition += move;
	}
}

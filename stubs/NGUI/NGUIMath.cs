// Stand-in for NGUI: NGUIMath, the bounds of widgets relative to a transform.
using System.Collections.Generic;
using UnityEngine;

public static class NGUIMath
{
	/// <summary>The bounds, in the space of <paramref name="trans"/>, of the active widgets under it (itself included).</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		if (trans == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget w in widgets)
		{
			if (!w.enabled)
			{
				continue;
			}
			foreach (Vector3 corner in w.localCorners)
			{
				Vector3 p = ToSpaceOf(trans, w.transform, corner);
				if (!any)
				{
					min = p;
					max = p;
					any = true;
				}
				else
				{
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}

	/// <summary>A point of <paramref name="from"/>'s local space in <paramref name="space"/>'s local space.</summary>
	internal static Vector3 ToSpaceOf(Transform space, Transform from, Vector3 point)
	{
		for (Transform t = from; t != null; t = t.parent)
		{
			if (t == space)
			{
				return point;
			}
			point = t.localRotation * Mul(point, t.localScale) + t.localPosition;
		}
		// Not under it: through world space.
		return WorldToLocal(space, point);
	}

	/// <summary>A world point in the local space of <paramref name="space"/> (the UI is upright: rotations are left out).</summary>
	internal static Vector3 WorldToLocal(Transform space, Vector3 world)
	{
		if (space == null)
		{
			return world;
		}
		Vector3 p = WorldToLocal(space.parent, world) - space.localPosition;
		Vector3 s = space.localScale;
		return new Vector3((s.x != 0f) ? p.x / s.x : 0f, (s.y != 0f) ? p.y / s.y : 0f, (s.z != 0f) ? p.z / s.z : 0f);
	}

	internal static Vector3 Mul(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	/// <summary>The children of the transform, in order.</summary>
	internal static List<Transform> Children(Transform t)
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform child in t)
		{
			list.Add(child);
		}
		return list;
	}
}

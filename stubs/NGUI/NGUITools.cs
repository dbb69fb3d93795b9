// Stand-in for NGUI: NGUITools, helpers to add, activate and destroy UI objects and to find the UI camera.
using UnityEngine;

public static class NGUITools
{
	/// <summary>A new empty object under the parent, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(parent, go);
		return go;
	}

	/// <summary>An instance of the prefab under the parent, on the parent's layer, with the prefab's name.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && prefab != null)
		{
			go.name = prefab.name;
			Attach(parent, go);
		}
		return go;
	}

	private static void Attach(GameObject parent, GameObject go)
	{
		if (parent == null)
		{
			return;
		}
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	/// <summary>Destroys every child of the transform, detaching them at once so a layout done now leaves them out.</summary>
	public static void DestroyChildren(Transform t)
	{
		foreach (Transform child in NGUIMath.Children(t))
		{
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>The camera that draws the layer: a UICamera's camera first, then any other enabled camera.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		Camera found = null;
		foreach (Camera cam in Object.FindObjectsOfType<Camera>())
		{
			if (cam.enabled && (cam.cullingMask & mask) != 0)
			{
				if (cam.GetComponent<UICamera>() != null)
				{
					return cam;
				}
				if (found == null)
				{
					found = cam;
				}
			}
		}
		return found;
	}

	/// <summary>The corners of the camera's view halfway to its far plane: bottom-left, top-left, top-right, bottom-right.</summary>
	public static Vector3[] GetWorldCorners(Camera cam)
	{
		float depth = cam.farClipPlane * 0.5f;
		float w = Screen.width;
		float h = Screen.height;
		return new Vector3[]
		{
			cam.ScreenToWorldPoint(new Vector3(0f, 0f, depth)),
			cam.ScreenToWorldPoint(new Vector3(0f, h, depth)),
			cam.ScreenToWorldPoint(new Vector3(w, h, depth)),
			cam.ScreenToWorldPoint(new Vector3(w, 0f, depth)),
		};
	}

	/// <summary>Fits the object's box collider to its widget.</summary>
	public static void UpdateWidgetCollider(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		BoxCollider box = go.GetComponent<BoxCollider>();
		UIWidget w = go.GetComponent<UIWidget>();
		if (box == null || w == null)
		{
			return;
		}
		Vector3[] c = w.localCorners;
		box.center = (c[0] + c[2]) * 0.5f;
		box.size = new Vector3(w.width, w.height, 0f);
	}

	/// <summary>The highest depth of the panels the object is in (0 when in none): the front-most panel draws it.</summary>
	internal static int PanelDepth(GameObject go)
	{
		bool any = false;
		int depth = 0;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			UIPanel panel = t.GetComponent<UIPanel>();
			if (panel != null && (!any || panel.depth > depth))
			{
				depth = panel.depth;
				any = true;
			}
		}
		return depth;
	}

	internal static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = (go != null) ? go.transform : null; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
		}
		return null;
	}
}

// Stand-in for NGUI: UICamera, the UI's input: finds the UI collider under the finger (front-most widget) and sends it OnPress, OnClick, OnDragStart, OnDrag, OnDrop, OnDragEnd and OnSelect messages.
using System.Reflection;
using UnityEngine;

/// <summary>
/// Put on the camera that draws the UI. It reads the first touch once a frame; the UI objects it can
/// hit are those with an enabled BoxCollider on a layer the camera draws.
/// </summary>
public class UICamera : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	/// <summary>Called with the object whose drag starts, and ends.</summary>
	public static VoidDelegate onDragStart;
	public static VoidDelegate onDragEnd;
	/// <summary>The UI object under the finger (set by Raycast, presses, releases and taps).</summary>
	public static GameObject hoveredObject;
	/// <summary>The hit of the last Raycast.</summary>
	public static RaycastHit lastHit;

	/// <summary>The camera of the touch being handled, and the touch's movement since it began.</summary>
	internal static Camera currentCamera;
	internal static Vector2 totalDelta;

	/// <summary>Screen pixels a touch moves before it becomes a drag.</summary>
	public float touchDragThreshold = 40f;

	private static int s_lastFrame = -1;
	private static GameObject s_pressed;
	private static bool s_dragging;
	private static Vector2 s_startPos;
	private static Vector2 s_lastPos;

	/// <summary>True while a text input has the focus.</summary>
	public static bool inputHasFocus
	{
		get { return UIInput.selection != null; }
	}

	/// <summary>Touches on the screen plus mouse buttons held.</summary>
	public static int CountInputSources()
	{
		int count = Input.touchCount;
		for (int i = 0; i < 3; ++i)
		{
			if (Input.GetMouseButton(i))
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>Finds the front-most UI collider under the screen point; sets hoveredObject and lastHit.</summary>
	public static bool Raycast(Vector3 inPos)
	{
		hoveredObject = null;
		lastHit = new RaycastHit();
		int bestDepth = int.MinValue;
		foreach (UICamera uic in Object.FindObjectsOfType<UICamera>())
		{
			Camera cam = uic.GetComponent<Camera>();
			if (!uic.enabled || cam == null || !cam.enabled)
			{
				continue;
			}
			foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(inPos), Mathf.Infinity, cam.cullingMask))
			{
				int depth = RaycastDepth(hit.collider.gameObject);
				if (hoveredObject == null || depth > bestDepth)
				{
					hoveredObject = hit.collider.gameObject;
					lastHit = hit;
					bestDepth = depth;
					currentCamera = cam;
				}
			}
		}
		return hoveredObject != null;
	}

	/// <summary>Front to back: the panel's depth first, then the widget's (or its children's highest).</summary>
	private static int RaycastDepth(GameObject go)
	{
		int widgetDepth = 0;
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null)
		{
			widgetDepth = w.depth;
		}
		else
		{
			foreach (UIWidget child in go.GetComponentsInChildren<UIWidget>())
			{
				widgetDepth = Mathf.Max(widgetDepth, child.depth);
			}
		}
		return NGUITools.PanelDepth(go) * 1000 + widgetDepth;
	}

	protected virtual void Update()
	{
		// One camera handles the touch, once a frame.
		if (s_lastFrame == Time.frameCount || Input.touchCount == 0)
		{
			return;
		}
		s_lastFrame = Time.frameCount;
		Touch touch = Input.touches[0];
		Vector2 pos = touch.position;
		if (touch.phase == TouchPhase.Began)
		{
			s_startPos = pos;
			s_lastPos = pos;
			s_dragging = false;
			totalDelta = Vector2.zero;
			Raycast(pos);
			s_pressed = hoveredObject;
			Press(s_pressed);
			return;
		}
		if (s_pressed == null)
		{
			return;
		}
		totalDelta = pos - s_startPos;
		if (!s_dragging && totalDelta.magnitude > touchDragThreshold)
		{
			s_dragging = true;
			Notify(s_pressed, "OnDragStart", null);
			if (onDragStart != null)
			{
				onDragStart(s_pressed);
			}
		}
		if (s_dragging && pos != s_lastPos)
		{
			Notify(s_pressed, "OnDrag", pos - s_lastPos);
		}
		s_lastPos = pos;
		if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
		{
			GameObject pressed = s_pressed;
			s_pressed = null;
			Raycast(pos);
			if (s_dragging)
			{
				Notify(pressed, "OnPress", false);
				Notify(hoveredObject, "OnDrop", pressed);
				Notify(pressed, "OnDragEnd", null);
				if (onDragEnd != null)
				{
					onDragEnd(pressed);
				}
			}
			else
			{
				Release(pressed, hoveredObject == pressed);
			}
		}
	}

	/// <summary>A finger comes down on the object: the focus leaves another input, the object gets OnPress(true) and, if an input, the focus.</summary>
	internal static void Press(GameObject go)
	{
		hoveredObject = go;
		if (UIInput.selection != null && (go == null || UIInput.selection.gameObject != go))
		{
			UIInput.selection.isSelected = false;
		}
		if (go == null)
		{
			return;
		}
		Notify(go, "OnPress", true);
		UIInput input = go.GetComponent<UIInput>();
		if (input != null && input.enabled)
		{
			input.isSelected = true;
		}
	}

	/// <summary>The finger leaves the object: OnPress(false), then OnClick if it was released over it.</summary>
	internal static void Release(GameObject go, bool click)
	{
		Notify(go, "OnPress", false);
		if (click)
		{
			Notify(go, "OnClick", null);
		}
	}

	/// <summary>Sends a message to the object, as SendMessage does: every behaviour of it with a method of that name (none or one parameter) is called.</summary>
	internal static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return;
		}
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
		{
			MethodInfo mi = FindMethod(mb.GetType(), funcName);
			if (mi == null)
			{
				continue;
			}
			try
			{
				mi.Invoke(mb, mi.GetParameters().Length == 0 ? null : new object[] { obj });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}
	}

	private static MethodInfo FindMethod(System.Type type, string name)
	{
		for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (mi.Name == name && mi.GetParameters().Length <= 1)
				{
					return mi;
				}
			}
		}
		return null;
	}

	/// <summary>A screen movement as a movement in the local space of <paramref name="space"/>.</summary>
	internal static Vector3 ScreenToLocalDelta(Transform space, Vector2 screenDelta)
	{
		Camera cam = currentCamera;
		if (cam == null || space == null)
		{
			return Vector3.zero;
		}
		// Called during OnDrag, while the last position is still the one before the movement.
		Vector3 from = cam.ScreenToWorldPoint(new Vector3(s_lastPos.x, s_lastPos.y, 0f));
		Vector3 to = cam.ScreenToWorldPoint(new Vector3(s_lastPos.x + screenDelta.x, s_lastPos.y + screenDelta.y, 0f));
		return NGUIMath.WorldToLocal(space, to) - NGUIMath.WorldToLocal(space, from);
	}
}

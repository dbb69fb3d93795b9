// Stand-in for the Unity engine (UnityEngine): Input (keys, mouse, touches) fed by the host's typed commands.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Delete = 127, Escape = 27, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53,
		A = 97, C = 99, D = 100, G = 103, L = 108, S = 115, W = 119, Z = 122,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, PageUp = 280, PageDown = 281,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	// Screen points have their origin at the bottom left, as in Unity. A drag is one touch (finger 0) that also
	// drives mouse button 0, as a touch screen does.
	public static class Input
	{
		const int DRAG_MOVE_FRAMES = 12, DRAG_HOLD_FRAMES = 3;
		static readonly HashSet<KeyCode> s_queued = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static List<Vector2> s_path;
		static int s_pathIndex;
		static Touch[] s_touches = new Touch[0];
		static Vector3 s_mouse;
		static bool s_button, s_buttonDown, s_buttonUp;

		internal static bool Busy => s_path != null || s_queued.Count > 0;
		internal static void QueueKey(KeyCode k) => s_queued.Add(k);
		internal static void QueueDrag(Vector2 from, Vector2 to)
		{
			s_path = new List<Vector2> { from };
			for (int i = 1; i <= DRAG_MOVE_FRAMES; i++) s_path.Add(Vector2.Lerp(from, to, i / (float)DRAG_MOVE_FRAMES));
			for (int i = 0; i < DRAG_HOLD_FRAMES; i++) s_path.Add(to);
			s_pathIndex = 0;
		}
		internal static void Reset() { s_queued.Clear(); s_down = new HashSet<KeyCode>(); s_path = null; s_touches = new Touch[0]; s_mouse = Vector3.zero; s_button = s_buttonDown = s_buttonUp = false; }

		internal static void BeginFrame()
		{
			s_down = new HashSet<KeyCode>(s_queued);
			s_queued.Clear();
			s_buttonDown = s_buttonUp = false;
			if (s_path == null) { s_touches = new Touch[0]; s_button = false; return; }
			int i = s_pathIndex++, last = s_path.Count - 1;
			Vector2 p = s_path[i], delta = i > 0 ? p - s_path[i - 1] : Vector2.zero;
			TouchPhase phase = i == 0 ? TouchPhase.Began : i == last ? TouchPhase.Ended : delta.sqrMagnitude > 0f ? TouchPhase.Moved : TouchPhase.Stationary;
			s_touches = new[] { new Touch { fingerId = 0, position = p, phase = phase } };
			s_mouse = p;
			s_buttonDown = i == 0; s_buttonUp = i == last; s_button = i != last;
			if (i == last) s_path = null;
		}

		public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
		/// <summary>
		/// Reads the same one-frame set as GetKeyDown, since a queued key is down only in the next
		/// frame; Unity's GetKey stays true for every frame a key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) => s_down.Contains(key);
		public static bool anyKeyDown => s_down.Count > 0 || s_buttonDown;
		public static Vector3 mousePosition => s_mouse;
		/// <summary>
		/// Only button 0 is ever pressed here; buttons 1 and 2, which Unity reports for right and
		/// middle clicks, always read false.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && s_button;
		public static bool GetMouseButtonDown(int button) => button == 0 && s_buttonDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && s_buttonUp;
		public static int touchCount => s_touches.Length;
		public static Touch GetTouch(int index) => s_touches[index];
		public static Touch[] touches => (Touch[])s_touches.Clone();
	}
}

// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI (OnGUI) - labels and buttons are recorded for the host, nothing is drawn.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		/// <summary>
		/// Copies only the font, size, alignment and the normal, active and hover states; Unity's
		/// copy constructor copies every setting of the style.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			font = other.font; fontSize = other.fontSize; alignment = other.alignment;
			normal = Copy(other.normal); active = Copy(other.active); hover = Copy(other.hover);
		}
		static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };
		public Font font { get; set; }
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
	}

	public static class GUI
	{
		static List<string> s_buttons = new List<string>(), s_labels = new List<string>();
		static List<string> s_lastButtons = new List<string>(), s_lastLabels = new List<string>();
		static string s_pendingTap, s_tap;
		static GUISkin s_skin;

		public static GUISkin skin { get { return s_skin ?? (s_skin = new GUISkin()); } set { s_skin = value; } }
		public static Color color { get; set; } = Color.white;

		public static void Label(Rect position, string text) => s_labels.Add(text);
		public static void Label(Rect position, string text, GUIStyle style) => s_labels.Add(text);
		// True in the frame after the host's "tap TEXT" of a button drawn in the frame before.
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			s_buttons.Add(text);
			if (s_tap == null || s_tap != text) return false;
			s_tap = null;
			return true;
		}
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

		internal static void BeginFrame() { s_tap = s_pendingTap; s_pendingTap = null; s_buttons.Clear(); s_labels.Clear(); }
		internal static void EndFrame() { s_lastButtons = new List<string>(s_buttons); s_lastLabels = new List<string>(s_labels); s_tap = null; }
		internal static bool QueueTap(string text) { if (!s_lastButtons.Contains(text)) return false; s_pendingTap = text; return true; }
		internal static void Show(StringBuilder sb)
		{
			foreach (string b in s_lastButtons) sb.Append("button: ").Append(b).Append('\n');
			foreach (string l in s_lastLabels) sb.Append("label: ").Append(l).Append('\n');
		}
		internal static void Reset() { s_buttons.Clear(); s_labels.Clear(); s_lastButtons.Clear(); s_lastLabels.Clear(); s_pendingTap = s_tap = null; s_skin = null; color = Color.white; }
	}
}

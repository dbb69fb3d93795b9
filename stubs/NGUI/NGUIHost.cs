// Stand-in for NGUI: the host's "tap NAME" and "show" commands over the NGUI objects (hooks of UnityEngine.EngineHost).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

internal static class NGUIHost
{
	private static int s_enableCount;

	/// <summary>Runs when the stand-in assembly loads: hands the engine the NGUI side of "tap" and "show".</summary>
#pragma warning disable CA2255
	[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
	internal static void Install()
	{
		EngineHost.TapHandler = Tap;
		EngineHost.TypeHandler = Type;
		EngineHost.ShowHandler = Show;
	}

	/// <summary>An increasing number given to a clickable each time it is enabled: the later one was shown later.</summary>
	internal static int NextEnableOrder()
	{
		return ++s_enableCount;
	}

	/// <summary>Clicks the active, enabled button (or toggle) named NAME, or whose path ends with A/B, or touches the input so named, which selects it; false if there is none.</summary>
	internal static bool Tap(string name)
	{
		string[] path = name.Split('/');
		MonoBehaviour best = null;
		int bestDepth = 0;
		int bestOrder = 0;
		List<MonoBehaviour> tappables = Clickables();
		foreach (UIInput input in Object.FindObjectsOfType<UIInput>())
		{
			if (input.gameObject.activeInHierarchy && input.enabled && InEnabledPanel(input.gameObject))
			{
				tappables.Add(input);
			}
		}
		foreach (MonoBehaviour c in tappables)
		{
			if (!PathMatches(c.transform, path))
			{
				continue;
			}
			int depth = NGUITools.PanelDepth(c.gameObject);
			int order = EnableOrder(c);
			if (best == null || depth > bestDepth || (depth == bestDepth && order > bestOrder))
			{
				best = c;
				bestDepth = depth;
				bestOrder = order;
			}
		}
		if (best == null)
		{
			return false;
		}
		Click(best.gameObject);
		return true;
	}

	/// <summary>Types TEXT into the selected input, each character checked as the device's keyboard does, and submits it; false if none is selected.</summary>
	internal static bool Type(string text)
	{
		UIInput input = UIInput.selection;
		if (input == null)
		{
			return false;
		}
		string value = "";
		foreach (char c in text)
		{
			char typed = input.onValidate != null ? input.onValidate(value, value.Length, c) : c;
			if (typed != 0 && (input.characterLimit <= 0 || value.Length < input.characterLimit))
			{
				value += typed;
			}
		}
		input.value = value;
		input.Submit();
		return true;
	}

	/// <summary>A press, a release and a click on the object, as a finger tap gives.</summary>
	private static void Click(GameObject go)
	{
		UICamera.Press(go);
		UICamera.Release(go, true);
	}

	/// <summary>Active buttons' names and active labels' texts, in hierarchy order, one a line.</summary>
	internal static void Show(StringBuilder sb)
	{
		List<Transform> roots = new List<Transform>();
		foreach (UIWidget w in Object.FindObjectsOfType<UIWidget>())
		{
			AddRoot(roots, w.transform);
		}
		foreach (MonoBehaviour c in Clickables())
		{
			AddRoot(roots, c.transform);
		}
		foreach (Transform root in roots)
		{
			ShowTree(root, sb);
		}
	}

	/// <summary>Adds the top of the object's hierarchy (objects are found in creation order, so roots come in theirs).</summary>
	private static void AddRoot(List<Transform> roots, Transform t)
	{
		Transform root = t;
		while (root.parent != null)
		{
			root = root.parent;
		}
		if (!roots.Contains(root))
		{
			roots.Add(root);
		}
	}

	private static void ShowTree(Transform t, StringBuilder sb)
	{
		GameObject go = t.gameObject;
		if (!go.activeSelf)
		{
			return;
		}
		UIPanel panel = t.GetComponent<UIPanel>();
		if (panel != null && !panel.enabled)
		{
			return;
		}
		UIButton button = t.GetComponent<UIButton>();
		UIToggle toggle = t.GetComponent<UIToggle>();
		if ((button != null && button.isEnabled) || (toggle != null && toggle.enabled))
		{
			sb.Append("button: ").Append(go.name).Append('\n');
		}
		UILabel label = t.GetComponent<UILabel>();
		string text = (label != null && label.enabled) ? Clean(label.text) : null;
		if (!string.IsNullOrEmpty(text))
		{
			sb.Append("label: ").Append(text).Append('\n');
		}
		foreach (Transform child in t)
		{
			ShowTree(child, sb);
		}
	}

	/// <summary>The text as shown: without colour codes, on one line.</summary>
	private static string Clean(string text)
	{
		text = NGUIText.StripSymbols(text);
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		text = text.Replace("\\n", " ").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
		return text.Trim();
	}

	/// <summary>The active, enabled buttons and toggles.</summary>
	private static List<MonoBehaviour> Clickables()
	{
		List<MonoBehaviour> list = new List<MonoBehaviour>();
		foreach (UIButton b in Object.FindObjectsOfType<UIButton>())
		{
			if (b.gameObject.activeInHierarchy && b.isEnabled && InEnabledPanel(b.gameObject))
			{
				list.Add(b);
			}
		}
		foreach (UIToggle tg in Object.FindObjectsOfType<UIToggle>())
		{
			if (tg.gameObject.activeInHierarchy && tg.enabled && tg.GetComponent<UIButton>() == null && InEnabledPanel(tg.gameObject))
			{
				list.Add(tg);
			}
		}
		return list;
	}

	private static bool InEnabledPanel(GameObject go)
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			UIPanel panel = t.GetComponent<UIPanel>();
			if (panel != null && !panel.enabled)
			{
				return false;
			}
		}
		return true;
	}

	private static int EnableOrder(MonoBehaviour c)
	{
		UIButton b = c as UIButton;
		if (b != null)
		{
			return b.enableOrder;
		}
		UIToggle tg = c as UIToggle;
		return (tg != null) ? tg.enableOrder : 0;
	}

	/// <summary>True when the object's name is the path's last part and its parents' names are the parts before it.</summary>
	private static bool PathMatches(Transform t, string[] path)
	{
		for (int i = path.Length - 1; i >= 0; --i, t = t.parent)
		{
			if (t == null || t.name != path[i])
			{
				return false;
			}
		}
		return true;
	}
}

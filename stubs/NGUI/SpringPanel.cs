// Stand-in for NGUI: SpringPanel, moves a panel (and its clip offset the other way) to a target position over time.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	/// <summary>Starts (or retargets) the spring of the panel's object; it stops when the panel is there.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
		{
			sp = go.AddComponent<SpringPanel>();
		}
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	protected virtual void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = SpringLerp(before, target, strength, Time.unscaledDeltaTime);
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done)
		{
			after = target;
			enabled = false;
		}
		t.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector3 moved = after - before;
			Vector3 ls = t.localScale;
			panel.clipOffset = panel.clipOffset - new Vector2((ls.x != 0f) ? moved.x / ls.x : 0f, (ls.y != 0f) ? moved.y / ls.y : 0f);
		}
		if (done && onFinished != null)
		{
			onFinished();
		}
	}

	/// <summary>One step of an exponential approach: the higher the strength, the faster.</summary>
	internal static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		float factor = 1f - (float)System.Math.Exp(-strength * Mathf.Max(deltaTime, 0f));
		return Vector3.Lerp(from, to, factor);
	}
}

/*
 * Contract the victory screen uses to set up, reset, show, hide and poll each slide.
 */
using UnityEngine;

public abstract class VictoryScreenSlide : MonoBehaviour {
	public abstract void Init();
	public abstract void Reset();

	public abstract void Show();
	public abstract void Hide();

	public abstract bool shouldShow { get; }
	public abstract bool animating { get; }
	public abstract bool done { get; }
}

/*
 * Abstract base for leaderboard tabs; Init receives a callback that reports errors by passing back
 * the failing tab.
 */
using UnityEngine;

public abstract class LeaderboardsTabBase : MonoBehaviour {

	public delegate void ErrorHandler(LeaderboardsTabBase tab);

	public abstract void Init(ErrorHandler errorHandler);
	public abstract void Show(string param = null);
	public abstract void Hide();
	public abstract void Cleanup();
	public abstract void OnButtonPressed(string name);
	public abstract bool busy { get; }

}

/*
 * Deactivates its own GameObject unconditionally when the component awakens.
 */
using UnityEngine;

public class DisableInRelease : MonoBehaviour {
	public void Awake() {
		gameObject.SetActive(false);
	}
}

using UnityEngine;

// This automatically marks related classes as required (adds the component if it's missing).
[RequireComponent(typeof(UIRoot))]

public class UIRootAdjustment : MonoBehaviour {

	/// <summary>
	/// Scales the root height by target over current aspect, with portrait screens inverted. For
	/// example, 1080 at 4:3 gives 1080 × (1.778 / 1.333) = 1440.
	/// </summary>
	private void Awake () {
		UIRoot root = GetComponent <UIRoot> ();

		int defaultHeight = root.manualHeight;
		//calculate target resulution aspect ratio.
		float targetAspectRatio = (float)16 / (float)9; //which actually is always 16:9 here but just to be safe and in case we decide to change target resulotion later on hehe..
		float currentAspectRatio = (float)Screen.width / (float)Screen.height;

		if (Screen.width < Screen.height) {
			currentAspectRatio = (float)1 / currentAspectRatio;
		}
		root.manualHeight = Mathf.RoundToInt (defaultHeight * (targetAspectRatio / currentAspectRatio));
	}
}

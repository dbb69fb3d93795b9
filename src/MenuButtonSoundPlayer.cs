using UnityEngine;

/// <summary>
/// Automatic button click sound player.
/// A clicked sound will be played each time the button is clicked.
/// For this script to work there must be a EventManager placed in the scene.
/// </summary>
[RequireComponent (typeof(UIButton))]
public class MenuButtonSoundPlayer : MonoBehaviour
{
	public const string DEFAULT_SOUND_EVENT_ID = "Sound/Menus/ButtonClick";
	//------------------------------------------------------------------------//
	// DATA																	  //
	//------------------------------------------------------------------------//
	public string m_soundEventID;

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	// Clicking event handler
	void OnClick ()
	{
		if(Fabric.EventManager.Instance != null)
		{
			// During a tutorial, the sound plays only for buttons the tutorial allows. With no
			// tutorial manager, every click plays.
			if (TutorialManager.Instance == null || TutorialManager.Instance.IsButtonAllowed(this.gameObject.name)) {
				// A null or empty event ID falls back to the default click sound.
				Fabric.EventManager.Instance.PostEvent(string.IsNullOrEmpty(m_soundEventID)? DEFAULT_SOUND_EVENT_ID : m_soundEventID, Fabric.EventAction.PlaySound, gameObject);
			}
		}
	}
}

using UnityEngine;

public class HatchTestSceneManager : MonoBehaviour
{
	public void Awake() {
		// The game starts paused; the loader relies on real time for this reason.
		Time.timeScale = 0f;

		// Disable auto destroying of this instance
		DontDestroyOnLoad(gameObject);
		
		// Default Settings
		Application.targetFrameRate = 60;
		Application.runInBackground = true;
		// -1 is Unity's SleepTimeout.NeverSleep value.
		Screen.sleepTimeout = -1; // NeverSleep
	}

	public void Start() {
		// keep it loaded, we'll need it for hatch
		Config.Instance.Load("XML/GameConfig.xml");
	}
	
	public void OnApplicationQuit() {
		// Saves the profile on quit.
		Profile.Instance.Save();
	}
}

/*
 * Bootstraps the data editor. Awake sets up the profile and runtime settings, then Start loads the
 * config and opens the main screen.
 */
using UnityEngine;

public class DataEditorManager : MonoBehaviour 
{
	public const string VERSION = "0.0.01";
	
	public void Awake()
	{
		Time.timeScale = 0;
		
		Profile.Instance.Init();

		DontDestroyOnLoad(gameObject);
		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	public void Start()
	{
		// This whole step is skipped while initializing is already true.
		if ( InitializationManager.Instance.initializing == false )
		{
			Config.Instance.Load("XML/GameConfig.xml");
			InitializationManager.Instance.InitAll();
			
			EventManager.RaiseOnProfileLoaded();
			
			MenuManager.Instance.SetScreen("DataEditorMainScreen", true);
		}
	}
}

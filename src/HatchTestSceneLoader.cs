using UnityEngine;
using System;

public class HatchTestSceneLoader : MonoBehaviour
{
	// Nested classes
	private enum State {
		/// <summary>
		/// The order of these values matters: CalculateProgress compares state numbers, so a phase
		/// counts as finished once the state number is past it.
		/// </summary>
		LOADING_HATCH = 0,
		LOADING_HATCH_DELAY,
		
		LOADING_MAIN,
		LOADING_MAIN_DELAY,

		LOADING_CONFIG,
		LOADING_CONFIG_DELAY,
		
		LOADING_PROFILE,
		LOADING_PROFILE_DELAY,
		
		INITIALIZING_MANAGERS,
		INITIALIZING_MANAGERS_DELAY,
		
		FADING_OUT,
		ERROR,
		UPDATE_REQUIRED,
		DONE
	};
	
	// Constants
	private const float LOADING_MAIN_DELAY_DURATION = 1.5f;			// seconds
	private const float INITIALIZING_MANAGERS_DELAY_DURATION = .5f;	// seconds
	private const float LOADING_HATCH_DELAY_DURATION = .1f;			// seconds
	private const float LOADING_PROFILE_DELAY_DURATION = .1f;		// seconds
	private const float LOADING_CONFIG_DELAY_DURATION = .1f;		// seconds
	private const float FADING_OUT_DURATION = .5f;					// seconds

	// Progress percentages for each loading phase
	// Total must to be 100%
	private const float LOADING_MAIN_PERCENTAGE = .3f;		// x3
	private const float LOADING_HATCH_PERCENTAGE = .6f;		// x6
	private const float LOADING_MANAGERS_PERCENTAGE = .1f;	// x1=10	-> Total=100
	
	// Internal logic
	private State m_state = State.LOADING_HATCH;
	private float m_timer = 0;
	private float m_loadingTime = 0;
	private float m_lastUpdateTime = 0;
	
	// Async operations
	private AsyncOperation m_menuLoadingStatus = null;


	// Exposed to inspector
	public Texture2D m_loadingImage = null;
	public Texture2D m_overlayImage = null;
	public Texture2D m_progressBarBackgroundImage = null;
	public Texture2D m_progressBarForegroundImage = null;

	// Constants
	private readonly Vector2 PROGRESS_BAR_BACKGROUND_POS =  new Vector2(437, 1828);
	private readonly Vector2 PROGRESS_BAR_FOREGROUND_POS =  new Vector2(440, 1831);
	

	
	//------------------------------------------------------------------------------
	
	private DateTime m_loadingStartTime;
	private DateTime m_stateStartTimestamp;
	//------------------------------------------------------------------------------
	
	public void Awake() {
		// Allow to process in background
		Application.runInBackground = true;

		// Set start time
		m_loadingStartTime = System.DateTime.Now;
	}
	
	public void Start() {
		// Initialize control vars
		m_lastUpdateTime = Time.realtimeSinceStartup;

		// Start loading
		SetState(State.LOADING_HATCH);
	}
	
	public void Update() {
		// We'll need process time for a lot of stuff
		float dt = Time.realtimeSinceStartup - m_lastUpdateTime;
		m_lastUpdateTime = Time.realtimeSinceStartup;
		
		// Update total time
		m_loadingTime += dt;
		m_timer += dt;
		
		// Depends on current state...
		switch(m_state) {
			case State.LOADING_HATCH: {
				// If Hatch loader has finished correctly, go to next state
				if(HatchLoader.Instance.result == HatchLoader.LoadingResult.SUCCESS) {
					SetState(State.LOADING_HATCH_DELAY);
				} else if (HatchLoader.Instance.result == HatchLoader.LoadingResult.UPDATE_REQUIRED) {
					SetState(State.UPDATE_REQUIRED);
				} else if(HatchLoader.Instance.result == HatchLoader.LoadingResult.ERROR) {
					SetState(State.ERROR);
				}
			} break;
			
			case State.LOADING_HATCH_DELAY: {
				// Add a small delay between loading phases
				if(m_timer >= LOADING_HATCH_DELAY_DURATION) {
					SetState(State.LOADING_MAIN);
				}
			} break;
			
			case State.LOADING_MAIN : {
				// Once the async task has finished, go to next state
				if(m_menuLoadingStatus.isDone) {
					SetState(State.LOADING_MAIN_DELAY);
				}
			} break;
			
			case State.LOADING_MAIN_DELAY: {
				// Add a small delay between loading phases
				if(m_timer >= LOADING_MAIN_DELAY_DURATION) {
					SetState(State.LOADING_CONFIG);
				}
			} break;
			
			case State.LOADING_CONFIG: {
				// Load game config
				bool success = Config.Instance.Load("XML/GameConfig.xml");
				
				// Go to next state
				if(success) SetState(State.LOADING_CONFIG_DELAY);
				else SetState(State.ERROR);
			} break;
			
			case State.LOADING_CONFIG_DELAY: {
				// Add a small delay between loading phases
				if(m_timer >= LOADING_CONFIG_DELAY_DURATION) {
					SetState(State.LOADING_PROFILE);
				}
			} break;
			
			case State.LOADING_PROFILE: {
				// When Profile has finished loading we can go to next state
				if(Profile.Instance.state == Profile.State.READY) {
					SetState(State.LOADING_PROFILE_DELAY);
				}
				// Error initializing profile
				else if(Profile.Instance.state == Profile.State.ERROR) {
					SetState(State.ERROR);
				}
			} break;
			
			case State.LOADING_PROFILE_DELAY:  {
				// Add a small delay between loading phases
				if(m_timer >= LOADING_PROFILE_DELAY_DURATION) {
					SetState(State.INITIALIZING_MANAGERS);
				}
			} break;
			
			case State.INITIALIZING_MANAGERS:  {
				if(InitializationManager.Instance.done) {
					SetState(State.INITIALIZING_MANAGERS_DELAY);
				}
			} break;
			
			case State.INITIALIZING_MANAGERS_DELAY: {
				// Add a small delay between loading phases
				if(m_timer >= INITIALIZING_MANAGERS_DELAY_DURATION) {
					SetState(State.FADING_OUT);
				}
			} break;
			
			case State.FADING_OUT: {
				// When fading has finished, start game
				if(m_timer >= FADING_OUT_DURATION) {
					SetState(State.DONE);
				}
			} break;
			
			case State.DONE: {
				// Nothing to do
			} break;
		}
	}

	private void OnGUI() {
		// Calculate size to cover the entire screen height (keeping aspect ratio)
		float loadingTexWidth = (m_loadingImage.width * (float)Screen.height) / m_loadingImage.height;

		// Calculate aspect ratio fix applied to the background texture
		float xOffset = (Screen.width - loadingTexWidth) / 2f;

		// Calculate scale factor to apply to load screen texture
		float xScaleFactor = loadingTexWidth / m_loadingImage.width;
		float yScaleFactor = Screen.height / (float)m_loadingImage.height;

		// Draw background existing texture
		switch(m_state) {
			case State.LOADING_HATCH:
			case State.LOADING_HATCH_DELAY:
			case State.LOADING_MAIN: 
			case State.LOADING_MAIN_DELAY:
			case State.LOADING_CONFIG: 
			case State.LOADING_CONFIG_DELAY:
			case State.LOADING_PROFILE: 
			case State.LOADING_PROFILE_DELAY:
			case State.INITIALIZING_MANAGERS:
			case State.INITIALIZING_MANAGERS_DELAY:
				// Background
				GUI.DrawTexture(new Rect(xOffset, 0, loadingTexWidth, Screen.height), m_loadingImage);

				// Progress bar background
				GUI.DrawTexture(new Rect(xOffset + PROGRESS_BAR_BACKGROUND_POS.x * xScaleFactor, PROGRESS_BAR_BACKGROUND_POS.y * yScaleFactor, m_progressBarBackgroundImage.width * yScaleFactor, m_progressBarBackgroundImage.height * yScaleFactor), m_progressBarBackgroundImage);

				// Progress bar foreground
				float progress = this.CalculateProgress();
				// Clamped so the bar never draws wider than its background.
				GUI.DrawTexture(new Rect(xOffset + PROGRESS_BAR_FOREGROUND_POS.x * xScaleFactor, PROGRESS_BAR_FOREGROUND_POS.y * yScaleFactor, m_progressBarForegroundImage.width * yScaleFactor * Mathf.Clamp01(progress), m_progressBarForegroundImage.height * yScaleFactor), m_progressBarForegroundImage);
				
				// State description
				GUI.color = Color.black;
				GUI.Label(new Rect(0, 0, 300, 100), m_state.ToString());
				GUI.color = Color.white;
				break;
			
			case State.FADING_OUT:
				// Background
				GUI.DrawTexture(new Rect(xOffset, 0, loadingTexWidth, Screen.height), m_loadingImage);
				
				// Overlay
				GUI.color = new Color(1, 1, 1, Easing.Apply(0, 1, m_timer, FADING_OUT_DURATION, EasingType.IN_CUBIC, 1));
				GUI.DrawTexture(new Rect(xOffset, 0, loadingTexWidth, Screen.height), m_overlayImage);
				GUI.color = Color.white;
				break;
			
			// Only the overlay is drawn, covering the screen during the frame before this object
			// is destroyed.
			case State.DONE:
				// Overlay
				GUI.DrawTexture(new Rect(xOffset, 0, loadingTexWidth, Screen.height), m_overlayImage);
				break;
		}
	}

	private float CalculateProgress() {
		// Start with finished state progress
		int intState = (int)m_state;
		float res = 0f;

		// Finisehd loading hatch?
		if(intState > (int)State.LOADING_HATCH) {
			res += LOADING_HATCH_PERCENTAGE;
		}
		// In progress
		else if(intState == (int)State.LOADING_HATCH) {
			// Example: in LOADING_HATCH with a loader progress of 0.5, the bar shows 0.3.
			res += HatchLoader.Instance.loadingProgress * LOADING_HATCH_PERCENTAGE;
		}

		// Finisehd loading main?
		if(intState > (int)State.LOADING_MAIN) {
			res += LOADING_MAIN_PERCENTAGE;
		}
		// In progress
		else if(intState == (int)State.LOADING_MAIN) {
			// Only LOADING_MAIN has a partial share here; once past it, the full 0.3 is counted.
			res += m_menuLoadingStatus.progress * LOADING_MAIN_PERCENTAGE;
		}

		// Finisehd loading managers?
		if(intState > (int)State.INITIALIZING_MANAGERS) {
			res += LOADING_MANAGERS_PERCENTAGE;
		}
		// In progress
		else if(intState == (int)State.INITIALIZING_MANAGERS) {
			res += InitializationManager.Instance.progress * LOADING_MANAGERS_PERCENTAGE;
		}

		// Done!
		return res;
	}
	
	private void SetState(State _state) {
		// Store timestamp
		m_stateStartTimestamp = System.DateTime.Now;
		
		// Update state
		m_state = _state;
		// Every delay and the fade measure time from the moment their state was entered.
		m_timer = 0; // Reset timer

		// State-dependant actions
		switch(m_state) {
			case State.LOADING_HATCH: {
				// Launch Hatch initialization
				HatchLoader.Instance.Init();
			} break;
			
			case State.LOADING_HATCH_DELAY: {
				// Nothing to do
			} break;
			
			case State.LOADING_MAIN: {
				// Load main menu screen
				m_menuLoadingStatus = Application.LoadLevelAdditiveAsync("HatchTestMain");	// Load menu screens async to avoid affecting rendering until scene is ready
			} break;
			
			case State.LOADING_MAIN_DELAY: {
				// Do some garbage collecting
				System.GC.Collect();
			} break;

			case State.LOADING_CONFIG: {
				// Nothing to do
			} break;
			
			case State.LOADING_CONFIG_DELAY: {
				// Nothing to do
			} break;
			
			case State.LOADING_PROFILE: {
				// Initialize profile
				Profile.Instance.Init(false);
			} break;
			
			case State.LOADING_PROFILE_DELAY: {
				// Nothing to do
			} break;
			
			case State.INITIALIZING_MANAGERS: {
				// Launch InitializationManager to kick-off managers initialization
				InitializationManager.Instance.Init();
			} break;
			
			case State.INITIALIZING_MANAGERS_DELAY: {
				// Do some garbage collecting
				System.GC.Collect();
			} break;
			
			case State.FADING_OUT: {
				// Nothing to do
			} break;
			
			case State.ERROR: {
				// Nothing to do
			} break;
			
			case State.UPDATE_REQUIRED: {
				// Nothing to do
			} break;
			
			case State.DONE: {
				// Switch menu screens
				MenuManager.Instance.SetScreen("HatchTestMainScreen", "reset", true);
				
				// No need anymore to keep on running in background
				Application.runInBackground = false;
				
				// We're done!
				Destroy(gameObject);
			} break;
		}
	}
}

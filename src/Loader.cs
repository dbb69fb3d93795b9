/*
 * Runs the game's startup as a MonoBehaviour. Update advances two state machines on wall-clock
 * time: a logo sequence and a loading sequence. OnGUI paints the loading art, progress bar, status
 * text and tips for the current loading state, or an error popup, with the logo layer drawn on
 * top. The logo sequence runs alongside loading, and only LOADING_HATCH_DELAY waits for it to
 * finish. SetState resets m_timer and starts each step; Update polls some steps, and callbacks
 * from GameSparksManager, Profile events or OnlineTimeManager end others. Error popups retry the
 * failed step, and DONE hands over to MenuManager and destroys the loader.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Unity calls Awake, then Start, then Update and OnGUI every frame until SetState(State.DONE)
/// destroys this GameObject, which also stops all drawing and polling done here.
/// </summary>
public class Loader : MonoBehaviour
{
	#region Instance Variables
	// Constants

	// Time to show Cytavik's logo on the loading screen
	private const float	LOGO_SHOWING_DURATION = 1.5f;
	
	// Minimum time to delay each state
	private const float LOADING_MAIN_DELAY_DURATION = 0.1f;
	private const float INITIALIZING_MANAGERS_DELAY_DURATION = 0.1f;
	private const float LOADING_HATCH_DELAY_DURATION = 0.1f;
	private const float LOADING_PROFILE_DELAY_DURATION = 0.1f;
	private const float LOADING_CONFIG_DELAY_DURATION = 0.1f;

	/// <summary>
	/// Used for every fade step of the logo sequence, so the whole sequence lasts 0.5 + 1.5 + 0.5 +
	/// 0.5 + 1.5 + 0.5 + 0.5 = 5.5 seconds of wall-clock time.
	/// </summary>
	private const float FADING_DURATION = 0.5f;
	private const float LOADING_STORE_DURATION = 2.0f;
	private const float LOADING_ONLINE_TIME_DURATION = 2.0f;

	private const float LOADING_COMPLETE_DELAY_DURATION = 0.35f;

	private const float LEGAL_TEXT_FONT_SIZE = 26.0f;

	/// <summary>
	/// Design-space values below are in pixels of a 1440x1920 reference image; the draw methods
	/// multiply them by Screen.height / 1920 before use.
	/// </summary>
	private readonly Color32 LEGAL_TEXT_COLOR = new Color32(96, 96, 96, 255);
	private const float LEGAL_TEXT_POS_Y = 850.0f;

	private readonly Vector2 PROGRESS_BAR_BACKGROUND_POS = new Vector2(400.0f, 1620.0f);
	private readonly Vector2 PROGRESS_BAR_FOREGROUND_POS = new Vector2(406.0f, 1625.0f);

	private readonly Color32 STATUS_TEXT_COLOR = new Color32(255, 255, 255, 255);
	private readonly Color32 STATUS_TEXT_SHADOW_COLOR = new Color32(21, 51, 43, 255);
	private readonly Vector2 STATUS_TEXT_SHADOW_OFFSET = new Vector2(3.0f, 3.0f);
	private const float STATUS_TEXT_POS_Y = 1615.0f;
	private const float STATUS_TEXT_FONT_SIZE = 40.0f;

	/// <summary>
	/// Each percentage is the share of the bar that a loading step fills.
	/// </summary>
	private const float LOADING_MAIN_PERCENTAGE = 0.2f;
	private const float LOADING_HATCH_PERCENTAGE = 0.45f;
	private const float WAITING_STORE_PERCENTAGE = 0.05f;
	private const float WAITING_ONLINE_TIME_PERCENTAGE = 0.05f;
	private const float LOADING_MANAGERS_PERCENTAGE = 0.35f;

	// No AssetBundles = less download time
	private const float LOADING_MAIN_NO_ASSET_BUNDLES_PERCENTAGE = 0.2f;
	/// <summary>
	/// CalculateProgress reads the hatch, main, managers and online-time shares from this set: 0.05
	/// + 0.2 + 0.65 + 0.05 = 0.95 is the most it can return before the completion states, which
	/// return a flat 1.0.
	/// </summary>
	private const float LOADING_HATCH_NO_ASSET_BUNDLES_PERCENTAGE = 0.05f;
	private const float WAITING_STORE_NO_ASSET_BUNDLES_PERCENTAGE = 0.05f;
	private const float WAITING_ONLINE_NO_ASSET_BUNDLES_TIME_PERCENTAGE = 0.05f;
	private const float LOADING_MANAGERS_NO_ASSET_BUNDLES_PERCENTAGE = 0.65f;

	private const float ERROR_MESSAGE_BACKGROUND_WIDTH = 800.0f;
	private const float ERROR_MESSAGE_BACKGROUND_HEIGHT = 650.0f;
	private const float ERROR_MESSAGE_X0 = 0.0f;
	private const float ERROR_MESSAGE_Y0 = 0.0f;
	private const float ERROR_MESSAGE_TITLE_OFFSET_Y = 100.0f;
	private const float ERROR_MESSAGE_TEXT_OFFSET_Y = 280.0f;

	private const float ERROR_MESSAGE_TITLE_FONT_SIZE = 56.0f;
	private const float ERROR_MESSAGE_TITLE_SHADOW_OFFSET = 5.0f;
	private const float ERROR_MESSAGE_TEXT_FONT_SIZE = 40.0f;

	private const float ERROR_MESSAGE_BUTTON_WIDTH = 360.0f;
	private const float ERROR_MESSAGE_BUTTON_HEIGHT = 147.0f;
	private const float ERROR_MESSAGE_BUTTON_OFFSET_Y = 550.0f;

	private readonly Color32 ERROR_MESSAGE_TITLE_SHADOW_COLOR = Color.black;
	private readonly Color32 ERROR_MESSAGE_TITLE_COLOR = Color.white;

	private readonly Color32 ERROR_MESSAGE_TEXT_COLOR = new Color32(163, 231, 252, 255);

	private const float ERROR_MESSAGE_ERROR_CODE_TEXT_FONT_SIZE = 26.0f;
	private const float ERROR_MESSAGE_ERROR_CODE_TEXT_OFFSET_Y = 1180.0f;

	private readonly Color32 ERROR_MESSAGE_ERROR_CODE_TEXT_COLOR = new Color32(64, 64, 64, 255);

	private const float LOADING_TIPS_TEXT_FONT_SIZE = 40.0f;
	private readonly Color32 LOADING_TIPS_TEXT_COLOR = new Color32(255, 255, 255, 255);
	private readonly Color32 LOADING_TIPS_SHADOW_COLOR = new Color32(0, 0, 0, 255);
	private readonly Vector2 LOADING_TIPS_SHADOW_OFFSET = new Vector2(2.0f, 2.0f);
	private const float LOADING_TIPS_POS_Y = 850.0f;
	private const float LOADING_TIPS_DURATION = 8.0f;	// After this time will display the next tip

	private const float SPINNER_ROTATION_SPEED = 180.0f;
	private const bool SPINNER_SMOOTH_MOTION = true;
	private readonly Vector2 SPINNER_OFFSET = new Vector2(0.0f, 580.0f);

	private const float LOADING_IMAGE_WIDTH = 1440.0f;
	private const float LOADING_IMAGE_HEIGHT = 1920.0f;

	private const float VERSION_NUMBER_FONT_SIZE = 20.0f;
	private readonly Color32 VERSION_NUMBER_COLOR = new Color32(255, 255, 255, 96);
	private readonly Vector2 VERSION_NUMBER_POS = new Vector2(-15.0f, -940.0f);

	// Enables various debugging options in this class
	private const bool CONNECT_WHILE_LOGOS_DISPLAYED = true;
	private const bool LOAD_WHILE_LOGOS_DISPLAYED = false;

	// Member variables
	private State m_state = State.LOGOS;
	/// <summary>
	/// Seconds spent in the current loading state; SetState zeroes it, the *_DELAY states compare
	/// it with their minimum durations, and it is sent as the step duration in analytics events.
	/// </summary>
	private float m_timer = 0.0f;
	/// <summary>
	/// Advances independently of m_state, so logos can still be fading while Facebook, GameSparks
	/// and hatch loading are already under way.
	/// </summary>
	private LogoState m_logoState = LogoState.CYTAVIK_FADING_IN;
	/// <summary>
	/// Seconds spent in the current logo state; SetLogoState zeroes it and DrawLogos feeds it to
	/// the fade easing.
	/// </summary>
	private float m_logoTimer = 0;

	/// <summary>
	/// Key into LoadingStringsData.LANGUAGES and LoadingTipsData.TIPS; a missing key makes both
	/// lookups fall back to "English".
	/// </summary>
	private string m_selectedLanguage;	// The language on which we loaded strings
	/// <summary>
	/// Must be set before SetState enters an error state, because that entry step and
	/// DrawErrorMessage both build the displayed and reported code from it.
	/// </summary>
	private ErrorCode m_errorCode;

	/// <summary>
	/// SetState stores the outgoing state here on every transition, error or not.
	/// </summary>
	private State m_stateBeforeError;

	// Logos
	[Header("Logos")]
	public Texture2D m_cytavikLogo;
	public Texture2D m_sidekickLogo;

	public Font m_legalTextFont;

	// Loading screen
	[Header("Overlays")]
	public Texture2D m_overlayImageWhite;
	public Texture2D m_overlayImageBlack;
	public Texture2D m_loadingImage;

	// Progress bar
	[Header("Progress Bar")]
	public Texture2D m_progressBarBackgroundImage;
	public Texture2D m_progressBarForegroundImage;

	public Font m_statusTextFont;

	// Error popup
	[Header("Error Message")]
	public Texture2D m_errorMessageBackground;
	public Font m_errorMessageTitleFont;
	public Font m_errorMessageBodyFont;
	public Texture2D m_errorMessageButton;
	public Texture2D m_errorMessageButtonPressed;

	// Tips panel
	[Header("Loading Tips")]
	public Font m_loadingTipsFont;

	// Version number
	[Header("Version number")]
	public Font m_versionNumberFont;

	// GameSparks Environment
	[Header("GS Environment")]

	// Override for all platforms, do not use for versions to be publicized
	public bool m_overrideGSSettingsInEditor = true;

	public GameSparksManager.GSEnvironment m_overrideGsEnvironment;
	public GameSparksManager.GSPhase m_overrideGsPhase;

	[Header("Debug")]
	public bool m_debugText = false;

	// GS Env variables set by configuration
	private GameSparksManager.GSEnvironment m_gsEnvironment;
	/// <summary>
	/// Saved by OnGameSparksConfiguration so the ERROR_GAMESPARKS retry button can call Init again
	/// with the same environment and phase.
	/// </summary>
	private GameSparksManager.GSPhase m_gsPhase;

	/// <summary>
	/// Update subtracts this from DateTime.Now each frame, so both timers follow the system clock
	/// rather than Unity's scaled frame time.
	/// </summary>
	private DateTime m_lastUpdateTime;

	/// <summary>
	/// Must hold at least one tip: DrawLoadingTips takes the index modulo its length and indexes it
	/// every frame the loading screen shows.
	/// </summary>
	private string[] m_loadingTipsStrings;
	private float m_loadingTipsTime;
	private int m_loadingTipsIndex;

	private float m_spinnerAngle;

	/// <summary>
	/// Set only when LOADING_MAIN starts the scene load; Update and CalculateProgress read it only
	/// while in LOADING_MAIN, after it has been assigned.
	/// </summary>
	private AsyncOperation m_menuLoadingStatus = null;

	// Debug counters
	private DateTime m_loadingStartTime;
	private DateTime m_stateStartTimestamp;
	private DateTime m_logoStateStartTimestamp;

	#endregion

	#region MonoBehaviour Functions

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public void Awake()
	{
		// Keeps Update running while the app is unfocused so loading continues; DONE turns this
		// back off.
		Application.runInBackground = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Start of the total loading time reported as "loadingTime" when DONE is reached.
		m_loadingStartTime = DateTime.Now;
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	public void Start()
	{
		// Seeds the delta used by Update; without it, the first frame's delta would be measured
		// from DateTime's default value.
		m_lastUpdateTime = DateTime.Now;
		m_errorCode = ErrorCode.NONE;

		// Application.systemLanguage names such as "English" or "French" act as keys, unless
		// PlayerPrefs holds a saved "SelectedLanguage", which wins.
		m_selectedLanguage = Application.systemLanguage.ToString();

		if(PlayerPrefs.HasKey("SelectedLanguage"))
		{
			m_selectedLanguage = PlayerPrefs.GetString("SelectedLanguage");
		}

		// Must follow the language choice above, since the tips table is picked by
		// m_selectedLanguage.
		InitLoadingTips();

		SetLogoState(LogoState.CYTAVIK_FADING_IN);

		// Entering LOGOS has no entry work; the first Update moves straight on to
		// LOADING_FACEBOOK.
		SetState(State.LOGOS);
	}

	private void InitLoadingTips()
	{
		// Starts the tip rotation clock; SetLogoState(DONE) restarts it so the first tip gets a
		// full LOADING_TIPS_DURATION after the logos finish.
		m_loadingTipsTime = Time.realtimeSinceStartup;
		m_loadingTipsIndex = 0;

		if(LoadingTipsData.TIPS.ContainsKey(m_selectedLanguage))
			m_loadingTipsStrings = LoadingTipsData.TIPS[m_selectedLanguage];
		else
			m_loadingTipsStrings = LoadingTipsData.TIPS["English"];

		// The array is passed by ref to Utils.ShuffleArray, so tips appear in whatever order that
		// call leaves rather than table order.
		Utils.ShuffleArray(ref m_loadingTipsStrings);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public void Update()
	{
		// Wall-clock delta since the previous frame, added to both m_timer and m_logoTimer so each
		// times its own state.
		float secondsSinceLastUpdate = (float)(DateTime.Now - m_lastUpdateTime).TotalSeconds;
		m_lastUpdateTime = DateTime.Now;

		m_timer += secondsSinceLastUpdate;
		m_logoTimer += secondsSinceLastUpdate;

		#region Logo state
		// Walks the logos in enum order; each case waits for its duration on m_logoTimer, and
		// SetLogoState zeroes the timer for the next step. DONE has no case, so the sequence stops
		// there.
		switch(m_logoState)
		{
			case LogoState.CYTAVIK_FADING_IN:
				if(m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.CYTAVIK_SHOWING);
				}

				break;

			case LogoState.CYTAVIK_SHOWING:
				if(m_logoTimer >= LOGO_SHOWING_DURATION)
				{
					SetLogoState(LogoState.CYTAVIK_FADING_OUT);
				}

				break;

			case LogoState.CYTAVIK_FADING_OUT:
				if(m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.SIDEKICK_FADING_IN);
				}
				break;

			case LogoState.SIDEKICK_FADING_IN:
				if(m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.SIDEKICK_SHOWING);
				}

				break;

			case LogoState.SIDEKICK_SHOWING:
				if(m_logoTimer >= LOGO_SHOWING_DURATION)
				{
					SetLogoState(LogoState.SIDEKICK_FADING_OUT);
				}

				break;

			case LogoState.SIDEKICK_FADING_OUT:
				if(m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.LOADING_IMAGE_FADING_IN);
				}

				break;

			case LogoState.LOADING_IMAGE_FADING_IN:
				if(m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.DONE);
				}

				break;
		}
		#endregion

		#region Loading State
		// Polled states check a flag or result each frame; PLATFORM_CHECK, LOADING_PROFILE and
		// WAITING_FOR_ONLINE_TIME do nothing here because callbacks registered in SetState move
		// them on.
		switch(m_state)
		{
			case State.LOGOS:
				SetState(State.LOADING_FACEBOOK);
				break;

			case State.LOADING_FACEBOOK:

				if (FacebookManager.instance.initialized)
				{
					SetState(State.PLATFORM_CHECK);
				}

				break;

			// Left only when GameSparksConfigurationSelector calls OnGameSparksConfiguration,
			// which starts GameSparksManager and moves to WAITING_FOR_GAMESPARKS.
			case State.PLATFORM_CHECK:
				break;
				
			case State.WAITING_FOR_GAMESPARKS:
				
				if(GameSparksManager.instance.ready)
				{
					// Once connected, both failure handlers are detached so they stay unsubscribed
					// from here on; the retry path subscribes them again.
					GameSparksManager.instance.OnConnectionTimedOut    -= this.OnGameSparksConnectionTimedOut;
					GameSparksManager.instance.OnAuthenticationError   -= this.OnGameSparksAuthenticationError;
					
					SetState(State.LOADING_HATCH);
				}

				break;

			// Any other HatchLoader result keeps the loader waiting here, while the progress bar
			// shows HatchLoader.Instance.loadingProgress.
			case State.LOADING_HATCH:
				if(HatchLoader.Instance.result == HatchLoader.LoadingResult.SUCCESS)
				{
					SetState(State.LOADING_HATCH_DELAY);
				}
				else if(HatchLoader.Instance.result == HatchLoader.LoadingResult.UPDATE_REQUIRED)
				{
					SetState(State.UPDATE_REQUIRED);
				}
				else if(HatchLoader.Instance.result == HatchLoader.LoadingResult.ERROR)
				{
					m_errorCode = ErrorCode.HATCH;
					SetState(State.ERROR_HATCH);
				}

				break;
				
			case State.LOADING_HATCH_DELAY:
				// The extra m_logoState check holds loading here until all logos are done, so the
				// Main scene load never starts while the logo sequence is still on screen.
				if(m_timer >= LOADING_HATCH_DELAY_DURATION && m_logoState == LogoState.DONE)
				{
					SetState(State.LOADING_MAIN);
				}
				
				break;

			case State.LOADING_MAIN:
				// isDone of the additive LoadSceneAsync started when this state was entered.
				if(m_menuLoadingStatus.isDone)
				{
					AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Loading Main scene", "duration", m_timer.ToString());
					SetState(State.LOADING_MAIN_DELAY);
				}
				
				break;
				
			case State.LOADING_MAIN_DELAY:
				if(m_timer >= LOADING_MAIN_DELAY_DURATION)
				{
					SetState(State.LOADING_CONFIG);
				}
				
				break;
				
			case State.LOADING_CONFIG:
				// Only logs here; the Load call below still goes through Config.Instance.
				if(Config.Instance == null)
				{
					Debug.LogError("Config is null");
				}
				
				// A failed load sets ErrorCode.CONFIG and goes to ERROR_GENERAL, whose popup has
				// no button, so that screen is not left from here.
				if(Config.Instance.Load("XML/GameConfig.xml"))
				{
					AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Loading GameConfig.xml", "duration", m_timer.ToString());
					SetState(State.LOADING_CONFIG_DELAY);
				}
				else
				{
					AnalyticsManager.ReportLoadingEvent("loading-step-failed", "step", "Loading GameConfig.xml", "duration", m_timer.ToString());
					m_errorCode = ErrorCode.CONFIG;
					SetState(State.ERROR_GENERAL);
				}
				
				break;
				
			case State.LOADING_CONFIG_DELAY:
				if(m_timer >= LOADING_PROFILE_DELAY_DURATION)
				{
					SetState(State.LOADING_PROFILE);
				}
				break;
				
			// OnProfileLoaded or OnProfileLoadError, subscribed in SetState, leaves this state.
			case State.LOADING_PROFILE:
				break;

			case State.LOADING_PROFILE_DELAY:
				if(m_timer >= LOADING_PROFILE_DELAY_DURATION)
				{
					SetState(State.INITIALIZING_MANAGERS);
				}
				break;
				
			case State.INITIALIZING_MANAGERS:
				// InitializationManager.Instance.progress feeds the bar meanwhile, worth up to
				// 0.65 of it.
				if(InitializationManager.Instance.done)
				{
					AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Initializing managers", "duration", m_timer.ToString());
					
					SetState(State.INITIALIZING_MANAGERS_DELAY);
				}
				
				break;
				
			case State.INITIALIZING_MANAGERS_DELAY:
				if(m_timer >= INITIALIZING_MANAGERS_DELAY_DURATION)
				{
					SetState(State.WAITING_FOR_ONLINE_TIME);
				}
				
				break;

			// OnInitWithOnlineTime, passed to OnlineTimeManager in SetState, leaves this state
			// with success or failure.
			case State.WAITING_FOR_ONLINE_TIME:
				break;

			case State.LOADING_COMPLETE_DELAY:
				// After the short completion pause the bar sits at 1.0 before DONE tears the
				// loader down.
				if(m_timer >= LOADING_COMPLETE_DELAY_DURATION)
				{
					SetState(State.DONE);
				}

				break;

			case State.DONE:
				break;
		}
		#endregion
	}

	/// <summary>
	/// OnGUI this instance.
	/// </summary>
	private void OnGUI()
	{
		// Dark backdrop drawn first every frame, so states not listed below, such as
		// LOADING_FACEBOOK, show only this and the logo layer.
		GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.height, Screen.height), m_overlayImageBlack);

		// Fits the 1440x1920 loading image to full screen height at its 3:4 ratio and centres it;
		// on a 1920x1080 screen width is 810 and x is (1920 - 810) / 2 = 555.
		float width = LOADING_IMAGE_WIDTH	* Screen.height / LOADING_IMAGE_HEIGHT;
		float x = (Screen.width - width) / 2.0f;

		switch(m_state)
		{
			case State.LOGOS:
			case State.PLATFORM_CHECK:
			case State.WAITING_FOR_GAMESPARKS:
			case State.LOADING_HATCH:
			case State.LOADING_MAIN:
			case State.LOADING_CONFIG:
			case State.LOADING_PROFILE:
			case State.LOADING_PROFILE_DELAY:
			case State.INITIALIZING_MANAGERS:
			case State.WAITING_FOR_ONLINE_TIME:
			case State.LOADING_COMPLETE_DELAY:
			case State.LOADING_HATCH_DELAY:
			case State.LOADING_MAIN_DELAY:
			case State.LOADING_CONFIG_DELAY:
			case State.INITIALIZING_MANAGERS_DELAY:
				// Every in-progress state shares the same loading screen; only the status text and
				// bar fill differ by state.
				GUI.DrawTexture(new Rect(x, 0.0f, width, Screen.height), m_loadingImage);
				DrawProgressBar();
				DrawStatusText();
				DrawLoadingTips();
				DrawVersionNumber();
				break;
				
			case State.CORRUPTED_INSTALLATION:
				// DrawErrorMessage returns true only on the frame its button is clicked; this
				// popup and the update-required one open the store URL and stay in their state.
				if(DrawErrorMessage("LOADING_POPUP_CORRUPT_INSTALL_TITLE", "LOADING_POPUP_CORRUPT_INSTALL_TEXT", "LOADING_POPUP_CORRUPT_INSTALL_BUTTON"))
				{
					Application.OpenURL(HatchLoader.Instance.mandatoryUpdateUrl);
				}
				break;

			case State.UPDATE_REQUIRED:
				if(DrawErrorMessage("LOADING_POPUP_UPDATE_REQUIRED_TITLE", "LOADING_POPUP_UPDATE_REQUIRED_TEXT", "LOADING_POPUP_UPDATE_REQUIRED_BUTTON"))
				{
					Application.OpenURL(HatchLoader.Instance.mandatoryUpdateUrl);
				}
				break;

			case State.ERROR_GENERAL:
				// Called without a button ID, so the popup draws with no button and the return
				// value is always false.
				DrawErrorMessage("LOADING_POPUP_GENERAL_ERROR_TITLE", "LOADING_POPUP_GENERAL_ERROR_TEXT");
				break;

			case State.ERROR_GAMESPARKS:
				// Retrying re-subscribes both failure handlers before Init, so a timeout or
				// authentication failure on the new attempt returns here.
				if(DrawErrorMessage("LOADING_POPUP_CONNECTION_ERROR_TITLE", "LOADING_POPUP_CONNECTION_ERROR_TEXT", "LOADING_POPUP_CONNECTION_ERROR_BUTTON"))
				{
					GameSparksManager.instance.OnConnectionTimedOut		+= this.OnGameSparksConnectionTimedOut;
					GameSparksManager.instance.OnAuthenticationError	+= this.OnGameSparksAuthenticationError;

					GameSparksManager.instance.Init(m_gsEnvironment, m_gsPhase);
					
					SetState(State.WAITING_FOR_GAMESPARKS);
				}
				break;
				
			case State.ERROR_HATCH:
				if(DrawErrorMessage("LOADING_POPUP_CONNECTION_ERROR_TITLE", "LOADING_POPUP_CONNECTION_ERROR_TEXT", "LOADING_POPUP_CONNECTION_ERROR_BUTTON"))
				{
					// Re-entering LOADING_HATCH checks reachability again and calls
					// HatchLoader.Instance.Init for a fresh attempt.
					SetState(State.LOADING_HATCH);
				}
				break;
				
			case State.ERROR_PROFILE:
				if(DrawErrorMessage("LOADING_POPUP_PROFILE_ERROR_TITLE", "LOADING_POPUP_PROFILE_ERROR_TEXT", "LOADING_POPUP_PROFILE_ERROR_BUTTON"))
				{
					// Re-entering LOADING_PROFILE runs Profile Init and Load again and
					// re-subscribes the profile events that the error handler removed.
					SetState(State.LOADING_PROFILE);
				}
				break;
				
			case State.ERROR_ONLINE_TIME:
				if(DrawErrorMessage("LOADING_POPUP_CONNECTION_ERROR_TITLE", "LOADING_POPUP_CONNECTION_ERROR_TEXT", "LOADING_POPUP_CONNECTION_ERROR_BUTTON"))
				{
					// Re-entering this state asks OnlineTimeManager again via SetState.
					SetState(State.WAITING_FOR_ONLINE_TIME);
				}
				break;
		}

		if(m_debugText)
			DrawDebugText();

		// Drawn last, so logos and their fade overlays cover the loading screen or any error popup
		// until the logo sequence reaches DONE.
		DrawLogos();
	}

	private void DrawLogos()
	{
		switch(m_logoState)
		{
			case LogoState.CYTAVIK_FADING_IN:
				DrawLogoImage(m_cytavikLogo);
				// Only the first fade-in uses the black overlay; every later fade uses white, so
				// logo changes pass through a white screen.
				DrawOverlay(m_overlayImageBlack, Easing.Apply(1.0f, 0.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));
				break;

			case LogoState.CYTAVIK_SHOWING:
				DrawLogoImage(m_cytavikLogo);
				break;

			case LogoState.CYTAVIK_FADING_OUT:
				DrawLogoImage(m_cytavikLogo);
				DrawOverlay(m_overlayImageWhite, Easing.Apply(0.0f, 1.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));
				// Passes start 0 and end 1 over FADING_DURATION to Easing.Apply, the reverse of
				// the fade-in ranges.
				break;

			case LogoState.SIDEKICK_FADING_IN:
				DrawLogoImage(m_sidekickLogo);
				DrawOverlay(m_overlayImageWhite, Easing.Apply(1.0f, 0.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));
				break;
				
			case LogoState.SIDEKICK_SHOWING:
				DrawLogoImage(m_sidekickLogo);
				break;
				
			case LogoState.SIDEKICK_FADING_OUT:
				DrawLogoImage(m_sidekickLogo);
				DrawOverlay(m_overlayImageWhite, Easing.Apply(0.0f, 1.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));
				break;
				
			case LogoState.LOADING_IMAGE_FADING_IN:
			{
				// Repeats the loading-screen drawing from OnGUI, without status text, underneath a
				// white overlay whose range is 1 to 0, so the loading screen appears out of the
				// last white fade.
				float width = LOADING_IMAGE_WIDTH	* Screen.height / LOADING_IMAGE_HEIGHT;
				float x = (Screen.width - width) / 2.0f;
				GUI.DrawTexture(new Rect(x, 0.0f, width, Screen.height), m_loadingImage);
				DrawProgressBar();
				DrawLoadingTips();
				DrawVersionNumber();
				DrawOverlay(m_overlayImageWhite, Easing.Apply(1.0f, 0.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));
				break;
			}

			case LogoState.DONE:
				break;
		}
	}

	/// <summary>
	/// DrawOverlay this instance.
	/// </summary>
	void DrawOverlay(Texture2D overlay, float alpha)
	{
		// Alpha is clamped to 0..1 in case the easing value overshoots, and GUI.color is reset to
		// white afterwards so later draws in this OnGUI are not tinted.
		GUI.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(alpha));
		GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), overlay);
		GUI.color = Color.white;
	}
	#endregion

	#region Drawing
	/// <summary>
	/// DrawLogoImage this instance.
	/// </summary>
	void DrawLogoImage(Texture2D logo)
	{
		// White backdrop behind each logo, matching the white fade overlays.
		GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.height, Screen.height), m_overlayImageWhite);

		// Scales the logo by the same Screen.height / 1920 factor as the rest of the layout and
		// centres it; a 600x300 logo on a 1080-pixel-high screen becomes 337.5x168.75.
		float width = logo.width	* Screen.height / LOADING_IMAGE_HEIGHT;
		float height = logo.height	* Screen.height / LOADING_IMAGE_HEIGHT;
		GUI.DrawTexture(new Rect((Screen.width - width) / 2.0f, (Screen.height - height) / 2.0f, width, height), logo);
	}

	void DrawSpinner()
	{
	}

	void DrawProgressBar()
	{
		float width			= LOADING_IMAGE_WIDTH * Screen.height / LOADING_IMAGE_HEIGHT;
		float x				= (Screen.width - width) / 2.0f;

		// Equal to scaleFactorY, because width was itself derived from Screen.height; positions
		// are offset from the image's left edge x, not from the screen edge.
		float scaleFactor	= width / LOADING_IMAGE_WIDTH;
		float scaleFactorY	= Screen.height / LOADING_IMAGE_HEIGHT;;

		GUI.DrawTexture(new Rect(x + PROGRESS_BAR_BACKGROUND_POS.x * scaleFactor,
								 PROGRESS_BAR_BACKGROUND_POS.y * scaleFactorY,
								 m_progressBarBackgroundImage.width	* scaleFactorY,
								 m_progressBarBackgroundImage.height * scaleFactorY),
								 m_progressBarBackgroundImage);

		float progress = CalculateProgress();

		// Both the rectangle width and the texture coordinates use the clamped progress, so the
		// foreground is cropped from its right side rather than squashed.
		GUI.DrawTextureWithTexCoords(new Rect(x + PROGRESS_BAR_FOREGROUND_POS.x * scaleFactor,
											  PROGRESS_BAR_FOREGROUND_POS.y * scaleFactorY,
											  m_progressBarForegroundImage.width * scaleFactorY * Mathf.Clamp01(progress),
											  m_progressBarForegroundImage.height * scaleFactorY),
											  m_progressBarForegroundImage,
											  new Rect(0, 0, Mathf.Clamp01(progress), 1));
	}

	private float CalculateProgress()
	{
		// Progress is derived from the State enum's integer order: every step whose value is below
		// the current state counts as fully done, so reordering State changes the bar.
		int currentState = ((int)m_state);
		float progress = 0.0f;

		// The completion states short-circuit to a full bar, since the summed shares top out at
		// 0.95.
		if(m_state == State.LOADING_COMPLETE_DELAY ||
		   m_state == State.DONE)
		{
			return 1.0f;
		}

		// Worked example: in LOADING_MAIN with the scene half loaded, hatch adds 0.05 and main
		// adds 0.5 * 0.2 = 0.1, giving 0.15.
		if(currentState > (int)State.LOADING_HATCH)
		{
			progress += LOADING_HATCH_NO_ASSET_BUNDLES_PERCENTAGE;
		}
		else if(currentState == (int)State.LOADING_HATCH)
		{
			progress += HatchLoader.Instance.loadingProgress * LOADING_HATCH_NO_ASSET_BUNDLES_PERCENTAGE;
		}
		
		if(currentState > (int)State.LOADING_MAIN)
		{
			progress += LOADING_MAIN_NO_ASSET_BUNDLES_PERCENTAGE;
		}
		else if(currentState == (int)State.LOADING_MAIN)
		{
			progress += m_menuLoadingStatus.progress * LOADING_MAIN_NO_ASSET_BUNDLES_PERCENTAGE;
		}
		
		if(currentState > (int)State.INITIALIZING_MANAGERS)
		{
			progress += LOADING_MANAGERS_NO_ASSET_BUNDLES_PERCENTAGE;
		}
		else if(currentState == (int)State.INITIALIZING_MANAGERS)
		{
			progress += InitializationManager.Instance.progress * LOADING_MANAGERS_NO_ASSET_BUNDLES_PERCENTAGE;
		}
		
		if(currentState > (int)State.WAITING_FOR_ONLINE_TIME)
		{
			progress += WAITING_ONLINE_NO_ASSET_BUNDLES_TIME_PERCENTAGE;
		}
		else if(currentState == (int)State.WAITING_FOR_ONLINE_TIME)
		{
			// This step has no real progress source, so it fills over
			// LOADING_ONLINE_TIME_DURATION; after 1 second the total is 0.05 + 0.2 + 0.65 + 0.5 *
			// 0.05 = 0.925.
			progress += Mathf.Clamp01(m_timer / LOADING_ONLINE_TIME_DURATION) * WAITING_ONLINE_NO_ASSET_BUNDLES_TIME_PERCENTAGE;
		}

		return progress;
	}

	/// <summary>
	/// Called by OnlineTimeManager when OnlineTimeManager is ready,
	/// successfully synched with the serverTime or failed.
	/// </summary>
	private void OnInitWithOnlineTime(DateTime time, bool success)
	{
		// OnlineTimeManager reports both outcomes through this one callback; success moves to the
		// completion pause and failure shows the retryable online-time popup.
		if(success)
		{
			AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Getting online time", "duration", m_timer.ToString());
			
			SetState(State.LOADING_COMPLETE_DELAY);
		}
		else
		{
			AnalyticsManager.ReportLoadingEvent("loading-step-failed", "step", "Getting online time", "duration", m_timer.ToString());
			
			m_errorCode = ErrorCode.ONLINE_TIME;
			SetState(State.ERROR_ONLINE_TIME);
		}
	}

	void DrawStatusText()
	{
		// Same Screen.height / 1920 factor used by all text drawing here.
		float scaleFactor = Screen.height / LOADING_IMAGE_HEIGHT;
		string text = string.Empty;

		switch(m_state)
		{
			case State.LOGOS:
			case State.PLATFORM_CHECK:
			case State.WAITING_FOR_GAMESPARKS:
				text = GetString("LOADING_PROGRESS_CONNECTING");
				break;

			case State.LOADING_HATCH:
				// In LOADING_HATCH the text is HatchLoader's own loadingDescription, looked up as
				// a string ID.
				if(HatchLoader.Instance != null)
					text = GetString(HatchLoader.Instance.loadingDescription);
				else
					return;
				break;

			case State.LOADING_HATCH_DELAY:
			case State.LOADING_MAIN:
			case State.LOADING_MAIN_DELAY:
			case State.INITIALIZING_MANAGERS:
			case State.INITIALIZING_MANAGERS_DELAY:
			case State.LOADING_CONFIG:
			case State.LOADING_CONFIG_DELAY:
			case State.LOADING_PROFILE:
			case State.LOADING_PROFILE_DELAY:
			case State.WAITING_FOR_ONLINE_TIME:
				text = GetString("LOADING_PROGRESS_LOADING");
				break;

			// Error, update, corrupted-install and DONE states draw no status line.
			default:
				return;
		}

		GUIStyle style;
		
		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_statusTextFont;
		style.fontSize		= Mathf.RoundToInt(STATUS_TEXT_FONT_SIZE * scaleFactor);
		style.normal.textColor	= STATUS_TEXT_SHADOW_COLOR;
		style.alignment		= TextAnchor.UpperCenter;

		// Label width is estimated as character count times font size; with 10 characters that is
		// 400 design units, and at scale 0.5625 the label is 225 pixels wide, starting 112.5
		// pixels left of centre. The shadow copy sits 3 units right and down.
		GUI.Label(new Rect(Screen.width / 2 - ((STATUS_TEXT_SHADOW_OFFSET.x + (text.Length * STATUS_TEXT_FONT_SIZE / 2.0f)) * scaleFactor),
					(STATUS_TEXT_SHADOW_OFFSET.y + STATUS_TEXT_POS_Y) * scaleFactor,
						text.Length * STATUS_TEXT_FONT_SIZE * scaleFactor,
						Screen.height),
						text,
						style);

		style 				= new GUIStyle(GUI.skin.label);
		style.font			= m_statusTextFont;
		style.fontSize		= Mathf.RoundToInt(STATUS_TEXT_FONT_SIZE * scaleFactor);
		style.normal.textColor	= STATUS_TEXT_COLOR;
		style.alignment		= TextAnchor.UpperCenter;
		GUI.Label(new Rect(Screen.width / 2 - (text.Length * STATUS_TEXT_FONT_SIZE / 2.0f) * scaleFactor, 
							STATUS_TEXT_POS_Y * scaleFactor,
							text.Length * STATUS_TEXT_FONT_SIZE * scaleFactor,
							Screen.height),
							text,
							style);
	}

	void DrawDebugText()
	{
		float scaleFactor = Screen.height / LOADING_IMAGE_HEIGHT;

		// Each HatchWrapper value is read only when both HatchLoader.Instance and
		// HatchAssetBundlesManager.Instance exist; otherwise an empty string or 0 is shown.
		string text = string.Format("Loading State: {0}\nHatch state: {1}\nHatch error: {2}\nDownloading: {3} ({4}%)\nAsset bundle error:\n{5}", 
										m_state.ToString(),
										HatchLoader.Instance != null ? HatchLoader.Instance.state.ToString() : string.Empty,
										HatchLoader.Instance != null ? HatchLoader.Instance.errorCode.ToString() : string.Empty,
										HatchLoader.Instance != null && HatchWrapper.HatchAssetBundlesManager.Instance != null ? ((HatchWrapper.HatchAssetBundlesManager.AssetBundleType)HatchWrapper.HatchAssetBundlesManager.Instance.currentDownloadIndex).ToString() : string.Empty,
										HatchLoader.Instance != null && HatchWrapper.HatchAssetBundlesManager.Instance != null ? Mathf.RoundToInt(100.0f * HatchWrapper.HatchAssetBundlesManager.Instance.currentDownloadProgress) : 0,
										HatchLoader.Instance != null && HatchWrapper.HatchAssetBundlesManager.Instance != null ? HatchWrapper.HatchAssetBundlesManager.Instance.currentError.Replace(".unity3d'", ".unity3d'\n") : string.Empty);

		GUIStyle style;
		
		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_statusTextFont;
		style.fontSize		= Mathf.RoundToInt(28 * scaleFactor);
		style.normal.textColor	= Color.black;
		style.alignment		= TextAnchor.UpperCenter;

		// Uses the same shadow-then-text layout as DrawStatusText, but fixed at design row 450
		// with font size 28.
		GUI.Label(new Rect(Screen.width / 2 - ((STATUS_TEXT_SHADOW_OFFSET.x + (text.Length * STATUS_TEXT_FONT_SIZE / 2.0f)) * scaleFactor),
					(STATUS_TEXT_SHADOW_OFFSET.y + 450.0f) * scaleFactor,
						text.Length * STATUS_TEXT_FONT_SIZE * scaleFactor,
						Screen.height),
						text,
						style);

		style 				= new GUIStyle(GUI.skin.label);
		style.font			= m_statusTextFont;
		style.fontSize		= Mathf.RoundToInt(28 * scaleFactor);
		style.normal.textColor	= STATUS_TEXT_COLOR;
		style.alignment		= TextAnchor.UpperCenter;
		GUI.Label(new Rect(Screen.width / 2 - (text.Length * STATUS_TEXT_FONT_SIZE / 2.0f) * scaleFactor, 
							450.0f * scaleFactor,
							text.Length * STATUS_TEXT_FONT_SIZE * scaleFactor,
							Screen.height),
							text,
							style);
	}

	void DrawLegalText()
	{
		float scaleFactor	= Screen.height / LOADING_IMAGE_HEIGHT;
		
		GUIStyle style;
		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_legalTextFont;
		style.fontSize		= Mathf.RoundToInt(LEGAL_TEXT_FONT_SIZE * scaleFactor);
		style.normal.textColor	= LEGAL_TEXT_COLOR;
		style.alignment		= TextAnchor.MiddleCenter;
		// A full-width MiddleCenter label at design row LEGAL_TEXT_POS_Y showing the localized
		// LOADING_LEGAL_TEXT.
		GUI.Label(new Rect(0, LEGAL_TEXT_POS_Y * scaleFactor, Screen.width, Screen.height), GetString("LOADING_LEGAL_TEXT"), style);
	}

	void DrawVersionNumber()
	{
		float scaleFactor	= Screen.height / LOADING_IMAGE_HEIGHT;
		
		GUIStyle style;
		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_versionNumberFont;
		style.fontSize		= Mathf.RoundToInt(VERSION_NUMBER_FONT_SIZE * scaleFactor);
		style.normal.textColor	= VERSION_NUMBER_COLOR;
		// MiddleRight alignment inside a screen-sized rect shifted by VERSION_NUMBER_POS puts
		// Game.VERSION near the right edge, above the vertical middle.
		style.alignment		= TextAnchor.MiddleRight;

		GUI.Label(new Rect(VERSION_NUMBER_POS.x * scaleFactor, VERSION_NUMBER_POS.y * scaleFactor, Screen.width, Screen.height), Game.VERSION, style);
	}

	void DrawLoadingTips()
	{
		// Rotation is checked on each draw call, so a tip advances only while the loading screen
		// is being painted; the index wraps back to 0 after the last tip.
		if(Time.realtimeSinceStartup - m_loadingTipsTime >= LOADING_TIPS_DURATION)
		{
			m_loadingTipsIndex = (m_loadingTipsIndex + 1) % m_loadingTipsStrings.Length;
			m_loadingTipsTime = Time.realtimeSinceStartup;
		}

		float scaleFactor = Screen.height / LOADING_IMAGE_HEIGHT;

		GUIStyle style;

		style			= new GUIStyle(GUI.skin.label);
		style.font		= m_loadingTipsFont;
		style.fontSize	= Mathf.RoundToInt(LOADING_TIPS_TEXT_FONT_SIZE * scaleFactor);
		style.normal.textColor	= LOADING_TIPS_SHADOW_COLOR;
		style.alignment	= TextAnchor.MiddleCenter;

		string tip = m_loadingTipsStrings[m_loadingTipsIndex];

		// Black shadow copy offset by 2 design units right and down, drawn before the white text
		// so the text sits on top.
		GUI.Label(new Rect(LOADING_TIPS_SHADOW_OFFSET.x * scaleFactor,
								(LOADING_TIPS_POS_Y + LOADING_TIPS_SHADOW_OFFSET.y) * scaleFactor,
								Screen.width,
								Screen.height),
								tip,
								style);

		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_loadingTipsFont;
		style.fontSize		= Mathf.RoundToInt(LOADING_TIPS_TEXT_FONT_SIZE * scaleFactor);
		style.normal.textColor	= LOADING_TIPS_TEXT_COLOR;
		style.alignment		= TextAnchor.MiddleCenter;

		GUI.Label(new Rect(0, LOADING_TIPS_POS_Y * scaleFactor, Screen.width, Screen.height), tip, style);
	}

	bool DrawErrorMessage(string titleID, string textID, string buttonTextID = null)
	{
		// The panel is 800x650 design units centred on screen; at a 1920-pixel height the scale is
		// 1 and y is (1920 - 650) / 2 = 635.
		float scaleFactor = Screen.height / LOADING_IMAGE_HEIGHT;

		float x				= (Screen.width - ERROR_MESSAGE_BACKGROUND_WIDTH * scaleFactor) / 2.0f + ERROR_MESSAGE_X0 * scaleFactor;
		float y				= (Screen.height - ERROR_MESSAGE_BACKGROUND_HEIGHT * scaleFactor) / 2.0f + ERROR_MESSAGE_Y0 * scaleFactor;

		GUI.DrawTexture(new Rect(x, y, ERROR_MESSAGE_BACKGROUND_WIDTH * scaleFactor, ERROR_MESSAGE_BACKGROUND_HEIGHT * scaleFactor), m_errorMessageBackground);
		GUI.DrawTexture(new Rect(x, y, ERROR_MESSAGE_BACKGROUND_WIDTH * scaleFactor, ERROR_MESSAGE_BACKGROUND_HEIGHT * scaleFactor), m_errorMessageBackground);

		GUIStyle style;

		// Title
		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_errorMessageTitleFont;
		style.fontSize		= Mathf.RoundToInt(ERROR_MESSAGE_TITLE_FONT_SIZE * scaleFactor);
		style.normal.textColor	= ERROR_MESSAGE_TITLE_SHADOW_COLOR;
		style.alignment		= TextAnchor.UpperCenter;
		// The title labels span the whole screen width with UpperCenter alignment, so the text
		// centres horizontally; the black shadow copy is moved 5 design units right and down.
		GUI.Label(new Rect(ERROR_MESSAGE_X0 + ERROR_MESSAGE_TITLE_SHADOW_OFFSET * scaleFactor, y + (ERROR_MESSAGE_TITLE_OFFSET_Y + ERROR_MESSAGE_TITLE_SHADOW_OFFSET) * scaleFactor, Screen.width, Screen.height), GetString(titleID), style);
		
		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_errorMessageTitleFont;
		style.fontSize		= Mathf.RoundToInt(ERROR_MESSAGE_TITLE_FONT_SIZE * scaleFactor);
		style.normal.textColor	= ERROR_MESSAGE_TITLE_COLOR;
		style.alignment		= TextAnchor.UpperCenter;
		GUI.Label(new Rect(ERROR_MESSAGE_X0 + ERROR_MESSAGE_X0 * scaleFactor, y + ERROR_MESSAGE_TITLE_OFFSET_Y * scaleFactor, Screen.width, Screen.height), GetString(titleID), style);

		// Body
		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_errorMessageBodyFont;
		style.fontSize		= Mathf.RoundToInt(ERROR_MESSAGE_TEXT_FONT_SIZE * scaleFactor);
		style.normal.textColor	= ERROR_MESSAGE_TEXT_COLOR;
		style.alignment		= TextAnchor.UpperCenter;
		GUI.Label(new Rect(ERROR_MESSAGE_X0 + ERROR_MESSAGE_X0 * scaleFactor, y + ERROR_MESSAGE_TEXT_OFFSET_Y * scaleFactor, Screen.width, Screen.height), GetString(textID), style);

		// Builds a six-digit code from two-digit parts. A HATCH error (2) with hatch code 3 and
		// param 7 shows "ERROR 020307"; a GAMESPARKS error (6) with service code 4 shows "ERROR
		// 060400"; CONFIG (5) shows "ERROR 050000".
		string errorCodeText = string.Empty;

		if(m_errorCode == ErrorCode.HATCH && HatchLoader.Instance != null)
		{
			errorCodeText = string.Format("ERROR {0:00}{1:00}{2:00}", (int)m_errorCode, (int)HatchLoader.Instance.errorCode, HatchLoader.Instance.errorParam);
		}
		else if(m_errorCode == ErrorCode.GAMESPARKS && GameSparksManager.instance != null)
		{
			errorCodeText = string.Format("ERROR {0:00}{1:00}00", (int)m_errorCode, (int)GameSparksManager.instance.errorCode);
		}
		else
		{
			errorCodeText = string.Format("ERROR {0:00}0000", (int)m_errorCode);
		}

		style				= new GUIStyle(GUI.skin.label);
		style.font			= m_errorMessageBodyFont;
		style.fontSize		= Mathf.RoundToInt(ERROR_MESSAGE_ERROR_CODE_TEXT_FONT_SIZE * scaleFactor);
		style.normal.textColor	= ERROR_MESSAGE_ERROR_CODE_TEXT_COLOR;
		style.alignment		= TextAnchor.UpperCenter;
		GUI.Label(new Rect(ERROR_MESSAGE_X0 + ERROR_MESSAGE_X0 * scaleFactor, y + ERROR_MESSAGE_ERROR_CODE_TEXT_OFFSET_Y * scaleFactor, Screen.width, Screen.height), errorCodeText, style);

		// With no button ID, the method draws no button and returns false, so callers can never
		// leave that popup through this call.
		if(!string.IsNullOrEmpty(buttonTextID))
		{
			GUIStyle buttonStyle;
			
			buttonStyle						= new GUIStyle(GUI.skin.button);
			buttonStyle.font				= m_errorMessageBodyFont;
			buttonStyle.fontSize			= Mathf.RoundToInt(ERROR_MESSAGE_TITLE_FONT_SIZE * scaleFactor);
			buttonStyle.normal.background	= m_errorMessageButton;
			buttonStyle.active.background	= m_errorMessageButtonPressed;
			buttonStyle.hover.background	= m_errorMessageButton;
			buttonStyle.alignment			= TextAnchor.MiddleCenter;

			// GUI.Button is true only on the frame the click is released, so each caller's retry
			// runs once per click.
			return GUI.Button(new Rect((Screen.width - ERROR_MESSAGE_BUTTON_WIDTH * scaleFactor) / 2.0f,
										y + ERROR_MESSAGE_BUTTON_OFFSET_Y * scaleFactor,
										ERROR_MESSAGE_BUTTON_WIDTH * scaleFactor,
										ERROR_MESSAGE_BUTTON_HEIGHT * scaleFactor),
										GetString(buttonTextID),
										buttonStyle);
		}

		return false;
	}
	#endregion

	#region State Machines
	/// <summary>
	/// SetLogoState the specified state.
	/// </summary>
	void SetLogoState(LogoState state)
	{
		// Every logo transition zeroes m_logoTimer, which all durations in Update and all fades in
		// DrawLogos are measured from.
		m_logoStateStartTimestamp = DateTime.Now;
		m_logoState = state;
		m_logoTimer = 0.0f;

		switch(m_logoState)
		{
			case LogoState.CYTAVIK_FADING_IN:
				break;

			case LogoState.CYTAVIK_SHOWING:
				break;

			case LogoState.CYTAVIK_FADING_OUT:
				break;

			case LogoState.SIDEKICK_FADING_IN:
				break;

			case LogoState.SIDEKICK_SHOWING:
				break;

			case LogoState.SIDEKICK_FADING_OUT:
				break;

			case LogoState.LOADING_IMAGE_FADING_IN:
				break;

			case LogoState.DONE:
				// Restarts the tip clock when the logos clear, so the first tip visible on the
				// plain loading screen stays up for the full interval.
				m_loadingTipsTime = Time.realtimeSinceStartup;
				break;
		}
	}

	/// <summary>
	/// Called by Profile when Profile is loaded successfully.
	/// </summary>
	private void OnProfileLoaded()
	{
		// The state check ignores events that arrive outside LOADING_PROFILE; both handlers are
		// detached before moving on, and the retry path re-attaches them.
		if(m_state == State.LOADING_PROFILE)
		{
			EventManager.OnProfileLoaded		-= OnProfileLoaded;
			EventManager.OnProfileLoadError		-= OnProfileLoadError;

			AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Loading profile", "duration", m_timer.ToString());

			SetState(State.LOADING_PROFILE_DELAY);
		}
	}

	/// <summary>
	/// Called by Profile when Profile failed to load.
	/// </summary>
	private void OnProfileLoadError()
	{
		if(m_state == State.LOADING_PROFILE)
		{
			EventManager.OnProfileLoaded		-= OnProfileLoaded;
			EventManager.OnProfileLoadError		-= OnProfileLoadError;

			AnalyticsManager.ReportLoadingEvent("loading-step-failed", "step", "Loading profile", "duration", m_timer.ToString());

			m_errorCode = ErrorCode.PROFILE;
			SetState(State.ERROR_PROFILE);
		}
	}

	/// <summary>
	/// Called by GameSparks when connection times out (all attempts have failed).
	/// </summary>
	private void OnGameSparksConnectionTimedOut()
	{
		// Both handlers are removed together, so only the first failure report of a connection
		// attempt is handled; the state check ignores reports arriving after the loader has moved
		// on.
		GameSparksManager.instance.OnAuthenticationError -=this.OnGameSparksAuthenticationError;
		GameSparksManager.instance.OnConnectionTimedOut -= this.OnGameSparksConnectionTimedOut;
		
		if(m_state == State.WAITING_FOR_GAMESPARKS)
		{
			m_errorCode = ErrorCode.GAMESPARKS;
			SetState(State.ERROR_GAMESPARKS);
		}
	}
	
	/// <summary>
	/// This callback is called when there is an authentication error.
	/// </summary>
	private void OnGameSparksAuthenticationError()
	{
		GameSparksManager.instance.OnAuthenticationError -= this.OnGameSparksAuthenticationError;
		GameSparksManager.instance.OnConnectionTimedOut -=this.OnGameSparksConnectionTimedOut;
		
		if(m_state == State.WAITING_FOR_GAMESPARKS)
		{
			m_errorCode = ErrorCode.GAMESPARKS;
			SetState(State.ERROR_GAMESPARKS);
		}
	}

	private void OnGameSparksConfiguration(GameSparksManager.GSPhase phase, GameSparksManager.GSEnvironment env)
	{
		// Stored even when the state no longer matches, so a later retry still has a configuration
		// to use.
		m_gsPhase		= phase;
		m_gsEnvironment	= env;

		// Handlers are attached before Init so a failure raised during Init itself is still
		// caught.
		if(m_state == State.PLATFORM_CHECK)
		{
			GameSparksManager.instance.OnConnectionTimedOut    += this.OnGameSparksConnectionTimedOut;
			GameSparksManager.instance.OnAuthenticationError   += this.OnGameSparksAuthenticationError;
			
			GameSparksManager.instance.Init(m_gsEnvironment, m_gsPhase);
			
			SetState(State.WAITING_FOR_GAMESPARKS);
		}
	}

	string GetString(string id)
	{
		// A null or empty ID, as passed by popups without a button, or an empty language gives an
		// empty label instead of a lookup.
		if(string.IsNullOrEmpty(id) || string.IsNullOrEmpty(m_selectedLanguage))
			return string.Empty;

		// Unknown languages fall back to the English table; an ID missing from the chosen table
		// yields an empty string rather than an English fallback.
		Dictionary<string, string> language = LoadingStringsData.LANGUAGES.ContainsKey(m_selectedLanguage) ? 
			LoadingStringsData.LANGUAGES[m_selectedLanguage] :
			LoadingStringsData.LANGUAGES["English"];

		if(language != null)
		{
			if(language.ContainsKey(id))
				return language[id];
		}
		
		return string.Empty;
	}

	void SetState(State state)
	{
		m_stateStartTimestamp	= DateTime.Now;
		// Every transition zeroes m_timer, so each delay and each analytics duration measures time
		// spent in that state only.
		m_stateBeforeError		= m_state;
		m_state					= state;
		m_timer					= 0.0f;

		// Entry work for the new state runs here; some cases call SetState again, and since that
		// nested call runs last, its state is the one left standing.
		switch(m_state)
		{
			case State.LOGOS:
				break;

			case State.PLATFORM_CHECK:
				// Asynchronous: nothing else happens in PLATFORM_CHECK until
				// OnGameSparksConfiguration is called back.
				GameSparksConfigurationSelector.instance.GetConfiguration(this.OnGameSparksConfiguration);
				break;
				
			case State.LOADING_HATCH:

				// With no network the loader goes straight to ERROR_HATCH with
				// ErrorCode.NO_NETWORK, shown as "ERROR 010000", and HatchLoader is not started.
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					m_errorCode = ErrorCode.NO_NETWORK;
					SetState(State.ERROR_HATCH);
				}
				else
				{
					HatchLoader.Instance.Init();
				}


				break;
				
			case State.LOADING_HATCH_DELAY:
				break;

			case State.LOADING_MAIN:

				// Only a data path ending in ".obb" lets the Main scene load; anything else shows
				// the corrupted-installation popup, whose button opens HatchLoader's update URL.
				if(!Application.dataPath.EndsWith(".obb"))
				{
					SetState(State.CORRUPTED_INSTALLATION);
				}
				else
				{
					// Additive, so the loader's own scene and this object stay alive while Main
					// loads alongside.
					m_menuLoadingStatus = SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);
				}

				break;
				
			case State.LOADING_MAIN_DELAY:
				// Runs only after the Main scene has finished loading, followed by a garbage
				// collection pass.
				Game.CreateUI();

				GC.Collect();
				break;
				
			case State.LOADING_CONFIG:
				break;
				
			case State.LOADING_CONFIG_DELAY:
				break;
				
			case State.LOADING_PROFILE:
				Profile.Instance.Init();

				// Events are attached after Init and before Load, so a result raised while Load
				// runs still reaches the handlers.
				EventManager.OnProfileLoaded		+= OnProfileLoaded;
				EventManager.OnProfileLoadError		+= OnProfileLoadError;
				Profile.Instance.Load();

				break;
				
			case State.LOADING_PROFILE_DELAY:
				break;
				
			case State.INITIALIZING_MANAGERS:
				InitializationManager.Instance.Init();
				break;
				
			case State.INITIALIZING_MANAGERS_DELAY:
				GC.Collect();
				break;

			case State.WAITING_FOR_ONLINE_TIME:
				// OnInitWithOnlineTime is passed as the completion callback and decides between
				// LOADING_COMPLETE_DELAY and ERROR_ONLINE_TIME.
				OnlineTimeManager.Instance.SetToOnline(OnInitWithOnlineTime);
				break;

			case State.ERROR_GAMESPARKS:
			case State.ERROR_HATCH:
			case State.ERROR_PROFILE:
			case State.ERROR_ONLINE_TIME:
			case State.ERROR_GENERAL:

				// Same digit layout as the code DrawErrorMessage shows, without the "ERROR "
				// prefix; both places must change together to keep analytics and screen in
				// agreement.
				string errorCode = string.Empty;

				if(m_errorCode == ErrorCode.HATCH && HatchLoader.Instance != null)
				{
					errorCode = string.Format("{0:00}{1:00}{2:00}", (int)m_errorCode, (int)HatchLoader.Instance.errorCode, HatchLoader.Instance.errorParam);
				}
				else if(m_errorCode == ErrorCode.GAMESPARKS && GameSparksManager.instance != null)
				{
					errorCode = string.Format("{0:00}{1:00}00", (int)m_errorCode, (int)GameSparksManager.instance.errorCode);
				}
				else
				{
					errorCode = string.Format("{0:00}0000", (int)m_errorCode);
				}

				AnalyticsManager.ReportLoadingEvent("loading-error-message-shown", "type", state.ToString(), "errorCode", errorCode);
				break;
				
			case State.UPDATE_REQUIRED:
				break;

			case State.DONE:
				// The loading time covers everything since Awake, logos and any time spent on
				// error popups included.
				if(AnalyticsManager.Instance != null)
				{
					AnalyticsManager.Instance.Report("game-loaded", "loadingTime", (DateTime.Now - m_loadingStartTime).TotalSeconds.ToString());
				}

				// Counts one session per completed load, before the UI hands over to the splash
				// screen.
				Profile.Instance.meta.sessions++;

				Game.CreateFabric();

				MenuManager.Instance.SetScreen("SplashScreen");

				// Undoes the Awake setting now that loading no longer needs to continue in the
				// background.
				Application.runInBackground = false;

				// Destroying the loader stops its Update and OnGUI.
				Destroy(gameObject);
				break;
		}
	}
	#endregion

	#region Into
	/// <summary>
	/// Update advances these strictly in this order, one step per elapsed duration, and stops at
	/// DONE.
	/// </summary>
	enum LogoState
	{
		CYTAVIK_FADING_IN,
		CYTAVIK_SHOWING,
		CYTAVIK_FADING_OUT,
		SIDEKICK_FADING_IN,
		SIDEKICK_SHOWING,
		SIDEKICK_FADING_OUT,
		LOADING_IMAGE_FADING_IN,

		DONE
	}

	/// <summary>
	/// Order matters: CalculateProgress compares integer values of these members, so every loading
	/// step must sit before LOADING_COMPLETE_DELAY and in the order the bar fills.
	/// </summary>
	enum State
	{
		LOGOS,
		LOADING_FACEBOOK,
		PLATFORM_CHECK,
		WAITING_FOR_GAMESPARKS,
		LOADING_HATCH,
		LOADING_HATCH_DELAY,
		LOADING_MAIN,
		LOADING_MAIN_DELAY,
		LOADING_CONFIG,
		LOADING_CONFIG_DELAY,
		LOADING_PROFILE,	// 10
		LOADING_PROFILE_DELAY,
		INITIALIZING_MANAGERS,
		INITIALIZING_MANAGERS_DELAY,
		WAITING_FOR_ONLINE_TIME,
		LOADING_COMPLETE_DELAY,
		ERROR_GAMESPARKS,
		ERROR_HATCH,
		ERROR_PROFILE,
		ERROR_ONLINE_TIME,
		ERROR_GENERAL,
		UPDATE_REQUIRED,
		CORRUPTED_INSTALLATION,

		DONE
	}

	/// <summary>
	/// Each value is printed as two digits in the error code, so UNKNOWN's 99 still fits the
	/// six-digit layout.
	/// </summary>
	enum ErrorCode
	{
		NONE,
		NO_NETWORK,
		HATCH,
		PROFILE,
		ONLINE_TIME,
		CONFIG,
		GAMESPARKS,

		UNKNOWN = 99
	}
	#endregion
}

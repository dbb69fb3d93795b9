/*
 * Runs the game's first screen. It plays two logos with fades, then shows a scaled loading image
 * with a progress bar, status text, rotating tips and a version label. Meanwhile it loads the Main
 * scene additively, polls the game config, loads the profile and waits for InitializationManager.
 * Update drives two state machines, the logo sequence and then the loading stages, and the loading
 * stages begin only once the logo sequence reaches DONE. SetState and SetLogoState reset their
 * timers and run each stage's entry work, while OnGUI reads the same states to choose what to
 * draw. On reaching DONE the loader hands over to the menu and destroys its own GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoaderOffline : MonoBehaviour
{
	// State definitions
	private enum LogoState
	{
		/// <summary>
		/// Played in declaration order, each step lasting FADING_DURATION or LOGO_SHOWING_DURATION,
		/// so the sequence takes 0.5 + 1.5 + 0.5 + 0.5 + 1.5 + 0.5 + 0.5 = 5.5 seconds before DONE.
		/// </summary>
		CYTAVIK_FADING_IN,
		CYTAVIK_SHOWING,
		CYTAVIK_FADING_OUT,
		SIDEKICK_FADING_IN,
		SIDEKICK_SHOWING,
		SIDEKICK_FADING_OUT,
		LOADING_IMAGE_FADING_IN,
		DONE,
	};

	// State definitions
	private enum State
	{
		/// <summary>
		/// CalculateProgress compares these members by their integer order, so inserting or moving
		/// a state changes which stages count as past LOADING_MAIN or INITIALIZING_MANAGERS.
		/// </summary>
		LOGOS,
		LOADING_MAIN,
		LOADING_MAIN_DELAY,
		LOADING_CONFIG,
		LOADING_CONFIG_DELAY,
		LOADING_PROFILE,
		LOADING_PROFILE_DELAY,
		INITIALIZING_MANAGERS,
		INITIALIZING_MANAGERS_DELAY,
		WAITING_FOR_ONLINE_TIME,
		LOADING_COMPLETE_DELAY,
		DONE,
	};

	// Timing
	private const float LOGO_SHOWING_DURATION = 1.5f; // Time the logos are static on screen
	private const float LOADING_MAIN_DELAY_DURATION = 0.1f; // Time to wait for the main scene garbage to be collected
	private const float INITIALIZING_MANAGERS_DELAY_DURATION = 0.1f; // Time to wait for the managers garbage to be collected
	private const float LOADING_PROFILE_DELAY_DURATION = 0.1f; // Time to wait for the profile garbage to be collected
	private const float LOADING_CONFIG_DELAY_DURATION = 0.1f; // Time to wait for the config garbage to be collected
	private const float FADING_DURATION = 0.5f; // Time the overlay fading take
	private const float LOADING_COMPLETE_DELAY_DURATION = 0.35f;

	// UI state
	private State m_state;
	/// <summary>
	/// Seconds since the last SetState; the delay states compare it against their durations.
	/// </summary>
	private float m_timer;
	private LogoState m_logoState;
	/// <summary>
	/// Seconds since the last SetLogoState; it drives both the logo transitions in Update and the
	/// fade alphas in DrawLogos.
	/// </summary>
	private float m_logoTimer;
	private string m_selectedLanguage;
	private DateTime m_lastUpdateTime;
	private string[] m_loadingTipsStrings;
	private float m_loadingTipsTime;
	private int m_loadingTipsIndex;
	/// <summary>
	/// Assigned on entry to LOADING_MAIN and only read in that state, so it is never read while
	/// still unassigned during LOGOS.
	/// </summary>
	private AsyncOperation m_menuLoadingStatus;

	// Common images
	[Header("Logos")]
	public Texture2D m_cytavikLogo;
	public Texture2D m_sidekickLogo;
	public Font m_legalTextFont;

	// Overlay images
	[Header("Overlays")]
	public Texture2D m_overlayImageWhite;
	public Texture2D m_overlayImageBlack;

	// Main loaging screen image
	public Texture2D m_loadingImage;

	// progress bar elements
	[Header("Progress Bar")]
	public Texture2D m_progressBarBackgroundImage;
	public Texture2D m_progressBarForegroundImage;

	// Version number
	[Header("Version number")]
	public Font m_versionNumberFont;

	private DateTime m_loadingStartTime;
	private DateTime m_stateStartTimestamp;
	private DateTime m_logoStateStartTimestamp;
	
	// Loading tips
	[Header("Loading Tips")]
	public Font m_loadingTipsFont;
	
	#region UI Settings

	// General
	private readonly Color32 LEGAL_TEXT_COLOR = new Color32(96, 96, 96, 255);
	private const float LEGAL_TEXT_FONT_SIZE = 26.0f;
	private const float LEGAL_TEXT_POS_Y = 850.0f;

	// Progress bar
	private readonly Vector2 PROGRESS_BAR_BACKGROUND_POS = new Vector2(400, 1620);
	/// <summary>
	/// Positions are in the 1440x1920 reference layout of the loading image; the foreground sits 6
	/// units right and 5 units down inside the background.
	/// </summary>
	private readonly Vector2 PROGRESS_BAR_FOREGROUND_POS = new Vector2(406, 1625);

	// Progress indicator
	public Font m_statusTextFont;
	private readonly Color32 STATUS_TEXT_COLOR = new Color32(255, 255, 255, 255);
	private readonly Color32 STATUS_TEXT_SHADOW_COLOR = new Color32(21, 51, 43, 255);
	private readonly Vector2 STATUS_TEXT_SHADOW_OFFSET = new Vector2(3, 3);
	private const float STATUS_TEXT_POS_Y = 1615.0f;
	private const float STATUS_TEXT_FONT_SIZE = 40.0f;

	// progress in different states
	private const float LOADING_MAIN_PERCENTAGE = 0.25f;
	/// <summary>
	/// The two shares add up to 1.0: loading Main fills the first quarter of the bar and manager
	/// initialization fills the remaining three quarters.
	/// </summary>
	private const float LOADING_MANAGERS_PERCENTAGE = 0.75f;

	// Loading tips
	private readonly Color32 LOADING_TIPS_TEXT_COLOR = new Color32(255, 255, 255, 255);
	private readonly Color32 LOADING_TIPS_SHADOW_COLOR = new Color32(0, 0, 0, 255);
	private readonly Vector2 LOADING_TIPS_SHADOW_OFFSET = new Vector2(2, 2);
	private const float LOADING_TIPS_TEXT_FONT_SIZE = 40f;
	private const float LOADING_TIPS_POS_Y = 850f;
	private const float LOADING_TIPS_DURATION = 8f;

	// Loading image & Logos
	private const float LOADING_IMAGE_WIDTH = 1440.0f;
	private const float LOADING_IMAGE_HEIGHT = 1920.0f;

	// Version number
	private const float VERSION_NUMBER_FONT_SIZE = 20.0f;
	private readonly Color32 VERSION_NUMBER_COLOR = new Color32(255, 255, 255, 96);
	/// <summary>
	/// Y is -472 - 468 = -940, so with a full-screen rect and MiddleRight alignment the label's
	/// vertical centre lands at -940 + 1920 / 2 = 20 reference units below the top.
	/// </summary>
	private readonly Vector2 VERSION_NUMBER_POS = new Vector2(-15, -472f - 468);


	#endregion

	// Experimental settings
	private const bool CONNECT_WHILE_LOGOS_DISPLAYED = true;
	private const bool LOAD_WHILE_LOGOS_DISPLAYED = false;

#region UNITY_METHODS
	void Awake()
	{
		// Stays on until State.DONE turns it off, so the loading work keeps advancing while the
		// app is not focused.
		Application.runInBackground = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		m_loadingStartTime = DateTime.Now;
	}

	void Start()
	{
		m_lastUpdateTime = DateTime.Now;

		// The system language's enum name is the default key into the tips and strings tables; a
		// saved SelectedLanguage preference overrides it.
		m_selectedLanguage = Application.systemLanguage.ToString();
		if (PlayerPrefs.HasKey("SelectedLanguage"))
		{
		    m_selectedLanguage = PlayerPrefs.GetString("SelectedLanguage");
		}
		
		InitLoadingTips();

		// Starts the logo sequence that State.LOGOS waits on before any loading begins.
		SetLogoState(LogoState.CYTAVIK_FADING_IN);

		//Offline is loaded as first thing of the game. So this is the first time to set-up the state.
		SetState(State.LOGOS);
    }
	
	/// <summary>
	/// Picks the tip list for m_selectedLanguage, falling back to the English list, and starts at
	/// index 0. m_loadingTipsTime is reset again when the logos reach DONE.
	/// </summary>
	private void InitLoadingTips()
	{
		m_loadingTipsTime = Time.realtimeSinceStartup;
		m_loadingTipsIndex = 0;
		
		if (LoadingTipsData.TIPS.ContainsKey(m_selectedLanguage))
		{
			m_loadingTipsStrings = LoadingTipsData.TIPS[m_selectedLanguage]; // Read from selected language dictionary
		}
		else
		{
			m_loadingTipsStrings = LoadingTipsData.TIPS["English"]; // Fall back on English if no dictionary is found for selected language
		}

		Utils.ShuffleArray(ref m_loadingTipsStrings);
	}

	/// <summary>
	/// Timers advance by wall-clock time from DateTime.Now rather than Time.deltaTime, so
	/// Time.timeScale does not affect them. The logo machine runs first, so the frame in which the
	/// logos reach DONE also moves LOGOS to LOADING_MAIN.
	/// </summary>
	void Update ()
	{
		// Update delta time
		float deltaTime = (float) (DateTime.Now - m_lastUpdateTime).TotalSeconds;
		m_lastUpdateTime = DateTime.Now;

		// Update timers
		m_timer += deltaTime;
		m_logoTimer += deltaTime;

		// Logo state machine
		switch(m_logoState)
		{
			case LogoState.CYTAVIK_FADING_IN:
			{
				// First effect starts now. Fade CYTAVIK logo.
				if (m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.CYTAVIK_SHOWING);
				}

				break;
			}
			case LogoState.CYTAVIK_SHOWING:
			{
				// CYTAVIK logo is shown.
				if (m_logoTimer >= LOGO_SHOWING_DURATION)
				{
					SetLogoState(LogoState.CYTAVIK_FADING_OUT);
				}

				break;
			}
			case LogoState.CYTAVIK_FADING_OUT:
			{
				// CYTAVIK logo is fading out
				if (m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.SIDEKICK_FADING_IN);
				}

				break;
			}
			case LogoState.SIDEKICK_FADING_IN:
			{
				// SIDEKICK logo is fading in
				if (m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.SIDEKICK_SHOWING);
				}

				break;
			}
			case LogoState.SIDEKICK_SHOWING:
			{
				// SIDEKICK logo is shown.
				if (m_logoTimer >= LOGO_SHOWING_DURATION)
				{
					SetLogoState(LogoState.SIDEKICK_FADING_OUT);
				}

				break;
			}
			case LogoState.SIDEKICK_FADING_OUT:
			{
				// SIDEKICK logo is fading out
				if (m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.LOADING_IMAGE_FADING_IN);
				}

				break;
			}
			case LogoState.LOADING_IMAGE_FADING_IN:
			{
				// LOADING IMAGE is fading in
				if (m_logoTimer >= FADING_DURATION)
				{
					SetLogoState(LogoState.DONE);
				}

				break;
			}
		}

		// State machine
		switch(m_state)
		{
			case State.LOGOS:
			{
				// Wait for the logos to load and finish displaying
				if (m_logoState == LogoState.DONE)
				{
					SetState(State.LOADING_MAIN);
				}

				break;
			}
			case State.LOADING_MAIN:
			{
				// Polled each frame on the AsyncOperation that SetState created on entry to this
				// state.
				if (m_menuLoadingStatus.isDone)
				{
					SetState(State.LOADING_MAIN_DELAY);
				}

				break;
			}
			case State.LOADING_MAIN_DELAY:
			{
				// Short delay to give garbage collector a chance to collect loading garbage
				if (m_timer >= LOADING_MAIN_DELAY_DURATION)
				{
					SetState(State.LOADING_CONFIG);
				}

				break;
			}
			// Config.Instance.Load is called again on every frame until it returns true.
			case State.LOADING_CONFIG:
			{
				// Wait for game config to load
				if (Config.Instance.Load("XML/GameConfig.xml"))
				{
					SetState(State.LOADING_CONFIG_DELAY);
				}

				break;
			}
			case State.LOADING_CONFIG_DELAY:
			{
				// Short delay to give garbage collector a chance to collect loading garbage
				if (m_timer >= LOADING_CONFIG_DELAY_DURATION)
				{
					SetState(State.LOADING_PROFILE);
				}

				break;
			}
			case State.LOADING_PROFILE:
			{
				// The profile work runs on entry in SetState, so this state lasts a single frame.
				SetState(State.LOADING_PROFILE_DELAY);

				break;
			}
			case State.LOADING_PROFILE_DELAY:
			{
				// Short delay to give loading garbage a chance to get collected
				if (m_timer >= LOADING_PROFILE_DELAY_DURATION)
				{
					SetState(State.INITIALIZING_MANAGERS);
				}

				break;
			}

			case State.INITIALIZING_MANAGERS:
			{
				// Wait for all managers to initialize
				if (InitializationManager.Instance.done)
				{
					SetState(State.INITIALIZING_MANAGERS_DELAY);
				}

				break;
			}
			case State.INITIALIZING_MANAGERS_DELAY:
			{
				// Short delay to give loading garbage a chance to get collected
				if (m_timer >= INITIALIZING_MANAGERS_DELAY_DURATION)
				{
					SetState(State.LOADING_COMPLETE_DELAY);
				}

				break;
			}
			case State.LOADING_COMPLETE_DELAY:
			{
				// Short delay to give garbage collector a chance to collect loading garbage
				if (m_timer >= LOADING_COMPLETE_DELAY_DURATION)
				{
					SetState(State.DONE);
				}

				break;
			}
			case State.DONE:
			{
				break;
			}
		}
	}

	/// <summary>
	/// Draws back to front: a black backdrop, then the loading screen for every state except DONE,
	/// then the logo layer on top. The logo layer hides the loading screen until the logo sequence
	/// reaches its fade-in. Example: on a 1280x960 screen the loading image is scaled to 1440 * 960
	/// / 1920 = 720 wide and placed at left = (1280 - 720) / 2 = 280, keeping its 3:4 aspect.
	/// </summary>
	void OnGUI()
	{
		GUI.DrawTexture(new Rect(0, 0, Screen.height, Screen.height), m_overlayImageBlack);

		float calculatedWidth = LOADING_IMAGE_WIDTH * Screen.height / LOADING_IMAGE_HEIGHT;
		float left = (Screen.width - calculatedWidth) / 2;
		switch (m_state)
		{
			case State.LOGOS:
			case State.LOADING_MAIN:
			case State.LOADING_MAIN_DELAY:
			case State.LOADING_CONFIG:
			case State.LOADING_CONFIG_DELAY:
			case State.LOADING_PROFILE:
			case State.LOADING_PROFILE_DELAY:
			case State.INITIALIZING_MANAGERS:
			case State.INITIALIZING_MANAGERS_DELAY:
			case State.LOADING_COMPLETE_DELAY:
				GUI.DrawTexture(new Rect(left, 0, calculatedWidth, Screen.height), m_loadingImage);
				DrawProgressBar();
				DrawStatusText();
				DrawLoadingTips();
				DrawVersionNumber();
				break;

			default:
				break;
		}

		DrawLogos();
	}

	/// <summary>
	/// Each fade passes start and end alphas to Easing.Apply over m_logoTimer and FADING_DURATION.
	/// The first logo comes in from black, and the switches to the second logo and to the loading
	/// image go through white. In LOADING_IMAGE_FADING_IN it draws the loading screen itself,
	/// without status text, beneath the fading overlay.
	/// </summary>
	void DrawLogos()
	{
		switch(m_logoState)
		{
			case LogoState.CYTAVIK_FADING_IN:
			{
				DrawLogoImage(m_cytavikLogo);
				DrawOverlay(m_overlayImageBlack, Easing.Apply(1.0f, 0.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));

				break;
			}
			case LogoState.CYTAVIK_SHOWING:
			{
				DrawLogoImage(m_cytavikLogo);

				break;
			}
			case LogoState.CYTAVIK_FADING_OUT:
			{
				DrawLogoImage(m_cytavikLogo);
				DrawOverlay(m_overlayImageWhite, Easing.Apply(0.0f, 1.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));

				break;
			}
			case LogoState.SIDEKICK_FADING_IN:
			{
				DrawLogoImage(m_sidekickLogo);
				DrawOverlay(m_overlayImageWhite, Easing.Apply(1.0f, 0.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));

				break;
			}
			case LogoState.SIDEKICK_SHOWING:
			{
				DrawLogoImage(m_sidekickLogo);
				break;
			}
			case LogoState.SIDEKICK_FADING_OUT:
			{
				DrawLogoImage(m_sidekickLogo);
				DrawOverlay(m_overlayImageWhite, Easing.Apply(0.0f, 1.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));

				break;
			}
			case LogoState.LOADING_IMAGE_FADING_IN:
			{
				float calculatedWidth = LOADING_IMAGE_WIDTH * Screen.height / LOADING_IMAGE_HEIGHT;
				float left = (Screen.width - calculatedWidth) / 2;

				GUI.DrawTexture(new Rect(left, 0, calculatedWidth, Screen.height), m_loadingImage);
				DrawProgressBar();
				DrawLoadingTips();
				DrawVersionNumber();
				DrawOverlay(m_overlayImageWhite, Easing.Apply(1.0f, 0.0f, m_logoTimer, FADING_DURATION, EasingType.IN_CUBIC));

				break;
			}
			case LogoState.DONE:
			{
				break;
			}
		}
	}

	/// <summary>
	/// Clamps the alpha to 0..1 and restores GUI.color to white afterwards, so later draws in the
	/// same OnGUI pass are not tinted.
	/// </summary>
	void DrawOverlay(Texture2D overlay, float alpha)
	{
		GUI.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(alpha));
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), overlay);
		GUI.color = Color.white;
	}

	/// <summary>
	/// The logo's pixel size is scaled by Screen.height / 1920 and centred on both axes; for
	/// example, a 600x300 logo on a 960-high screen is drawn at 300x150.
	/// </summary>
	void DrawLogoImage(Texture2D logo)
	{
		// Draw the white overlay to cover the whole screen so that the logo is centered
		GUI.DrawTexture(new Rect(0, 0, Screen.height, Screen.height), m_overlayImageWhite);

		float calculatedWidth = logo.width * Screen.height / LOADING_IMAGE_HEIGHT;
		float calculatedHeight = logo.height * Screen.height / LOADING_IMAGE_HEIGHT;
		
		GUI.DrawTexture(new Rect((Screen.width - calculatedWidth) / 2, (Screen.height - calculatedHeight) / 2, calculatedWidth, calculatedHeight), logo);
	}
	
	/// <summary>
	/// scaleWidthRatio and scaleHeightRatio are equal, both Screen.height / 1920, because
	/// calculatedWidth is 1440 * Screen.height / 1920. On a 1280x960 screen the background lands at
	/// (280 + 400 * 0.5, 1620 * 0.5) = (480, 810).
	/// </summary>
	void DrawProgressBar()
	{
		float calculatedWidth = LOADING_IMAGE_WIDTH * Screen.height / LOADING_IMAGE_HEIGHT;
		float left = (Screen.width - calculatedWidth) / 2;

		float scaleWidthRatio = calculatedWidth / LOADING_IMAGE_WIDTH;
		float scaleHeightRatio = Screen.height/ LOADING_IMAGE_HEIGHT;

		GUI.DrawTexture(new Rect(left + PROGRESS_BAR_BACKGROUND_POS.x * scaleWidthRatio, PROGRESS_BAR_BACKGROUND_POS.y *scaleHeightRatio, m_progressBarBackgroundImage.width * scaleHeightRatio, m_progressBarBackgroundImage.height * scaleHeightRatio), m_progressBarBackgroundImage);
		
		float progress = CalculateProgress();
		// The foreground width and its texture coordinates are both cut to the clamped progress,
		// so the bar is cropped rather than squashed; at 0.55 only the left 55% of the texture is
		// drawn.
		GUI.DrawTextureWithTexCoords(new Rect(left + PROGRESS_BAR_FOREGROUND_POS.x * scaleWidthRatio, PROGRESS_BAR_FOREGROUND_POS.y * scaleHeightRatio, m_progressBarForegroundImage.width * scaleHeightRatio * Mathf.Clamp01(progress), m_progressBarForegroundImage.height * scaleHeightRatio), m_progressBarForegroundImage, new Rect(0, 0, Mathf.Clamp01(progress), 1));
	}

	/// <summary>
	/// Sums the two weighted stages. LOGOS gives 0, the states from LOADING_MAIN_DELAY up to
	/// INITIALIZING_MANAGERS hold at 0.25, and LOADING_COMPLETE_DELAY or DONE return 1. Example: in
	/// INITIALIZING_MANAGERS with manager progress 0.4, the result is 0.25 + 0.4 * 0.75 = 0.55.
	/// </summary>
	float CalculateProgress()
	{
		int state = (int)m_state;
		float progress = 0f;

		if (m_state == State.LOADING_COMPLETE_DELAY ||
			m_state == State.DONE)
		{
			return 1f;
		}

		if (state > (int)State.LOADING_MAIN)
		{
			progress += LOADING_MAIN_PERCENTAGE;
		}
		else if (state == (int)State.LOADING_MAIN)
		{
			progress += m_menuLoadingStatus.progress * LOADING_MAIN_PERCENTAGE;
		}

		if (state > (int)State.INITIALIZING_MANAGERS)
		{
			progress += LOADING_MANAGERS_PERCENTAGE;
		}
		else if (state == (int)State.INITIALIZING_MANAGERS)
		{
			progress += InitializationManager.Instance.progress * LOADING_MANAGERS_PERCENTAGE;
		}

		return progress;
	}
	
	/// <summary>
	/// Shows the connecting text during LOGOS and the loading text during the loading stages, and
	/// draws nothing from LOADING_COMPLETE_DELAY on. The box width is estimated as text length
	/// times font size, and half of it is subtracted to centre it. For example, a 10-character text
	/// at scale 0.5 gets a 200-pixel box starting 100 pixels left of the screen centre. The shadow
	/// is drawn first so the main text lands over it.
	/// </summary>
	void DrawStatusText()
	{
		float scale = Screen.height / LOADING_IMAGE_HEIGHT;
		
		string text = String.Empty;

		switch (m_state)
		{
			case State.LOGOS:
			{
				text = GetString("LOADING_PROGRESS_CONNECTING");
				break;
			}
			case State.LOADING_MAIN:
			case State.LOADING_MAIN_DELAY:
			case State.LOADING_CONFIG:
			case State.LOADING_CONFIG_DELAY:
			case State.LOADING_PROFILE:
			case State.LOADING_PROFILE_DELAY:
			case State.INITIALIZING_MANAGERS:
			case State.INITIALIZING_MANAGERS_DELAY:
			{
				text = GetString("LOADING_PROGRESS_LOADING");
				break;
			}
			default:
			{
				return;
			}
		}
		
		// Shadow
		GUIStyle shadowStyle = new GUIStyle(GUI.skin.label);
		shadowStyle.font = m_statusTextFont;
		shadowStyle.fontSize = Mathf.RoundToInt(STATUS_TEXT_FONT_SIZE * scale);
		shadowStyle.normal.textColor = STATUS_TEXT_SHADOW_COLOR;
		shadowStyle.alignment = TextAnchor.UpperCenter;

		GUI.Label(new Rect(Screen.width / 2 - (STATUS_TEXT_SHADOW_OFFSET.x + ((text.Length * STATUS_TEXT_FONT_SIZE) / 2f)) * scale, (STATUS_TEXT_SHADOW_OFFSET.y + STATUS_TEXT_POS_Y) * scale, text.Length * STATUS_TEXT_FONT_SIZE * scale, Screen.height),
			text, shadowStyle);
		
		// Text
		GUIStyle textStyle = new GUIStyle(GUI.skin.label);
		textStyle.font = m_statusTextFont;
		textStyle.fontSize = Mathf.RoundToInt(STATUS_TEXT_FONT_SIZE * scale);
		textStyle.normal.textColor = STATUS_TEXT_COLOR;
		textStyle.alignment = TextAnchor.UpperCenter;

		GUI.Label(new Rect(Screen.width / 2 - (text.Length * STATUS_TEXT_FONT_SIZE) / 2f * scale, STATUS_TEXT_POS_Y * scale, text.Length * STATUS_TEXT_FONT_SIZE * scale, Screen.height),
			text, textStyle);
	}
	
	/// <summary>
	/// The label is right-aligned in a screen-wide rect that starts at -15 * scale, so the text's
	/// right edge sits 15 reference units in from the screen's right edge.
	/// </summary>
	void DrawVersionNumber()
	{
		float scale = Screen.height / LOADING_IMAGE_HEIGHT;
		
		GUIStyle textStyle = new GUIStyle(GUI.skin.label);
		textStyle.font = m_versionNumberFont;
		textStyle.fontSize = Mathf.RoundToInt(VERSION_NUMBER_FONT_SIZE * scale);
		textStyle.normal.textColor = VERSION_NUMBER_COLOR;
		textStyle.alignment = TextAnchor.MiddleRight;

		string versionNumber = String.Format("{0} (OFFLINE)", Game.VERSION);

		GUI.Label(new Rect(VERSION_NUMBER_POS.x * scale, VERSION_NUMBER_POS.y * scale, Screen.width, Screen.height),
			versionNumber, textStyle);
	}
	
	/// <summary>
	/// Advances the tip inside the draw call by wall-clock time and wraps with the modulo; with 5
	/// tips, index 4 moves back to 0. Both labels are MiddleCenter in a rect starting 850 units
	/// down and one screen tall, so the text centres at 850 + 960 = 1810 reference units.
	/// </summary>
	void DrawLoadingTips()
	{
		if (Time.realtimeSinceStartup - m_loadingTipsTime >= LOADING_TIPS_DURATION)
		{
			m_loadingTipsIndex = (m_loadingTipsIndex + 1) % m_loadingTipsStrings.Length;
			m_loadingTipsTime = Time.realtimeSinceStartup;
		}
		
		float scale = Screen.height / LOADING_IMAGE_HEIGHT;
		
		// Shadow
		GUIStyle shadowStyle = new GUIStyle(GUI.skin.label);
		shadowStyle.font = m_loadingTipsFont;
		shadowStyle.fontSize = Mathf.RoundToInt(LOADING_TIPS_TEXT_FONT_SIZE * scale);
		shadowStyle.normal.textColor = LOADING_TIPS_SHADOW_COLOR;
		shadowStyle.alignment = TextAnchor.MiddleCenter;

		string text = m_loadingTipsStrings[m_loadingTipsIndex];

		GUI.Label(new Rect(LOADING_TIPS_SHADOW_OFFSET.x * scale, (LOADING_TIPS_POS_Y + LOADING_TIPS_SHADOW_OFFSET.y) * scale, Screen.width, Screen.height),
		          text, shadowStyle);
		
		// Text
		GUIStyle textStyle = new GUIStyle(GUI.skin.label);
		textStyle.font = m_loadingTipsFont;
		textStyle.fontSize = Mathf.RoundToInt(LOADING_TIPS_TEXT_FONT_SIZE * scale);
		textStyle.normal.textColor = LOADING_TIPS_TEXT_COLOR;
		textStyle.alignment = TextAnchor.MiddleCenter;
		
		GUI.Label(new Rect(0, LOADING_TIPS_POS_Y * scale, Screen.width, Screen.height),
		          text, textStyle);
	}
#endregion

#region  LOGO_METHODS
	/// <summary>
	/// Resets m_logoTimer so each logo step times from zero. On DONE it also restarts the tip
	/// clock, so the first tip gets a full LOADING_TIPS_DURATION once the fade has finished.
	/// </summary>
	void SetLogoState(LogoState state)
	{
		m_logoStateStartTimestamp = DateTime.Now;

		m_logoState = state;
		m_logoTimer = 0;

		switch(m_logoState)
		{
			case LogoState.CYTAVIK_FADING_IN:
			{
				break;
			}
			case LogoState.CYTAVIK_SHOWING:
			{
				break;
			}
			case LogoState.CYTAVIK_FADING_OUT:
			{
				break;
			}
			case LogoState.SIDEKICK_FADING_IN:
			{
				break;
			}
			case LogoState.SIDEKICK_SHOWING:
			{
				break;
			}
			case LogoState.SIDEKICK_FADING_OUT:
			{
				break;
			}
			case LogoState.LOADING_IMAGE_FADING_IN:
			{
				break;
			}
			case LogoState.DONE:
			{
				m_loadingTipsTime = Time.realtimeSinceStartup;

				break;
			}
		}
	}
#endregion

#region METHODS
	/// <summary>
	/// Resets m_timer and runs each state's entry work once, while Update decides when to call it.
	/// This order means Game.CreateUI runs only after Main has finished loading, and
	/// InitializationManager.Init runs only after the config and profile stages.
	/// </summary>
	void SetState(State state)
	{
		m_stateStartTimestamp = DateTime.Now;

		m_state = state;
		m_timer = 0;

		switch(m_state)
		{
			case State.LOGOS:
			{
				break;
			}
			case State.LOADING_MAIN:
			{
				// Additive mode keeps the current scene, and this loader with it, alive while Main
				// loads, so the loading screen keeps drawing.
				m_menuLoadingStatus = SceneManager.LoadSceneAsync ("Main", LoadSceneMode.Additive);

				break;
			}
			case State.LOADING_MAIN_DELAY:
			{
				Game.CreateUI ();

				// Collects right after the UI is created; LOADING_MAIN_DELAY then waits its
				// duration before the config stage starts.
				GC.Collect ();

				break;
			}
			case State.LOADING_CONFIG:
			{
				break;
			}
			case State.LOADING_CONFIG_DELAY:
			{
				break;
			}
			case State.LOADING_PROFILE:
			{
				Profile.Instance.Init();

				//offline is the first asset to load. So there is no need to connect.
				Profile.Instance.Load();
				break;
			}
			case State.LOADING_PROFILE_DELAY:
			{
				break;
			}
			case State.INITIALIZING_MANAGERS:
			{
				InitializationManager.Instance.Init();

				break;
			}
			case State.INITIALIZING_MANAGERS_DELAY:
			{
				GC.Collect();

				break;
			}
			// Final hand-off: counts the session, calls Game.CreateFabric, opens the SplashScreen
			// menu, turns off the runInBackground set in Awake and destroys this loader, which
			// ends its Update and OnGUI calls.
			case State.DONE:
			{
				//Online is not loaded, so we increase sessions number here for both cases.
				Profile.Instance.meta.sessions++;

				Game.CreateFabric();

				MenuManager.Instance.SetScreen("SplashScreen", (string[])null, false);

				Application.runInBackground = false;
				Destroy(gameObject);

				break;
			}
		}
	}
	
	/// <summary>
	/// Returns an empty string for an empty id or language, or for a key missing from the chosen
	/// table. An unknown language falls back to the English table, so that entry must exist.
	/// </summary>
	string GetString(string id)
	{
		if (string.IsNullOrEmpty(id) ||
		    string.IsNullOrEmpty(m_selectedLanguage))
		{
			return string.Empty;
		}
		
		// Look for string from dictionary using currently selected language
		Dictionary<string, string> language = LoadingStringsData.LANGUAGES.ContainsKey(m_selectedLanguage) ? LoadingStringsData.LANGUAGES[m_selectedLanguage] : LoadingStringsData.LANGUAGES["English"];
		
		if (language != null && language.ContainsKey(id))
		{
			return language[id];
		}
		
		return string.Empty;
	}
#endregion
}

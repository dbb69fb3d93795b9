using UnityEngine;

/// <summary>
/// Menu screen used as entry point to the clans section.
/// </summary>
public class ClanLandingScreen : MenuScreen {

	// Exposed constants
	private const int MAX_ELEMENTS = 16;

	/// <summary>
	/// Rows are stacked downward from the top of the element container, 191 units apart: element 0
	/// sits at y 0, element 1 at -191, element 15 at -2865.
	/// </summary>
	private const float ELEMENTS_Y0 = 0f;
	private const float ELEMENTS_DY = -191f;

	/// <summary>
	/// The order of these values must match the entries of STATE_DURATION, which is indexed by
	/// casting the current state to int.
	/// </summary>
	private enum State {
		TITLE_APPEARING,
		ELEMENTS_ENTERING,
		RETRIEVING,
		IDLE,
		TITLE_DISAPPEARING,
		ELEMENTS_EXITING,

		ERROR,

		DONE
	};

	// Animation constants
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_START_POS = new Vector3(0, -1640, 0);	// Bottom entry animation
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_END_POS   = new Vector3(0, 0, 0);

	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_START_POS = new Vector3(150, 0, 0);	// Right side entry animation
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_END_POS   = new Vector3(0, 0, 0);

	/// <summary>
	/// One entry per State value, in declaration order. A zero duration means the state ends on an
	/// event, not on the timer.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] {
		0.15f,	// TITLE_APPEARING
		0.25f,	// ELEMENTS_ENTERING
		0f,		// RETRIEVING
		0f,		// IDLE
		0.15f,	// TITLE_DISAPPEARING
		0.25f,	// ELEMENTS_EXITING

		0f,	// ERROR

		0f		// DONE
	};

	// Data
	private State m_state = State.TITLE_APPEARING;
	/// <summary>
	/// Seconds spent in the current state. SetState always resets it to zero, and Update advances
	/// it with unscaled time so a paused game still animates.
	/// </summary>
	private float m_timer = 0f;

	// UI
	private UILabel m_titleLabel = null;
	/// <summary>
	/// Holds the bottom block of the screen, which slides in from 1640 units below its final
	/// position.
	/// </summary>
	private Transform m_bottomElementsAnimationContainer = null;
	private Transform m_rightElementsAnimationContainer = null;
	private GameObject m_contentContainer = null;
	private Transform m_elementContainer = null;
	private UIScrollView m_scroll = null;
	/// <summary>
	/// A fixed pool of MAX_ELEMENTS rows built once in OnInit. Server results only fill them and
	/// never add or remove rows.
	/// </summary>
	private ClanSearchElement[] m_elements = null;

	// Selection
	private string m_selectedScreenID = null;
	/// <summary>
	/// Passed to the next screen alongside m_selectedScreenID. In the code shown it is never
	/// assigned, so it stays null.
	/// </summary>
	private string m_selectedScreenParam = null;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//

	/// <summary>
	/// Called once at the beginning.
	/// </summary>
	protected override void OnInit() {
		// Aux vars
		Vector3 elementPos = new Vector3();

		// Search for shared components
		Utils.BindComponent<UILabel>(ref m_titleLabel, "Title", this.transform);
		Utils.BindTransform(ref m_bottomElementsAnimationContainer, "BottomElementsAnimationContainer", this.transform);
		Utils.BindTransform(ref m_rightElementsAnimationContainer, "RightSideElementsAnimationContainer", this.transform);
		Utils.BindGameObject(ref m_contentContainer, "ContentContainer", this.transform);
		// Has to come after the ContentContainer bind, because the element container is looked up
		// inside it.
		Utils.BindTransform(ref m_elementContainer, "ElementContainer", m_contentContainer.transform);
		Utils.BindComponent<UIScrollView>(ref m_scroll, "ScrollPanel", this.transform);

		// Create as many clan elements as needed (use prefab as a template)
		m_elements = new ClanSearchElement[MAX_ELEMENTS];
		// Every row is created up front, even if the server later returns fewer than MAX_ELEMENTS
		// clans.
		for(int i = 0; i < m_elements.Length; i++) {
			// Using prefab
			m_elements[i] = ClanSearchElement.Create(m_elementContainer);

			// Update position
			elementPos.y = ELEMENTS_Y0 + i * ELEMENTS_DY;
			m_elements[i].transform.localPosition = elementPos;
		}
	}

	/// <summary>
	/// The menu has been enabled.
	/// </summary>
	public void OnEnable() {
	}

	/// <summary>
	/// The menu has been disabled.
	/// </summary>
	public void OnDisable() {
	}

	/// <summary>
	/// Called every frame.
	/// </summary>
	public void Update() {
		// Don't execute if not initialized
		if(!m_initialized) return;
			
		// Back button on Android
		if(Input.GetKeyDown(KeyCode.Escape) && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton") && m_state == State.IDLE) {
			// Only handled while idle, so the back key cannot interrupt the entry animation or a
			// pending server request.
			m_menuManager.Back();
			return;
		}

		// Counter always growing
		m_timer += Time.unscaledDeltaTime;

		// Do different stuff depending on current state
		switch(m_state) {
		case State.TITLE_APPEARING: {
			// Animate opacity of the title
			m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);

			// Once the animation ends, move to next stage
			if(m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.ELEMENTS_ENTERING);
			}
		} break;

		case State.ELEMENTS_ENTERING: {
			// Animate bottom elements
			m_bottomElementsAnimationContainer.localPosition = Easing.Apply(
				BOTTOM_ELEMENTS_ANIMATION_START_POS,
				BOTTOM_ELEMENTS_ANIMATION_END_POS,
				m_timer,
				STATE_DURATION[(int)m_state],
				EasingType.OUT_CUBIC
			);

			// Animate side elements
			m_rightElementsAnimationContainer.localPosition = Easing.Apply(
				RIGHT_SIDE_BUTTONS_ANIMATION_START_POS,
				RIGHT_SIDE_BUTTONS_ANIMATION_END_POS,
				m_timer,
				STATE_DURATION[(int)m_state],
				EasingType.OUT_CUBIC
			);
			
			// Once the animation ends, move to next stage
			if(m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.RETRIEVING);
			}
		} break;

		// Waits for OnQuerySuggestedClansCallback, which moves the screen to IDLE or ERROR. If the
		// clan manager instance is missing, nothing is requested and the screen stays here.
		case State.RETRIEVING: {	
		} break;

		case State.IDLE: {
		} break;

		case State.TITLE_DISAPPEARING: {
			// Animate opacity of the labels
			m_titleLabel.alpha = Easing.Apply(
				1f,
				0f,
				m_timer,
				STATE_DURATION[(int)m_state],
				EasingType.OUT_QUADRATIC
			);

			// Once the animation ends, move to next stage
			if(m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.ELEMENTS_EXITING);
			}
		} break;

		case State.ELEMENTS_EXITING: {
			// Animate bottom elements
			m_bottomElementsAnimationContainer.localPosition = Easing.Apply(
				BOTTOM_ELEMENTS_ANIMATION_END_POS,
				BOTTOM_ELEMENTS_ANIMATION_START_POS,
				m_timer,
				STATE_DURATION[(int)m_state],
				EasingType.OUT_CUBIC
			);

			// Animate side elements
			m_rightElementsAnimationContainer.localPosition = Easing.Apply(
				RIGHT_SIDE_BUTTONS_ANIMATION_END_POS,
				RIGHT_SIDE_BUTTONS_ANIMATION_START_POS,
				m_timer,
				STATE_DURATION[(int)m_state],
				EasingType.OUT_CUBIC
			);

			// Once the animation ends, move to next stage
			if(m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.DONE);
			}
		} break;

		case State.ERROR: {
			// Only if the timer has run out
			if(m_timer >= 3f) {
				// Prepare to quit
				m_selectedScreenID = string.Empty;	// No new screen
				SetState(State.TITLE_DISAPPEARING);
			}
		} break;

		case State.DONE: {

		} break;
		}
	}

	/// <summary>
	/// Called right after the menu becomes the active one.
	/// </summary>
	/// <param name="_params">Optional array of params that the scene wants to send to the new screen.</param>
	protected override void OnShow(string[] _params) {
		// Ask the top bar for what we need
		TopBar.Instance.Show(TopBar.Mode.BACK);
		// The top bar stays locked until IDLE, so it cannot be used during the entry animation or
		// the fetch.
		TopBar.Instance.allowInput = false;

		RegionMap.Instance.Hide();

		// Notifications
		MissionCompleteNotification.Instance.allow = true;

		// Trigger opening animation
		SetState(State.TITLE_APPEARING);

		AnalyticsManager.Instance.Report("clan-landing-screen-shown", null, false);
	}

	/// <summary>
	/// Called right after the menu has been hidden.
	/// </summary>
	protected override void OnHide() {
		// Resets the scroll offset so the next visit starts at the top of the list.
		m_scroll.ResetPosition();
	}
		
	//------------------------------------------------------------------//
	// MISC METHODS														//
	//------------------------------------------------------------------//
	/// <summary>
	/// A button with a name has been clicked
	/// </summary>
	/// <param name="_name">The name of the button clicked.</param>
	protected override void OnButtonClicked(string _name) {
		// Ignore if not active
		if(m_state != State.IDLE) return;

		switch(_name) {
		case "CreateButton": {
		  PopupManager.Instance.Show("ClanEditPopup", new PopupBase.ClosedCallback(this.OnClanEditPopupClosed), "reset");
		} break;
				
		case "SearchButton": {
		  PopupManager.Instance.Show("ClanSearchPopup", new PopupBase.ClosedCallback(this.OnClanSearchPopupClosed), new string[] {"reset"});	
		} break;
			
		case "LeaderboardsButton": {
		  PopupManager.Instance.Show("LeaderboardsPopup", null, "players", true);
		} break;
		}
	}

	//------------------------------------------------------------------//
	// CALLBACKS														//
	//------------------------------------------------------------------//
	/// <summary>
	/// A clan search popup has been closed.
	/// </summary>
	/// <param name="_canceled">Was the popup cancelled?</param>
	/// <param name="_param">The param with which the popup was opened.</param>
	void OnClanSearchPopupClosed(bool _canceled, string[] _param) {
	}

	void OnClanEditPopupClosed(bool _canceled, string[] _param) {
	}

	/// <summary>
	/// Native back button intercepted.
	/// </summary>
	/// <returns>Whether the event has been handled or not.</returns>
	public override bool OnBackNavigation() {
		// If we're in the last transition, ignore
		if(m_state == State.DONE) return true;	// Already done

		// Only allowed if currently idle
		if(m_state == State.IDLE) {
			SetState(State.TITLE_DISAPPEARING);
		}

		// False is returned even after starting the exit animation, so the caller's default back
		// handling also runs.
		return false;
	}
	
	/// <summary>
	/// The suggested clans request has finished.
	/// </summary>
	/// <param name="_success">Whether the request succeded or not.</param>
	/// <param name="suggested">The suggested clans.</param>
	void OnQuerySuggestedClansCallback(bool _success, ClanProperties[] suggested) {
		// If there was an error, show it
		if(!_success) {
			// Error state
			SetState(State.ERROR);
		} else {
			// Show!
			m_scroll.ResetPosition();

			for(int i = 0; i < m_elements.Length; i++) {
				// Rows with no matching clan, because the array is null, too short or holds a null
				// entry, are hidden.
				if(suggested != null && suggested.Length > i && suggested[i] != null) {
					m_elements[i].Show(suggested[i], OnClanElementClicked);
				} else {
					m_elements[i].Hide();
				}
			}

			m_scroll.ResetPosition();

			// Everything ok! Ready for input
			SetState(State.IDLE);
		}
	}

	/// <summary>
	/// The clan's GameSparks ID is passed to the profile popup so it can load that clan.
	/// </summary>
	void OnClanElementClicked(string gameSparksID) {
	  PopupManager.Instance.Show("ClanProfilePopup", gameSparksID, false);
	}

	//------------------------------------------------------------------//
	// INTERNAL METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Set the menu's internal state.
	/// </summary>
	/// <param name="_state">New state to be set.</param>
	private void SetState(State _state) {
		// Store new state and reset timer
		m_state = _state;
		// Resetting the timer here lets each Update branch treat m_timer as time since its own
		// state began.
		m_timer = 0f;	

		// Do different stuff depending on the state
		switch(m_state) {
		case State.TITLE_APPEARING: {
			// Reset animation containers
			m_titleLabel.alpha = 0f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
			m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
			// Content stays hidden until IDLE, so rows are not visible before they are filled with
			// data.
			m_contentContainer.SetActive(false);
		} break;

		case State.ELEMENTS_ENTERING: {
			// Reset animation containers
			m_titleLabel.alpha = 1f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
			m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;

			// SFX
			Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", Fabric.EventAction.PlaySound);
		} break;

		case State.RETRIEVING: {
			// Load panel
			MenuConnectingOverlay.Instance.Show(null);
			MenuErrorOverlay.Instance.Hide();

			// Adjust appearance
			m_titleLabel.alpha = 1f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
			m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_END_POS;

			// Hide content
			m_contentContainer.SetActive(false);

			// Try to retrieve list of suggested clans
			// Request data from server
			if(GameSparksClanManager.Instance != null) {
				// The callback can run later, and it changes state even if the screen has moved on
				// by then.
				GameSparksClanManager.Instance.QuerySuggestedClans(OnQuerySuggestedClansCallback);
			}
		} break;

		case State.IDLE: {
			// Unload overlays
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Hide();

			// Enable input
			TopBar.Instance.allowInput = true;

			// Adjust appearance
			m_titleLabel.alpha = 1f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
			m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_END_POS;

			// Mark as ready
			m_contentContainer.SetActive(true);

			// Notify
			EventManager.RaiseOnMenuScreenTransitionEnded(this);
		} break;

		case State.TITLE_DISAPPEARING: {
			// Unload overlays
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Hide();

			// Notify
			EventManager.RaiseOnMenuScreenTransitionStarted(this);

			// Disable input
			TopBar.Instance.allowInput = false;
		} break;

		case State.ELEMENTS_EXITING: {
			// Unload overlays
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Hide();

			// Adjust appearance
			m_titleLabel.alpha = 0f;

			// SFX
			Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", Fabric.EventAction.PlaySound);
		} break;

		case State.ERROR: {
			// Unload everything and show error overlay
			MenuConnectingOverlay.Instance.Hide();
			m_contentContainer.SetActive(false);
			MenuErrorOverlay.Instance.Show(
				StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_CAPTION"),
				StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_TEXT"));
		} break;

		case State.DONE: {
			// Unload overlays
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Hide();

			// Adjust appearance
			m_titleLabel.alpha = 0f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
			m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;

			// Check new screen to go
			if(string.IsNullOrEmpty(m_selectedScreenID)) {
				// Try to go back
				if(!MenuManager.Instance.Back()) {
					// No where to go back, it's the initial screen! Load main screen
					MenuManager.Instance.SetScreen("BaseScreen", true);
				}
			} else {
				// If a new screen has been selected, go there
				MenuManager.Instance.SetScreen(m_selectedScreenID, m_selectedScreenParam, false);
			}
		} break;
		}
	}
}

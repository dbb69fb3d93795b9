using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Special Events screen.
/// </summary>
public class ScheduledEventsScreen : MenuScreen {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const float REFRESH_INTERVAL = 1f;	// Refresh every 1 second
	/// <summary>
	/// The music event is posted only when it is not already playing, so returning from another
	/// menu does not restart the track.
	/// </summary>
	private const string MUSIC_EVENT_ID = "Sound/Music/Menu";
	
	//------------------------------------------------------------------//
	// ENUMS															//
	//------------------------------------------------------------------//
	private enum State {
		FADING_IN,
		TITLE_APPEARING,
		ELEMENTS_ENTERING,
		IDLE,
		TITLE_DISAPPEARING,
		ELEMENTS_EXITING,
		DONE
	};

	//------------------------------------------------------------------//
	// STATIC DATA														//
	//------------------------------------------------------------------//
    private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_START_POS = new Vector3(0f, -1640f, 0f);  // Relative to where the elements are
    /// <summary>
    /// START_POS sits 1640 units below the container's rest position. Entering eases START to END
    /// and exiting eases END back to START, both with OUT_CUBIC.
    /// </summary>
    private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_END_POS = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Indexed by (int)State, so the order must match the State enum exactly. Zero entries mark
    /// states with no timed exit.
    /// </summary>
    private static readonly float[] STATE_DURATION = new float[] {
		0.50f,  // FADING_IN
		0.15f,  // TITLE_APPEARING
		0.25f,  // ELEMENTS_ENTERING
		0f,     // IDLE
		0.15f,  // TITLE_DISAPPEARING
		0.25f,  // ELEMENTS_EXITING
		0f      // DONE
	};

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// Attributes
	private State m_state = State.FADING_IN;
	private float m_timer = 0f;

	// Components
	private UITable m_table = null;

	// Data
	private Dictionary<string, ScheduledEventElement> m_events = null;
	private string m_selectedScreenID = null;
	private string m_selectedScreenParam = null;

	// UI
	private UILabel m_titleLabel = null;
    private Transform m_bottomElementsAnimationContainer = null;
	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Second-stage initialization.
	/// </summary>
	protected override void OnInit() {
		// Initialize members
		Utils.BindComponent<UITable>(ref m_table, "Table", transform);
		Utils.BindComponent<UILabel>(ref m_titleLabel, "Title", transform);
        Utils.BindTransform(ref m_bottomElementsAnimationContainer, "BottomElementsAnimationContainer", transform);
        m_events = new Dictionary<string, ScheduledEventElement>();
	}

	/// <summary>
	/// This screen has been requested to be shown.
	/// </summary>
	/// <param name="_params">Params received to show the screen.</param>
	protected override void OnShow(string[] _params) {
		// Show the top bar
		TopBar.Instance.Show(TopBar.Mode.BACK);
		// Top bar input stays off until the IDLE state re-enables it, so navigation cannot
		// interrupt the entry animation.
		TopBar.Instance.allowInput = false;

		// Hide the map
		RegionMap.Instance.Hide();

		// Allow mission complete notification to show
		MissionCompleteNotification.Instance.allow = true;

		// List all existing events
		Refresh();

		// Mark all events as seen
		MarkEventsAsSeen();

		// Start menu music
		if(!FabricUtils.IsAlreadyPlaying(MUSIC_EVENT_ID)) {
			Fabric.EventManager.Instance.PostEvent(MUSIC_EVENT_ID, Fabric.EventAction.PlaySound);
		}

		// Start transition
		if(_params != null && _params.Length > 0 && !string.IsNullOrEmpty(_params[0]) && _params[0].ToLower() == "fade") {
			// Only a first param of "fade", in any case, plays the full fade-in. Null, empty or
			// any other params start directly at the title animation.
			SetState(State.FADING_IN);
		} else {
			SetState(State.TITLE_APPEARING);
		}

		// Analytics
		AnalyticsManager.Instance.Report("scheduled-events-screen-shown");
	}

	/// <summary>
	/// This screen has been requested to be hidden.
	/// </summary>
	protected override void OnHide() {
	}

	/// <summary>
	/// The GameObject this component is attached to has just been enabled.
	/// </summary>
	public void OnEnable() {

	}

	/// <summary>
	/// The GameObject this component is attached to has just been disabled.
	/// </summary>
	public void OnDisable() {

	}

	/// <summary>
	/// Update call.
	/// </summary>
	private void Update() {
		// Don't update if not yet initialized
		if(!m_initialized) {
			return;
		}

		// Back button pressed?
		if(Input.GetKeyDown(KeyCode.Escape) && m_state == State.IDLE && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton")) {
			// Same behaviour than the top bar back button
			OnBackNavigation();
			// Returns before the timer and state machine run, so this frame does not advance the
			// exit animation.
			return;
		}

		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// Depending on the current state
		switch(m_state) {
			// NO INPUT STATES /////////////////////////
			case State.FADING_IN: {
				// FADING_IN only waits for MenuFader, whose fade was started in SetState with this
				// same 0.5 second duration.
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.TITLE_APPEARING);
				}
			} break;

			case State.TITLE_APPEARING: {
				// Fade in title label
				m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.ELEMENTS_ENTERING);
				}
			} break;

			case State.ELEMENTS_ENTERING: {
                // Move bottom elements in
                m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_START_POS, BOTTOM_ELEMENTS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.IDLE);
				}
			} break;
			//////////////////////////////////////////

			// INPUT ALLOWED STATES  /////////////////
			case State.IDLE: {
				// Refresh list at regular intervals
				if(m_timer >= REFRESH_INTERVAL) {
					Refresh();
					// Subtracting one interval instead of zeroing keeps the one-second cadence.
					// With a timer of 1.03 after a frame, 0.03 carries over and the next refresh
					// comes at 2.0 total.
					m_timer -= 1f;
				}
			} break;
			//////////////////////////////////////////

			// NO INPUT STATES ///////////////////////
			case State.TITLE_DISAPPEARING: {
				// Fade out title label
				m_titleLabel.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.ELEMENTS_EXITING);
				}
			} break;

			case State.ELEMENTS_EXITING: {
                // Move bottom elements out
               m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_END_POS, BOTTOM_ELEMENTS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DONE);
				}
			} break;
			//////////////////////////////////////////
		}

	}

	/// <summary>
	/// Called when a button is clicked
	/// </summary>
	/// <param name="name">Button name.</param>
	protected override void OnButtonClicked(string name) {
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Refresh, list all existing events.
	/// </summary>
	private void Refresh() {
		// Request a refresh in the Schedule Manager
		ScheduleManager.Instance.Refresh();

		// Find out if events have been added or removed
		bool refreshCellElements = false;

		// Disappeared events
		foreach(ScheduledEventElement element in m_events.Values) {
			// Only sets a flag and never removes anything here, because m_events cannot be
			// modified while it is enumerated. Expired elements are dropped later by the full
			// rebuild.
			if (element.scheduleEntry.endingDate <= OnlineTimeManager.Instance.GetTime()) {
				refreshCellElements = true;
				continue;
			}
		}

		// New events
		foreach(ScheduleManager.Entry entry in ScheduleManager.Instance.activeEvents) {
			// Ids that are only missing from activeEvents are not checked, so the list is rebuilt
			// only when an event has expired locally or a new id has appeared.
			if(!m_events.ContainsKey(entry.id)) {
				refreshCellElements = true;
				break;
			}
		}

		// Refresh all event elements
		if(!refreshCellElements) {
			foreach(ScheduledEventElement entry in m_events.Values) {
				entry.Refresh();
			}
		}
		
		// Recreate all event elements
		else {
			// Remove all existing elements
			foreach(ScheduledEventElement entry in m_events.Values) {
				// Every element is destroyed and the dictionary cleared before the rebuild, so
				// m_events.Add below never sees a duplicate key. That holds only if activeEvents
				// itself holds no repeated id.
				Destroy(entry.gameObject);
			}
			m_events.Clear();

			// Create from scratch an element for each active event
			foreach(ScheduleManager.Entry entry in ScheduleManager.Instance.activeEvents) {
				// Create new entry
				ScheduledEventElement element = ScheduledEventElement.Create(
					m_table, 
					entry, 
					new ScheduledEventElement.ClickCallback(OnEventClicked), 
					new ScheduledEventElement.LevelSelectedCallback(OnEventLevelSelected)
				);
				m_events.Add(entry.id, element);
			}

			// Request table reorder
			m_table.repositionNow = true;
		}
	}

	/// <summary>
	/// An event has been clicked.
	/// </summary>
	/// <param name="_element">Event clicked.</param>
	private void OnEventClicked(ScheduledEventElement _element) {
		// Only if state allows it
		if(m_state != State.IDLE) return;

		// Open/close all event elements
		foreach(ScheduledEventElement element in m_events.Values) {
			// Clicking an element that is already open closes it, since only a closed element
			// takes the Open branch. This leaves at most one element open.
			if(element == _element && !element.isOpen) {
				element.Open();
			} else {
				element.Close();
			}
		}
	}

	/// <summary>
	/// Callback method when a level in the list is selected.
	/// </summary>
	/// <param name="_eventID">The clicked event ID.</param>
	/// <param name="_levelID">The clicked level's ID.</param>
	private void OnEventLevelSelected(string _eventID, string _levelID) {
		// Only if state allows it
		if(m_state != State.IDLE) return;

		// Launch the selected event!!
		LevelManager.Instance.mode = LevelManager.Mode.SCHEDULED_EVENT;

		// Set target level
		LevelManager.Instance.scheduledEvents.SetEvent(_eventID);
		LevelManager.Instance.scheduledEvents.SetLevel(_levelID);

		// Go to game!
		m_selectedScreenID = "PreBattleScreen";
		m_selectedScreenParam = "reset";
		// The level is launched only after the exit animation. DONE reads m_selectedScreenID and
		// switches to PreBattleScreen with the "reset" param.
		SetState(State.TITLE_DISAPPEARING);
	}

	/// <summary>
	/// Intercept the back key.
	/// </summary>
	/// <returns><c>true</c> if the event wants to consume the back key.</returns>
	public override bool OnBackNavigation() {
		// Discard if already in DONE state
		if(m_state == State.DONE) {
			return true;
		}

		// Only if idle
		if(m_state == State.IDLE) {
			// Return to base
			m_selectedScreenID = string.Empty;
			// An empty id makes DONE go back through MenuManager, and fall back to BaseScreen when
			// Back() returns false.
			SetState(State.TITLE_DISAPPEARING);
		}

		// We don't want the event anymore
		return false;
	}

	/// <summary>
	/// Set all displayed events as seen.
	/// </summary>
	private void MarkEventsAsSeen() {
		// Store whether the profile has changed
		bool profileChanged = false;

		// Mark all displayed events as seen
		foreach(string eventID in m_events.Keys) {
			// Only change status for NEW events
			if(Profile.Instance.scheduledEvents.GetEventStatus(eventID) == ProfileScheduledEvents.EventEntry.Status.NEW) {
				profileChanged = true;
				// The event's ending date is stored along with the SEEN status.
				Profile.Instance.scheduledEvents.SetEventStatus(eventID, ProfileScheduledEvents.EventEntry.Status.SEEN, m_events[eventID].scheduleEntry.endingDate);
			}
		}

		// Persist
		if(profileChanged) {
			// Save runs only when at least one status changed, so showing a screen with nothing
			// new causes no write.
			Profile.Instance.Save();
		}
	}

	/// <summary>
	/// Change state and apply all the required changes.
	/// </summary>
	/// <param name="_state">The new state.</param>
	private void SetState(State _state) {
		// Store new state
		m_state = _state;
		// Every state starts its own timer from zero. The Update easing uses m_timer as elapsed
		// time within the current state.
		m_timer = 0f;

		// Perform customizations
		switch(m_state) {
			case State.FADING_IN: {
				// Init vars for smoother animations
				MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
				m_titleLabel.alpha = 0f;
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;

				// Open the element of the current event, collapse the rest
				if(LevelManager.Instance.scheduledEvents != null && LevelManager.Instance.scheduledEvents.currentEvent != null) {
					// Open/close all event elements
					foreach(ScheduledEventElement element in m_events.Values) {
						// Nothing is opened when currentEvent is null. When an event is set, only
						// its element opens and the others collapse.
						if(element.eventID == LevelManager.Instance.scheduledEvents.currentEvent.id && !element.isOpen) {
							element.Open();
						} else {
							element.Close();
						}
					}
				}
			} break;

			case State.TITLE_APPEARING: {
				// Init vars for smoother animations
				m_titleLabel.alpha = 0f;
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;

				// Update the event list
				m_table.repositionNow = true;
			} break;

			case State.ELEMENTS_ENTERING: {
				// Init UI for the smoother animations
				m_titleLabel.alpha = 1f;
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;

				// FX!
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", Fabric.EventAction.PlaySound);
			} break;

			case State.IDLE: {
				// Enable top bar
				TopBar.Instance.allowInput = true;

				// Make sure all elements have final values
				m_titleLabel.alpha = 1f;
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
			} break;

			case State.TITLE_DISAPPEARING: {
				// Disable top bar
				TopBar.Instance.allowInput = false;
			} break;

			case State.ELEMENTS_EXITING: {
				// Prepare UI for animations
				m_titleLabel.alpha = 0f;

				// FX!
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", Fabric.EventAction.PlaySound);
			} break;

			case State.DONE: {
				// Make sure all elements have values
				m_titleLabel.alpha = 0f;
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;

				// Change screen or go back to menu
				if(string.IsNullOrEmpty(m_selectedScreenID)) {
					// Back() returning false means there was nothing to go back to, so BaseScreen
					// is used instead.
					if(!MenuManager.Instance.Back()) {
						MenuManager.Instance.SetScreen("BaseScreen");
					}
				} else {
					MenuManager.Instance.SetScreen(m_selectedScreenID, m_selectedScreenParam);
				}
			} break;
		}
	}
}

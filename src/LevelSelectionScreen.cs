/*
 * Drives the campaign region map menu. It shows the current region's map, lets the player step
 * between regions, and leaves for the creatures, gacha, inventory, pre-battle or level-loading
 * screen, or goes back. Update and SetState run an optional fade, slide the bottom and side button
 * containers in, and sit IDLE while buttons, map level clicks and Escape are handled. The exit
 * then slides the containers out, and DONE switches screens according to m_selectedScreenID.
 * Progress gates decide which buttons appear and where actions lead; OnShow subscribes to gate
 * changes and OnHide unsubscribes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelSelectionScreen : MenuScreen
{	
    //-----------------------------------------------
	// Internal types, constants and statics
	//-----------------------------------------------
    private enum State {
		/// <summary>
		/// Order matters: each value's position indexes STATE_DURATION.
		/// </summary>
		FADING_IN,
		ELEMENTS_ENTERING,
		IDLE,
		ELEMENTS_EXITING,
		DONE		
	}

    /// <summary>
    /// Hidden offsets for the containers. ELEMENTS_ENTERING eases from START to END and
    /// ELEMENTS_EXITING eases back. The bottom buttons travel 430 units vertically and the side
    /// buttons 212 units horizontally.
    /// </summary>
    private static readonly Vector3 BOTTOM_BUTTONS_ANIMATION_START_POS = new Vector3(0, -430, 0);
    private static readonly Vector3 BOTTOM_BUTTONS_ANIMATION_END_POS = new Vector3(0, 0, 0);

    private static readonly Vector3 SIDE_BUTTONS_ANIMATION_START_POS = new Vector3(-212, 0, 0);
    private static readonly Vector3 SIDE_BUTTONS_ANIMATION_END_POS = new Vector3(0, 0, 0);

	/// <summary>
	/// Seconds per state, indexed by (int)State; IDLE and DONE are never left by the timer.
	/// </summary>
	private static readonly float[] STATE_DURATION = {
		0.25f,	// FADING_IN
		0.25f,	// ELEMENTS_ENTERING
		0,		// IDLE
		0.25f,	// ELEMENTS_EXITING
        0       // DONE
	};

	/// <summary>
	/// Posted in OnShow unless FabricUtils reports it is already playing, so showing the screen
	/// again does not restart the music.
	/// </summary>
	private const string MUSIC_EVENT_ID = "Sound/Music/Menu";

    // State
    private State m_state = State.FADING_IN;
    /// <summary>
    /// Unscaled seconds in the current state, reset by SetState.
    /// </summary>
    private float m_timer = 0f;

	// Region navigation
	private UILabel m_regionIndexLabel;
	private UILabel m_regionNameLabel;
	private UIButton m_prevRegionButton;
	private UIButton m_nextRegionButton;

	// Missions
	private UIButton m_missionsButton;
	private GameObject m_completedMissionsContainer;
	private UILabel m_completedMissionsLabel;

	// Bottom buttons
	private UIGrid m_buttonsGrid;
	private UIButton m_creaturesButton;
	private UIButton m_inventoryButton;

	// Animation container
	private Transform m_bottomButtonsAnimationContainer;
	private Transform m_sideButtonsAnimationContainer;

	// On done
	private string m_selectedScreenID;
	private string m_selectedScreenParam;

    protected override void OnInit() {		
		Utils.BindComponent(ref m_regionIndexLabel, "RegionIndexLabel", transform);
		Utils.BindComponent(ref m_regionNameLabel, "RegionNameLabel", transform);
		Utils.BindComponent(ref m_prevRegionButton, "PrevRegionButton", transform);
		Utils.BindComponent(ref m_nextRegionButton, "NextRegionButton", transform);
		Utils.BindComponent(ref m_missionsButton, "MissionsButton", transform);		
		Utils.BindGameObject(ref m_completedMissionsContainer, "CompletedMissions", transform);
		// Looked up under the container bound on the line above, so that binding must come first.
		Utils.BindComponent(ref m_completedMissionsLabel, "CompletedMissionsLabel", m_completedMissionsContainer.transform);
		Utils.BindComponent(ref m_buttonsGrid, "ButtonsGrid", transform);
		Utils.BindComponent(ref m_creaturesButton, "CreaturesButton", transform);
		Utils.BindComponent(ref m_inventoryButton, "InventoryButton", transform);
		Utils.BindTransform(ref m_bottomButtonsAnimationContainer, "BottomElementsAnimationContainer", transform);
		Utils.BindTransform(ref m_sideButtonsAnimationContainer, "SideButtonsAnimationContainer", transform);

		// Map level clicks are routed to OnLevelButtonClicked, which makes its own checks for the
		// state, gate and tutorial.
		RegionMap.Instance.clickCallback = OnLevelButtonClicked;
    }

    protected override void OnShow(string _param) {
		// Show top bar
		TopBar.Instance.Show((ProgressGateManager.Instance.IsOpen("base-screen")) ? TopBar.Mode.TYPE_1 : TopBar.Mode.TYPE_2);
		TopBar.Instance.allowInput = false;

		// Hide single creature room
		SingleCreatureRoom.Instance.Hide();

		// Allow mission complete notification popup
		MissionCompleteNotification.Instance.allow = true;

		// Clears any target from a previous visit.
		m_selectedScreenID = string.Empty;

		if( !FabricUtils.IsAlreadyPlaying( MUSIC_EVENT_ID ) ) {
			Fabric.EventManager.Instance.PostEvent( MUSIC_EVENT_ID, Fabric.EventAction.PlaySound );
		}

		// Refresh map 
		Refresh();

		// Subscribe to EventManager
		EventManager.OnProgressGateChanged += OnProgressGateChanged;

		// Start transition
		if(!string.IsNullOrEmpty(_param) && _param == "fade") {
			// Only the exact parameter "fade" runs the fader first; null, empty or any other value
			// starts the slide-in directly.
			SetState(State.FADING_IN);
		} else {
			SetState(State.ELEMENTS_ENTERING);
		}
    }

    /// <summary>
    /// Matches the subscription in OnShow so a hidden screen stops reacting to gate changes.
    /// </summary>
    protected override void OnHide() {
		// Unsubscribe from EventManager
		EventManager.OnProgressGateChanged -= OnProgressGateChanged;
	}


    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update()
    {
		// Escape is honoured only in IDLE with input enabled.
		if(!m_initialized) return;

		// Back confirmation dialog (or exit game if this is root screen)
		if(Input.GetKeyDown(KeyCode.Escape) && IsInputEnabled() && m_state == State.IDLE) {
			// In any other case, we need confirmation
			// Show map back button at the same time as the pop-up (will add pressing delay otherwise)
			if(TutorialManager.Instance.IsButtonAllowed("TopBarBackButton") && ProgressGateManager.Instance.IsOpen("base-screen")) {				
				// With the tutorial allowing the top bar back button and the base screen open,
				// Escape acts as back navigation. Otherwise it asks whether to quit the game.
				OnBackNavigation();
			} 
			else {
				// Show pop-up (exit game confirmation)
				PopupManager.Instance.Show(
						"ExitConfirmationPopup",
						OnExitConfirmationPopupClosed,
						null,
						false
				);	
			}
			
			// Returning here skips the button refresh and state update for this frame.
			return;
		}

		// Refresh mission counter
		RefreshMissionsCounter();

		// Enable only purchased buttons
		m_missionsButton.gameObject.SetActive( ProgressGateManager.Instance.IsOpen("missions") );
		// Button visibility is read from the gates every frame, so a gate change shows up without
		// an event.
		m_creaturesButton.gameObject.SetActive( ProgressGateManager.Instance.IsOpen("creatures-screen") );
		m_inventoryButton.gameObject.SetActive( ProgressGateManager.Instance.IsOpen("inventory-screen") );
		
        // Update state
        m_timer += Time.unscaledDeltaTime;
		// Timer-driven states advance here; IDLE and DONE only wait.
		switch(m_state) {
			case State.FADING_IN: {
				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.ELEMENTS_ENTERING);
				}
			} break;

			case State.ELEMENTS_ENTERING: {
				// Animate container elements
				m_bottomButtonsAnimationContainer.localPosition = Easing.Apply(BOTTOM_BUTTONS_ANIMATION_START_POS, BOTTOM_BUTTONS_ANIMATION_END_POS, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC);
				// Both containers share the timer and curve, so they arrive together; entering
				// IDLE then snaps them to the exact END positions.
				m_sideButtonsAnimationContainer.localPosition = Easing.Apply(SIDE_BUTTONS_ANIMATION_START_POS, SIDE_BUTTONS_ANIMATION_END_POS, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC);

				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.IDLE);
				}
			} break;

			case State.IDLE: {				
            } break;

			case State.ELEMENTS_EXITING: {
				// Animate container elements
				m_bottomButtonsAnimationContainer.localPosition = Easing.Apply(BOTTOM_BUTTONS_ANIMATION_END_POS, BOTTOM_BUTTONS_ANIMATION_START_POS, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC);
				// Reverse of ELEMENTS_ENTERING: END back to START.
				m_sideButtonsAnimationContainer.localPosition = Easing.Apply(SIDE_BUTTONS_ANIMATION_END_POS, SIDE_BUTTONS_ANIMATION_START_POS, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC);

				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.DONE);
				}
			} break;

			case State.DONE: {
            } break;
        }
	}

    /// <summary>
    /// Every button is ignored unless the tutorial allows it by name and the screen is IDLE.
    /// Navigation buttons set a target and start ELEMENTS_EXITING, region buttons refresh in place,
    /// and the missions button opens a popup.
    /// </summary>
    protected override void OnButtonClicked(string _name) {
		// Can only be pressed if it's allowed by the tutorial manager
		if(!TutorialManager.Instance.IsButtonAllowed(_name) || m_state != State.IDLE) return;

		switch(_name) {
			case "CreaturesButton": {
				// Report
				AnalyticsManager.Instance.Report("creatures-button-pressed", "screenID", this.gameObject.name, false);

				m_selectedScreenID = "CreaturesScreen";
				m_selectedScreenParam = "reset";
				SetState(State.ELEMENTS_EXITING);
			} break;

			// Needs the gacha-screen gate. If the selection gate is also open it goes to
			// GachaSelectionScreen, otherwise to GachaScreen with the "tutorial" parameter.
			case "GachaButton": {
				if(ProgressGateManager.Instance.IsOpen("gacha-screen")) {
					// Report
					AnalyticsManager.Instance.Report("gacha-button-pressed", "screenID", this.gameObject.name, false);

					// Moving on to gacha screen or gacha selection screen
					if(ProgressGateManager.Instance.IsOpen("gacha-selection-screen")) {
						m_selectedScreenID = "GachaSelectionScreen";
						m_selectedScreenParam = string.Empty;
						SetState(State.ELEMENTS_EXITING);
					} else {
						m_selectedScreenID = "GachaScreen";
						m_selectedScreenParam = "tutorial";
						SetState(State.ELEMENTS_EXITING);
					}
				}
			} break;

			case "InventoryButton": {
				// Report
				AnalyticsManager.Instance.Report("inventory-button-pressed", "screenID", this.gameObject.name, false);

				m_selectedScreenID = "InventoryScreen";
				m_selectedScreenParam = string.Empty;
				SetState(State.ELEMENTS_EXITING);
			} break;

			case "PrevRegionButton": {
				int index = LevelManager.Instance.currentCampaignRegion.index;
				if(index > 0) {
					// Switches the current region by ID; Refresh then reloads the map, labels and
					// counter.
					LevelManager.Instance.SetCampaignRegion(LevelManager.Instance.campaignRegions[index - 1].id);
					Refresh();
				}
			} break;

			case "NextRegionButton": {
				int index = LevelManager.Instance.currentCampaignRegion.index;
				// Region steps stay inside campaignRegions. With 5 regions, index 4 has no next
				// one because 4 < 5 - 1 fails.
				if(index < LevelManager.Instance.campaignRegions.Count - 1) {
					LevelManager.Instance.SetCampaignRegion(LevelManager.Instance.campaignRegions[index + 1].id);
					Refresh();
				}				
			} break;

			case "MissionsButton": {
				PopupManager.Instance.Show(
						"MissionsPopup",
						OnMissionsPopupClosed,
						null,
						false
				);	
			} break;
		}
    }

	/// <summary>
	/// Picks the level to select. A region that is not LOCKED uses the profile's maxUnlockedLevel,
	/// and a locked one uses its first level. Refresh then loads the map, updates navigation and
	/// the mission badge, and reports the region's status and completed level count.
	/// </summary>
	private void Refresh() {
		// Show new region map selecting the correct level
		string targetLevel = "";
		if(Profile.Instance.campaign.GetRegionStatus(LevelManager.Instance.currentCampaignRegion.id) != ZoneStatus.LOCKED) {
			targetLevel = Profile.Instance.campaign.regions[LevelManager.Instance.currentCampaignRegion.id].maxUnlockedLevel;
		} else {
			// Requires a locked region to list at least one level.
			targetLevel = LevelManager.Instance.currentCampaignRegion.levels[0].id;
		}
		LevelManager.Instance.SetCampaignLevel(targetLevel);
		RegionMap.Instance.Load(LevelManager.Instance.currentCampaignRegion.id);

		// Refresh region navigation
		RefreshNavigation();

		// Refresh mission counter
		RefreshMissionsCounter();

		// Report
		AnalyticsManager.Instance.Report(
			"region-map-shown",
			new Dictionary<string, string> {
				{ "regionID", LevelManager.Instance.currentCampaignRegion.id },
				{ "regionStatus", Profile.Instance.campaign.GetRegionStatus( LevelManager.Instance.currentCampaignRegion.id ).ToString().ToLower() },
				{ "completedLevels", Profile.Instance.campaign.GetRegionCompletedLevels( LevelManager.Instance.currentCampaignRegion.id ).ToString() }
			},
			false
		);
	}

	private void RefreshNavigation() {
		// Shows the index 1-based: index 0 is displayed as 1 in the localized format.
		m_regionIndexLabel.text = string.Format(StringManager.Instance.GetString("LEVEL_SELECTION_REGION_INDEX_FORMAT"), (LevelManager.Instance.currentCampaignRegion.index + 1));
		m_regionNameLabel.text = StringManager.Instance.GetString(LevelManager.Instance.currentCampaignRegion.displayName);
		// The arrows are disabled at either end, matching the bounds the button handlers check.
		m_prevRegionButton.isEnabled = LevelManager.Instance.currentCampaignRegion.index > 0;
		m_nextRegionButton.isEnabled = LevelManager.Instance.currentCampaignRegion.index < LevelManager.Instance.campaignRegions.Count - 1;
	}

	private void RefreshMissionsCounter() {
		// The badge appears only when at least one mission has a pending reward and the missions
		// gate is open.
		if(MissionsManager.Instance.GetRewardPendingMissionsCount() > 0 && ProgressGateManager.Instance.IsOpen("missions")) {
			m_completedMissionsContainer.SetActive(true);
			m_completedMissionsLabel.text = MissionsManager.Instance.GetRewardPendingMissionsCount().ToString();
		} else {
			m_completedMissionsContainer.SetActive(false);
		}
	}

	/// <summary>
	/// Only two gates matter here: base-screen changes the top bar mode and missions toggles its
	/// button.
	/// </summary>
	private void OnProgressGateChanged(string _gate) {
		if(_gate == "base-screen") {
			TopBar.Instance.Show( (ProgressGateManager.Instance.IsOpen("base-screen")) ? TopBar.Mode.TYPE_1 : TopBar.Mode.TYPE_2 );
		} else if(_gate == "missions") {
			m_missionsButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("missions"));
		}
	}

	/// <summary>
	/// Recounts pending missions once the popup closes.
	/// </summary>
	private void OnMissionsPopupClosed(bool _canceled, string[] _param) {
		RefreshMissionsCounter();
	}

	/// <summary>
	/// A map level click counts only in IDLE, with the level-selection gate open and the tutorial
	/// allowing that level ID.
	/// </summary>
	private void OnLevelButtonClicked(string _levelID) {
		if(m_state != State.IDLE) return;
		if(!ProgressGateManager.Instance.IsOpen("level-selection")) return;
		if(!TutorialManager.Instance.IsButtonAllowed(_levelID)) return;

		LevelManager.Instance.mode = LevelManager.Mode.CAMPAIGN;
		LevelManager.Instance.SetCampaignLevel(_levelID);
		// Campaign play from this screen always starts with a team size of 4.
		Profile.Instance.player.teamSize = 4;

		AnalyticsManager.Instance.Report(
			"region-map-level-button-pressed",
			new Dictionary<string, string> {
				{ "regionID", LevelManager.Instance.currentCampaignRegion.id },
				{ "levelID", LevelManager.Instance.currentCampaignLevel.id }
			},
			false
		);

		// Raised with the level ID as the button name, before the exit starts.
		EventManager.RaiseOnMenuButtonPressed(this, _levelID);

		// Move on
		if(ProgressGateManager.Instance.IsOpen("pre-battle-screen")) {
			// Goes to PreBattleScreen when its gate is open, otherwise straight to
			// LevelLoadingScreen.
			m_selectedScreenID = "PreBattleScreen";
			m_selectedScreenParam = string.Empty;
			SetState(State.ELEMENTS_EXITING);
		} else {
			m_selectedScreenID = "LevelLoadingScreen";
			m_selectedScreenParam = string.Empty;
			SetState(State.ELEMENTS_EXITING);
		}
	}

    /// <summary>
    /// Raises the back navigation event.
    /// </summary>
    public override bool OnBackNavigation() {
		// Returns true only once DONE, leaving the back event to the caller. In IDLE it starts an
		// exit with no target, which DONE turns into MenuManager.Back; in any other state the
		// event is consumed and nothing happens.
		if(m_state == State.DONE) {
			// This transition is already finished. Let the base screen
			// proccess this BackNavigation event.
			return true;
		}

		// If we are idle, we can start the exit transition of this screen and mark
		// the BackNavigation event as processed
		if(m_state == State.IDLE) {
			m_selectedScreenID = string.Empty;
			SetState(State.ELEMENTS_EXITING);			
		}

		return false;
	}

    /// <summary>
    /// Raises the exit confirmation popup closed event.
    /// </summary>
    private void OnExitConfirmationPopupClosed(bool _canceled, string[] _param) {
		// Go back to map no matter what
		PopupManager.Instance.Back();

		// Quit game if pressed the quit game button
		if(!_canceled) {
			// Quits only when the popup was not cancelled; the popup is dismissed in both cases.
			Application.Quit();
		}
	}

    /// <summary>
    /// Set the internal state.
    /// </summary>
    /// <param name="_state">State.</param>
    private void SetState(State _state) {
        // Every transition goes through here, so the timer restarts and entry actions run once.
        m_state = _state;
        m_timer = 0f;

        switch(m_state) {
			case State.FADING_IN: {
				// The fade lasts this state's 0.25 s, with the containers already parked at their
				// hidden positions.
				MenuFader.Instance.FadeIn(STATE_DURATION[ (int)m_state ]);
				m_bottomButtonsAnimationContainer.localPosition = BOTTOM_BUTTONS_ANIMATION_START_POS;
				m_sideButtonsAnimationContainer.localPosition = SIDE_BUTTONS_ANIMATION_START_POS;
			} break;

			case State.ELEMENTS_ENTERING: {
				// Hides the fader on both entry paths: after FADING_IN, and when OnShow skips the
				// fade.
				MenuFader.Instance.Hide();
				m_bottomButtonsAnimationContainer.localPosition = BOTTOM_BUTTONS_ANIMATION_START_POS;
				m_sideButtonsAnimationContainer.localPosition = SIDE_BUTTONS_ANIMATION_START_POS;
			} break;

			case State.IDLE: {
				MenuFader.Instance.Hide();
				// Top bar input comes back only here, after the slide-in.
				TopBar.Instance.allowInput = true;
				m_bottomButtonsAnimationContainer.localPosition = BOTTOM_BUTTONS_ANIMATION_END_POS;
				m_sideButtonsAnimationContainer.localPosition = SIDE_BUTTONS_ANIMATION_END_POS;
				
				// Notify transition ended
				EventManager.RaiseOnMenuScreenTransitionEnded(this);
			} break;

			// Locks the top bar as soon as the exit starts, so it cannot be pressed during the
			// slide-out.
			case State.ELEMENTS_EXITING: {
				// Disable all buttons ("close" button in top bar)
				TopBar.Instance.allowInput = false;
				
				// Notify transition started
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
			} break;

			case State.DONE: {
				// Parks the containers hidden before leaving, so the next show starts from there.
				m_bottomButtonsAnimationContainer.localPosition = BOTTOM_BUTTONS_ANIMATION_START_POS;
				m_sideButtonsAnimationContainer.localPosition = SIDE_BUTTONS_ANIMATION_START_POS;

				if(string.IsNullOrEmpty(m_selectedScreenID)) {
					// With an empty target it goes back; if Back returns false, BaseScreen is set
					// instead.
					if(!MenuManager.Instance.Back()) {
						MenuManager.Instance.SetScreen("BaseScreen", true);
					}
				} else {
					// An explicit target is opened with its stored parameter.
					MenuManager.Instance.SetScreen(m_selectedScreenID, m_selectedScreenParam, false);
				}
			} break;
        }
    }
}

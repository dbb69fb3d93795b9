using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Campaign region map screen.
/// </summary>
public class CampaignScreen : MenuScreen
{	
	/// <summary>
	/// The order of these values must match STATE_DURATION, which is indexed by (int)State.
	/// Reordering or inserting a state without editing that array gives each state another state's
	/// duration.
	/// </summary>
	private enum State
	{
		FADING_IN,
		ELEMENTS_ENTERING,
		IDLE,
        RETRIEVING_CLAN_DATA,
        CLAN_DATA_ERROR,
        ELEMENTS_EXITING,
		DONE
	}

    /// <summary>
    /// Bottom elements enter from 430 units below their resting position. ELEMENTS_EXITING runs the
    /// same pair in reverse, so these values define both directions.
    /// </summary>
    private static readonly Vector3 BOTTOM_BUTTONS_ANIMATION_START_POS = new Vector3(0f, -430f, 0f);
    private static readonly Vector3 BOTTOM_BUTTONS_ANIMATION_END_POS = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Side buttons slide in from 212 units to the left, and slide back out along the same path on
    /// exit.
    /// </summary>
    private static readonly Vector3 SIDE_BUTTONS_ANIMATION_START_POS = new Vector3(-212f, 0f, 0f);
    private static readonly Vector3 SIDE_BUTTONS_ANIMATION_END_POS = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// One entry per State value, in enum order (7 of each). IDLE, RETRIEVING_CLAN_DATA,
    /// CLAN_DATA_ERROR and DONE have 0 because their timing does not come from this table.
    /// CLAN_DATA_ERROR uses its own 3 second literal instead.
    /// </summary>
    private static readonly float[] STATE_DURATION = { 0.25f, 0.25f, 0f, 0f, 0f, 0.25f, 0f };  // Match with State enum

    private const string MUSIC_EVENT_ID = "Sound/Music/Menu";
	
	// Internal logic
	private State m_state = State.FADING_IN;
	private float m_timer = 0f;

    // Controls
    private UILabel m_regionIndexLabel = null;
    private UILabel m_regionNameLabel = null;
    private UIButton m_prevRegionButton = null;
    private UIButton m_nextRegionButton = null;

    private UIButton m_missionsButton = null;
    private GameObject m_completedMissionsContainer = null;
    private UILabel m_completedMissionsLabel = null;

    private UIGrid m_buttonsGrid = null;
    private UIButton m_creaturesButton = null;
    private UIButton m_inventoryButton = null;
    private UIButton m_clanButton = null;
    private GameObject m_clanLockedContainer = null;
    private UILabel m_clanLockedLabel = null;
	
	// Animation containers
	private Transform m_bottomButtonsAnimationContainer = null;
	private Transform m_sideButtonsAnimationContainer = null;

    // Screen management flow
    private string m_selectedScreenID = string.Empty;
    private string m_selectedScreenParam = string.Empty;

    // Audio
    private string m_currentAmbientTrack = string.Empty;
	
	/// <summary>
	/// Initialization.
	/// </summary>
	override protected void OnInit() {
		// Initialize controls ------------------------------------------------
        Utils.BindComponent<UILabel>(ref m_regionIndexLabel, "RegionIndexLabel", transform);
        Utils.BindComponent<UILabel>(ref m_regionNameLabel, "RegionNameLabel", transform);
        Utils.BindComponent<UIButton>(ref m_prevRegionButton, "PrevRegionButton", transform);
        Utils.BindComponent<UIButton>(ref m_nextRegionButton, "NextRegionButton", transform);

        Utils.BindComponent<UIButton>(ref m_missionsButton, "MissionsButton", transform);
        Utils.BindGameObject(ref m_completedMissionsContainer, "CompletedMissions", transform);
        Utils.BindComponent<UILabel>(ref m_completedMissionsLabel, "CompletedMissionsLabel", m_completedMissionsContainer.transform);
        
        Utils.BindComponent<UIGrid>(ref m_buttonsGrid, "BottomButtonsGrid", transform);
        Utils.BindComponent<UIButton>(ref m_creaturesButton, "CreaturesButton", transform);
        Utils.BindComponent<UIButton>(ref m_inventoryButton, "InventoryButton", transform);
        Utils.BindComponent<UIButton>(ref m_clanButton, "ClanButton", transform);
        Utils.BindGameObject(ref m_clanLockedContainer, "ClanLockedContainer", transform);
        Utils.BindComponent<UILabel>(ref m_clanLockedLabel, "LockedLabel", m_clanLockedContainer.transform);

        Utils.BindTransform(ref m_bottomButtonsAnimationContainer, "BottomElementsAnimationContainer", transform);
        Utils.BindTransform(ref m_sideButtonsAnimationContainer, "SideButtonsAnimationContainer", transform);

        // Region map init
        RegionMap.Instance.clickCallback = OnLevelButtonClicked;
	}
	
	/// <summary>
	/// Screen is about to become visible.
	/// </summary>
	/// <param name="_params">Optional array of parameters that the screen may need.</param>
	override protected void OnShow(string[] _params) {
        // Show top bar
        TopBar.Instance.Show(ProgressGateManager.Instance.IsOpen("base-screen") ? TopBar.Mode.NAVIGATION : TopBar.Mode.SINGLE_BUTTON);
		// Top bar input stays off until SetState(IDLE) turns it back on, so it cannot be used
		// during the enter animation.
		TopBar.Instance.allowInput = false;
		
		// Hide single creature room (if open)
		SingleCreatureRoom.Instance.Hide();

		// Allow missions completed notifications
		MissionCompleteNotification.Instance.allow = true;

        // Initialize internal data
        m_selectedScreenID = string.Empty;
        // Cleared so the Refresh below has no previous track to stop. DONE has already stopped the
        // last visit's track.
        m_currentAmbientTrack = string.Empty;

        // Init and start music
        if(!FabricUtils.IsAlreadyPlaying(MUSIC_EVENT_ID)) {
            // This avoids restarting the menu music when arriving from another menu screen that
            // left it playing.
            Fabric.EventManager.Instance.PostEvent(MUSIC_EVENT_ID, Fabric.EventAction.PlaySound);
        }

        // Initialize loaded profile data
        Refresh();

        // EventManager subscriptions
        EventManager.OnProgressGateChanged += OnProgressGateChanged;
        // Each of these must be matched by the removal in OnHide. Otherwise a hidden screen keeps
        // reacting to gate and profile events, and repeated shows add duplicate handlers.
        EventManager.OnProfileLoaded += OnProfileLoaded;

        // Different animation depending on input param
        if(_params != null && _params.Length > 0 && !string.IsNullOrEmpty(_params[0]) && _params[0].ToLower() == "fade") {
            // Fade
            SetState(State.FADING_IN);
        } else {
            // Elements animation
            SetState(State.ELEMENTS_ENTERING);
        }
	}

    /// <summary>
    /// Screen is about to hide.
    /// </summary>
    override protected void OnHide() {
        // EventManager unsubscription
        EventManager.OnProgressGateChanged -= OnProgressGateChanged;
        EventManager.OnProfileLoaded -= OnProfileLoaded;
    }
	
	/// <summary>
	/// Update.
	/// </summary>
	public void Update() {
		// Don't do anything if not initialized
		if(!m_initialized) return;

        // On Android back button is mapped to Esc key
        if(Input.GetKeyDown(KeyCode.Escape) && IsInputEnabled() && m_state == State.IDLE && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton")) {
            // When the base-screen gate is open, Esc acts as the top bar back button. Before that,
            // this screen is the root, so Esc offers to quit the application.
            if(ProgressGateManager.Instance.IsOpen("base-screen")) {
                OnBackNavigation();
            } else {
                // "Are you sure?" popup
                TutorialMessageVisual.Instance.visible = false;
                PopupManager.Instance.Show("ExitConfirmationPopup", OnExitConfirmationPopupClosed);
            }
            // Returning here skips the rest of this frame's update, including the state machine,
            // once a back or quit action has started.
            return;
        }

        // Update missions counter
        RefreshMissionsCounter();

        // Update buttons' visibility based on progress gates
        m_missionsButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("missions"));
        m_creaturesButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("creatures-screen"));
        m_inventoryButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("inventory-screen"));
        if(m_clanButton != null) m_clanButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("clans"));
        // The gated buttons may appear or hide on any frame, so the grid is told to reposition
        // every frame to close the gaps.
        m_buttonsGrid.repositionNow = true;

		// Update internal states
		m_timer += Time.unscaledDeltaTime;
		// The timer uses unscaled time, so the transitions still advance when Time.timeScale is 0.
		switch(m_state) {
			//--------------------------------------------------
			case State.FADING_IN: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.ELEMENTS_ENTERING);
				}
			} break;
			
			//--------------------------------------------------
			case State.ELEMENTS_ENTERING: {
				// Animate elements
	            m_bottomButtonsAnimationContainer.localPosition = Easing.Apply(
	                BOTTOM_BUTTONS_ANIMATION_START_POS,
	                BOTTOM_BUTTONS_ANIMATION_END_POS,
	                m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

                m_sideButtonsAnimationContainer.localPosition = Easing.Apply(
                    SIDE_BUTTONS_ANIMATION_START_POS,
                    SIDE_BUTTONS_ANIMATION_END_POS,
                    m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// The last eased frame may stop just short of the end position. IDLE snaps the
				// containers exactly into place.
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to idle state
					SetState(State.IDLE);
				}
			} break;
			
			//--------------------------------------------------
			case State.IDLE: {
				// Nothing to do here
			} break;

            //--------------------------------------------------
            case State.RETRIEVING_CLAN_DATA: {
                // Nothing to do here, waiting for callback...
            } break;

            //--------------------------------------------------
            case State.CLAN_DATA_ERROR: {
                // Wait until timer goes off and back to IDLE
                if(m_timer >= 3f) {
                    // The error overlay stays for a fixed 3 seconds, then IDLE hides it and
                    // re-enables input.
                    SetState(State.IDLE);
                }
            } break;

			//--------------------------------------------------
			case State.ELEMENTS_EXITING: {
				// Animate elements
	            m_bottomButtonsAnimationContainer.localPosition = Easing.Apply(
	                BOTTOM_BUTTONS_ANIMATION_END_POS,
	                BOTTOM_BUTTONS_ANIMATION_START_POS,
	                m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
                // This is the reverse of the enter path, from the resting position back to the
                // offscreen start, with the same duration and easing.
                m_sideButtonsAnimationContainer.localPosition = Easing.Apply(
                    SIDE_BUTTONS_ANIMATION_END_POS,
                    SIDE_BUTTONS_ANIMATION_START_POS,
                    m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to done state
					SetState(State.DONE);
				}
			} break;
			
			//--------------------------------------------------
			case State.DONE: {
				// Everything is animated!
			} break;
		}
	}
	
	/// <summary>
	/// A button has been clicked.
	/// </summary>
	/// <param name="_buttonName">Name of the button that sent the event.</param>
	override protected void OnButtonClicked(string _buttonName) {
        // Check against tutorial
        if(!TutorialManager.Instance.IsButtonAllowed(_buttonName)) return;

        // If we're not IDLE, discard to avoid double selecting
		if(m_state != State.IDLE) return;

		// Every transition below leaves IDLE. This keeps a second click from overwriting
		// m_selectedScreenID while an exit is already running.
		switch(_buttonName) {
            // Bottom buttons
			case "CreaturesButton": {
                AnalyticsManager.Instance.Report("creatures-button-pressed", "screenID", gameObject.name);
                m_selectedScreenID = "CreaturesScreen";
				m_selectedScreenParam = "reset";
				SetState(State.ELEMENTS_EXITING);
			} break;

            case "GachaButton": {
                if(ProgressGateManager.Instance.IsOpen("gacha-screen")) {
                    AnalyticsManager.Instance.Report("gacha-button-pressed", "screenID", gameObject.name);
                    if(ProgressGateManager.Instance.IsOpen("gacha-selection-screen")) {
                        m_selectedScreenID = "GachaSelectionScreen";
                        m_selectedScreenParam = "reset";
                        SetState(State.ELEMENTS_EXITING);
                    } else {
                        m_selectedScreenID = "GachaScreen";
                        m_selectedScreenParam = "tutorial";
                        SetState(State.ELEMENTS_EXITING);
                    }
                }
            } break;

            case "InventoryButton": {
                AnalyticsManager.Instance.Report("inventory-button-pressed", "screenID", gameObject.name);
                m_selectedScreenID = "InventoryScreen";
                m_selectedScreenParam = string.Empty;
                SetState(State.ELEMENTS_EXITING);
            } break;

            case "ClanButton": {
                // No destination is chosen yet. OnQueryPlayerClanCallback picks the landing screen
                // or the chat screen once the query answers.
                SetState(State.RETRIEVING_CLAN_DATA);
            } break;

            // Level map
            case "PrevRegionButton": {
                // index is the region's position in the regions list. Neighbours are found by
                // index and then selected through their id.
                int id = LevelManager.Instance.campaign.currentRegion.index;
                if(id > 0) {
                    Fabric.EventManager.Instance.PostEvent("Sound/Menus/Swipe", Fabric.EventAction.PlaySound);
                    LevelManager.Instance.campaign.SetRegion(LevelManager.Instance.campaign.regions[id - 1].id);
                    Refresh();
                }
            } break;

            case "NextRegionButton": {
                int id = LevelManager.Instance.campaign.currentRegion.index;
                // For example, with 5 regions the last index is 4, so Next does nothing there.
                // RefreshNavigation also disables the button in that case.
                if(id < LevelManager.Instance.campaign.regions.Count - 1) {
                    Fabric.EventManager.Instance.PostEvent("Sound/Menus/Swipe", Fabric.EventAction.PlaySound);
                    LevelManager.Instance.campaign.SetRegion(LevelManager.Instance.campaign.regions[id + 1].id);
                    Refresh();
                }
            } break;

            case "MissionsButton": {
                PopupManager.Instance.Show("MissionsPopup", OnMissionsPopupClosed);
            } break;
		}
	}

    /// <summary>
    /// Refresh control with new data from loaded profile.
    /// </summary>
    private void Refresh() {
		// Focus on the max unlocked level in the selected region if region has already been unlocked or region's first level otherwise
        if(Profile.Instance.campaign.GetRegionStatus(LevelManager.Instance.campaign.currentRegion.id) != ProfileCampaign.Status.LOCKED) {
            // Profile region data is keyed by region id. For an unlocked region, the map focuses
            // the furthest level the player can play.
            LevelManager.Instance.campaign.SetLevel(Profile.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.id].maxUnlockedLevel);
        } else {
            // A locked region focuses its first level, so the region must define at least one
            // level.
            LevelManager.Instance.campaign.SetLevel(LevelManager.Instance.campaign.currentRegion.levels[0].id);
        }
    
        // Initialize region map
        RegionMap.Instance.Load(LevelManager.Instance.campaign.currentRegion.id);

        // Change ambient track to the region's one
        if(!string.IsNullOrEmpty(m_currentAmbientTrack)) {
            // The previous region's ambient track is stopped before the new one starts, so that
            // switching regions never layers two ambient tracks.
            Fabric.EventManager.Instance.PostEvent(m_currentAmbientTrack, Fabric.EventAction.StopSound);
        }
        m_currentAmbientTrack = LevelManager.Instance.campaign.currentRegion.musicAmbientID;
        if(!string.IsNullOrEmpty(m_currentAmbientTrack)) {
            Fabric.EventManager.Instance.PostEvent(m_currentAmbientTrack, Fabric.EventAction.PlaySound);
        }

        // Update navigation
        RefreshNavigation();

        // Missions completed
		RefreshMissionsCounter();

        // Clan button
        RefreshClanButton();

        // Tracking
        AnalyticsManager.Instance.Report("region-map-shown", new Dictionary<string, string> {
                { "regionID", LevelManager.Instance.campaign.currentRegion.id },
                { "regionStatus", Profile.Instance.campaign.GetRegionStatus(LevelManager.Instance.campaign.currentRegion.id).ToString().ToLower() },
                { "completedLevels", Profile.Instance.campaign.GetRegionCompletedLevels(LevelManager.Instance.campaign.currentRegion.id).ToString() }
            });
    }

    /// <summary>
    /// Refresh region navigation controls.
    /// </summary>
    private void RefreshNavigation() {
        // Region name
        m_regionIndexLabel.text = string.Format(
            StringManager.Instance.GetString("LEVEL_SELECTION_REGION_INDEX_FORMAT"),
            LevelManager.Instance.campaign.currentRegion.index + 1
        );
        // displayName is a string key, not display text, so it is looked up in the string table.
        m_regionNameLabel.text = StringManager.Instance.GetString(LevelManager.Instance.campaign.currentRegion.displayName);

        // Region buttons
        m_prevRegionButton.isEnabled = LevelManager.Instance.campaign.currentRegion.index > 0;
        m_nextRegionButton.isEnabled = LevelManager.Instance.campaign.currentRegion.index < LevelManager.Instance.campaign.regions.Count - 1;
    }
	
    /// <summary>
    /// Refreshes the missions counter.
    /// </summary>
	private void RefreshMissionsCounter() {
		// Completed missions
		if(MissionsManager.Instance.GetRewardPendingMissionsCount() > 0 && ProgressGateManager.Instance.IsOpen("missions")) {
			m_completedMissionsContainer.SetActive(true);
			m_completedMissionsLabel.text = MissionsManager.Instance.GetRewardPendingMissionsCount().ToString();
		} else {
			m_completedMissionsContainer.SetActive(false);
		}
	}

    /// <summary>
    /// Refresh clan button.
    /// </summary>
    private void RefreshClanButton() {
        // Check player rank
        if(Profile.Instance.player.rank + 1 >= Config.Instance.GetValue<int>("ClansRequiredPlayerRank")) {
            // The rank is compared plus one against the configured requirement. With a requirement
            // of 5, a player rank of 4 already unlocks clans.
            m_clanButton.isEnabled = true;
            m_clanLockedContainer.SetActive(false);
        } else {
            // Instead of disabling, show special "locked" icon with required level
            m_clanButton.isEnabled = false;
            // Instead of leaving a plain disabled button, a locked overlay shows the configured
            // required rank.
            m_clanLockedLabel.text = string.Format(StringManager.Instance.GetString("BASE_LOCKED_CAPTION"), Config.Instance.GetValue<int>("ClansRequiredPlayerRank"));
            m_clanLockedContainer.SetActive(true);
        }
    }

    //------------------------------------------------------------------//
    // CALLBACKS														//
    //------------------------------------------------------------------//
	/// <summary>
	/// A progress flag changed in ProgressGateManager.
	/// </summary>
	/// <param name="_gate">Gate that has changed.</param>
	private void OnProgressGateChanged(string _gate) {
        if(_gate == "base-screen") {
			TopBar.Instance.Show(ProgressGateManager.Instance.IsOpen("base-screen") ? TopBar.Mode.NAVIGATION : TopBar.Mode.SINGLE_BUTTON);
        } else if(_gate == "missions") {
            m_missionsButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("missions"));
        }
	}

    //------------------------------------------------------------------//
    /// <summary>
    /// A new profile has been loaded.
    /// </summary>
    private void OnProfileLoaded() {
        // The region is only reselected while the screen is visible and idle, so a profile load
        // does not disturb an enter or exit transition.
        if(gameObject.activeSelf && m_state == State.IDLE) {
            // Select the max unlocked region, or the first one if none
            if(string.IsNullOrEmpty(Profile.Instance.campaign.maxUnlockedRegion)) {
                // When no region has been unlocked yet, the first region in the campaign list is
                // selected.
                LevelManager.Instance.campaign.SetRegion(LevelManager.Instance.campaign.regions[0].id);
            } else {
                LevelManager.Instance.campaign.SetRegion(Profile.Instance.campaign.maxUnlockedRegion);
            }
            TopBar.Instance.Show(ProgressGateManager.Instance.IsOpen("base-screen") ? TopBar.Mode.NAVIGATION : TopBar.Mode.SINGLE_BUTTON);
            Refresh();
        }
    }
    
	/// <summary>
	/// Missions popup has been closed.
	/// </summary>
	/// <param name="_param">Optional param specifying the button that closed the stack.</param>
	private void OnMissionsPopupClosed(bool _canceled, string[] _param) {
		// Update missions counter
		RefreshMissionsCounter();
	}

    //------------------------------------------------------------------//	
    /// <summary>
    /// Callback from the RegionMap linked to this screen saying that a level button has been clicked.
    /// </summary>
    /// <param name="_levelID">ID of the clicked level.</param>
    private void OnLevelButtonClicked(string _levelID) {
        // Ignore if not idle
        if(m_state != State.IDLE) return;

        // Ignore if level-selection is still not open
        if(!ProgressGateManager.Instance.IsOpen("level-selection")) return;

        // Ignore if clicked level is not allowed by tutorial
        if(!TutorialManager.Instance.IsButtonAllowed(_levelID)) return;

        // Level launching flow
        // Basically, go to PreBattleScreen unless pre-battle-screen gate is not open
        LevelManager.Instance.mode = LevelManager.Mode.CAMPAIGN;
        // The mode is set before the level, so the level is chosen within campaign mode.
        LevelManager.Instance.campaign.SetLevel(_levelID);
        
        // Restore default team size in local profile
        Profile.Instance.player.teamSize = 4;

        // Tracking
        AnalyticsManager.Instance.Report("region-map-level-button-pressed", new Dictionary<string, string> {
                { "regionID", LevelManager.Instance.campaign.currentRegion.id },
                { "levelID", LevelManager.Instance.campaign.currentLevel.id }
            });

        // Notify listeners that a button was pressed (passing guiding level)
        EventManager.RaiseOnMenuButtonPressed(this, _levelID);

        // Launch level
        if(ProgressGateManager.Instance.IsOpen("pre-battle-screen")) {
            // The pre-battle screen is used only once its gate is open. Before that, the level
            // loads directly.
            m_selectedScreenID = "PreBattleScreen";
            m_selectedScreenParam = "reset";
            SetState(State.ELEMENTS_EXITING);
        } else {
            m_selectedScreenID = "LevelLoadingScreen";
            m_selectedScreenParam = string.Empty;
            SetState(State.ELEMENTS_EXITING);
        }
    }

    //------------------------------------------------------------------//
    /// <summary>
    /// The back button has been pressed.
    /// Redirect navigation to the base screen.
    /// </summary>
    /// <returns>Whether the back navigation event has been consumed or not.</returns>
    override public bool OnBackNavigation() {
        // Once DONE, the screen has already asked for the next screen, so the event is reported as
        // consumed.
        if(m_state == State.DONE) return true;
        
        // Only if idle
        if(m_state == State.IDLE) {
            // Go to base screen
            m_selectedScreenID = string.Empty;
            // An empty screen id makes DONE perform a menu back navigation instead of opening a
            // named screen.
            SetState(State.ELEMENTS_EXITING);
        }
        return false;	// Prevent default behaviour so MenuManager doesn't extract this screen from the stack
    }

    /// <summary>
    /// The "are you sure?" popup has been closed.
    /// </summary>
    /// <param name="_param">Optional param specifying the button that closed the stack.</param>
    private void OnExitConfirmationPopupClosed(bool _canceled, string[] _param) {
        // Restore TutorialMessageVisual visibility
        TutorialMessageVisual.Instance.visible = true;

        // The popup is closed before a possible quit, whichever button was used.
        PopupManager.Instance.Back();

        // If not canceled, we're exiting
        if(!_canceled) {
            Application.Quit();
        }
    }

    /// <summary>
    /// On query player clan callback.
    /// </summary>
    /// <param name="_success">If set to <c>true</c> success.</param>
    /// <param name="_clan">Clan.</param>
    private void OnQueryPlayerClanCallback(bool _success, ClanProperties _clan) {
        if(!_success) {
            // Something went wrong!
            SetState(State.CLAN_DATA_ERROR);
        } else {
            // If clan is null (player doesn't belong to any clan), move to "join a clan" screen
            if(_clan == null) {
                m_selectedScreenID = "ClanLandingScreen";
                m_selectedScreenParam = "reset";
                SetState(State.ELEMENTS_EXITING);
            } 
            // Otherwise let's go to the clan screen
            else {
                m_selectedScreenID = "ClanChatScreen";
                m_selectedScreenParam = "reset";
                SetState(State.ELEMENTS_EXITING);
            } 
        }
    }

    //------------------------------------------------------------------//
    // INTERNAL METHODS													//
    //------------------------------------------------------------------//
	/// <summary>
	/// Sets the internal state.
	/// </summary>
	/// <param name="_state">New internal state.</param>
	private void SetState(State _state) {
		// Saving new state
		m_state = _state;
		// Every state measures its duration from zero, including re-entering IDLE after a clan
		// data error.
		m_timer = 0f;
		
		// Different actions depending on state
		switch(m_state) {
			case State.FADING_IN: {
                // The fade length comes from the same table the update loop checks, so the fade
                // and the state end together.
                MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state], null);

                // Initialize animation containers
                m_bottomButtonsAnimationContainer.localPosition = BOTTOM_BUTTONS_ANIMATION_START_POS;
                m_sideButtonsAnimationContainer.localPosition = SIDE_BUTTONS_ANIMATION_START_POS;
			} break;
			
			case State.ELEMENTS_ENTERING: {
                // Make sure the fader is not visible
				MenuFader.Instance.Hide();

                // Initialize animation containers
                m_bottomButtonsAnimationContainer.localPosition = BOTTOM_BUTTONS_ANIMATION_START_POS;
                m_sideButtonsAnimationContainer.localPosition = SIDE_BUTTONS_ANIMATION_START_POS;

                // Play elements enter transition sound
                Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", Fabric.EventAction.PlaySound);
			} break;
			
			// IDLE is reached from entering, from clan errors and from the error timeout. It
			// clears every overlay those paths may have left visible.
			case State.IDLE: {
				// Make sure popups are closed!
				MenuFader.Instance.Hide();
				MenuConnectingOverlay.Instance.Hide();
                MenuErrorOverlay.Instance.Hide();
				
				// Initializations
				TopBar.Instance.allowInput = true;

                // Make sure to end in final state
                m_bottomButtonsAnimationContainer.localPosition = BOTTOM_BUTTONS_ANIMATION_END_POS;
                m_sideButtonsAnimationContainer.localPosition = SIDE_BUTTONS_ANIMATION_END_POS;

                // Check app rating
                if(AppRatingManager.Instance.shouldShowPopup) {
                    PopupManager.Instance.Show("AppRatingPopup");
                }
                
                // Notify listeners that transition is over
                EventManager.RaiseOnMenuScreenTransitionEnded(this);
			} break;

            // Input stays off until the clan query callback moves the state to CLAN_DATA_ERROR or
            // ELEMENTS_EXITING.
            case State.RETRIEVING_CLAN_DATA: {
                // Disable input
                TopBar.Instance.allowInput = false;

                // Show connecting overlay
                MenuConnectingOverlay.Instance.Show();
                MenuErrorOverlay.Instance.Hide();

                // Query player clan
                if(GameSparksClanManager.Instance != null) {
                    // OnQueryPlayerClanCallback decides the next state: CLAN_DATA_ERROR on
                    // failure, or an exit toward a clan screen on success.
                    GameSparksClanManager.Instance.QueryPlayerClan(OnQueryPlayerClanCallback);
                } else {
                    SetState(State.CLAN_DATA_ERROR);
                }
            } break;

            case State.CLAN_DATA_ERROR: {
                // Disable input
                TopBar.Instance.allowInput = false;

                //Show error overlay
                MenuConnectingOverlay.Instance.Hide();
                // The error state takes over the overlay from the connecting state, so only one of
                // the two is visible.
                MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_CAPTION"), StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_TEXT"));

                // After a timer, we will return to IDLE
            } break;

			case State.ELEMENTS_EXITING: {
				// Disable input
				TopBar.Instance.allowInput = false;
                // Overlays left by the clan flow are hidden so they do not linger over the next
                // screen.
                MenuConnectingOverlay.Instance.Hide();
                MenuErrorOverlay.Instance.Hide();

                // Play elements exit transition sound
                Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", Fabric.EventAction.PlaySound);

                // Notify listeners that transition has just begun
                EventManager.RaiseOnMenuScreenTransitionStarted(this);
			} break;
			
			case State.DONE: {
                // Make sure to end in initial state
				m_bottomButtonsAnimationContainer.localPosition = BOTTOM_BUTTONS_ANIMATION_START_POS;
                // The elements are reset offscreen so that a later show starts from the hidden
                // position.
                m_sideButtonsAnimationContainer.localPosition = SIDE_BUTTONS_ANIMATION_START_POS;

                // Stop the region's ambient track (if still playing)
                if(!string.IsNullOrEmpty(m_currentAmbientTrack)) {
                    // The menu music is left running. Only the region ambience stops when this
                    // screen is left.
                    Fabric.EventManager.Instance.PostEvent(m_currentAmbientTrack, Fabric.EventAction.StopSound);
                }

				// Transition complete, request next screen based on current state
                if(string.IsNullOrEmpty(m_selectedScreenID)) {
                    // If no screen was set, do a back navigation
                    if(!MenuManager.Instance.Back()) {
                        // If MenuManager has nothing to go back to, the base screen is opened as a
                        // fallback.
                        MenuManager.Instance.SetScreen("BaseScreen", true);
                    }
                } else {
                    MenuManager.Instance.SetScreen(m_selectedScreenID, m_selectedScreenParam, false);
                }				
			} break;
		}
	}
}

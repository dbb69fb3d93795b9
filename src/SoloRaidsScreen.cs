/*
 * Drives the solo raids menu screen: it builds one element per level of the current tier, stacks
 * them in a scrolling panel, and shows one of four modes (level list, pending unlock, raid
 * complete, intermission) with countdown labels. OnShow checks the raid data, rebuilds the
 * elements when the tier has changed, picks the mode, scrolls to a level and starts the entry
 * animation. Update then advances a timed state machine whose per-state durations come from
 * STATE_DURATION. Leaving always passes through TITLE_DISAPPEARING and ELEMENTS_EXITING to DONE,
 * which opens m_selectedScreenID, set by a level click, or goes back when it is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoloRaidsScreen : MenuScreen {

	#region Data

	/// <summary>
	/// Vertical gap added below each level element when Refresh stacks them.
	/// </summary>
	private const float LEVEL_ELEMENT_SPACING = 60f;
	/// <summary>
	/// Extra offset applied to the panel position whenever the list is scrolled to a level (see
	/// CenterOnLevel).
	/// </summary>
	private const float LEVEL_ELEMENT_SCROLL_OFFSET = 350f;
	/// <summary>
	/// Subtracted from an element's y to get the panel clip offset, so the centered element sits
	/// slightly off the exact top edge.
	/// </summary>
	private const float LEVEL_ELEMENT_CENTER_OFFSET = 16f;

	/// <summary>
	/// The bottom block starts 1640 units below its rest position and slides up to it while
	/// elements enter, and back down on exit.
	/// </summary>
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_START_POS = new Vector3( 0f, -1640f, 0f );
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_END_POS   = new Vector3( 0f, 0f, 0f );

	/// <summary>
	/// The right-side buttons start 212 units to the right of their rest position.
	/// </summary>
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_START_POS = new Vector3( 212f, 0f, 0f );
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_END_POS   = new Vector3( 0f, 0f, 0f );

	private static readonly Color32 DAYS_LEFT_TEXT_HIGHLIGHT_COLOR = new Color32( 255, 233, 132, 255 );

	/// <summary>
	/// One duration in seconds per State, indexed by (int)State, so the order must match the enum
	/// exactly: adding or reordering a state without editing this array shifts every timing. Zero
	/// entries belong to IDLE and DONE, which never time out.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] { 0.5f, 0.15f, 0.25f, 0f, 0.5f, 0.75f, 0.15f, 0.25f, 0f };

	private const string MUSIC_EVENT_ID = "Sound/Music/Menu";

	/// <summary>
	/// States run in declaration order on entry (FADING_IN or TITLE_APPEARING, then
	/// ELEMENTS_ENTERING, then IDLE or the two level-complete states), and TITLE_DISAPPEARING
	/// through DONE on exit.
	/// </summary>
	private enum State {
		FADING_IN,
		TITLE_APPEARING,
		ELEMENTS_ENTERING,
		IDLE,
		LEVEL_COMPLETE_ANIMATION_INITIAL_DELAY,
		LEVEL_COMPLETE_ANIMATION_TRANSITION,
		TITLE_DISAPPEARING,
		ELEMENTS_EXITING,
		DONE
	}

	/// <summary>
	/// Chosen by UpdateMode; Refresh uses it to decide which containers are visible and which texts
	/// they show.
	/// </summary>
	private enum Mode {
		READY,
		PENDING,
		COMPLETE,
		INTERMISSION
	}

	private State m_state;
	/// <summary>
	/// Seconds spent in the current state; SetState resets it to zero.
	/// </summary>
	private float m_timer;

	private Mode m_mode;

	/// <summary>
	/// Id of the tier whose level elements are currently built; OnShow rebuilds the list only when
	/// the current tier differs from this.
	/// </summary>
	private string m_displayedTierID;

	private List<SoloRaidsLevelElement>               m_elements;
	/// <summary>
	/// Same elements as m_elements keyed by level id, used to find an element's position when
	/// scrolling to a level.
	/// </summary>
	private Dictionary<string, SoloRaidsLevelElement> m_elementsByID;

	private UIPanel     m_elementPanel;
	private Transform   m_elementContainer;

	private GameObject  m_pendingContainer;
	private UILabel     m_pendingTimerLabel;

	private GameObject  m_completeContainer;
	private UILabel     m_completeTimerLabel;
	private UILabel     m_completeScoreLabel;
	private UILabel     m_completeTitleLabel;
	private UILabel     m_completeCaption0;
	private UILabel     m_completeCaption1;

	/// <summary>
	/// Screen opened when DONE is reached; empty means go back instead.
	/// </summary>
	private string      m_selectedScreenID;
	private string      m_selectedScreenParam;

	private UILabel     m_titleLabel;

	private GameObject  m_headerContainer;
	private UILabel     m_daysLabel;
	private UILabel     m_scoreLabel;
	private GameObject  m_resetTimerContainer;
	private UILabel     m_resetTimerLabel;
	private UIGrid      m_progressGrid;
	private SoloRaidsTierIndicator[] m_progressIndicators;

	/// <summary>
	/// Set when returning from a won level in READY mode; makes ELEMENTS_ENTERING continue into the
	/// scroll animation from the start level to the end level.
	/// </summary>
	private bool        m_animateLevelComplete;
	private string      m_animateLevelCompleteStartID;
	private string      m_animateLevelCompleteEndID;

	private Transform   m_bottomElementsAnimationContainer;
	private Transform   m_rightElementsAnimationContainer;
	#endregion Data


	#region API

	/// <summary>
	/// Creates the collections and binds widgets by child name. Header children are looked up under
	/// m_headerContainer, and the timer label under m_resetTimerContainer, so those parents must be
	/// bound first.
	/// </summary>
	protected override void OnInit() {
		// data
		m_elements = new List<SoloRaidsLevelElement>();
		m_elementsByID = new Dictionary<string, SoloRaidsLevelElement>();

		// widgets
		Utils.BindTransform( ref m_elementContainer, "Table", transform );
		Utils.BindComponent<UIPanel>( ref m_elementPanel, "LevelElementsScroll", transform );
		Utils.BindComponent<UILabel>( ref m_titleLabel, "Title", transform );
		Utils.BindTransform( ref m_bottomElementsAnimationContainer, "BottomElementsAnimationContainer", transform );
		Utils.BindTransform( ref m_rightElementsAnimationContainer, "RightSideElementsAnimationContainer", transform );
		Utils.BindGameObject( ref m_headerContainer, "HeaderContainer", transform );
		Utils.BindComponent<UILabel>( ref m_daysLabel, "HeaderDaysLabel", m_headerContainer.transform );
		Utils.BindComponent<UILabel>( ref m_scoreLabel, "HeaderScoreLabel", m_headerContainer.transform );
		Utils.BindGameObject( ref m_resetTimerContainer, "HeaderTimerContainer", m_headerContainer.transform );
		Utils.BindComponent<UILabel>( ref m_resetTimerLabel, "HeaderTimerLabel", m_resetTimerContainer.transform );
		Utils.BindGameObject( ref m_pendingContainer, "PendingContainer", transform );
		Utils.BindComponent<UILabel>( ref m_pendingTimerLabel, "PendingTimerLabel", m_pendingContainer.transform );
		Utils.BindGameObject( ref m_completeContainer, "CompleteContainer", transform );
		Utils.BindComponent<UILabel>( ref m_completeTimerLabel, "CompleteTimerLabel", m_completeContainer.transform );
		Utils.BindComponent<UILabel>( ref m_completeScoreLabel, "CompleteScoreLabel", m_completeContainer.transform );
		Utils.BindComponent<UILabel>( ref m_completeTitleLabel, "CompleteTitleLabel", m_completeContainer.transform );
		Utils.BindComponent<UILabel>( ref m_completeCaption0, "CompleteCaption0", m_completeContainer.transform );
		Utils.BindComponent<UILabel>( ref m_completeCaption1, "CompleteCaption1", m_completeContainer.transform );
		Utils.BindComponent<UIGrid>( ref m_progressGrid, "HeaderProgressGrid", m_headerContainer.transform );
		// One progress indicator per tier in the raid data, each given its tier index;
		// repositionNow then asks the grid to lay them out.
		m_progressIndicators = new SoloRaidsTierIndicator[LevelManager.Instance.soloRaids.tiers.Count];
		for( int i = 0; i < m_progressIndicators.Length; i++ ) {
			m_progressIndicators[i] = SoloRaidsTierIndicator.Create(m_progressGrid.transform, i);
		}
		m_progressGrid.repositionNow = true;
	}

	/// <summary>
	/// Entry point each time the screen is shown. When raid data is missing or not ready it jumps
	/// straight to ELEMENTS_EXITING, which reaches DONE after 0.25 s and navigates back.
	/// </summary>
	protected override void OnShow( string[] param ) {
		// if data not ready yet, exit
		if( LevelManager.Instance.soloRaids == null || !LevelManager.Instance.soloRaids.ready ) {
			// ignore screen id provided in show params
			m_selectedScreenID = string.Empty;

			// do screen transition
			this.SetState( State.ELEMENTS_EXITING );
			return;
		}

		// top bar
		TopBar.Instance.Show( TopBar.Mode.BACK );
		// Top bar input stays off until the entry animation reaches IDLE or the level-complete
		// delay, where SetState turns it back on.
		TopBar.Instance.allowInput = false;
		RegionMap.Instance.Hide();

		MissionCompleteNotification.Instance.allow = true;

		// default flags
		m_animateLevelComplete = false;

		// fix cases when tier was expired while user was finishing good raid on boss island
		if (Profile.Instance.soloRaids.GetTierStatus(LevelManager.Instance.soloRaids.currentTier.id) != ProfileSoloRaids.TierEntry.Status.COMPLETED &&
			Profile.Instance.soloRaids.tiers.ContainsKey(LevelManager.Instance.soloRaids.currentTier.id) && Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].resetDate <= OnlineTimeManager.Instance.GetTime()) {
			// For an unfinished tier whose reset date has already passed: clears the team, then
			// the tier's reset date and used pets in the profile.
			LevelManager.Instance.soloRaids.team.Reset();
			Profile.Instance.soloRaids.ResetTierResetDate(LevelManager.Instance.soloRaids.currentTier.id);
			Profile.Instance.soloRaids.ResetUsedPets(LevelManager.Instance.soloRaids.currentTier.id);
		}

		// create level progress elements
		if( string.IsNullOrEmpty( m_displayedTierID ) || m_displayedTierID != LevelManager.Instance.soloRaids.currentTier.id ) {
			// Switching tiers clears the team before the new tier's elements are created.
			LevelManager.Instance.soloRaids.team.Reset();
			m_displayedTierID = LevelManager.Instance.soloRaids.currentTier.id;
			this.CreateLevelElements();
		}

		// refresh mode and all texts
		this.UpdateMode();
		this.Refresh();

		// Ask for notifications permissions if user hasn't made a decision yet and the tier is pending
		this.HandleNotificationsPermissionsQuestion();

		// music
		if (!FabricUtils.IsAlreadyPlaying(MUSIC_EVENT_ID)) {
			Fabric.EventManager.Instance.PostEvent(MUSIC_EVENT_ID, Fabric.EventAction.PlaySound);
		}

		// check transition between levels/tiers to animate
		if (param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]) && param[0].ToLower() == "victory") {
			// The animation is only played in READY mode, the only mode in which the level list
			// panel is visible.
			m_animateLevelComplete = m_mode == Mode.READY;
			if (m_animateLevelComplete) {
				// lets find out what should be started and what ended
				m_animateLevelCompleteEndID = Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].maxUnlockedLevel;
				// The start level is the one just before the newly unlocked maximum in tier order;
				// if the maximum is the first level (index 0) the start is that same level.
				m_animateLevelCompleteStartID = LevelManager.Instance.soloRaids.currentTier.levels[Mathf.Max( 0, LevelManager.Instance.soloRaids.currentTier.levelsByID[m_animateLevelCompleteEndID].index - 1 )].id; // assuming that the new level is unlocked with a given chanse for every level after win
				// The list starts on the previous level; the LEVEL_COMPLETE_ANIMATION_TRANSITION
				// state later scrolls it to the end level. For example, an end level at index 3
				// starts the scroll at index 2. At index 0 both ids match, so the scroll does not
				// move.
				this.CenterOnLevel(m_animateLevelCompleteStartID);
			} else {
				this.CenterOnLevel(Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].maxUnlockedLevel);
			}
			this.SetState( State.FADING_IN );
		} else if (param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			this.CenterOnLevel(Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].maxUnlockedLevel);
			this.SetState( State.FADING_IN );
		}  else {
			this.CenterOnLevel(Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].maxUnlockedLevel);
			this.SetState( State.TITLE_APPEARING );
		}
		
		// report
		AnalyticsManager.Instance.Report( "solo-raids-screen-shown" );
	}

	protected override void OnHide() {
	}

	#endregion API

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	#region Logic

	/// <summary>
	/// Advances the state machine once per frame. Nothing runs until the base screen has set
	/// m_initialized.
	/// </summary>
	private void Update() {
		if( !m_initialized ) {
			return;
		}

		// handle back button
		if( Input.GetKeyDown( KeyCode.Escape ) &&
		    m_state == State.IDLE &&
		    this.IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton") ) {
			this.OnBackNavigation();
			return;
		}

		// update controls
		m_timer += Time.unscaledDeltaTime;
		// The reset countdown is refreshed every frame, in every state and mode.
		this.RefreshResetTimer();
		switch( m_state ) {
			case State.FADING_IN: {
					if( m_timer >= STATE_DURATION[(int)m_state] ) {
						this.SetState( State.TITLE_APPEARING );
					}
				} break;

			case State.TITLE_APPEARING: {
				// Fades the title from 0 to 1 over 0.15 s; when the timer passes the duration,
				// SetState snaps alpha to 1.
				m_titleLabel.alpha = Easing.Apply( 0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC );
				if( m_timer >= STATE_DURATION[(int)m_state] ) {
					this.SetState( State.ELEMENTS_ENTERING );
				}
			} break;

			case State.ELEMENTS_ENTERING: {
				// Both blocks slide from their off-screen start positions to rest over 0.25 s with
				// a cubic ease-out.
				m_bottomElementsAnimationContainer.localPosition = Easing.Apply( BOTTOM_ELEMENTS_ANIMATION_START_POS, BOTTOM_ELEMENTS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC );
				m_rightElementsAnimationContainer.localPosition = Easing.Apply( RIGHT_SIDE_BUTTONS_ANIMATION_START_POS, RIGHT_SIDE_BUTTONS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC );
				if( m_timer >= STATE_DURATION[(int)m_state] ) {
					if (m_animateLevelComplete) {
						this.SetState( State.LEVEL_COMPLETE_ANIMATION_INITIAL_DELAY );
					} else {
						this.SetState( State.IDLE );
					}
				}
			} break;

			case State.IDLE: {
				// While idle, only the countdown that belongs to the current mode is refreshed
				// each frame. The pending and complete modes also offer the app rating popup when
				// it is due and no other popup is showing.
				switch (m_mode) {
				case Mode.PENDING:
					this.RefreshUnlockTimer();
					// Show Rating Popup if needed
					if (AppRatingManager.Instance.shouldShowPopup && !PopupManager.Instance.showing) {
						PopupManager.Instance.Show("AppRatingPopup");
					}
					break;
				case Mode.READY:
					this.RefreshResetTimer();
					break;
				case Mode.COMPLETE:
					this.RefreshCompleteTimer();
					// Show Rating Popup if needed
					if (AppRatingManager.Instance.shouldShowPopup && !PopupManager.Instance.showing) {
						PopupManager.Instance.Show("AppRatingPopup");
					}
					break;
				case Mode.INTERMISSION:
					this.RefreshIntermissionTimer();
					break;
				}

			// detect mode changes
				if (this.UpdateMode()) {
					this.Refresh();
				}
			} break;
			case State.LEVEL_COMPLETE_ANIMATION_INITIAL_DELAY: {
					if( m_timer >= STATE_DURATION[(int)m_state] ) {
						this.SetState( State.LEVEL_COMPLETE_ANIMATION_TRANSITION );
					}
				} break;
			case State.LEVEL_COMPLETE_ANIMATION_TRANSITION: {
					// Eases the target y from the start element's position to the end element's
					// over 0.75 s, then applies the same clip and panel formula as CenterOnLevel.
					// The list therefore scrolls smoothly and ends exactly where
					// CenterOnLevel(end) would place it.
					float clipOffsetY = -LEVEL_ELEMENT_CENTER_OFFSET + Easing.Apply( m_elementsByID[m_animateLevelCompleteStartID].transform.localPosition.y, m_elementsByID[m_animateLevelCompleteEndID].transform.localPosition.y, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_OUT_QUADRATIC );
					m_elementPanel.clipOffset = new Vector2( 0, clipOffsetY );
					m_elementPanel.transform.localPosition = new Vector3( 0f, -( clipOffsetY + LEVEL_ELEMENT_SCROLL_OFFSET ), 0f );
					if( m_timer >= STATE_DURATION[(int)m_state] ) {
						this.SetState( State.IDLE );
					}
				} break;

			case State.TITLE_DISAPPEARING: {
				m_titleLabel.alpha = Easing.Apply( 1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC );
				if( m_timer >= STATE_DURATION[(int)m_state] ) {
					this.SetState( State.ELEMENTS_EXITING );
				}
			} break;

			case State.ELEMENTS_EXITING: {
				// Reverse of the entry slide: from rest back to the off-screen start positions.
				m_bottomElementsAnimationContainer.localPosition = Easing.Apply( BOTTOM_ELEMENTS_ANIMATION_END_POS, BOTTOM_ELEMENTS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC );
				m_rightElementsAnimationContainer.localPosition = Easing.Apply( RIGHT_SIDE_BUTTONS_ANIMATION_END_POS, RIGHT_SIDE_BUTTONS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC );
				if( m_timer >= STATE_DURATION[(int)m_state] ) {
					this.SetState( State.DONE );
				}
			} break;
		}
	}

	/// <summary>
	/// Only the leaderboards button is handled here; any other name is ignored.
	/// </summary>
	protected override void OnButtonClicked( string name ) {
		switch( name ) {
			// leaderboards button
			case "LeaderboardsButton": {
				PopupManager.Instance.Show( "LeaderboardsPopup", null, "players", true );
			} break;
		}
	}

	/// <summary>
	/// Rewrites every header label, timer and element, stacks the elements top to bottom, and
	/// toggles containers for the current mode. It must run before CenterOnLevel, which reads the
	/// positions set here.
	/// </summary>
	private void Refresh() {
		// header
		m_daysLabel.text = string.Format( "{0} [{1}]{2}[-]", StringManager.Instance.GetString( "SOLO_RAIDS_DAYS_LEFT" ), Utils.ColorToHex( DAYS_LEFT_TEXT_HIGHLIGHT_COLOR ), Mathf.Max( 0, Mathf.CeilToInt( (float)( LevelManager.Instance.soloRaids.endDate - OnlineTimeManager.Instance.GetTime() ).Days ) ) );
		for( int i = 0; i < m_progressIndicators.Length; i++ ) {
			m_progressIndicators[i].Refresh();
		}
		m_scoreLabel.text = string.Format( "{0:n0}", Profile.Instance.soloRaids.score );

		// score label in complete mode
		m_completeScoreLabel.text = string.Format( "{0:n0}", Profile.Instance.soloRaids.score );

		// refresh timers
		this.RefreshResetTimer();
		this.RefreshUnlockTimer();
		this.RefreshCompleteTimer();
		this.RefreshIntermissionTimer();

		// elements
		float elementPosY = 0f;
		// Each element is placed below the previous one by its own height plus the spacing. With
		// three elements 100 high, the y positions are 0, -160 and -320.
		foreach( SoloRaidsLevelElement element in m_elements ) {
			element.Refresh();
			element.transform.localPosition = new Vector3( 0f, -elementPosY, 0f );
			elementPosY += ( element.height + LEVEL_ELEMENT_SPACING );
		}

		// visibility
		switch( m_mode ) {
			case Mode.READY: {
					m_headerContainer.SetActive( true );
					m_resetTimerContainer.SetActive( true );
					m_elementPanel.gameObject.SetActive( true );
					m_pendingContainer.SetActive( false );
					m_completeContainer.SetActive( false );
				} break;

			case Mode.PENDING: {
					m_headerContainer.SetActive( true );
					m_resetTimerContainer.SetActive( false );
					m_elementPanel.gameObject.SetActive( false );
					m_pendingContainer.SetActive( true );
					m_completeContainer.SetActive( false );
				} break;

			// COMPLETE and INTERMISSION share the complete container and differ only in the title
			// and caption strings.
			case Mode.COMPLETE: {
					m_headerContainer.SetActive( false );
					m_resetTimerContainer.SetActive( false );
					m_elementPanel.gameObject.SetActive( false );
					m_pendingContainer.SetActive( false );
					m_completeContainer.SetActive( true );
					m_completeTitleLabel.text = StringManager.Instance.GetString( "SOLO_RAIDS_RAID_COMPLETE_TITLE" );
					m_completeCaption0.text = StringManager.Instance.GetString( "SOLO_RAIDS_RAID_COMPLETE_CAPTION_0" );
					m_completeCaption1.text = StringManager.Instance.GetString( "SOLO_RAIDS_RAID_COMPLETE_CAPTION_1" );
				} break;
			case Mode.INTERMISSION:	{
					m_headerContainer.SetActive( false );
					m_resetTimerContainer.SetActive( false );
					m_elementPanel.gameObject.SetActive( false );
					m_pendingContainer.SetActive( false );
					m_completeContainer.SetActive( true );
					m_completeTitleLabel.text = StringManager.Instance.GetString( "SOLO_RAIDS_RAID_INTERMISSION_TITLE" );
					m_completeCaption0.text = StringManager.Instance.GetString( "SOLO_RAIDS_RAID_INTERMISSION_CAPTION_0" );
					m_completeCaption1.text = StringManager.Instance.GetString( "SOLO_RAIDS_RAID_INTERMISSION_CAPTION_1" );
				} break;
		}
	}

	/// <summary>
	/// Shows the time until the tier resets, or until the raid ends when that comes first. Without
	/// a current tier id or a matching profile entry, it shows zero.
	/// </summary>
	private void RefreshResetTimer() {
		if( LevelManager.Instance.soloRaids.currentTier == null ||
		    string.IsNullOrEmpty( LevelManager.Instance.soloRaids.currentTier.id ) ||
		    !Profile.Instance.soloRaids.tiers.ContainsKey(LevelManager.Instance.soloRaids.currentTier.id) ) {
			// reset
			this.RefreshTimerLabel( m_resetTimerLabel, System.TimeSpan.Zero );
		} else {
			if( LevelManager.Instance.soloRaids.endDate < Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].resetDate ) {
				// show time until evet end
				this.RefreshTimerLabel( m_resetTimerLabel, LevelManager.Instance.soloRaids.endDate - OnlineTimeManager.Instance.GetTime() );
			} else {
				// show regular reset time
				this.RefreshTimerLabel( m_resetTimerLabel, Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].resetDate - OnlineTimeManager.Instance.GetTime() );
			}
		}
	}

	/// <summary>
	/// Counts down to the current tier's unlock date from its profile entry; it shows zero when
	/// there is no tier id or profile entry.
	/// </summary>
	private void RefreshUnlockTimer() {
		if( LevelManager.Instance.soloRaids.currentTier == null ||
		    string.IsNullOrEmpty( LevelManager.Instance.soloRaids.currentTier.id ) ||
		    !Profile.Instance.soloRaids.tiers.ContainsKey(LevelManager.Instance.soloRaids.currentTier.id) ) {
			// reset
			this.RefreshTimerLabel( m_pendingTimerLabel, System.TimeSpan.Zero );
		} else {
			this.RefreshTimerLabel( m_pendingTimerLabel, Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].unlockDate - OnlineTimeManager.Instance.GetTime() );
		}
	}

	private void RefreshCompleteTimer() {
		this.RefreshTimerLabel( m_completeTimerLabel, LevelManager.Instance.soloRaids.endDate - OnlineTimeManager.Instance.GetTime() );
	}

	/// <summary>
	/// Writes to the same label as RefreshCompleteTimer, since both modes use the complete
	/// container.
	/// </summary>
	private void RefreshIntermissionTimer() {
		this.RefreshTimerLabel( m_completeTimerLabel, LevelManager.Instance.soloRaids.endDate - OnlineTimeManager.Instance.GetTime() );
	}

	/// <summary>
	/// Chooses a format by size of the remaining time. 1 day 3 h passes (1, 3) to the days format;
	/// 2 h 40 m passes only 2 to the hours format; 45 m 10 s passes (45, 10) to the minutes format.
	/// Zero or negative time shows (0, 0). Nothing is written before the string table is
	/// initialized or when the label is null.
	/// </summary>
	private void RefreshTimerLabel( UILabel label, System.TimeSpan remaining ) {
		if( label == null || !StringManager.Instance.initialized ) {
			return;
		}

		if( remaining.TotalSeconds <= 0 ) {
			label.text = string.Format( StringManager.Instance.GetString( "SOLO_RAIDS_TIME_REMAINING_MINUTES" ), 0, 0 );
		} else if( remaining.TotalDays >= 1 ) {
			label.text = string.Format( StringManager.Instance.GetString( "SOLO_RAIDS_TIME_REMAINING_DAYS" ), remaining.Days, remaining.Hours );
		} else if( remaining.TotalHours >= 1 ) {
			label.text = string.Format( StringManager.Instance.GetString( "SOLO_RAIDS_TIME_REMAINING_HOURS" ), remaining.Hours );
		} else {
			label.text = string.Format( StringManager.Instance.GetString( "SOLO_RAIDS_TIME_REMAINING_MINUTES" ), remaining.Minutes, remaining.Seconds );
		}
	}

	/// <summary>
	/// Destroys the old element objects and empties both collections before building one element
	/// per level, in the tier's level order. Dictionary.Add throws if two levels share an id.
	/// </summary>
	private void CreateLevelElements() {
		// clear existing elements
		foreach( SoloRaidsLevelElement element in m_elements ) {
			GameObject.Destroy( element.gameObject );
		}
		m_elements.Clear();
		m_elementsByID.Clear();

		// for each level create UI element
		foreach( LevelProperties level in LevelManager.Instance.soloRaids.currentTier.levels ) {
			// create
			SoloRaidsLevelElement element = SoloRaidsLevelElement.Create( m_elementContainer, LevelManager.Instance.soloRaids.currentTier.id, level.id, new SoloRaidsLevelElement.ClickCallback( this.OnLevelButtonClicked ) );
			m_elements.Add( element );
			m_elementsByID.Add( element.levelID, element );
		}

		// refresh
		this.Refresh();
	}

	/// <summary>
	/// Only stores the choice and starts the exit animation; the team selection screen is opened
	/// later, when SetState reaches DONE.
	/// </summary>
	private void OnLevelButtonClicked( SoloRaidsLevelElement element ) {
		// select tier and set us as selected screen
		LevelManager.Instance.soloRaids.SetTier( element.tierID );
		LevelManager.Instance.soloRaids.SetLevel( element.levelID );
		m_selectedScreenID = "SoloRaidsTeamSelectionScreen";

		// do screen transition
		this.SetState( State.TITLE_DISAPPEARING );
	}

	/// <summary>
	/// Returns true only once the exit has finished. In IDLE it starts the exit toward the previous
	/// screen and returns false. In any other state the request is ignored.
	/// </summary>
	public override bool OnBackNavigation() {
		if( m_state == State.DONE ) {
			return true;
		}

		// back button in idle state returns to the previous screen
		if( m_state == State.IDLE ) {
			m_selectedScreenID = string.Empty;

			// do screen transition
			this.SetState( State.TITLE_DISAPPEARING );
		}

		return false;
	}

	/// <summary>
	/// Scrolls the panel so the given level's element is at the top of the view; unknown ids are
	/// ignored. For an element at y = -300, the clip offset becomes -316 and the panel y becomes
	/// -(-316 + 350) = -34. The clip offset and panel position move in opposite directions so the
	/// content shifts while the panel's visible area stays in place.
	/// </summary>
	private void CenterOnLevel( string id ) {
		if( !m_elementsByID.ContainsKey( id ) ) {
			return;
		}

		float clipOffsetY = m_elementsByID[id].transform.localPosition.y - LEVEL_ELEMENT_CENTER_OFFSET;
		m_elementPanel.clipOffset = new Vector2( 0, clipOffsetY );
		m_elementPanel.transform.localPosition = new Vector3( 0f, -( clipOffsetY + LEVEL_ELEMENT_SCROLL_OFFSET ), 0f );
	}

	/// <summary>
	/// Checks conditions in priority order: intermission, then the last tier completed, then a tier
	/// index above the maximum reached, then a tier still pending its unlock date; anything else is
	/// READY. Returns whether the mode changed.
	/// </summary>
	private bool UpdateMode () {
		Mode modeBackup = m_mode;
		// choose mode
		if (LevelManager.Instance.soloRaids.cycleState == SoloRaidState.State.INTERMISSION) {
			m_mode = Mode.INTERMISSION;
		} else if( Profile.Instance.soloRaids.GetTierStatus( LevelManager.Instance.soloRaids.currentTier.id ) == ProfileSoloRaids.TierEntry.Status.COMPLETED &&
		    LevelManager.Instance.soloRaids.currentTier.index >= LevelManager.Instance.soloRaids.tiers.Count - 1 ) {
			m_mode = Mode.COMPLETE;
		} else if( LevelManager.Instance.soloRaids.currentTier.index > LevelManager.Instance.soloRaids.maxTierIndex ) {
			m_mode = Mode.PENDING;
		} else if( Profile.Instance.soloRaids.GetTierStatus( LevelManager.Instance.soloRaids.currentTier.id ) == ProfileSoloRaids.TierEntry.Status.PENDING ) {
			if( Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].unlockDate > OnlineTimeManager.Instance.GetTime() ) {
				m_mode = Mode.PENDING;
			} else {
				// Once the unlock date has passed, this promotes the tier to UNLOCKED and resets
				// its profile entry. Because of this side effect, a pending tier is unlocked the
				// first time this runs after its date.
				Profile.Instance.soloRaids.SetTierStatus( LevelManager.Instance.soloRaids.currentTier.id, ProfileSoloRaids.TierEntry.Status.UNLOCKED );
				Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].Reset();
				m_mode = Mode.READY;
			}
		} else {
			m_mode = Mode.READY;
		}
		
		// return true if mode has changed
		return m_mode != modeBackup;
	}

	/// <summary>
	/// Opens the notifications permission popup only in PENDING mode and only while the profile has
	/// not yet recorded a request.
	/// </summary>
	private void HandleNotificationsPermissionsQuestion() {
		if (!Profile.Instance.settings.notificationsRequested && m_mode == Mode.PENDING) {
			PopupManager.Instance.Show("LocalNotificationsPermissionsPopup", LocalNotificationsPermissionsPopup.PopupContextType.RAID.ToString(), false);
		}
	}

	/// <summary>
	/// Entering a state resets the timer and snaps the title and both blocks to that state's
	/// starting pose. Any entry point therefore begins from a consistent layout, even when earlier
	/// states were skipped.
	/// </summary>
	private void SetState( State state ) {
		m_state = state;
		m_timer = 0f;
		switch( m_state ) {
			case State.FADING_IN: {
					// The menu fade lasts the same 0.5 s as the FADING_IN state.
					MenuFader.Instance.FadeIn( STATE_DURATION[(int)m_state], null );
					m_titleLabel.alpha = 0f;
					m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
					m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				} break;

			case State.TITLE_APPEARING: {
					m_titleLabel.alpha = 0f;
					m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
					m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				} break;

			case State.ELEMENTS_ENTERING: {
					m_titleLabel.alpha = 1f;
					m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
					m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
					Fabric.EventManager.Instance.PostEvent( "Sound/Menus/WindowAppear", Fabric.EventAction.PlaySound );
				} break;

			// The entry animation is finished here: top bar input is re-enabled and listeners are
			// told the screen transition ended.
			case State.IDLE: {
					TopBar.Instance.allowInput = true;
					m_titleLabel.alpha = 1f;
					m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
					m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_END_POS;
					EventManager.RaiseOnMenuScreenTransitionEnded( this );
				} break;

			case State.LEVEL_COMPLETE_ANIMATION_INITIAL_DELAY: {
					TopBar.Instance.allowInput = true;
					m_titleLabel.alpha = 1f;
					m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
					m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_END_POS;
				} break;
			case State.LEVEL_COMPLETE_ANIMATION_TRANSITION: {
				// nothing really atm
				} break;

			// Listeners are told the transition has started, and top bar input is disabled so
			// nothing else can be triggered while the screen leaves.
			case State.TITLE_DISAPPEARING: {
					EventManager.RaiseOnMenuScreenTransitionStarted( this );
					TopBar.Instance.allowInput = false;
				} break;

			case State.ELEMENTS_EXITING: {
					m_titleLabel.alpha = 0f;
					Fabric.EventManager.Instance.PostEvent( "Sound/Menus/WindowDisappear", Fabric.EventAction.PlaySound );
				} break;

			case State.DONE: {
					m_titleLabel.alpha = 0f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
				m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;

				// With no selected screen, this asks the menu manager to go back and opens
				// BaseScreen when Back returns false. Otherwise it opens the chosen screen.
				if( string.IsNullOrEmpty( m_selectedScreenID ) ) {
					// selected screen is not set
					if( !MenuManager.Instance.Back() ) {
						MenuManager.Instance.SetScreen( "BaseScreen", true );
					}
				} else {
					// selected screen is set
					MenuManager.Instance.SetScreen( m_selectedScreenID, m_selectedScreenParam, false );
				}
				} break;
		}
	}

	#endregion Logic
}

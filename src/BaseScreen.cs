/*
 * Runs the main menu hub screen as a timed state machine. OnShow refreshes the team pets, the
 * feature lock states and the missions badge, starts the menu music and picks a starting state.
 * Update then advances the states each frame against STATE_DURATION, while SetState does each
 * state's one-time entry work and resets m_timer. The screen fades in, slides six button
 * containers into place, waits in IDLE for input, and on a choice slides them back out and passes
 * the chosen screen ID and parameter to MenuManager. First-show reward popups chain through their
 * close callbacks, and the clan button waits on an asynchronous query whose callback picks the
 * destination or an error state.
 */
using UnityEngine;
using System;
using Fabric;

public class BaseScreen : MenuScreen
{
	/// <summary>
	/// The integer values double as indexes into STATE_DURATION, so adding or reordering states
	/// means editing that array to match.
	/// </summary>
	private enum State
	{
		INITIAL			= 0,
		FADING_IN		= 1,
		DELAY			= 2,
		ELEMENTS_ENTERING	= 3,
		IDLE			= 4,
		RETRIEVING_CLAN_DATA	= 5,
		CLAN_DATA_ERROR		= 6,
		SOLO_RAIDS_ERROR	= 7,
		ELEMENTS_EXITING	= 8,
		DONE			= 9,
	}
	
	/// <summary>
	/// OnShow posts this event only when it is not already playing, so returning to this screen
	/// does not restart the track.
	/// </summary>
	private const string MUSIC_EVENT_ID = "Sound/Music/Menu";
	
	/// <summary>
	/// Each START_POS is an offset from the container's resting END_POS of zero. Campaign enters
	/// from 1205 units left, events from 720 left, solo raids from 720 right, the bottom row from
	/// 255 below and the side columns from 430 left or right.
	/// </summary>
	private static readonly Vector3 CAMPAIGN_BUTTON_ANIMATION_START_POS	= new Vector3(-1205.0f, 0.0f, 0.0f);
	private static readonly Vector3 CAMPAIGN_BUTTON_ANIMATION_END_POS	= new Vector3(0.0f, 0.0f, 0.0f);
	private static readonly Vector3 EVENTS_BUTTON_ANIMATION_START_POS	= new Vector3(-720.0f, 0.0f, 0.0f);
	private static readonly Vector3 EVENTS_BUTTON_ANIMATION_END_POS		= new Vector3(0.0f, 0.0f, 0.0f);
	private static readonly Vector3 SOLO_RAIDS_BUTTON_ANIMATION_START_POS	= new Vector3(720.0f, 0.0f, 0.0f);
	private static readonly Vector3 SOLO_RAIDS_BUTTON_ANIMATION_END_POS	= new Vector3(0.0f, 0.0f, 0.0f);
	private static readonly Vector3 BOTTOM_BUTTONS_ANIMATION_START_POS	= new Vector3(0.0f, -255.0f, 0.0f);
	private static readonly Vector3 BOTTOM_BUTTONS_ANIMATION_END_POS	= new Vector3(0.0f, 0.0f, 0.0f);
	private static readonly Vector3 LEFT_SIDE_BUTTONS_ANIMATION_START_POS	= new Vector3(-430.0f, 0.0f, 0.0f);
	private static readonly Vector3 LEFT_SIDE_BUTTONS_ANIMATION_END_POS	= new Vector3(0.0f, 0.0f, 0.0f);
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_START_POS	= new Vector3(430.0f, 0.0f, 0.0f);
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_END_POS	= new Vector3(0.0f, 0.0f, 0.0f);
	/// <summary>
	/// Durations in seconds, indexed by the State value: FADING_IN 0.35, DELAY 0.05,
	/// ELEMENTS_ENTERING 0.25, ELEMENTS_EXITING 0.25, every other state 0.
	/// </summary>
	private static readonly float[]	STATE_DURATION = {					// INITIAL
						0.0f,			// FADING_IN
						0.35f,			// DELAY
						0.05f,			// ELEMENTS_ENTERING
						0.25f,			// IDLE
						0.0f,			// RETRIEVING_CLAN_DATA
						0.0f,			// CLAN_DATA_ERROR
						0.0f,			// SOLO_RAIDS_ERROR
						0.0f,			// ELEMENTS_EXITING
						0.25f,			// DONE
						0.0f,
					 };
	
	private State				m_state;
	/// <summary>
	/// Seconds since the last SetState call, accumulated from unscaled time in Update and reset to
	/// zero on every state change.
	/// </summary>
	private float				m_timer;
	/// <summary>
	/// One element per team slot, created in OnInit from children named TeamElement0 to
	/// TeamElement3.
	/// </summary>
	private BaseScreenPetElement[]		m_teamPetElements;
	private UIButton			m_videoAdButton;
	private GameObject			m_inboxButton;
	private GameObject			m_completedMissionsContainer;
	private UILabel				m_completedMissionsLabel;
	private UIButton			m_eventsButton;
	private GameObject			m_eventsLockedContainer;
	private UILabel				m_eventsLockedLabel;
	private UIButton			m_soloRaidsButton;
	private GameObject			m_soloRaidsLockedContainer;
	private UILabel				m_soloRaidsLockedLabel;
	private UIButton			m_clanButton;
	private GameObject			m_clanLockedContainer;
	private UILabel				m_clanLockedLabel;
	private TargetedOfferButton		m_targetedOfferButton;
	private Transform			m_campaignButtonAnimationContainer;
	private Transform			m_eventsButtonAnimationContainer;
	private Transform			m_soloRaidsButtonAnimationContainer;
	private Transform			m_bottomButtonsAnimationContainer;
	private Transform			m_leftSideButtonsAnimationContainer;
	private Transform			m_rightSideButtonsAnimationContainer;
	/// <summary>
	/// Destination screen and its parameter, written by the button handlers and the clan callback
	/// and read only when the DONE state is entered.
	/// </summary>
	private string				m_selectedScreenID;
	private string				m_selectedScreenParam;
	/// <summary>
	/// True from OnInit until the first INITIAL pass that finds both managers present, or until
	/// DONE is entered. While true, INITIAL may open the solo raid, daily reward or clan gift
	/// popups.
	/// </summary>
	private bool				m_firstTime;
	
	protected override void OnInit()
	{
		m_teamPetElements = new BaseScreenPetElement[4];
		for(int i = 0; i < m_teamPetElements.Length; i++)
		{
			// The last argument to FindTransform is false; the element receives its slot index,
			// the current team index and the click handler.
			Transform	teamPetElementTransform = Utils.FindTransform(transform, string.Format("TeamElement{0}", i), false);
			m_teamPetElements[i] = BaseScreenPetElement.Create(teamPetElementTransform, i, Profile.Instance.teams.currentTeamIndex, OnTeamElementClicked);
		}
		Utils.BindGameObject(ref m_completedMissionsContainer, "CompletedMissions", transform);
		Utils.BindComponent<UILabel>(ref m_completedMissionsLabel, "CompletedMissionsLabel", m_completedMissionsContainer.transform);
		Utils.BindComponent<UIButton>(ref m_eventsButton, "EventsButton", transform);
		Utils.BindGameObject(ref m_eventsLockedContainer, "EventsLockedContainer", transform);
		// All three locked labels share the name LockedLabel, so each lookup is rooted at its own
		// container's transform rather than at the screen.
		Utils.BindComponent<UILabel>(ref m_eventsLockedLabel, "LockedLabel", m_eventsLockedContainer.transform);
		Utils.BindComponent<UIButton>(ref m_soloRaidsButton, "SoloRaidsButton", transform);
		Utils.BindGameObject(ref m_soloRaidsLockedContainer, "SoloRaidsLockedContainer", transform);
		Utils.BindComponent<UILabel>(ref m_soloRaidsLockedLabel, "LockedLabel", m_soloRaidsLockedContainer.transform);
		Utils.BindComponent<UIButton>(ref m_clanButton, "ClanButton", transform);
		Utils.BindGameObject(ref m_clanLockedContainer, "ClanLockedContainer", transform);
		Utils.BindComponent<UILabel>(ref m_clanLockedLabel, "LockedLabel", m_clanLockedContainer.transform);
		Utils.BindTransform(ref m_campaignButtonAnimationContainer, "CampaignButtonAnimationContainer", transform);
		Utils.BindTransform(ref m_eventsButtonAnimationContainer, "EventsButtonAnimationContainer", transform);
		Utils.BindTransform(ref m_soloRaidsButtonAnimationContainer, "SoloRaidsButtonAnimationContainer", transform);
		Utils.BindTransform(ref m_bottomButtonsAnimationContainer, "BottomButtonsAnimationContainer", transform);
		Utils.BindTransform(ref m_leftSideButtonsAnimationContainer, "LeftSideButtonsAnimationContainer", transform);
		Utils.BindTransform(ref m_rightSideButtonsAnimationContainer, "RightSideButtonsAnimationContainer", transform);
		Utils.BindGameObject(ref m_inboxButton, "InboxButton", transform);
		Utils.BindComponent<TargetedOfferButton>(ref m_targetedOfferButton, "TargetedOfferButton", transform);
		// Init runs once here, and OnShow only calls Show on each later display.
		m_targetedOfferButton.Init();
		
		m_firstTime = true;
	}
	
	protected override void OnShow(string[] param)
	{
		TopBar.Instance.Show(TopBar.Mode.SETTINGS);
		// Top bar input stays off until the IDLE state turns it back on, so it cannot be used
		// during the entry animation.
		TopBar.Instance.allowInput = false;
		RegionMap.Instance.Hide();
		SingleCreatureRoom.Instance.Hide();
		MissionCompleteNotification.Instance.allow = true;
		
		for(int i = 0; i < m_teamPetElements.Length; i++)
		{
			// The current team index can change while the screen is hidden, so each element gets
			// it again before refreshing.
			m_teamPetElements[i].teamIndex = Profile.Instance.teams.currentTeamIndex;
			m_teamPetElements[i].Refresh();
		}
		if((FabricUtils.IsAlreadyPlaying(MUSIC_EVENT_ID) == false))
		{
			Fabric.EventManager.Instance.PostEvent(MUSIC_EVENT_ID, EventAction.PlaySound);
		}
		
		RefreshEventsButton();
		RefreshSoloRaidsButton();
		RefreshClanButton();
		RefreshMissionsCounter();
		
		// The inbox button appears only when the FacebookConnectEnabled config flag is true; it
		// defaults to false if the key is absent.
		m_inboxButton.SetActive(Config.Instance.GetValue<bool>("FacebookConnectEnabled", false));
		
		AnalyticsManager.Instance.Report("base-screen-shown");
		m_targetedOfferButton.Show();
		
		// Only a first parameter equal to "reset", in any case, takes the INITIAL path with the
		// fader and the first-show popups. A null array, an empty array, an empty string or any
		// other value starts at DELAY, which hides the fader and slides the buttons straight in.
		if((param != null) && (param.Length > 0) && (string.IsNullOrEmpty(param[0]) == false) && (param[0].ToLower() == "reset"))
		{
			SetState(State.INITIAL);
		}
		else
		{
			SetState(State.DELAY);
		}
	}
	
	protected override void OnHide()
	{
	}
	
	public void OnEnable()
	{
		EventManager.OnProfileLoaded += OnProfileLoaded;
	}
	
	public void OnDisable()
	{
		EventManager.OnProfileLoaded -= OnProfileLoaded;
	}
	
	private void Update()
	{
		// m_initialized belongs to the base MenuScreen; until it is set, the bound fields may not
		// exist yet.
		if(m_initialized == false)
		{
			return;
		}
		
		// Called every frame, so the pending-missions badge follows the count without needing any
		// event.
		RefreshMissionsCounter();
		
		// Unscaled time keeps the animations running even when Time.timeScale is zero.
		m_timer += Time.unscaledDeltaTime;
		switch(m_state)
		{
			case State.INITIAL:
			{
				// If either manager is still null, m_firstTime stays true and the popup check is
				// skipped, yet the state still moves on to FADING_IN. The check is tried again
				// only on the next INITIAL entry.
				if((m_firstTime == true) && (BonusesManager.Instance != null) && (LevelManager.Instance != null))
				{
					m_firstTime = false;
					// Solo raid popups need the player to meet the rank gate (rank 9 with a
					// requirement of 10 gives 10 >= 10, so it passes) and previous-cycle results
					// with at least three leaderboard entries and three reward tiers. Otherwise
					// the daily reward or clan gift is offered instead.
					if((Profile.Instance.player.rank + 1 >= Config.Instance.GetValue<int>("SoloRaidsRequiredPlayerRank", 0)) && (LevelManager.Instance.soloRaids.previousCycleResults != null) && (LevelManager.Instance.soloRaids.previousCycleResults.leaderboardResults != null) && (LevelManager.Instance.soloRaids.previousCycleResults.leaderboardResults.entries != null) && (LevelManager.Instance.soloRaids.previousCycleResults.leaderboardResults.entries.Count >= 3) && (LevelManager.Instance.soloRaids.previousCycleResults.rewardTiers != null) && (LevelManager.Instance.soloRaids.previousCycleResults.rewardTiers.Count >= 3))
					{
						// The profile history stores cycle IDs as strings; an ID not in it means
						// that cycle's results have not been shown yet. The rewards popup comes
						// first when the player has their own rewards, and its close callback then
						// opens the results popup.
						if(Profile.Instance.soloRaids.history.Contains(LevelManager.Instance.soloRaids.previousCycleResults.cycleId.ToString()) == false)
						{
							if(LevelManager.Instance.soloRaids.previousCycleResults.selfRewards != null)
							{
								PopupManager.Instance.Show("SoloRaidsRewardsPopup", OnSoloRaidsRewardsPopupClosed);
							}
							else
							{
								PopupManager.Instance.Show("SoloRaidsResultsPopup", OnSoloRaidsResultsPopupClosed);
							}
						}
						else if(BonusesManager.Instance.IsRewardAvailable() == true)
						{
							PopupManager.Instance.Show("DailyRewardsPopup", OnDailyRewardsPopupClosed);
						}
						else if(ClanGiftManager.Instance.GetFulfilled() != null)
						{
							PopupManager.Instance.Show("ClanGiftReceivedPopup", OnClanGiftReceivedPopupClosed);
						}
					}
					else if(BonusesManager.Instance.IsRewardAvailable() == true)
					{
						PopupManager.Instance.Show("DailyRewardsPopup", OnDailyRewardsPopupClosed);
					}
					else if(ClanGiftManager.Instance.GetFulfilled() != null)
					{
						PopupManager.Instance.Show("ClanGiftReceivedPopup", OnClanGiftReceivedPopupClosed);
					}
				}
				
				// INITIAL always lasts a single frame, whether or not a popup was opened.
				SetState(State.FADING_IN);
				break;
			}
			
			case State.FADING_IN:
			{
				// Waits the same 0.35 seconds that SetState passed to MenuFader.FadeIn.
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.DELAY);
				}
				break;
			}
			
			case State.DELAY:
			{
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.ELEMENTS_ENTERING);
				}
				break;
			}
			
			case State.ELEMENTS_ENTERING:
			{
				// Elapsed time and the 0.25 second duration go to Easing.Apply with OUT_CUBIC for
				// each container, moving from start to end. On the frame the time runs out,
				// entering IDLE snaps every container to its exact END position.
				m_campaignButtonAnimationContainer.localPosition	= Easing.Apply(CAMPAIGN_BUTTON_ANIMATION_START_POS, CAMPAIGN_BUTTON_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_eventsButtonAnimationContainer.localPosition		= Easing.Apply(EVENTS_BUTTON_ANIMATION_START_POS, EVENTS_BUTTON_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_soloRaidsButtonAnimationContainer.localPosition	= Easing.Apply(SOLO_RAIDS_BUTTON_ANIMATION_START_POS, SOLO_RAIDS_BUTTON_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_bottomButtonsAnimationContainer.localPosition		= Easing.Apply(BOTTOM_BUTTONS_ANIMATION_START_POS, BOTTOM_BUTTONS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_leftSideButtonsAnimationContainer.localPosition	= Easing.Apply(LEFT_SIDE_BUTTONS_ANIMATION_START_POS, LEFT_SIDE_BUTTONS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_rightSideButtonsAnimationContainer.localPosition	= Easing.Apply(RIGHT_SIDE_BUTTONS_ANIMATION_START_POS, RIGHT_SIDE_BUTTONS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.IDLE);
				}
				break;
			}
			
			case State.IDLE:
			{
				// The hardware back key opens the exit confirmation only when input is enabled and
				// the tutorial permits the top bar back button. The tutorial message is hidden
				// while the popup is open.
				if((Input.GetKeyDown(KeyCode.Escape) == true) && (IsInputEnabled() == true) && (TutorialManager.Instance.IsButtonAllowed("TopBarBackButton") == true))
				{
					TutorialMessageVisual.Instance.visible = false;
					PopupManager.Instance.Show("ExitConfirmationPopup", OnExitConfirmationPopupClosed);
				}
				break;
			}
			
			// Nothing to do per frame: this state is left only through OnQueryPlayerClanCallback,
			// or at once from SetState when no clan manager exists.
			case State.RETRIEVING_CLAN_DATA:
			{
				break;
			}
			
			case State.CLAN_DATA_ERROR:
			case State.SOLO_RAIDS_ERROR:
			{
				// Both error states use a fixed 3 seconds rather than STATE_DURATION. Entering
				// IDLE afterwards hides the error overlay and re-enables top bar input.
				if(m_timer >= 3.0f)
				{
					SetState(State.IDLE);
				}
				break;
			}
			
			case State.ELEMENTS_EXITING:
			{
				// Same easing as entering with the endpoints swapped, so each container slides
				// back to its offset before DONE switches screens.
				m_campaignButtonAnimationContainer.localPosition	= Easing.Apply(CAMPAIGN_BUTTON_ANIMATION_END_POS, CAMPAIGN_BUTTON_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_eventsButtonAnimationContainer.localPosition		= Easing.Apply(EVENTS_BUTTON_ANIMATION_END_POS, EVENTS_BUTTON_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_soloRaidsButtonAnimationContainer.localPosition	= Easing.Apply(SOLO_RAIDS_BUTTON_ANIMATION_END_POS, SOLO_RAIDS_BUTTON_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_bottomButtonsAnimationContainer.localPosition		= Easing.Apply(BOTTOM_BUTTONS_ANIMATION_END_POS, BOTTOM_BUTTONS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_leftSideButtonsAnimationContainer.localPosition	= Easing.Apply(LEFT_SIDE_BUTTONS_ANIMATION_END_POS, LEFT_SIDE_BUTTONS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				m_rightSideButtonsAnimationContainer.localPosition	= Easing.Apply(RIGHT_SIDE_BUTTONS_ANIMATION_END_POS, RIGHT_SIDE_BUTTONS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);
				
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.DONE);
				}
				break;
			}
			
			case State.DONE:
			{
				// Stays here until MenuManager replaces the screen; the switch was already
				// requested when DONE was entered.
				break;
			}
		}
	}
	
	protected override void OnButtonClicked(string name)
	{
		// Clicks are ignored outside IDLE, so a second click during the exit animation cannot
		// overwrite the chosen destination. Buttons the tutorial blocks are ignored too.
		if((m_state != State.IDLE) || (TutorialManager.Instance.IsButtonAllowed(name) == false))
		{
			return;
		}
		
		switch(name)
		{
			case "CampaignButton":
			{
				// With no region selected, the campaign opens at the profile's furthest unlocked
				// region, or at the first region when that ID is null or empty.
				if(LevelManager.Instance.campaign.currentRegion == null)
				{
					if(string.IsNullOrEmpty(Profile.Instance.campaign.maxUnlockedRegion) == true)
					{
						LevelManager.Instance.campaign.SetRegion(LevelManager.Instance.campaign.regions[0].id);
					}
					else
					{
						LevelManager.Instance.campaign.SetRegion(Profile.Instance.campaign.maxUnlockedRegion);
					}
				}
				
				m_selectedScreenID = "CampaignScreen";
				m_selectedScreenParam = "reset";
				
				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			case "EventsButton":
			{
				m_selectedScreenID = "ScheduledEventsScreen";
				m_selectedScreenParam = string.Empty;
				
				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			case "SoloRaidsButton":
			{
				// Raid data not yet ready shows the connection error for 3 seconds instead of
				// leaving the screen.
				if(LevelManager.Instance.soloRaids.ready == false)
				{
					SetState(State.SOLO_RAIDS_ERROR);
					break;
				}
				
				// Tier selection follows the campaign rule: the furthest unlocked tier, otherwise
				// the first tier.
				if(LevelManager.Instance.soloRaids.currentTier == null)
				{
					if(string.IsNullOrEmpty(Profile.Instance.soloRaids.GetMaxUnlockedTierID()) == true)
					{
						LevelManager.Instance.soloRaids.SetTier(LevelManager.Instance.soloRaids.tiers[0].id);
					}
					else
					{
						LevelManager.Instance.soloRaids.SetTier(Profile.Instance.soloRaids.GetMaxUnlockedTierID());
					}
				}
				
				m_selectedScreenID = "SoloRaidsScreen";
				m_selectedScreenParam = string.Empty;
				
				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			
			case "ClanButton":
			{
				// No destination is set here; the clan query callback chooses between the landing
				// and chat screens.
				SetState(State.RETRIEVING_CLAN_DATA);
				break;
			}
			
			case "InventoryButton":
			{
				AnalyticsManager.Instance.Report("inventory-button-pressed", "screenID", gameObject.name);
				
				m_selectedScreenID = "InventoryScreen";
				m_selectedScreenParam = string.Empty;
				
				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			case "CreaturesButton":
			{
				AnalyticsManager.Instance.Report("creatures-button-pressed", "screenID", gameObject.name);
				
				m_selectedScreenID = "CreaturesScreen";
				m_selectedScreenParam = "reset";
				
				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			case "GachaButton":
			{
				AnalyticsManager.Instance.Report("gacha-button-pressed", "screenID", gameObject.name);
				
				m_selectedScreenID = "GachaSelectionScreen";
				m_selectedScreenParam = "reset";
				
				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			// Each of the four animation buttons opens the creature profile, passing the ID held
			// in that team slot as a string.
			case "TeamPetAnimation0":
			{
				AnalyticsManager.Instance.Report("pet-pressed", "screenID", gameObject.name);
				
				m_selectedScreenID = "CreatureProfileScreen";
				m_selectedScreenParam = Profile.Instance.teams.GetSlotID(0).ToString();

				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			case "TeamPetAnimation1":
			{
				AnalyticsManager.Instance.Report("pet-pressed", "screenID", gameObject.name);
				
				m_selectedScreenID = "CreatureProfileScreen";
				m_selectedScreenParam = Profile.Instance.teams.GetSlotID(1).ToString();

				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			case "TeamPetAnimation2":
			{
				AnalyticsManager.Instance.Report("pet-pressed", "screenID", gameObject.name);
				
				m_selectedScreenID = "CreatureProfileScreen";
				m_selectedScreenParam = Profile.Instance.teams.GetSlotID(2).ToString();

				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			case "TeamPetAnimation3":
			{
				AnalyticsManager.Instance.Report("pet-pressed", "screenID", gameObject.name);
				
				m_selectedScreenID = "CreatureProfileScreen";
				m_selectedScreenParam = Profile.Instance.teams.GetSlotID(3).ToString();

				SetState(State.ELEMENTS_EXITING);
				break;
			}
			
			case "MissionsButton":
			{
				// Popups keep this screen in IDLE; the close callback refreshes the badge in case
				// rewards were claimed.
				PopupManager.Instance.Show("MissionsPopup", OnMissionsPopupClosed);
				break;
			}
			
			case "InboxButton":
			{
				PopupManager.Instance.Show("InboxPopup", null, "reset", true);
				break;
			}
				
			case "LeaderboardsButton":
			{
				PopupManager.Instance.Show("LeaderboardsPopup", null, "players", true);
				break;
			}
			
			case "DailyRewardsButton":
			{
				PopupManager.Instance.Show("DailyRewardsPopup", OnDailyRewardsPopupClosed);
				break;
			}
			
			case "TargetedOfferButtonContainer":
			{
				PopupManager.Instance.Show("TargetedOfferPopup");
				break;
			}
		}
	}
	
	/// <summary>
	/// Called when the missions popup closes, whether or not it was canceled.
	/// </summary>
	private void OnMissionsPopupClosed(bool canceled, string[] param)
	{
		RefreshMissionsCounter();
	}
	
	/// <summary>
	/// Same route as the TeamPetAnimation buttons, but the slot comes from the element itself. This
	/// path does not check the IDLE state or the tutorial gate; a null source does nothing.
	/// </summary>
	private void OnTeamElementClicked(BaseScreenPetElement source)
	{
		if(source != null)
		{
			AnalyticsManager.Instance.Report("pet-pressed", "screenID", gameObject.name);
			
			m_selectedScreenID = "CreatureProfileScreen";
			m_selectedScreenParam = Profile.Instance.teams.GetSlotID(source.slotIndex).ToString();
			
			SetState(State.ELEMENTS_EXITING);
		}
	}
	
	private void RefreshEventsButton()
	{
		// Rank appears to be zero-based against the configured requirement: with rank 4 and a
		// requirement of 5, 4 + 1 >= 5 unlocks the button. A missing key defaults to 0, which
		// unlocks it for any rank of -1 or more.
		if(Profile.Instance.player.rank + 1 >= Config.Instance.GetValue<int>("ScheduledEventsRequiredPlayerRank", 0))
		{
			m_eventsButton.isEnabled = true;
			m_eventsLockedContainer.SetActive(false);
		}
		else
		{
			m_eventsButton.isEnabled = false;
			// The locked caption is a format string whose {0} receives the required rank from
			// config.
			m_eventsLockedLabel.text = string.Format(StringManager.Instance.GetString("BASE_LOCKED_CAPTION"), Config.Instance.GetValue<int>("ScheduledEventsRequiredPlayerRank", 0));
			m_eventsLockedContainer.SetActive(true);
		}
	}
	
	private void RefreshSoloRaidsButton()
	{
		if(Profile.Instance.player.rank + 1 >= Config.Instance.GetValue<int>("SoloRaidsRequiredPlayerRank", 0))
		{
			m_soloRaidsButton.isEnabled = true;
			m_soloRaidsLockedContainer.SetActive(false);
		}
		else
		{
			m_soloRaidsButton.isEnabled = false;
			m_soloRaidsLockedLabel.text = string.Format(StringManager.Instance.GetString("BASE_LOCKED_CAPTION"), Config.Instance.GetValue<int>("SoloRaidsRequiredPlayerRank", 0));
			m_soloRaidsLockedContainer.SetActive(true);
		}
	}
	
	private void RefreshClanButton()
	{
		if(Profile.Instance.player.rank + 1 >= Config.Instance.GetValue<int>("ClansRequiredPlayerRank", 0))
		{
			m_clanButton.isEnabled = true;
			m_clanLockedContainer.SetActive(false);
		}
		else
		{
			m_clanButton.isEnabled = false;
			m_clanLockedLabel.text = string.Format(StringManager.Instance.GetString("BASE_LOCKED_CAPTION"), Config.Instance.GetValue<int>("ClansRequiredPlayerRank", 0));
			m_clanLockedContainer.SetActive(true);
		}
	}
	
	private void RefreshMissionsCounter()
	{
		// The count is read twice when positive, once to decide visibility and once for the label
		// text.
		if(MissionsManager.Instance.GetRewardPendingMissionsCount() > 0)
		{
			m_completedMissionsContainer.SetActive(true);
			m_completedMissionsLabel.text = MissionsManager.Instance.GetRewardPendingMissionsCount().ToString();
		}
		else
		{
			m_completedMissionsContainer.SetActive(false);
		}
	}
	
	/// <summary>
	/// Subscribed only while the component is enabled. It repeats OnShow's refresh steps so a
	/// profile loaded while the screen is up shows the new team and unlock state, but it does not
	/// change the state machine.
	/// </summary>
	private void OnProfileLoaded()
	{
		if(m_initialized == false)
		{
			return;
		}
		
		for(int i = 0; i < m_teamPetElements.Length; i++)
		{
			m_teamPetElements[i].teamIndex = Profile.Instance.teams.currentTeamIndex;
			m_teamPetElements[i].Refresh();
		}
		
		RefreshEventsButton();
		RefreshSoloRaidsButton();
		RefreshClanButton();
		RefreshMissionsCounter();
	}
	
	/// <summary>
	/// Second link of the first-show chain: rewards, then results, then daily reward or clan gift.
	/// </summary>
	private void OnSoloRaidsRewardsPopupClosed(bool canceled, string[] param)
	{
		PopupManager.Instance.Show("SoloRaidsResultsPopup", OnSoloRaidsResultsPopupClosed);
	}
	
	/// <summary>
	/// Shows at most one more popup, preferring the daily reward over the clan gift, as in the
	/// INITIAL checks.
	/// </summary>
	private void OnSoloRaidsResultsPopupClosed(bool canceled, string[] param)
	{
		if(BonusesManager.Instance.IsRewardAvailable() == true)
		{
			PopupManager.Instance.Show("DailyRewardsPopup", OnDailyRewardsPopupClosed);
		}
		else if(ClanGiftManager.Instance.GetFulfilled() != null)
		{
			PopupManager.Instance.Show("ClanGiftReceivedPopup", OnClanGiftReceivedPopupClosed);
		}
	}
	
	private void OnDailyRewardsPopupClosed(bool canceled, string[] param)
	{
		// When not canceled, the popup must return at least one parameter, which is forwarded as
		// the free gacha screen's argument.
		if(canceled == false)
		{
			MenuManager.Instance.SetScreen("DailyRewardFreeGachaScreen", param[0]);
		}
	}
	
	private void OnClanGiftReceivedPopupClosed(bool canceled, string[] param)
	{
	}
	
	private void OnExitConfirmationPopupClosed(bool canceled, string[] param)
	{
		// Restores the tutorial message hidden when Escape opened the popup, and closes the popup
		// before any quit.
		TutorialMessageVisual.Instance.visible = true;
		PopupManager.Instance.Back();
		
		if(canceled == false)
		{
			Application.Quit();
		}
	}
	
	/// <summary>
	/// Callback for the query started when RETRIEVING_CLAN_DATA is entered. A failure shows the
	/// error state, a null clan means the player has none and goes to the landing screen, and any
	/// clan goes to the chat screen.
	/// </summary>
	private void OnQueryPlayerClanCallback(bool success, ClanProperties clan)
	{
		if(success == false)
		{
			SetState(State.CLAN_DATA_ERROR);
		}
		else if(clan == null)
		{
			m_selectedScreenID = "ClanLandingScreen";
			m_selectedScreenParam = "reset";
			
			SetState(State.ELEMENTS_EXITING);
		}
		else
		{
			m_selectedScreenID = "ClanChatScreen";
			m_selectedScreenParam = "reset";
			
			SetState(State.ELEMENTS_EXITING);
		}
	}
	
	/// <summary>
	/// Changing state always resets m_timer, so each state's duration is measured from its own
	/// entry. All one-time work for a state happens here, not in Update.
	/// </summary>
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;
		
		switch(m_state)
		{
			case State.INITIAL:
			{
				// The fader is shown over the screen here, and FADING_IN then fades it out over
				// 0.35 seconds.
				MenuFader.Instance.Show();
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				
				break;
			}
			
			case State.FADING_IN:
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				
				MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
				
				// The containers are put at their offsets before any easing runs, so nothing shows
				// at its resting place during the fade.
				m_campaignButtonAnimationContainer.localPosition	= CAMPAIGN_BUTTON_ANIMATION_START_POS;
				m_eventsButtonAnimationContainer.localPosition		= EVENTS_BUTTON_ANIMATION_START_POS;
				m_soloRaidsButtonAnimationContainer.localPosition	= SOLO_RAIDS_BUTTON_ANIMATION_START_POS;
				m_bottomButtonsAnimationContainer.localPosition		= BOTTOM_BUTTONS_ANIMATION_START_POS;
				m_leftSideButtonsAnimationContainer.localPosition	= LEFT_SIDE_BUTTONS_ANIMATION_START_POS;
				m_rightSideButtonsAnimationContainer.localPosition	= RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				break;
			}
			
			case State.DELAY:
			{
				// The path without "reset" arrives here directly, so the fader is hidden at once
				// with no fade.
				MenuFader.Instance.Hide();
				
				m_campaignButtonAnimationContainer.localPosition	= CAMPAIGN_BUTTON_ANIMATION_START_POS;
				m_eventsButtonAnimationContainer.localPosition		= EVENTS_BUTTON_ANIMATION_START_POS;
				m_soloRaidsButtonAnimationContainer.localPosition	= SOLO_RAIDS_BUTTON_ANIMATION_START_POS;
				m_bottomButtonsAnimationContainer.localPosition		= BOTTOM_BUTTONS_ANIMATION_START_POS;
				m_leftSideButtonsAnimationContainer.localPosition	= LEFT_SIDE_BUTTONS_ANIMATION_START_POS;
				m_rightSideButtonsAnimationContainer.localPosition	= RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				break;
			}
			
			case State.ELEMENTS_ENTERING:
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				
				m_campaignButtonAnimationContainer.localPosition	= CAMPAIGN_BUTTON_ANIMATION_START_POS;
				m_eventsButtonAnimationContainer.localPosition		= EVENTS_BUTTON_ANIMATION_START_POS;
				m_soloRaidsButtonAnimationContainer.localPosition	= SOLO_RAIDS_BUTTON_ANIMATION_START_POS;
				m_bottomButtonsAnimationContainer.localPosition		= BOTTOM_BUTTONS_ANIMATION_START_POS;
				m_leftSideButtonsAnimationContainer.localPosition	= LEFT_SIDE_BUTTONS_ANIMATION_START_POS;
				m_rightSideButtonsAnimationContainer.localPosition	= RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", EventAction.PlaySound);
				break;
			}
			
			case State.IDLE:
			{
				// Idle is the only state that re-enables top bar input, and it also fixes every
				// container at its exact resting position.
				TopBar.Instance.allowInput = true;
				MenuFader.Instance.Hide();
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				
				m_campaignButtonAnimationContainer.localPosition	= CAMPAIGN_BUTTON_ANIMATION_END_POS;
				m_eventsButtonAnimationContainer.localPosition		= EVENTS_BUTTON_ANIMATION_END_POS;
				m_soloRaidsButtonAnimationContainer.localPosition	= SOLO_RAIDS_BUTTON_ANIMATION_END_POS;
				m_bottomButtonsAnimationContainer.localPosition		= BOTTOM_BUTTONS_ANIMATION_END_POS;
				m_leftSideButtonsAnimationContainer.localPosition	= LEFT_SIDE_BUTTONS_ANIMATION_END_POS;
				m_rightSideButtonsAnimationContainer.localPosition	= RIGHT_SIDE_BUTTONS_ANIMATION_END_POS;
				
				EventManager.RaiseOnMenuScreenTransitionEnded(this);
				
				// Entering IDLE shows at most one popup, only while input is enabled: an unseen
				// targeted offer first, otherwise a fulfilled clan gift.
				if((IsInputEnabled() == true) && (TargetedOffersManager.Instance != null) && (TargetedOffersManager.Instance.availableTargetedOffer != null) && (TargetedOffersManager.Instance.availableTargetedOffer.state != TargetedOffer.State.SEEN))
				{
					PopupManager.Instance.Show("TargetedOfferPopup");
				}
				else if((IsInputEnabled() == true) && (ClanGiftManager.Instance.GetFulfilled() != null))
				{
					PopupManager.Instance.Show("ClanGiftReceivedPopup", OnClanGiftReceivedPopupClosed);
				}
				break;
			}
			
			case State.RETRIEVING_CLAN_DATA:
			{
				TopBar.Instance.allowInput = false;
				MenuConnectingOverlay.Instance.Show();
				MenuErrorOverlay.Instance.Hide();
				
				// The query completes through OnQueryPlayerClanCallback, which moves the state on.
				if(GameSparksClanManager.Instance != null)
				{	
					GameSparksClanManager.Instance.QueryPlayerClan(OnQueryPlayerClanCallback);
				}
				else
				{
					// Calling SetState from inside SetState replaces m_state at once, so this
					// state ends without ever reaching Update.
					SetState(State.CLAN_DATA_ERROR);
				}
				
				break;
			}
			
			case State.CLAN_DATA_ERROR:
			case State.SOLO_RAIDS_ERROR:
			{
				TopBar.Instance.allowInput = false;
				MenuConnectingOverlay.Instance.Hide();
				// Both error states show the same generic connection message; Update clears it
				// after 3 seconds by entering IDLE.
				MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_CAPTION"), StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_TEXT"));
				break;
			}
			
			case State.ELEMENTS_EXITING:
			{
				TopBar.Instance.allowInput = false;
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", EventAction.PlaySound);
				// Pairs with the transition-ended event raised when IDLE is entered.
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
				break;
			}
			
			case State.DONE:
			{
				// Cleared here so a later "reset" show does not repeat the first-show popups.
				m_firstTime = false;
				
				// Containers go back to their offsets so the next display starts its slide-in from
				// hidden positions.
				m_campaignButtonAnimationContainer.localPosition	= CAMPAIGN_BUTTON_ANIMATION_START_POS;
				m_eventsButtonAnimationContainer.localPosition		= EVENTS_BUTTON_ANIMATION_START_POS;
				m_soloRaidsButtonAnimationContainer.localPosition	= SOLO_RAIDS_BUTTON_ANIMATION_START_POS;
				m_bottomButtonsAnimationContainer.localPosition		= BOTTOM_BUTTONS_ANIMATION_START_POS;
				m_leftSideButtonsAnimationContainer.localPosition	= LEFT_SIDE_BUTTONS_ANIMATION_START_POS;
				m_rightSideButtonsAnimationContainer.localPosition	= RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				
				// Hands off the destination chosen before ELEMENTS_EXITING; the parameter may be
				// an empty string.
				MenuManager.Instance.SetScreen(m_selectedScreenID, m_selectedScreenParam);
				break;
			}
		}
	}
}

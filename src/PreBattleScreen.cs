/*
 * Runs the screen shown before a battle: on show it fills the title, enemy element icons, team
 * portraits, team stats, leader skill and fight button from the profile and the current level,
 * then plays a timed animation driven by a state machine in Update. States advance in enum order,
 * and each one lasts as long as its entry in STATE_DURATION. SetState resets the shared timer and
 * snaps every animated value to a fixed start, and Update eases those values until the timer
 * passes the duration. Button clicks and Escape are acted on only in IDLE. Back and edit-team run
 * the exit states to DONE, which then navigates by m_selectedScreenID, while a successful fight
 * spends stamina, saves the profile and switches to the loading screen without the exit animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreBattleScreen : MenuScreen
{
	/// <summary>
	/// Fabric event path posted on this screen's game object when a fight actually starts.
	/// </summary>
	private const string FIGHT_BUTTON_SOUND_EFFECT = "Sound/Menus/FightButton";

	/// <summary>
	/// The integer value of each member indexes STATE_DURATION, so adding or reordering states
	/// means changing that array in step.
	/// </summary>
	private enum State
	{
		FADING_IN,
		TITLE_APPEARING,
		ELEMENTS_ENTERING,
		IDLE,
		TITLE_DISAPPEARING,
		ELEMENTS_EXITING,
		FADING_OUT,
		DONE
	}

	/// <summary>
	/// The bottom panel slides between these local positions: it starts 1490 units below rest and
	/// eases up to y 0 on entry, then back down on exit.
	/// </summary>
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_START_POS = new Vector3(0.0f, -1490.0f, 0.0f);
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_END_POS = new Vector3(0.0f, 0.0f, 0.0f);

	/// <summary>
	/// Heading colour, turned into hex and used in the "[hex]text[-]" colour markup of both leader
	/// skill labels.
	/// </summary>
	private static readonly Color32 LEADER_SKILL_HEADING_COLOR = new Color32(255, 233, 132, 255);

	/// <summary>
	/// Maps an elemental type to the sprite name shown in the enemy counter; RefreshEnemyCounter
	/// indexes it directly, so a type missing here throws when it is looked up.
	/// </summary>
	public static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES = new Dictionary<Character.ElementalType, string>()
	{
		{ Character.ElementalType.WATER, "UI_Elemental_Portrait_Water" },
		{ Character.ElementalType.FIRE, "UI_Elemental_Portrait_Fire" },
		{ Character.ElementalType.NATURE, "UI_Elemental_Portrait_Nature" },
		{ Character.ElementalType.LIGHT, "UI_Elemental_Portrait_Light" },
		{ Character.ElementalType.DARK, "UI_Elemental_Portrait_Dark" },
	};
	
	/// <summary>
	/// Seconds per state, in enum order: entry takes 0.15 + 0.15 + 0.25 = 0.55 s and exit takes the
	/// same, while IDLE and DONE have 0 because Update does not animate them.
	/// </summary>
	private static readonly float[] STATE_DURATION = { 0.15f, 0.15f, 0.25f, 0.0f, 0.15f, 0.25f, 0.15f, 0.0f };

	private State m_state;
	/// <summary>
	/// Seconds of unscaled time since the last SetState; every eased value uses it.
	/// </summary>
	private float m_timer;
	private UILabel m_levelCounterLabel;
	private UILabel m_levelNameLabel;
	private UITexture m_backgroundEvent;
	private UISprite m_backgroundOverlay;
	/// <summary>
	/// The overlay's alpha as bound in OnInit; fade-in eases up to it and fade-out eases down from
	/// it.
	/// </summary>
	private float m_backgroundOverlayAlpha;
	private UIGrid m_teamGrid;
	private MenuRosterPetPortrait[] m_teamPortraits;
	private UISprite m_teamLeaderIndicator;
	/// <summary>
	/// Team index restored on back navigation when the team selected at that point is empty.
	/// </summary>
	private int m_originalTeamIndex;
	private UILabel m_currentTeamLabel;
	private UIButton m_nextTeamButton;
	private UIButton m_prevTeamButton;
	private UIButton m_editTeamButton;
	private UILabel m_totalTeamHitPointsLabel;
	private UILabel m_totalPowerLabel;
	private GameObject m_leaderSkillDisabledContainer;
	private UILabel m_leaderSkillDisabledLabel;
	private GameObject m_leaderSkillEnabledContainer;
	private UILabel m_leaderSkillEnabledLabel;
	private UISprite m_leaderSkillIcon;
	private UILabel m_leaderSkillTierLabel;
	private UITable m_enemyCountContainer;
	private UISprite[] m_enemyCounterIcons;
	private UITable m_recommendedPowerRatingContainer;
	private UILabel m_recommendedPowerRatingValueLabel;
	private UIButton m_fightButton;
	private UILabel m_staminaPriceLabel;
	private UIButton m_requiredPowerRatingButton;
	private UILabel m_requiredPowerRatingValueLabel;
	/// <summary>
	/// Screen opened once DONE is reached; an empty string means MenuManager.Back is used instead.
	/// </summary>
	private string m_selectedScreenID;
	private string m_selectedScreenParam;
	private Transform m_bottomElementsAnimationContainer;

	/// <summary>
	/// Finds the child widgets by name; a few live under other bound widgets, so their parent must
	/// be bound before them.
	/// </summary>
	protected override void OnInit()
	{
		Utils.BindComponent<UILabel>(ref m_levelCounterLabel, "LevelCounterLabel", transform);
		Utils.BindComponent<UILabel>(ref m_levelNameLabel, "LevelNameLabel",       transform);
		Utils.BindComponent<UISprite>(ref m_backgroundOverlay, "BackgroundCampaign", transform);
		Utils.BindComponent<UITexture>(ref m_backgroundEvent, "BackgroundEvent", transform);
		Utils.BindComponent<UIGrid>(ref m_teamGrid, "TeamGrid", transform);
		Utils.BindComponent<UISprite>(ref m_teamLeaderIndicator, "TeamLeaderIndicator", transform);
		Utils.BindComponent<UILabel>(ref m_currentTeamLabel, "CurrentTeamLabel", transform);
        Utils.BindComponent<UIButton>(ref m_fightButton, "FightButton", transform);
		Utils.BindComponent<UILabel>(ref m_staminaPriceLabel, "StaminaPriceLabel", transform);
		Utils.BindComponent<UIButton>(ref m_requiredPowerRatingButton, "RequiredPowerRatingButton", transform);
		Utils.BindComponent<UILabel>(ref m_requiredPowerRatingValueLabel, "RequiredPowerRatingValueLabel", m_requiredPowerRatingButton.transform);
		Utils.BindComponent<UILabel>(ref m_totalTeamHitPointsLabel, "TotalTeamHitPointsLabel", transform);
		Utils.BindComponent<UILabel>(ref m_totalPowerLabel, "TotalTeamPowerLabel", transform);
		Utils.BindGameObject(ref m_leaderSkillDisabledContainer, "LeaderSkillDisabledContainer", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillDisabledLabel, "LeaderSkillDisabledLabel", m_leaderSkillDisabledContainer.transform);
		Utils.BindGameObject(ref m_leaderSkillEnabledContainer, "LeaderSkillEnabledContainer", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillEnabledLabel, "LeaderSkillEnabledLabel", m_leaderSkillEnabledContainer.transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillTierLabel, "LeaderSkillTierLabel", m_leaderSkillEnabledContainer.transform);
		Utils.BindComponent<UISprite>(ref m_leaderSkillIcon, "LeaderSkillIcon", m_leaderSkillEnabledContainer.transform);
        Utils.BindComponent<UIButton>(ref m_nextTeamButton, "NextTeamButton", transform);
        Utils.BindComponent<UIButton>(ref m_prevTeamButton, "PrevTeamButton", transform);
        Utils.BindComponent<UIButton>(ref m_editTeamButton, "EditTeamButton", transform);
		Utils.BindComponent<UITable>(ref m_recommendedPowerRatingContainer, "RecommendedPowerRatingContainer", transform);
		Utils.BindComponent<UILabel>(ref m_recommendedPowerRatingValueLabel, "RecommendedPowerRatingValueLabel", m_recommendedPowerRatingContainer.transform);
		Utils.BindTransform(ref m_bottomElementsAnimationContainer, "BottomElementsAnimationContainer", transform);
		Utils.BindComponent<UITable>(ref m_enemyCountContainer, "EnemyCountContainer", transform);

		// The authored alpha is read before it is zeroed, or the fade-in would have no target.
		m_backgroundOverlayAlpha = m_backgroundOverlay.alpha;
		m_backgroundOverlay.alpha = 0.0f;

		// Five icons named EnemyCounterIcon0 to EnemyCounterIcon4, so at most five enemy elements
		// are ever shown.
		m_enemyCounterIcons = new UISprite[5];

		for (int i = 0; i < m_enemyCounterIcons.Length; ++i)
		{
			Utils.BindComponent<UISprite>(ref m_enemyCounterIcons[i], string.Format("EnemyCounterIcon{0}", i), transform);
		}

        // Four portraits are created under the grid with their click and drag-drop callbacks
        // cleared; RefreshTeamPortraits only changes which slot each one shows.
        m_teamPortraits = new MenuRosterPetPortrait[4];

        for (int i = 0; i < m_teamPortraits.Length; ++i)
		{
            m_teamPortraits[i] = MenuRosterPetPortrait.Create(m_teamGrid.transform, MenuRosterPetPortrait.SelectionMode.NORMAL, MenuRosterPetPortrait.DisplayElement.EVOLVE_INDICATOR);
            m_teamPortraits[i].clickCallback = null;
            m_teamPortraits[i].dragDropCallback = null;
		}
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	protected override void OnShow(string[] param)
	{
		// Top bar input stays off until SetState(IDLE) turns it back on, so the back button cannot
		// fire mid-animation.
		TopBar.Instance.Show(TopBar.Mode.BACK);
		TopBar.Instance.allowInput = false;

		// Clearing the target makes the default exit a plain MenuManager.Back.
		m_selectedScreenID = string.Empty;

		// The team to restore is captured only when the first parameter is present and non-empty.
		if (param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
		{
			m_originalTeamIndex = Profile.Instance.teams.currentTeamIndex;
		}

		// Campaign levels load the current region's map behind the screen; other modes show the
		// event background and hide the map.
		if (LevelManager.Instance.mode == LevelManager.Mode.CAMPAIGN)
		{
			m_backgroundEvent.gameObject.SetActive(false);
			RegionMap.Instance.Load(LevelManager.Instance.campaign.currentRegion.id);
		}
		else
		{
			m_backgroundEvent.gameObject.SetActive(true);
			RegionMap.Instance.Hide();
		}

		// Each refresh reads the current level and the current team; the team ones are run again
		// when the team changes.
		RefreshTitle();
		RefreshEnemyCounter();
		RefreshTeamPortraits();
		RefreshTeamStats();
		RefreshTeamNavigation();
		RefreshRecommendedPowerRating();
		RefreshFightButton();
        // Team editing and team switching are shown only once their progress gates are open; the
        // team label goes with the switch buttons.
        m_editTeamButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("team-editing"));
        m_nextTeamButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("team-switching"));
        m_prevTeamButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("team-switching"));
        m_currentTeamLabel.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("team-switching"));

		AnalyticsManager.Instance.Report("pre-battle-screen-shown", new Dictionary<string, string>()
		{
			{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
			{ "regionID", LevelManager.Instance.currentContainerID },
			{ "levelID", LevelManager.Instance.currentLevel.id },
			{ "staminaCost", LevelManager.Instance.currentLevel.staminaCost.ToString() }
		});

		// SetState resets alphas and the panel position before the first Update.
		SetState(State.FADING_IN);
	}

	protected override void OnHide()
	{
	}

    /// <summary>
    /// Does nothing before init; Escape acts like the back button only in IDLE, with input enabled
    /// and the tutorial allowing it.
    /// </summary>
    private void Update()
    {
        if (!m_initialized)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape) &&
            m_state == State.IDLE &&
            IsInputEnabled() &&
            TutorialManager.Instance.IsButtonAllowed("TopBarBackButton"))
        {
            OnBackNavigation();
            return;
        }

        // Unscaled time keeps the animation running even when Time.timeScale is zero.
        m_timer += Time.unscaledDeltaTime;

        switch (m_state)
        {
            case State.FADING_IN:
                // On the last frame the timer can pass the duration; the next state's SetState
                // snaps the overlay to its full alpha.
                m_backgroundOverlay.alpha = Easing.Apply(0.0f, m_backgroundOverlayAlpha, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);

                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.TITLE_APPEARING);
                }
                break;

            case State.TITLE_APPEARING:
                m_levelNameLabel.alpha = Easing.Apply(0.0f, 1.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);
                m_levelCounterLabel.alpha = Easing.Apply(0.0f, 1.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);

                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.ELEMENTS_ENTERING);
                }
                break;

            case State.ELEMENTS_ENTERING:
                m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_START_POS, BOTTOM_ELEMENTS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.IDLE);
                }
                break;

            // Waits here until a button or back navigation starts the exit states.
            case State.IDLE:
                break;

            case State.TITLE_DISAPPEARING:
                m_levelNameLabel.alpha = Easing.Apply(1.0f, 0.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);
                m_levelCounterLabel.alpha = Easing.Apply(1.0f, 0.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);
                
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.ELEMENTS_EXITING);
                }
                break;

            case State.ELEMENTS_EXITING:
                m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_END_POS, BOTTOM_ELEMENTS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
                
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.FADING_OUT);
                }
                break;

            case State.FADING_OUT:
                m_backgroundOverlay.alpha = Easing.Apply(m_backgroundOverlayAlpha, 0.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
                
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.DONE);
                }
                break;

            case State.DONE:
                break;
        }
    }

	/// <summary>
	/// Indices are zero-based, so they are shown plus one: region index 2, level index 4 display as
	/// 3 and 5.
	/// </summary>
	private void RefreshTitle()
	{
		switch (LevelManager.Instance.mode)
		{
			case LevelManager.Mode.CAMPAIGN:
                m_levelCounterLabel.text = string.Format(StringManager.Instance.GetString("PRE_BATTLE_COUNTER_CAMPAIGN_FORMAT"), LevelManager.Instance.campaign.currentRegion.index + 1, LevelManager.Instance.campaign.currentLevel.index + 1);
				m_levelNameLabel.text = StringManager.Instance.GetString(LevelManager.Instance.currentLevel.displayName);
				m_levelCounterLabel.gameObject.SetActive(true);
				break;

			// Scheduled events show only the event's name and hide the counter label.
			case LevelManager.Mode.SCHEDULED_EVENT:
				m_levelNameLabel.text = StringManager.Instance.GetString(LevelManager.Instance.scheduledEvents.currentEvent.displayName);
				m_levelCounterLabel.gameObject.SetActive(false);
				break;

			// For solo raids the counter shows tier position and tier count, and the name label
			// shows the level position inside that tier.
			case LevelManager.Mode.SOLO_RAID:
				m_levelCounterLabel.text = string.Format(StringManager.Instance.GetString("PRE_BATTLE_CAPTION_SOLO_RAID_FORMAT"), LevelManager.Instance.soloRaids.currentTier.index + 1, LevelManager.Instance.soloRaids.tiers.Count);
				m_levelNameLabel.text = string.Format(StringManager.Instance.GetString("PRE_BATTLE_COUNTER_SOLO_RAID_FORMAT"), LevelManager.Instance.soloRaids.currentLevel.index + 1, LevelManager.Instance.soloRaids.currentTier.levels.Count);
				m_levelCounterLabel.gameObject.SetActive(true);
				break;
		}
	}

    /// <summary>
    /// Portraits beyond the player's team size get slot -1; the leader marker is shown only when
    /// position 0 holds a slot.
    /// </summary>
    private void RefreshTeamPortraits()
    {
        if (m_teamPortraits == null)
        {
            return;
        }

        for (int i = 0; i < m_teamPortraits.Length; ++i)
        {
            if (i < Profile.Instance.player.teamSize)
            {
                m_teamPortraits[i].slotID = Profile.Instance.teams.GetSlotID(i);
            }
            else
            {
                m_teamPortraits[i].slotID = -1;
            }
        }

        // Tells the grid to lay its children out again after their contents changed.
        m_teamGrid.repositionNow = true;
		m_teamLeaderIndicator.gameObject.SetActive(Profile.Instance.teams.GetSlotID(0) != -1);
    }

	private void RefreshTeamStats()
	{
		// Values are rounded and formatted with group separators, e.g. 12345.6 becomes 12346 and
		// is shown as "12,346" where the culture uses commas.
		m_totalTeamHitPointsLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(Profile.Instance.teams.GetTotalHitPoints()));
        m_totalPowerLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(Profile.Instance.teams.GetPowerRating()));

		// The leader is the slot at position 0 of the current team; if no leader skill properties
		// come back, the disabled container with the empty text is shown instead.
		ProfileRoster.Slot leaderSlot = Profile.Instance.roster.GetSlot(Profile.Instance.teams.GetSlotID(Profile.Instance.teams.currentTeamIndex, 0));
		LeaderSkillProperties leaderSkillProperties = LeaderSkillManager.Instance.GetProperties(leaderSlot);

		if (leaderSkillProperties == null)
		{
			m_leaderSkillDisabledLabel.text = string.Format("[{0}]{1}[-] {2}", Utils.ColorToHex(LEADER_SKILL_HEADING_COLOR), StringManager.Instance.GetString("PRE_BATTLE_LEADER_SKILL_HEADING"), StringManager.Instance.GetString("PRE_BATTLE_LEADER_SKILL_EMPTY"));
			m_leaderSkillDisabledContainer.SetActive(true);
			m_leaderSkillEnabledContainer.SetActive(false);
		}
		else
		{
			m_leaderSkillEnabledLabel.text = string.Format("[{0}]{1}[-] {2}", Utils.ColorToHex(LEADER_SKILL_HEADING_COLOR), StringManager.Instance.GetString("PRE_BATTLE_LEADER_SKILL_HEADING"), leaderSkillProperties.GetFormattedDescription());
			m_leaderSkillTierLabel.text = string.Format("{0}", leaderSkillProperties.tier);
			m_leaderSkillIcon.spriteName = leaderSkillProperties.menuImage;
			// Resizes the icon to the new sprite's own pixel size.
			m_leaderSkillIcon.MakePixelPerfect();
			m_leaderSkillDisabledContainer.SetActive(false);
			m_leaderSkillEnabledContainer.SetActive(true);
		}
	}

	private void RefreshTeamNavigation()
	{
		// Shows the team as one-based out of six, the same count the next and previous buttons
		// wrap around.
		m_currentTeamLabel.text = string.Format(StringManager.Instance.GetString("PRE_BATTLE_CURRENT_TEAM_FORMAT"), Profile.Instance.teams.currentTeamIndex + 1, 6);
	}

	private void RefreshRecommendedPowerRating()
	{
		// A recommended rating of zero or less hides the whole row.
		if (LevelManager.Instance.currentLevel.recommendedPowerRating > 0)
		{
			m_recommendedPowerRatingValueLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(LevelManager.Instance.currentLevel.recommendedPowerRating));
			m_recommendedPowerRatingContainer.gameObject.SetActive(true);
		}
		else
		{
			m_recommendedPowerRatingContainer.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// The seed stays 0 except for an active scheduled event, where it is a hash of that event's
    /// start date string, so it stays the same for a given event start.
    /// </summary>
    private void RefreshEnemyCounter()
    {   
        int seed = 0;

        if (LevelManager.Instance.mode == LevelManager.Mode.SCHEDULED_EVENT && ScheduleManager.Instance.activeEventsByID.ContainsKey(LevelManager.Instance.scheduledEvents.currentEvent.id))
        {
            seed = Utils.GetHash(ScheduleManager.Instance.activeEventsByID[LevelManager.Instance.scheduledEvents.currentEvent.id].startingDate.ToString("yyyyMMddhhmmss"));
        }

        List<Character.ElementalType> enemyElementals = LevelManager.Instance.currentLevel.GetEnemyElementals(0f, seed);

        // Icons past the list length are hidden; any elements past the fifth are not shown.
        for (int i = 0; i < m_enemyCounterIcons.Length; ++i)
        {
            if (i < enemyElementals.Count)
            {
                m_enemyCounterIcons[i].spriteName = ELEMENTAL_SPRITES[enemyElementals[i]];
                m_enemyCounterIcons[i].gameObject.SetActive(true);
            }
            else
            {
                m_enemyCounterIcons[i].gameObject.SetActive(false);
            }
        }

		// Re-lays out the table so the hidden icons leave no gaps.
		m_enemyCountContainer.repositionNow = true;
    }

	/// <summary>
	/// Chooses one of three states; the power check compares rounded values, so a rating of 999.6
	/// rounds to 1000 and meets a requirement of 1000.
	/// </summary>
	private void RefreshFightButton()
	{
        if (Profile.Instance.teams.IsTeamEmpty(Profile.Instance.teams.currentTeamIndex))
        {
            // Empty team
            m_fightButton.isEnabled = false;
            // An empty team shows the fight button disabled, not the required-rating button.
            m_requiredPowerRatingButton.gameObject.SetActive(false);
            m_fightButton.gameObject.SetActive(true);
        }
        else if (Mathf.RoundToInt(Profile.Instance.teams.GetPowerRating()) >= Mathf.RoundToInt(LevelManager.Instance.currentLevel.requiredPowerRating))
        {
            // Sufficient power rating
			m_staminaPriceLabel.text = LevelManager.Instance.currentLevel.staminaCost.ToString();
            m_fightButton.isEnabled = true;
            m_requiredPowerRatingButton.gameObject.SetActive(false);
            m_fightButton.gameObject.SetActive(true);
        }
        else
        {
            // Insufficient power rating
            m_requiredPowerRatingValueLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(LevelManager.Instance.currentLevel.requiredPowerRating));
            // Too little power swaps the fight button for a button that opens the no-power-rating
            // popup.
            m_requiredPowerRatingButton.gameObject.SetActive(true);
            m_fightButton.gameObject.SetActive(false);
        }
	}

	protected override void OnButtonClicked(string name)
	{
		// Every click is ignored unless the tutorial allows the button and the screen is IDLE.
		if (!TutorialManager.Instance.IsButtonAllowed(name) || m_state != State.IDLE)
		{
			return;
		}

		switch (name)
		{
            case "NextTeamButton":
                // Wraps forward over six teams: index 5 goes to 0.
                Profile.Instance.teams.currentTeamIndex = (Profile.Instance.teams.currentTeamIndex + 1) % 6;
                RefreshTeamPortraits();
                RefreshTeamStats();
                RefreshTeamNavigation();
                RefreshFightButton();
                break;

            case "PrevTeamButton":
                // Adding 6 before subtracting keeps the left operand non-negative, since C# % of a
                // negative number is negative: index 0 gives (0 + 5) % 6 = 5.
                Profile.Instance.teams.currentTeamIndex = (Profile.Instance.teams.currentTeamIndex + 6 - 1) % 6;
                RefreshTeamPortraits();
                RefreshTeamStats();
                RefreshTeamNavigation();
                RefreshFightButton();
                break;

			// Checks run in order: team validity, roster space, then stamina; the first one that
			// fails opens a popup and hides the tutorial message, and the popup's callback shows
			// it again.
			case "FightButton":
				AnalyticsManager.Instance.Report("pre-battle-screen-fight-button-pressed");
				int emptyTeamIndex = -1;

				if (!Profile.Instance.teams.AreTeamsValid(ref emptyTeamIndex))
				{
					TutorialMessageVisual.Instance.visible = false;
					PopupManager.Instance.Show("InvalidTeamPopup", OnInvalidTeamPopupClosed);
					break;
				}

				// A roster at or over capacity blocks the fight.
				if (Profile.Instance.roster.slots.Count >= Profile.Instance.player.rosterCapacity)
				{
					TutorialMessageVisual.Instance.visible = false;
					PopupManager.Instance.Show("RosterFullPopup", OnRosterFullPopupClosed, true);
					break;
				}

				if (Profile.Instance.stamina.currentStamina >= LevelManager.Instance.currentLevel.staminaCost)
				{
					Fabric.EventManager.Instance.PostEvent(FIGHT_BUTTON_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);
                    AnalyticsManager.Instance.Report("stamina-spent", new Dictionary<string, string>()
						{
							{ "amount", LevelManager.Instance.currentLevel.staminaCost.ToString() },
							{ "sourceScreen", gameObject.name },
							{ "sourceButton", "FightButton" },
						});
					// Stamina is deducted and saved before the screen change; the exit animation
					// is skipped here, so only the transition-started event is raised.
					Profile.Instance.stamina.currentStamina -= LevelManager.Instance.currentLevel.staminaCost;
					Profile.Instance.Save();

					EventManager.RaiseOnMenuScreenTransitionStarted(this);
					MenuManager.Instance.SetScreen("LevelLoadingScreen");
					RegionMap.Instance.Hide();
				}
				else
				{
					TutorialMessageVisual.Instance.visible = false;
					PopupManager.Instance.Show("NoStaminaPopup", OnNoStaminaPopupClosed, LevelManager.Instance.currentLevel.staminaCost.ToString(), true);
				}
				break;

            case "RequiredPowerRatingButton":
                // Shown when the required rating is not met; closing it without cancel leads to
                // the creatures screen.
                PopupManager.Instance.Show("NoPowerRatingPopup", OnNoPowerRatingPopupClosed, true);
                break;

			case "EditTeamButton":
				AnalyticsManager.Instance.Report("pre-battle-screen-edit-team-button-pressed");
				// The target is kept until DONE; the exit animation runs first, then the creatures
				// screen opens with the "reset" parameter.
				m_selectedScreenID = "CreaturesScreen";
				m_selectedScreenParam = "reset";
				SetState(State.TITLE_DISAPPEARING);
				break;
		}
	}

	/// <summary>
	/// Closing without cancel opens the creatures screen.
	/// </summary>
	private void OnRosterFullPopupClosed(bool canceled, string[] param)
	{
		TutorialMessageVisual.Instance.visible = true;

		if (!canceled)
		{
			MenuManager.Instance.SetScreen("CreaturesScreen");
		}
	}

    /// <summary>
    /// Same as the roster-full callback: show the tutorial message again and go to the creatures
    /// screen unless the popup was cancelled.
    /// </summary>
    private void OnNoPowerRatingPopupClosed(bool canceled, string[] param)
    {
        TutorialMessageVisual.Instance.visible = true;

        if (!canceled)
        {
            MenuManager.Instance.SetScreen("CreaturesScreen");
        }
    }

	/// <summary>
	/// Validity is checked again when the popup closes; if a team is still invalid, the reported
	/// team becomes current before the creatures screen opens.
	/// </summary>
	private void OnInvalidTeamPopupClosed(bool canceled, string[] param)
	{
		TutorialMessageVisual.Instance.visible = true;

		if (!canceled)
		{
			int emptyTeamIndex = -1;

			if (!Profile.Instance.teams.AreTeamsValid(ref emptyTeamIndex))
			{
				Profile.Instance.teams.currentTeamIndex = emptyTeamIndex;
				MenuManager.Instance.SetScreen("CreaturesScreen");
			}
		}
	}

	/// <summary>
	/// Stamina is checked again when the popup closes, and the fight goes ahead only if there is
	/// now enough; it follows the fight button's spend, save and switch steps, passing true to
	/// SetScreen.
	/// </summary>
	private void OnNoStaminaPopupClosed(bool canceled, string[] param)
	{
		TutorialMessageVisual.Instance.visible = true;

		if (!canceled && Profile.Instance.stamina.currentStamina >= LevelManager.Instance.currentLevel.staminaCost)
		{
			AnalyticsManager.Instance.Report("stamina-spent", new Dictionary<string, string>()
				{
					{ "amount", LevelManager.Instance.currentLevel.staminaCost.ToString() },
					{ "sourceScreen", gameObject.name },
					{ "sourceButton", "FightButton" },
				});
			Profile.Instance.stamina.currentStamina -= LevelManager.Instance.currentLevel.staminaCost;
			Profile.Instance.Save();

			EventManager.RaiseOnMenuScreenTransitionStarted(this);
			MenuManager.Instance.SetScreen("LevelLoadingScreen", true);
			RegionMap.Instance.Hide();
		}
	}

	/// <summary>
	/// Returns true only once DONE is reached; in IDLE it starts the exit animation and returns
	/// false, and in any other state it does nothing and returns false.
	/// </summary>
	public override bool OnBackNavigation()
	{
		if (m_state == State.DONE)
		{
			return true;
		}

		if (m_state == State.IDLE)
		{
			// An empty team on leaving is swapped back for the team captured in OnShow.
			if (Profile.Instance.teams.IsTeamEmpty(Profile.Instance.teams.currentTeamIndex))
			{
				Profile.Instance.teams.currentTeamIndex = m_originalTeamIndex;
			}

			// Clearing the target makes DONE call MenuManager.Back, not a screen left over from
			// earlier.
			m_selectedScreenID = string.Empty;
			SetState(State.TITLE_DISAPPEARING);
		}

		return false;
	}

	/// <summary>
	/// Besides the timer reset, each state snaps its values to a fixed start so easing never builds
	/// on the previous frame's overshoot.
	/// </summary>
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
			case State.FADING_IN:
				m_backgroundOverlay.alpha = 0.0f;
				m_levelNameLabel.alpha = 0.0f;
				m_levelCounterLabel.alpha = 0.0f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
				break;

			case State.TITLE_APPEARING:
				m_backgroundOverlay.alpha = m_backgroundOverlayAlpha;
				m_levelNameLabel.alpha = 0.0f;
				m_levelCounterLabel.alpha = 0.0f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
				break;

			case State.ELEMENTS_ENTERING:
				m_levelNameLabel.alpha = 1.0f;
				m_levelCounterLabel.alpha = 1.0f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear");
				break;

			case State.IDLE:
				// Input comes back and the transition-ended event fires only here, when the panel
				// is settled at rest.
				TopBar.Instance.allowInput = true;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
				EventManager.RaiseOnMenuScreenTransitionEnded(this);
				break;

			case State.TITLE_DISAPPEARING:
				// Input is turned off at the start of the exit, so Escape and the top bar cannot
				// start it twice.
				TopBar.Instance.allowInput = false;
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear");
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
				break;

			case State.ELEMENTS_EXITING:
				// The title is hidden outright in case the last fade frame did not reach zero.
				m_levelNameLabel.alpha = 0.0f;
				m_levelCounterLabel.alpha = 0.0f;
				break;

			case State.FADING_OUT:
				TopBar.Instance.allowInput = false;
				break;

			// Animated values are reset so a later show starts from the hidden layout, then the
			// screen leaves by Back or by the chosen target.
			case State.DONE:
				m_levelNameLabel.alpha = 0.0f;
				m_levelCounterLabel.alpha = 0.0f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;

				if (string.IsNullOrEmpty(m_selectedScreenID))
				{
					MenuManager.Instance.Back();
				}
				else
				{
					MenuManager.Instance.SetScreen(m_selectedScreenID, m_selectedScreenParam);
				}
				break;
		}
	}

}

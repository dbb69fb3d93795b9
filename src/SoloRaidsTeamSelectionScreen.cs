/*
 * Lets the player build a four-member solo raid team by dragging pets between paged roster views
 * and four team slots, then commits that team and loads the level. OnInit binds the widgets and
 * creates the roster pages and team portraits. OnShow clears a team that holds already-used pets,
 * refreshes every panel and starts the entry animation. Update runs a small state machine on
 * unscaled time that slides the bottom panel in and out, and buttons respond only in IDLE. Team
 * edits go through LevelManager's solo raid team, then Refresh recomputes all labels, with
 * portrait reparenting deferred to LateUpdate.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Text;

public class SoloRaidsTeamSelectionScreen : MenuScreen
{
    private const string FIGHT_BUTTON_SOUND_EFFECT = "Sound/Menus/FightButton";

    /// <summary>
    /// The order of these values matters because STATE_DURATION is indexed by (int)State.
    /// </summary>
    private enum State
    {
        FADING_IN,
        ELEMENTS_ENTERING,
        IDLE,
        ELEMENTS_EXITING,
        DONE
    }

    /// <summary>
    /// OnShow jumps straight to ELEMENTS_ENTERING, so this starting value only governs Update until
    /// then.
    /// </summary>
    private State m_state = State.FADING_IN;

    /// <summary>
    /// Seconds spent in the current state; SetState zeroes it and Update adds unscaled delta time,
    /// so the animations keep running when the time scale is changed.
    /// </summary>
    private float m_timer = 0f;

    private UIGrid m_rosterGrid;

    private List<SoloRaidsTeamSelectionScreenRosterPage> m_rosterPages;

    private RosterPageIndicator m_rosterPageIndicator;

    private UILabel m_rosterCapacityLabel;

    private UICenterOnChild m_rosterCenterOnChild;

    private UIGrid m_teamGrid;

    /// <summary>
    /// Always four portraits, where each array index is also the portrait's teamSlotIndex and the
    /// team slot it shows.
    /// </summary>
    private MenuRosterPetPortrait[] m_teamElements;

    /// <summary>
    /// Raised whenever team portraits may have left the team grid; LateUpdate acts on it once and
    /// clears it.
    /// </summary>
    private bool m_reparentTeamElements = false;

    /// <summary>
    /// Keys are the BoxCollider objects of the EmptySlot0..3 placeholders, and values are their
    /// team slot indices; drop targets are looked up here to tell a drop on an empty slot.
    /// </summary>
    private Dictionary<GameObject, int> m_emptyTeamSlots;

    private UILabel m_totalTeamHitPointsLabel;

    private UILabel m_totalPowerLabel;

    private GameObject m_leaderSkillDisabledContainer;

    private UILabel m_leaderSkillDisabledLabel;

    private GameObject m_leaderSkillEnabledContainer;

    private UILabel m_leaderSkillEnabledLabel;

    private UISprite m_leaderSkillIcon;

    private UILabel m_leaderSkillTierLabel;

    private UIButton m_fightButton;

    private UILabel m_recommendedPowerRatingValueLabel;

    private UIGrid m_elementalCountGrid;

    private UISprite[] m_enemyCounterIcons;

    private Transform m_bottomElementsAnimationContainer;

    /// <summary>
    /// The bottom panel starts 1732 units below its rest position, off screen, and travels 1752
    /// units up to y = 20.
    /// </summary>
    private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_START_POS = new Vector3(0f, -1732f, 0f);

    private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_END_POS = new Vector3(0f, 20f, 0f);

    private static readonly Color32 LEADER_SKILL_HEADING_COLOR = new Color32(255, 233, 132, 255);

    /// <summary>
    /// Looked up with the indexer in RefreshEnemyCounter, so an elemental type missing from this
    /// table would throw there.
    /// </summary>
    public static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES = new Dictionary<Character.ElementalType, string>()
    {
        { Character.ElementalType.WATER, "UI_Elemental_Portrait_Water" },
        { Character.ElementalType.FIRE, "UI_Elemental_Portrait_Fire" },
        { Character.ElementalType.NATURE, "UI_Elemental_Portrait_Nature" },
        { Character.ElementalType.LIGHT, "UI_Elemental_Portrait_Light" },
        { Character.ElementalType.DARK, "UI_Elemental_Portrait_Dark" }
    };

    /// <summary>
    /// Durations in seconds, indexed by (int)State; the zeros for IDLE and DONE are never checked,
    /// since Update only times the other three states.
    /// </summary>
    private static readonly float[] STATE_DURATION = new float[]
    {
        0.25f, // FADING_IN
        0.25f, // ELEMENTS_ENTERING
        0f, // IDLE
        0.25f, // ELEMENTS_EXITING
        0f // DONE
    };

    /// <summary>
    /// When empty, DONE goes back through MenuManager.Back; otherwise DONE opens this screen ID,
    /// passing m_selectedScreenParam.
    /// </summary>
    private string m_selectedScreenID;

    private string m_selectedScreenParam;

    protected override void OnInit()
    {
        Utils.BindComponent<UIGrid>(ref m_rosterGrid, "RosterPageGrid", transform);
        m_rosterCenterOnChild = m_rosterGrid.GetComponent<UICenterOnChild>();

        // Enough pages for the pets owned at init; RefreshRoster adds pages later if the roster
        // has grown, but pages are never removed.
        int count = SoloRaidsTeamSelectionScreenRosterPage.RequiredPages(Profile.Instance.roster.GetTotalPopulatedSlots());
        m_rosterPages = new List<SoloRaidsTeamSelectionScreenRosterPage>(count);
        for (int i = 0; i < count; ++i)
        {
            m_rosterPages.Add(SoloRaidsTeamSelectionScreenRosterPage.Create(i, OnRosterElementClicked, OnRosterElementDraggedAndDropped, m_rosterGrid.transform));
        }

        m_rosterPageIndicator = GetComponentInChildren<RosterPageIndicator>();
        m_rosterPageIndicator.Init(m_rosterCenterOnChild, OnRosterPageIndicatorClicked);

        Utils.BindComponent<UILabel>(ref m_rosterCapacityLabel, "RosterCapacityLabel", transform);

        m_emptyTeamSlots = new Dictionary<GameObject, int>();
        // Four fixed team slots, matching the four team portraits and the four indices read from
        // the team elsewhere.
        for (int i = 0; i < 4; ++i)
        {
            GameObject emptySlot = null;
            Utils.BindGameObject(ref emptySlot, string.Format("EmptySlot{0}", i), transform);
            // The collider's own GameObject is the key because drop callbacks report the object
            // that was hit.
            m_emptyTeamSlots.Add(emptySlot.GetComponentInChildren<BoxCollider>().gameObject, i);
        }

        Utils.BindComponent<UIGrid>(ref m_teamGrid, "TeamSlotsGrid", transform);
        m_teamElements = new MenuRosterPetPortrait[4];
        for (int i = 0; i < m_teamElements.Length; ++i)
        {
            // Each portrait gets the team drag and click callbacks, and teamSlotIndex is how those
            // callbacks find the team slot to change.
            m_teamElements[i] = MenuRosterPetPortrait.Create(m_teamGrid.transform, MenuRosterPetPortrait.SelectionMode.NORMAL, MenuRosterPetPortrait.DisplayElement.USED_INDICATOR);
            m_teamElements[i].gameObject.name = string.Format("TeamElement{0:00}", i);
            m_teamElements[i].dragDropCallback = OnTeamElementDraggedAndDropped;
            m_teamElements[i].clickCallback = OnTeamElementClicked;
            m_teamElements[i].teamSlotIndex = i;
        }
        m_teamGrid.repositionNow = true;

        Utils.BindComponent<UILabel>(ref m_totalTeamHitPointsLabel, "TotalTeamHitPointsLabel", transform);
        Utils.BindComponent<UILabel>(ref m_totalPowerLabel, "TotalTeamPowerLabel", transform);

        Utils.BindGameObject(ref m_leaderSkillDisabledContainer, "LeaderSkillDisabledContainer", transform);
        Utils.BindComponent<UILabel>(ref m_leaderSkillDisabledLabel, "LeaderSkillDisabledLabel", m_leaderSkillDisabledContainer.transform);

        Utils.BindGameObject(ref m_leaderSkillEnabledContainer, "LeaderSkillEnabledContainer", transform);
        Utils.BindComponent<UILabel>(ref m_leaderSkillEnabledLabel, "LeaderSkillEnabledLabel", m_leaderSkillEnabledContainer.transform);
        Utils.BindComponent<UISprite>(ref m_leaderSkillIcon, "LeaderSkillIcon", m_leaderSkillEnabledContainer.transform);
        Utils.BindComponent<UILabel>(ref m_leaderSkillTierLabel, "LeaderSkillTierLabel", m_leaderSkillEnabledContainer.transform);

        Utils.BindComponent<UIButton>(ref m_fightButton, "FightButton", transform);
        Utils.BindComponent<UILabel>(ref m_recommendedPowerRatingValueLabel, "RecommendedPowerRatingValueLabel", transform);
        Utils.BindComponent<UIGrid>(ref m_elementalCountGrid, "ElementalCountGrid", transform);
        // Five icons, bound as EnemyCounterIcon0..4 under the elemental count grid;
        // RefreshEnemyCounter hides the unused ones.
        m_enemyCounterIcons = new UISprite[5];
        for (int i = 0; i < m_enemyCounterIcons.Length; ++i)
        {
            Utils.BindComponent<UISprite>(ref m_enemyCounterIcons[i], string.Format("EnemyCounterIcon{0}", i), m_elementalCountGrid.transform);
        }

        Utils.BindTransform(ref m_bottomElementsAnimationContainer, "BottomElementsAnimationContainer", transform);
    }

    public void Update()
    {
        // Nothing is bound before OnInit, so Update does nothing until the base class marks the
        // screen initialized.
        if (!m_initialized)
            return;

        // Escape works as the back button only while idle, with input enabled and the tutorial
        // allowing the top bar back button.
        if (Input.GetKeyDown(KeyCode.Escape) && m_state == State.IDLE && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton"))
		{
			OnBackNavigation();
			return;
		}

		m_timer += Time.unscaledDeltaTime;
		switch (m_state)
		{
		case State.FADING_IN:
			{
                if (m_timer >= STATE_DURATION[(int)m_state])
					SetState(State.ELEMENTS_ENTERING);
			}
			break;
		case State.ELEMENTS_ENTERING:
			{
                // Eases the panel from off screen to its rest position; when the timer passes the
                // duration, SetState(IDLE) snaps it to the exact end point.
                m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_START_POS, BOTTOM_ELEMENTS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				if (m_timer >= STATE_DURATION[(int)m_state])
					SetState(State.IDLE);
			}
			break;
		case State.IDLE:
			{
                // If the raid cycle reaches intermission while the player is choosing, the screen
                // backs out by itself. This fires only once, because OnBackNavigation leaves IDLE
                // at once.
                if (LevelManager.Instance.soloRaids.cycleState == SoloRaidState.State.INTERMISSION)
                {
                    OnBackNavigation();
                }
			}
			break;
        case State.ELEMENTS_EXITING:
            {
                // Same easing as on entry with the two ends swapped; DONE then resets the position
                // and navigates away.
                m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_END_POS, BOTTOM_ELEMENTS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
                if (m_timer >= STATE_DURATION[(int)m_state])
                    SetState(State.DONE);
            }
            break;
        case State.DONE:
            {
                // Do nothing..
            }
            break;
		}
    }

    /// <summary>
    /// Drags can leave team portraits under other parents, so once a change is flagged all four are
    /// put back under the team grid and the grid is laid out once.
    /// </summary>
    private void LateUpdate()
    {
        if (m_reparentTeamElements)
        {
            for (int i = 0; i < m_teamElements.Length; ++i)
            {
                m_teamElements[i].transform.parent = m_teamGrid.transform;
            }
            m_teamGrid.repositionNow = true;
            m_reparentTeamElements = false;
        }
    }

    protected override void OnShow(string[] param)
    {
        TopBar.Instance.Show(TopBar.Mode.BACK);
        // Top bar input stays off until the entry animation reaches IDLE, where SetState turns it
        // back on.
        TopBar.Instance.allowInput = false;
        RegionMap.Instance.Hide();
        SingleCreatureRoom.Instance.Hide();

        m_selectedScreenID = string.Empty;

        // If any of the four team slot IDs is already in this tier's used list, the whole team is
        // reset, not just that slot. For example, one used pet in slot 2 clears slots 0–3.
        for (int i = 0; i < 4; ++i)
        {
            if (Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].usedSlotIDs.Contains(LevelManager.Instance.soloRaids.team.GetSlotID(i)))
            {
                LevelManager.Instance.soloRaids.team.Reset();
                break;
            }
        }

        // Runs after the possible reset so the portraits, stats and fight button show the team as
        // it now stands.
        Refresh();

		string arg = "solo-raids-team-selection-screen-shown";
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("sortingMethod", Profile.Instance.roster.sortingMethod.ToString().ToLower());
		dictionary.Add("petsOwned", Profile.Instance.roster.GetTotalPopulatedSlots().ToString());
		// Reports the sort method in lower case, the number of owned pets and the number already
		// used in the current tier.
		dictionary.Add("petsUsed", Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].usedSlotIDs.Count.ToString());
		AnalyticsManager.Instance.Report(arg, dictionary, false);

        // Skips FADING_IN, so this path never calls MenuFader.FadeIn.
        SetState(State.ELEMENTS_ENTERING);
    }

    /// <summary>
    /// Each roster page is cleared on hide; OnShow's Refresh fills the pages again.
    /// </summary>
    protected override void OnHide()
    {
        for (int i = 0; i < m_rosterPages.Count; ++i)
        {
            m_rosterPages[i].Clear();
        }
    }

    protected override void OnButtonClicked(string name)
    { 
        // The tutorial filter comes first, then the state check, so clicks during an animation are
        // ignored.
        if (!TutorialManager.Instance.IsButtonAllowed(name))
            return;

		if (m_state != State.IDLE)
			return;

		switch (name)
		{
        case "SortButton":
            {
                PopupManager.Instance.Show("SortRosterPopup", OnSortRosterPopupClosed);
            }
            break;
        case "FightButton":
            {
                // These are the same empty and validity checks RefreshFightButton uses; that
                // method also disables the button when a member was already used in this tier.
                if (LevelManager.Instance.soloRaids.team.IsEmpty() || !LevelManager.Instance.soloRaids.team.IsValid())
                    break;

                //fire event
                AnalyticsManager.Instance.Report("solo-raids-team-selection-screen-fight-button-pressed", (Dictionary<string,string>)null, false);

                LevelManager.Instance.mode = LevelManager.Mode.SOLO_RAID;
                // The raid mode is set and the team committed before the profile is saved.
                LevelManager.Instance.soloRaids.CommitTeam();

                Profile.Instance.Save();

                // Adds the defeat score for the current tier index to the stored total; the new
                // total is submitted only when the raid manager instance exists.
                Profile.Instance.soloRaids.score += LevelManager.Instance.soloRaids.GetDefeatScore(LevelManager.Instance.soloRaids.currentTier.index) ;

                //submit a score w/ locked team
                if (GameSparksRaidManager.Instance != null)
                {
                    GameSparksRaidManager.Instance.SubmitSoloRaidScore(Profile.Instance.soloRaids.score, LevelManager.Instance.soloRaids.currentTier.index, null);
                }

                Fabric.EventManager.Instance.PostEvent(FIGHT_BUTTON_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);
				// Leaves directly for the loading screen, without going through ELEMENTS_EXITING
				// and DONE.
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
				MenuManager.Instance.SetScreen("LevelLoadingScreen");
            }
            break;
		}
    }

    public override bool OnBackNavigation()
    {
		// Returns true only once the exit animation has finished. In IDLE it starts the exit and
		// returns false, and in any other state the call is ignored and returns false.
		if (m_state == State.DONE)
			return true;

        if (m_state == State.IDLE)
        {
            // Clearing the target makes DONE call MenuManager.Back rather than open another
            // screen.
            m_selectedScreenID = string.Empty;
            SetState(State.ELEMENTS_EXITING);
            return false;
        }

        return false;
    }

    private void Refresh()
    {
        // Rebuilds every panel from LevelManager's solo raid team and the profile; each drag
        // handler that changes the team calls this.
        RefreshRoster();
        RefreshTeam();
        RefreshTeamStats();
        RefreshFightButton();
        RefreshRecommendedPowerRating();
        RefreshEnemyCounter();
    }

    private void RefreshRoster()
    {
        int count = SoloRaidsTeamSelectionScreenRosterPage.RequiredPages(Profile.Instance.roster.GetTotalPopulatedSlots());
        // Adds pages, numbered from the current count, when the roster has grown since init.
        while (m_rosterPages.Count < count)
        {
            m_rosterPages.Add(SoloRaidsTeamSelectionScreenRosterPage.Create(m_rosterPages.Count, OnRosterElementClicked, OnRosterElementDraggedAndDropped, m_rosterGrid.transform));
        }

        int activeCount = 0;
        for (int i = 0; i < m_rosterPages.Count; ++i)
        {
            m_rosterPages[i].Refresh();
            // Only pages still active after their own Refresh count toward the page indicator.
            activeCount += m_rosterPages[i].gameObject.activeSelf ? 1 : 0;
        }
        m_rosterGrid.repositionNow = true;

        m_rosterPageIndicator.pageCount = activeCount;

        // The first argument is the pets still free in this tier and the second the total owned.
        // For example, 30 owned with 4 used gives 26 and 30.
        m_rosterCapacityLabel.text = string.Format(StringManager.Instance.GetString("CREATURES_ROSTER_CAPACITY"), Profile.Instance.roster.GetTotalPopulatedSlots() - Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].usedSlotIDs.Count, Profile.Instance.roster.GetTotalPopulatedSlots());
    }

    private void RefreshTeam()
    {
        for (int i = 0; i < m_teamElements.Length; ++i)
        {
            // Only slot IDs change here; the reparent flag has LateUpdate re-lay out the grid
            // after the frame's drag handling.
            m_teamElements[i].slotID = LevelManager.Instance.soloRaids.team.GetSlotID(i);
        }
        m_reparentTeamElements = true;
    }

    private void RefreshTeamStats()
    {
        Team team = LevelManager.Instance.soloRaids.team;
        // Rounded to a whole number and grouped by the current culture's "n0" format, so 12345.6
        // shows as 12,346 in English.
        m_totalTeamHitPointsLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(team.GetTotalHitPoints()));

        // Power is shown only for a non-empty valid team, while hit points are always shown.
        if (team.IsEmpty() || !team.IsValid())
            m_totalPowerLabel.text = "---";
        else
            m_totalPowerLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(team.GetPowerRating()));

        // The leader is whatever sits in team slot 0; a null properties result switches to the
        // disabled container with the "empty" text.
        ProfileRoster.Slot leaderSlot = Profile.Instance.roster.GetSlot(team.GetSlotID(0));
        LeaderSkillProperties leaderSkillProperties = LeaderSkillManager.Instance.GetProperties(leaderSlot);
        if (leaderSkillProperties == null)
        {
            // The heading is wrapped in an NGUI colour tag and closed with [-], so only the
            // heading takes LEADER_SKILL_HEADING_COLOR.
            m_leaderSkillDisabledLabel.text = string.Format("[{0}]{1}[-] {2}",
                                                            Utils.ColorToHex(LEADER_SKILL_HEADING_COLOR),
                                                            StringManager.Instance.GetString("CREATURES_LEADER_SKILL_HEADING"),
                                                            StringManager.Instance.GetString("CREATURES_LEADER_SKILL_EMPTY"));
            m_leaderSkillDisabledContainer.SetActive(true);
            m_leaderSkillEnabledContainer.SetActive(false);
        }
        else
        {
            m_leaderSkillEnabledLabel.text = string.Format("[{0}]{1}[-] {2}",
                                                            Utils.ColorToHex(LEADER_SKILL_HEADING_COLOR),
                                                            StringManager.Instance.GetString("CREATURES_LEADER_SKILL_HEADING"),
                                                            leaderSkillProperties.GetFormattedDescription());
            m_leaderSkillIcon.spriteName = leaderSkillProperties.menuImage;
            // Resizes the sprite to the new icon's native size.
            m_leaderSkillIcon.MakePixelPerfect();
            m_leaderSkillTierLabel.text = string.Format("{0}", leaderSkillProperties.tier);

            m_leaderSkillDisabledContainer.SetActive(false);
            m_leaderSkillEnabledContainer.SetActive(true);
        }
    }

    private void RefreshFightButton()
    {
        // fightable is always true, so comparing IsValid() with it is the same as requiring a
        // valid team.
        bool fightable = true;

        Team team = LevelManager.Instance.soloRaids.team;
        bool res = (team != null && !team.IsEmpty() && team.IsValid() == fightable);

        if (res)
        {
            // Any member already used in this tier disables the button, even when the team is
            // otherwise valid.
            for (int i = 0; i < 4; ++i)
            {
                if (Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].usedSlotIDs.Contains(team.GetSlotID(i)))
                {
                    res = false;
                    break;
                }
            }
        }

        m_fightButton.isEnabled = res;
    }

    private void RefreshRecommendedPowerRating()
    {
        // A zero or negative recommended rating hides the value label entirely.
        if (LevelManager.Instance.soloRaids.currentLevel.recommendedPowerRating > 0)
        {
            m_recommendedPowerRatingValueLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(LevelManager.Instance.soloRaids.currentLevel.recommendedPowerRating));
            m_recommendedPowerRatingValueLabel.gameObject.SetActive(true);
        }
        else
        {
            m_recommendedPowerRatingValueLabel.gameObject.SetActive(false);
        }
    }

    private void RefreshEnemyCounter()
    {
        // The seed is built from the raid end date, the tier ID and the level ID, so it stays the
        // same across refreshes of the same raid level.
        int levelSeed = Utils.GetHash(LevelManager.Instance.soloRaids.endDate.ToString("yyyyMMddhhmmss") + LevelManager.Instance.soloRaids.currentTier.id + LevelManager.Instance.soloRaids.currentLevel.id);

        List<Character.ElementalType> enemyElementals = LevelManager.Instance.soloRaids.currentLevel.GetEnemyElementals(0.0f, levelSeed);
		// Only the first five enemy elementals get icons; icons beyond the list length are hidden
		// and the grid closes the gaps.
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
        m_elementalCountGrid.repositionNow = true;
    }

    private void OnRosterPageIndicatorClicked(int pageIndex)
    {
        // pageIndex indexes m_rosterPages directly, so it must be below the page count given to
        // the indicator.
        m_rosterCenterOnChild.CenterOn(m_rosterPages[pageIndex].transform);
    }

    private void OnTeamElementClicked(MenuRosterPetPortrait source)
    {
        // Do nothing..
    }

    /// <summary>
    /// A team portrait dropped on an empty slot or another team portrait swaps the two slots.
    /// Dropped on a drag-scroll area, it clears its slot to -1. Any other target changes nothing.
    /// </summary>
    private void OnTeamElementDraggedAndDropped(MenuRosterPetPortrait source, GameObject target)
    {
        if (source != null && target != null)
        {
            if (m_emptyTeamSlots.ContainsKey(target))
            {
                LevelManager.Instance.soloRaids.team.Swap(source.teamSlotIndex, m_emptyTeamSlots[target]);
                Refresh();
				EventManager.RaiseOnTeamPetsSwapped();
            }
            else
            {
                MenuRosterPetPortrait componentInParent = target.GetComponentInParent<MenuRosterPetPortrait>();
                if (componentInParent != null && componentInParent.teamSlotIndex >= 0)
                {
                    LevelManager.Instance.soloRaids.team.Swap(source.teamSlotIndex, componentInParent.teamSlotIndex);
                    Refresh();
					EventManager.RaiseOnTeamPetsSwapped();
                }
                else if (target.GetComponent(typeof(UIDragScrollView)) != null)
                {
                    LevelManager.Instance.soloRaids.team.SetSlotID(source.teamSlotIndex, -1);
                    Refresh();
					EventManager.RaiseOnTeamPetsSwapped();
                }

                // Set even when no branch matched, so a portrait dropped on an unrelated object
                // still returns to the team grid.
                m_reparentTeamElements = true;
            }
        }
    }

    private void OnRosterElementClicked(MenuRosterPetPortrait portrait)
    {
        // Do nothing..
    }

    private void OnRosterElementDraggedAndDropped(MenuRosterPetPortrait source, GameObject target)
    {
        if (target != null && source != null)
        {
            // Pets that are equipped or already used cannot be dragged into the team.
            if (source.equipped || source.used)
                return;

            if (m_emptyTeamSlots.ContainsKey(target))
            {
                // Fills the empty slot's index with the dragged pet's roster slot ID.
                LevelManager.Instance.soloRaids.team.SetSlotID(m_emptyTeamSlots[target], source.slotID);
                Refresh();
				EventManager.RaiseOnTeamPetsSwapped();
            }
            else
            {
                MenuRosterPetPortrait componentInParent = target.GetComponentInParent<MenuRosterPetPortrait>();
                if (componentInParent != null && componentInParent.teamSlotIndex >= 0)
                {
                    // Dropped on a team member, the two roster entries are swapped first, then the
                    // team slot is set to the dragged pet's slot ID.
                    Profile.Instance.roster.Swap(LevelManager.Instance.soloRaids.team.GetSlotID(componentInParent.teamSlotIndex), source.slotID);
                    LevelManager.Instance.soloRaids.team.SetSlotID(componentInParent.teamSlotIndex, source.slotID);
                    Refresh();
					EventManager.RaiseOnTeamPetsSwapped();
                }
            }
        }
    }

    private void OnSortRosterPopupClosed(bool canceled, string[] param)
    {
        // The roster is reordered only when the sort popup is confirmed; the team panels are left
        // unchanged.
        if (!canceled)
        {
            RefreshRoster();
        }
    }

    private void SetState(State state)
    {
		m_state = state;
		// Zeroing the timer here is what makes every timed state measure its duration from its own
		// start.
		m_timer = 0.0f;

        switch (m_state)
        {
        case State.FADING_IN:
            {
                MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
                // Places the panel off screen before the fade so it can slide in later.
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
				TopBar.Instance.allowInput = false;
            }
            break;
        case State.ELEMENTS_ENTERING:
            {
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
                Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", Fabric.EventAction.PlaySound);
            }
            break;
        case State.IDLE:
            {
                // Entering IDLE turns the top bar back on, snaps the panel into place and reports
                // the end of the transition.
                TopBar.Instance.allowInput = true;
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
				EventManager.RaiseOnMenuScreenTransitionEnded(this);
            }
            break;
        case State.ELEMENTS_EXITING:
            {
				TopBar.Instance.allowInput = false;
                Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", Fabric.EventAction.PlaySound);
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
            }
            break;
        case State.DONE:
            {
                // Portraits and pages go back to their parents before navigation, and the panel is
                // reset off screen for the next show.
                for (int i = 0; i < m_teamElements.Length; ++i)
                {
                    m_teamElements[i].ReturnToParent();
                }
                for (int i = 0; i < m_rosterPages.Count; ++i)
                {
                    m_rosterPages[i].ReturnToParent();
                }
                m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;

                if (string.IsNullOrEmpty(m_selectedScreenID))
                {
                    MenuManager.Instance.Back();
                }
                else
                {
                    MenuManager.Instance.SetScreen(m_selectedScreenID, m_selectedScreenParam);
                }
            }
            break;
        }
    }
}

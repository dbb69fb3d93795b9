using UnityEngine;
using System.Collections.Generic;

public class CreaturesScreen : MenuScreen
{
	private enum State
	{
		FADING_IN,
		TITLE_APPEARING,
		ELEMENTS_ENTERING,
		IDLE,
		TITLE_DISAPPEARING,
		ELEMENTS_EXITING,
		DONE
	}

	private State m_state;
	private float m_timer;

	private UIGrid							m_rosterGrid;
	private List<CreaturesScreenRosterPage>	m_rosterPages;
	private RosterPageIndicator				m_rosterPageIndicator;
	private UILabel							m_rosterCapacityLabel;
	private UICenterOnChild					m_rosterCenterOnChild;

	private CreaturesScreenPetElement[]	m_teamElements;
	private UILabel						m_totalTeamHitPointsLabel;
	private UILabel						m_totalPowerLabel;

	private GameObject	m_teamNavigationContainer;
	private UILabel		m_currentTeamLabel;
	private UIButton	m_nextTeamButton;
	private UIButton	m_prevTeamButton;

	private GameObject	m_leaderSkillDisabledContainer;
	private UILabel		m_leaderSkillDisabledLabel;

	private GameObject	m_leaderSkillEnabledContainer;
	private UILabel		m_leaderSkillEnabledLabel;
	private UISprite	m_leaderSkillIcon;
	private UILabel		m_leaderSkillTierLabel;

	private UIButton	m_sellButton;
	private UILabel		m_titleLabel;

	private bool		m_profileModified;

	private Transform m_bottomElementsAnimationContainer;
	private Transform m_topElementsAnimationContainer;
	private string m_selectedScreenID;
	private string m_selectedScreenParam;
	
	/// <summary>
	/// Start positions place the containers off-screen: bottom elements below the view, top
	/// elements above it. The end positions are their resting places.
	/// </summary>
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_START_POS	= new Vector3(0f, -1004f, 0f);
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_END_POS	= new Vector3(0f, 0f, 0f);
	private static readonly Vector3 TOP_ELEMENTS_ANIMATION_START_POS		= new Vector3(0f, 510f, 0f);
	private static readonly Vector3 TOP_ELEMENTS_ANIMATION_END_POS		= new Vector3(0f, 0f, 0f);

    private static readonly Color32 LEADER_SKILL_HEADING_COLOR = new Color32(255, 233, 132, 255);

	private static readonly string SCREEN_ENTERING_SOUND_EVENT_ID = "Sound/Menus/EnterLab";
	/// <summary>
	/// Indexed by (int)State, so the entries must stay in the same order as the State enum. IDLE
	/// and DONE are 0 because they never time out.
	/// </summary>
	private static readonly float[] STATE_DURATION = { 0.25f, 0.15f, 0.25f, 0f, 0.15f, 0.25f, 0f };
	
	//-------------------------------------------------------------------------
	// MenuScreen OVERRIDES
	//-------------------------------------------------------------------------
	protected override void OnInit()
	{
		// Get the common elements from the main roster view.
		// The roster element does all the dirty work of getting references and setting up the click callback on each slot and the fader.
		Utils.BindComponent<UIGrid>( ref m_rosterGrid, "RosterPageGrid", transform );
		
		m_rosterCenterOnChild = m_rosterGrid.GetComponent<UICenterOnChild>();

		// The page count uses the larger of owned creatures and capacity. This way an
		// over-capacity roster still gets a page for every creature, and empty slots still get
		// pages when under capacity.
		int requiredPages = CreaturesScreenRosterPage.RequiredPages(Mathf.Max(Profile.Instance.roster.GetTotalPopulatedSlots(), Profile.Instance.player.rosterCapacity), true);
		m_rosterPages = new List<CreaturesScreenRosterPage>(requiredPages);
		for(int i = 0; i < requiredPages; i++)
		{
			m_rosterPages.Add(CreaturesScreenRosterPage.Create(i, OnRosterElementClicked, OnRosterElementDraggedAndDropped, true, m_rosterGrid.transform));
		}

		m_rosterPageIndicator = GetComponentInChildren<RosterPageIndicator>();
		m_rosterPageIndicator.Init(m_rosterCenterOnChild, OnRosterPageIndicatorClicked);

		Utils.BindComponent<UILabel>( ref m_rosterCapacityLabel, "RosterCapacityLabel", transform );
		
		// The team
		{
			// Four team positions, bound to the scene objects TeamElement0 to TeamElement3. The
			// tutorial button names use the same index.
			m_teamElements = new CreaturesScreenPetElement[4];
			for( int i=0; i<m_teamElements.Length; ++ i )
			{
				GameObject petElement = null;
				Utils.BindGameObject( ref petElement, string.Format( "TeamElement{0}", i ), transform );
				
				m_teamElements[ i ] = CreaturesScreenPetElement.Create(
					petElement.transform,
					i,
					OnTeamElementClicked,
					OnTeamElementDraggedAndDropped );

				// Renamed to "00" to "03", so objects that sort by name keep the slot order.
				m_teamElements[ i ].gameObject.name = string.Format("{0:00}", i);
			}
			
			Utils.BindComponent( ref m_totalTeamHitPointsLabel, "TotalTeamHitPointsLabel", transform );
			Utils.BindComponent( ref m_totalPowerLabel, "TotalTeamPowerLabel", transform );

			Utils.BindGameObject(ref m_leaderSkillDisabledContainer, "LeaderSkillDisabledContainer", transform);
			Utils.BindComponent(ref m_leaderSkillDisabledLabel, "LeaderSkillDisabledLabel", m_leaderSkillDisabledContainer.transform);

			Utils.BindGameObject(ref m_leaderSkillEnabledContainer, "LeaderSkillEnabledContainer", transform);
			Utils.BindComponent(ref m_leaderSkillEnabledLabel, "LeaderSkillEnabledLabel", m_leaderSkillEnabledContainer.transform);
			Utils.BindComponent(ref m_leaderSkillIcon, "LeaderSkillIcon", m_leaderSkillEnabledContainer.transform);
			Utils.BindComponent(ref m_leaderSkillTierLabel, "LeaderSkillTierLabel", m_leaderSkillEnabledContainer.transform);

            Utils.BindGameObject(ref m_teamNavigationContainer, "TeamNavigationContainer", transform);
            Utils.BindComponent(ref m_currentTeamLabel, "CurrentTeamLabel", transform);
            Utils.BindComponent(ref m_nextTeamButton, "NextTeamButton", transform);
            Utils.BindComponent(ref m_prevTeamButton, "PrevTeamButton", transform);
        }

		Utils.BindComponent( ref m_sellButton, "SellButton", transform );

		Utils.BindComponent( ref m_titleLabel, "Title", transform );
		
		Utils.BindTransform(ref m_bottomElementsAnimationContainer, "BottomElementsAnimationContainer", transform);
		Utils.BindTransform(ref m_topElementsAnimationContainer, "TopElementsAnimationContainer", transform);
	}

	public void Update()
	{
		if (!m_initialized)
		{
			return;
		}

		// Escape only counts while IDLE, so it can't interrupt a running transition or trigger it
		// twice.
		if (Input.GetKeyDown(KeyCode.Escape) && m_state == State.IDLE && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton"))
		{
			OnBackNavigation();
			return;
		}

		// Unscaled time keeps the transitions running even when Time.timeScale is 0.
		m_timer += Time.unscaledDeltaTime;
		switch (m_state)
		{
		case State.FADING_IN:
		{
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.TITLE_APPEARING);
			}
			else
			{
				// Intentionally left blank. No need to update anything in this particular state.
			}
			break;
		}
		case State.TITLE_APPEARING:
		{
			m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);

			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.ELEMENTS_ENTERING);
			}
			else
			{
				// Intentionally left blank. No need to update anything in this particular state.
			}
			break;
		}
		case State.ELEMENTS_ENTERING:
		{
			m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_START_POS, BOTTOM_ELEMENTS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
			m_topElementsAnimationContainer.localPosition = Easing.Apply(TOP_ELEMENTS_ANIMATION_START_POS, TOP_ELEMENTS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.IDLE);
			}
			else
			{
				// Intentionally left blank. No need to update anything in this particular state.
			}
			break;
		}
		case State.IDLE:
		{
			// Intentionally left blank. No need to update anything in this particular state.
			break;
		}
		case State.TITLE_DISAPPEARING:
		{
			m_titleLabel.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);

			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.ELEMENTS_EXITING);
			}
			else
			{
				// Intentionally left blank. No need to update anything in this particular state.
			}
			break;
		}
		case State.ELEMENTS_EXITING:
		{
			// Start and end are swapped relative to ELEMENTS_ENTERING, so the containers slide
			// back off-screen.
			m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_END_POS, BOTTOM_ELEMENTS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
			m_topElementsAnimationContainer.localPosition = Easing.Apply(TOP_ELEMENTS_ANIMATION_END_POS, TOP_ELEMENTS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.DONE);
			}
			else
			{
				// Intentionally left blank. No need to update anything in this particular state.
			}
			break;
		}
		case State.DONE:
		{
			// Intentionally left blank. No need to update anything in this particular state.
			break;
		}
		} // switch (m_state)
	}

	protected override void OnShow(string[] param)
	{
		TopBar.Instance.Show(TopBar.Mode.BACK);
		TopBar.Instance.allowInput = false;

		RegionMap.Instance.Hide();
		SingleCreatureRoom.Instance.Hide();

		m_profileModified = false;
		m_selectedScreenID = string.Empty;
		bool resetingTeamIndex = (param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]) && param[0].ToLower() == "reset");
		// A first parameter equal to "reset" (in any case) makes the team elements refresh
		// synchronously. Any other value, or no parameter, refreshes them asynchronously.
		Refresh(!resetingTeamIndex);

		AnalyticsManager.Instance.Report("creatures-screen-shown", new Dictionary<string, string>{
			{ "sortingMethod", Profile.Instance.roster.sortingMethod.ToString().ToLower() },
			{ "petsOwned", Profile.Instance.roster.GetTotalPopulatedSlots().ToString() },
			{ "fullTeams", Profile.Instance.teams.GetFullTeamCount().ToString() },
			{ "emptyRosterSlots", Profile.Instance.roster.GetTotalPopulatedSlots() > Profile.Instance.player.rosterCapacity ? "0" : (Profile.Instance.player.rosterCapacity - Profile.Instance.roster.GetTotalPopulatedSlots()).ToString() }
		});

		Fabric.EventManager.Instance.PostEvent(SCREEN_ENTERING_SOUND_EVENT_ID);

		// Showing starts at TITLE_APPEARING, so the FADING_IN step and its MenuFader call are
		// skipped on this path.
		SetState(State.TITLE_APPEARING);
	}

	protected override void OnHide()
	{
		// We have to do this because the pets could be destroyed after being tossed out of the menu.
		for (int i = 0; i < m_rosterPages.Count; i++)
		{
			m_rosterPages[i].Clear();
		}

		// The profile is saved only once, on hide, and only if a team edit happened while shown.
		if (m_profileModified)
		{
			Profile.Instance.Save();
		}
	}
	
	protected override void OnButtonClicked(string name)
	{
		// All buttons are ignored outside IDLE, so a click during a transition can't overwrite the
		// chosen destination screen.
		if(!TutorialManager.Instance.IsButtonAllowed(name) || m_state != State.IDLE )
		{
			return;
		}

		switch (name)
		{
		case "SortButton":
			// Show popup for the different sorting modes
			PopupManager.Instance.Show( "SortRosterPopup", OnSortRosterPopupClosed );
			break;
		case "SellButton":
			m_selectedScreenID = "SellPetsScreen";
			m_selectedScreenParam = string.Empty;
			SetState(State.TITLE_DISAPPEARING);
			break;
        case "NextTeamButton":
            // Six teams are hard-coded here, in PrevTeamButton and in RefreshTeamNavigation.
            // Changing the team count means changing all three.
            Profile.Instance.teams.currentTeamIndex = (Profile.Instance.teams.currentTeamIndex + 1) % 6;
            Refresh(true);
            break;
        case "PrevTeamButton":
            // Adding 6 before the modulo keeps the result non-negative, because C# % keeps the
            // sign of the dividend. For example, from team 0: (0 - 1 + 6) % 6 = 5, so it wraps to
            // the last team.
            Profile.Instance.teams.currentTeamIndex = (Profile.Instance.teams.currentTeamIndex - 1 + 6) % 6;
            Refresh(true);
            break;
        }
	}

	public override bool OnBackNavigation()
	{
		// Returns true only once the exit transition has finished. Otherwise it returns false and
		// lets the state machine perform the exit.
		if (m_state == State.DONE)
		{
			return true;
		}
		
		if (m_state == State.IDLE)
		{
			int invalidTeamIndex = -1;
			if (Profile.Instance.teams.AreTeamsValid(ref invalidTeamIndex))
			{
				// An empty current team is replaced with the first valid one before leaving, so
				// the game never keeps an empty team selected.
				if (Profile.Instance.teams.IsTeamEmpty(Profile.Instance.teams.currentTeamIndex))
				{
					Profile.Instance.teams.currentTeamIndex = Profile.Instance.teams.GetFirstValidTeamIndex();
				}

				m_selectedScreenID = string.Empty;
				SetState(State.TITLE_DISAPPEARING);
				return false;
			}
			else
			{
				// Leaving is blocked while any team is invalid. The popup callback then switches
				// to the offending team.
				PopupManager.Instance.Show( "InvalidTeamPopup", OnInvalidTeamPopupClosed );
				return false;
			}
		}
		
		return false;
	}

	//-------------------------------------------------------------------------

	private void Refresh(bool async = false)
    {
		// The sell button is hidden until the "sell-pets" gate opens and is re-checked on every
		// refresh.
		m_sellButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("sell-pets"));

        RefreshRoster();
        RefreshTeam(async);
        RefreshTeamStats();
        RefreshTeamNavigation();
	}

    private void RefreshRoster()
    {
        int requiredPages = CreaturesScreenRosterPage.RequiredPages(Mathf.Max(Profile.Instance.roster.GetTotalPopulatedSlots(), Profile.Instance.player.rosterCapacity), true);
        // Pages are only ever added and never removed. Pages a refresh leaves inactive stay in the
        // list but are not counted for the indicator.
        while (m_rosterPages.Count < requiredPages)
        {
            m_rosterPages.Add(CreaturesScreenRosterPage.Create(m_rosterPages.Count, OnRosterElementClicked, OnRosterElementDraggedAndDropped, true, m_rosterGrid.transform));
        }

        int pageCount = 0;
        for (int i = 0; i < m_rosterPages.Count; i++)
        {
            m_rosterPages[i].Refresh();
            if (m_rosterPages[i].gameObject.activeSelf)
            {
                ++pageCount;
            }
        }
        // The grid has to re-lay out because page activity may have changed in this refresh.
        m_rosterGrid.repositionNow = true;

        m_rosterPageIndicator.pageCount = pageCount;

        m_rosterCapacityLabel.text = string.Format(StringManager.Instance.GetString("CREATURES_ROSTER_CAPACITY"), Profile.Instance.roster.GetTotalPopulatedSlots(), Profile.Instance.player.rosterCapacity);
    }

    private void RefreshTeam(bool async = true)
    {
        for (int i = 0; i < m_teamElements.Length; i++)
        {
            m_teamElements[i].Refresh(async);
        }
    }

    private void RefreshTeamStats()
    {
        // Update team stats
        m_totalTeamHitPointsLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(Profile.Instance.teams.GetTotalHitPoints()));
        // Power is shown as "---" for an empty or invalid team instead of a rating. Hit points are
        // always shown.
        if (Profile.Instance.teams.currentTeam.IsEmpty() || !Profile.Instance.teams.currentTeam.IsValid())
        {
            m_totalPowerLabel.text = "---";
        }
        else
        {
            m_totalPowerLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(Profile.Instance.teams.GetPowerRating()));
        }

        // The leader is whatever occupies position 0 of the current team. A null result from
        // GetProperties shows the "empty" leader text.
        ProfileRoster.Slot leaderSlot = Profile.Instance.roster.GetSlot(Profile.Instance.teams.GetSlotID(Profile.Instance.teams.currentTeamIndex, 0));
        LeaderSkillProperties leaderSkillProperties = LeaderSkillManager.Instance.GetProperties(leaderSlot);
        if (leaderSkillProperties == null)
        {
            // The [rrggbb]...[-] markup is NGUI's inline colour tag, which colours only the
            // heading part of the label.
            m_leaderSkillDisabledLabel.text = string.Format("[{0}]{1}[-] {2}",
				Utils.ColorToHex(LEADER_SKILL_HEADING_COLOR),
                StringManager.Instance.GetString("CREATURES_LEADER_SKILL_HEADING"), StringManager.Instance.GetString("CREATURES_LEADER_SKILL_EMPTY"));

            m_leaderSkillDisabledContainer.SetActive(true);
            m_leaderSkillEnabledContainer.SetActive(false);
        }
        else
        {
            m_leaderSkillEnabledLabel.text = string.Format("[{0}]{1}[-] {2}",
                Utils.ColorToHex(LEADER_SKILL_HEADING_COLOR),
                StringManager.Instance.GetString("CREATURES_LEADER_SKILL_HEADING"), leaderSkillProperties.GetFormattedDescription());
            m_leaderSkillIcon.spriteName = leaderSkillProperties.menuImage;
            // Resizes the icon to the native size of the newly assigned sprite, since leader skill
            // icons can differ in size.
            m_leaderSkillIcon.MakePixelPerfect();
			m_leaderSkillTierLabel.text = string.Format("{0}", leaderSkillProperties.tier);

			m_leaderSkillDisabledContainer.SetActive(false);
            m_leaderSkillEnabledContainer.SetActive(true);
        }
    }

    private void RefreshTeamNavigation()
    {
        m_currentTeamLabel.text = string.Format(StringManager.Instance.GetString("CREATURES_CURRENT_TEAM_FORMAT"), Profile.Instance.teams.currentTeamIndex + 1, 6);
        // Team switching stays hidden until its gate opens, but the label text is still updated.
        m_teamNavigationContainer.SetActive(ProgressGateManager.Instance.IsOpen("team-switching"));
    }

	private void OnRosterPageIndicatorClicked(int pageIndex)
	{
		// pageIndex is expected to be within the range of the page list, as it is set through
		// pageCount.
		m_rosterCenterOnChild.CenterOn(m_rosterPages[pageIndex].transform);
	}

	/// <summary>
	/// Callback that handles a team element being clicked
	/// </summary>
	/// <param name="source">The pet element that owns the callback</param>
	private void OnTeamElementClicked( CreaturesScreenPetElement source )
	{
		if (m_state != State.IDLE || !TutorialManager.Instance.IsButtonAllowed(string.Format("TeamElement{0}", source.slotIndex)))
		{
			return;
		}
		
		// For now just do distinct things based on empty or not
		if ( source != null && Profile.Instance.teams.GetSlotID( source.slotIndex) != -1 )
		{
			EventManager.RaiseOnMenuButtonPressed( this, string.Format("TeamElement{0}",source.slotIndex) );

			AnalyticsManager.Instance.Report("pet-pressed", "screenID", gameObject.name);

			// Team pets always go to creature profile
			m_selectedScreenID = "CreatureProfileScreen";
			m_selectedScreenParam = Profile.Instance.teams.GetSlotID(source.slotIndex).ToString();
			
			SetState( State.TITLE_DISAPPEARING );
		}
	}

	/// <summary>
	/// Callback function that handles the completion of a drag operation
	/// </summary>
	/// <param name="source">The pet element that owns the callback</param>
	/// <param name="target">The object we dragged onto (null on cancel)</param>
	private void OnTeamElementDraggedAndDropped( CreaturesScreenPetElement source, GameObject target )
	{
		// Team edits are ignored until the "team-editing" gate opens. Clicks still work.
		if (!ProgressGateManager.Instance.IsOpen("team-editing"))
		{
			return;
		}
		
		if ( source != null && target != null)
		{
			// GetComponentInParent also accepts drops onto any child widget of a team element.
			CreaturesScreenPetElement otherElement = target.GetComponentInParent<CreaturesScreenPetElement>();
			if ( otherElement != null )
			{
				// We were dragged onto a valid target.
				// Swap the contents of the two positions.
				Profile.Instance.teams.Swap(source.slotIndex, otherElement.slotIndex);

				Refresh(false);

				EventManager.RaiseOnTeamPetsSwapped();

				m_profileModified = true;
			}
			else if (target.GetComponent<UIDragScrollView>() != null)
			{
				// Dragged out of the team so wipe out the slot ID.
				Profile.Instance.teams.SetSlotID(source.slotIndex, -1);

				Refresh(false);

				m_profileModified = true;
				EventManager.RaiseOnTeamPetsSwapped();
			}
			// Bring back to position
			source.ReturnToParent();
		}
	}

	/// <summary>
	/// Callback function that handles the press event on an individual roster element.
	/// </summary>
	/// <param name="portrait">Portrait an element that owns the callback</param>
	private void OnRosterElementClicked(MenuRosterPetPortrait portrait)
	{
		if (m_state != State.IDLE || !TutorialManager.Instance.IsButtonAllowed("RosterElement"))
		{
			return;
		}

		if( portrait == null )
		{
			// Empty so we're adding a slot.
			PopupManager.Instance.Show("AddSlotConfirmationPopup", OnAddSlotConfirmationPopupClosed);
		}
		else
		{
			AnalyticsManager.Instance.Report("pet-pressed", "screenID", gameObject.name);

			// Clicked occupied. Launch Creature Profile with data about the selected creature
			m_selectedScreenID = "CreatureProfileScreen";
			m_selectedScreenParam = string.Format("{0}", portrait.slotID);

			// And kick off the transition sequence
			SetState(State.TITLE_DISAPPEARING);
		}
	}

	private void OnRosterElementDraggedAndDropped(MenuRosterPetPortrait portrait, GameObject target)
	{
		if (!ProgressGateManager.Instance.IsOpen("team-editing"))
		{
			return;
		}
		
		if (target != null && portrait != null)
		{
			// Creatures that are already equipped can't be dragged into a team.
			if (portrait.equipped)
				return;

			CreaturesScreenPetElement teamPetElement = target.GetComponentInParent<CreaturesScreenPetElement>();
			// Dragged onto a valid target so we need to swap / add to team
			if (teamPetElement != null)
			{
				// The roster positions of the outgoing team creature and the dragged one are
				// swapped first. Only then is the team slot pointed at the dragged creature's slot
				// ID.
				Profile.Instance.roster.Swap(Profile.Instance.teams.GetSlotID(teamPetElement.slotIndex), portrait.slotID);
				Profile.Instance.teams.SetSlotID(teamPetElement.slotIndex, portrait.slotID);

				Refresh(false);

				m_profileModified = true;
				EventManager.RaiseOnTeamPetsSwapped();
			}
		}
	}

	/// <summary>
	/// Callback function that is called when the Add Slot Confirmation popup is closed.
	/// </summary>
	/// <param name="canceled">Whether or not the popup was closed by the user cancelling OR it timed out.</param>
	/// <param name="param">Additional optional parameters to send to the popup.</param>
	private void OnAddSlotConfirmationPopupClosed( bool canceled, string[] param )
	{
		// A confirmed slot purchase can change capacity and so the page count, which needs a full
		// refresh.
		if( !canceled )
		{
			Refresh(false);
		}
	}

	/// <summary>
	/// Callback function that is called when the Sort Roster popup is closed.
	/// </summary>
	/// <param name="canceled">Whether or not the popup was closed by the user cancelling OR it timed out.</param>
	/// <param name="param">Additional optional parameters to send to the popup.</param>
	private void OnSortRosterPopupClosed( bool canceled, string[] param )
	{
		// Sorting only reorders the roster, so only the roster needs redrawing.
		if( !canceled )
		{
			RefreshRoster();
		}
	}

	private void OnInvalidTeamPopupClosed(bool canceled, string[] param)
	{
		if (!canceled)
		{
			int invalidTeam = -1;
			if (!Profile.Instance.teams.AreTeamsValid(ref invalidTeam))
			{
				// Jumps to the invalid team that AreTeamsValid reported so the player can fix it
				// on screen.
				Profile.Instance.teams.currentTeamIndex = invalidTeam;
				Refresh(false);
			}
		}
	}
	
	//-------------------------------------------------------------------------
	// PRIVATE METHODS
	//-------------------------------------------------------------------------
	
	/// <summary>
	/// Set the state and do any transition setup
	/// </summary>
	/// <param name="state">The state that needs to be set</param>
	private void SetState( State state )
	{
		m_state = state;
		// The timer is reset on every state change, so each state's easing starts from 0 over its
		// own duration.
		m_timer = 0f;

		switch (m_state)
		{
		case State.FADING_IN:
		{
			MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state], null);

			m_titleLabel.alpha = 0f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
			m_topElementsAnimationContainer.localPosition = TOP_ELEMENTS_ANIMATION_START_POS;
			break;
		}
		case State.TITLE_APPEARING:
		{
			m_titleLabel.alpha = 0f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
			m_topElementsAnimationContainer.localPosition = TOP_ELEMENTS_ANIMATION_START_POS;
			break;
		}
		case State.ELEMENTS_ENTERING:
		{
			m_titleLabel.alpha = 1f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
			m_topElementsAnimationContainer.localPosition = TOP_ELEMENTS_ANIMATION_START_POS;
			
			Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear");
			break;
		}
		case State.IDLE:
		{
			// Top bar input is enabled only in IDLE. It is disabled on show and again when the
			// exit starts.
			TopBar.Instance.allowInput = true;

			m_titleLabel.alpha = 1f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
			m_topElementsAnimationContainer.localPosition = TOP_ELEMENTS_ANIMATION_END_POS;

			EventManager.RaiseOnMenuScreenTransitionEnded(this);
			break;
		}
		case State.TITLE_DISAPPEARING:
		{
			TopBar.Instance.allowInput = false;

			Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear");

			EventManager.RaiseOnMenuScreenTransitionStarted(this);
			break;
		}
		case State.ELEMENTS_EXITING:
		{
			// This just encompasses the non-title elements.
			m_titleLabel.alpha = 0f;
			break;
		}
		case State.DONE:
		{
			// Return the pet elements to their parent grids (Can be destroyed accidentally when we click back while a draggable is active)
			for (int i = 0; i < m_teamElements.Length; i++)
			{
				m_teamElements[i].ReturnToParent();
			}
			for (int i = 0; i < m_rosterPages.Count; i++)
			{
				m_rosterPages[i].ReturnToParent();
			}

			m_titleLabel.alpha = 0f;
			m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
			m_topElementsAnimationContainer.localPosition = TOP_ELEMENTS_ANIMATION_START_POS;

			// All done, so return to whatever screen we're transitioning to.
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
}

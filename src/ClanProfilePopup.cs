using UnityEngine;

/// <summary>
/// Popup for Clan Profiles
/// </summary>
public class ClanProfilePopup : PopupBase
{

	// Private enums.
	private enum State
	{
		INITIAL,
		WAITING_FOR_CLAN_DATA,
		WAITING_FOR_PLAYER_MEMBERSHIP_DATA,
		WAITING_FOR_JOIN_RESPONSE,
		WAITING_FOR_LEAVE_RESPONSE,
		IDLE,
		ERROR,
	} // End of State.

	// Constants
	private const int MAX_MEMBER_ELEMENTS = 64;

	// Private attributes.
	private State		m_state;
	private float		m_timer;
	private string		m_gameSparksID = null;
	private ClanProperties	m_clanProperties	= null;
	private bool		m_allowButtons		= false;
	private bool		m_wasEdited		= false;

	// Statics
	private static readonly string[] CLAN_MODE_STRING_IDS = new string[] { "CLAN_MODE_OPEN", "CLAN_MODE_CLOSED", "CLAN_MODE_INVITE_ONLY" };

	// UI Elements
	private GameObject		m_statsContainer;
	private UILabel			m_clanNameLabel;
	private UILabel			m_clanIDLabel;
	private UILabel			m_clanDescriptionLabel;
	private UITexture		m_clanIcon;
	private UILabel			m_locationValueLabel;
	private UILabel			m_rankValueLabel;
	private UILabel			m_typeValueLabel;
	private UILabel			m_scoreValueLabel;
	private UILabel			m_capacityValueLabel;
	private GameObject		m_membersContainer;
	private UIScrollView		m_memberScroll;
	private UIGrid			m_membersGrid;
	private ClanProfileMemberElement[]	m_memberElements;
	private GameObject		m_buttonsContainer;
	private UIGrid			m_buttonsGrid;
	private UIButton		m_leaveButton;
	private UIButton		m_joinButton;
	private UIButton		m_editButton;


	/// <summary>
	/// Called when the popup has been instantiated and the game is starting.
	/// </summary>
	protected override void OnInit()
	{
		// Find ui components.
		Utils.BindGameObject(ref m_buttonsContainer, "ButtonsContainer", transform);
		Utils.BindComponent<UIGrid>(ref m_buttonsGrid, "ButtonsGrid", m_buttonsContainer.transform);
		Utils.BindComponent<UIButton>(ref m_leaveButton, "LeaveButton", m_buttonsContainer.transform);
		Utils.BindComponent<UIButton>(ref m_joinButton, "JoinButton", m_buttonsContainer.transform);
		Utils.BindComponent<UIButton>(ref m_editButton, "EditButton", m_buttonsContainer.transform);
		Utils.BindGameObject(ref m_membersContainer, "MembersContainer", transform);
		Utils.BindComponent<UIScrollView>(ref m_memberScroll, "ScrollPanel", m_membersContainer.transform);
		Utils.BindComponent<UIGrid>(ref m_membersGrid, "MembersGrid", m_membersContainer.transform);
		Utils.BindGameObject(ref m_statsContainer, "StatsContainer", transform);
		Utils.BindComponent<UILabel>(ref m_clanDescriptionLabel, "ClanDescriptionLabel", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_clanIDLabel, "ClanIDLabel", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_clanNameLabel, "ClanNameLabel", m_statsContainer.transform);
		Utils.BindComponent<UITexture>(ref m_clanIcon, "ClanIcon", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_locationValueLabel, "LocationValueLabel", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_rankValueLabel, "RankValueLabel", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_typeValueLabel, "TypeValueLabel", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_scoreValueLabel, "ScoreValueLabel", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_capacityValueLabel, "CapacityValueLabel", m_statsContainer.transform);

		// Create element slots.
		m_memberElements = new ClanProfileMemberElement[MAX_MEMBER_ELEMENTS];
		// All 64 member slots are built once here and reused on every show, so showing a clan
		// creates no objects.
		for(int i = 0; i < m_memberElements.Length; i++)
		{
			m_memberElements[i] = ClanProfileMemberElement.Create(m_membersGrid.transform);
		}
		m_membersGrid.repositionNow = true;
		m_memberScroll.ResetPosition();
	} // End of OnInit().


	/// <summary>
	/// Pushes a bunch of data for the popup to show.
	/// </summary>
	/// <param name='param'>An array of strings for communication.</param>
	protected override void OnShow(string[] param)
	{
		// Without a clan id in param[0] nothing is reset or queried; param[1] equal to "true" (any
		// case) or missing allows buttons.
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
		{
			m_allowButtons = true;
			if(param.Length > 1 && !string.IsNullOrEmpty(param[1]))
			{
				m_allowButtons = param[1].ToLower() == "true";
			} // End of if().

			m_gameSparksID = param[0];
			m_wasEdited = false;
			SetState(State.WAITING_FOR_CLAN_DATA);

			// Log analytics
			AnalyticsManager.Instance.Report("clan-profile-popup-shown", null);
		} // End of if().
	} // End of OnShow().


	/// <summary>
	/// Called when the popup main object is inactivated.
	/// Implies that the popup is on its way out (OnClose() will also be called), so be gentle.
	/// </summary>
	protected override void OnHide()
	{

	} // End of OnHide().


	/// <summary>
	/// Updates this instance.
	/// </summary>
	protected override void OnUpdate()
	{
		m_timer += Time.unscaledDeltaTime;
		switch(m_state)
		{
			case State.WAITING_FOR_CLAN_DATA: break;
			case State.WAITING_FOR_PLAYER_MEMBERSHIP_DATA: break;
			case State.WAITING_FOR_JOIN_RESPONSE: break;
			case State.WAITING_FOR_LEAVE_RESPONSE: break;

			case State.IDLE:
			{
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					// Trigger callback.
					if(m_callback != null)
					{
						// The callback reports cancelled unless an edit or a profile change
						// happened, letting the caller refresh only when needed.
						m_callback(!m_wasEdited, null);
					} // End of if().

					m_clanProperties = null;
					m_popupManager.Back();
					EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");	// [DEPRECATED ON 2.1]  Back shortcut now sends it, too.
				} // End of if().
			} break;

			case State.ERROR:
			{
				// An error shows its overlay for three unscaled seconds, then closes the popup as
				// a cancel.
				if(m_timer >= 3.0f)
				{
					MenuErrorOverlay.Instance.Hide();

					// Trigger callback.
					if(m_callback != null)
					{
						m_callback(!m_wasEdited, null);
					} // End of if().

					m_clanProperties = null;
					m_popupManager.Back();
				} // End of if().
			} break;
		} // End of switch().
	} // End of OnUpdate().


	/// <summary>
	/// Raises the button clicked event.
	/// </summary>
	/// <param name='name'>Name of the button clicked.</param>
	protected override void OnButtonClicked(string name)
	{
		// Buttons are ignored while any request is pending or the error is showing, so a join or
		// leave cannot be sent twice.
		if(m_state != State.IDLE)
		{
			return;
		} // End of if().

		switch(name)
		{
			case "JoinButton":
			{
				// Join clan.
				SetState(State.WAITING_FOR_JOIN_RESPONSE);
			} break;

			case "EditButton":
			{
				// Show Edit Window.
				PopupManager.Instance.Show("ClanEditPopup", OnClanEditPopupClosed, m_gameSparksID);
			} break;

			case "LeaveButton":
			{
				// Ask for Confirmation.
				PopupManager.Instance.Show("ClanLeaveConfirmationPopup", OnClanLeaveConfirmationPopupClosed);
			} break;

			case "CloseButton":
			{
				// Trigger callback.
				if(m_callback != null)
				{
					m_callback(!m_wasEdited, null);
				} // End of if().

				m_clanProperties = null;
				m_popupManager.Back();
			} break;
		} // End of switch().
	} // End of OnButtonClicked().


	/// <summary>
	/// Raises the clan leave confirmation popup closed event.
	/// </summary>
	/// <param name='canceled'>If set to <c>true</c> canceled.</param>
	/// <param name='param'>Parameter.</param>
	private void OnClanLeaveConfirmationPopupClosed(bool canceled, string[] param)
	{
		if(!canceled)
		{
			SetState(State.WAITING_FOR_LEAVE_RESPONSE);
		} // End of if().
	} // End of OnClanLeaveConfirmationPopupClosed().


	/// <summary>
	/// Raises the clan edit popup closed event.
	/// </summary>
	/// <param name='canceled'>If set to <c>true</c> canceled.</param>
	/// <param name='param'>Parameter.</param>
	private void OnClanEditPopupClosed(bool canceled, string[] param)
	{
		if(!canceled)
		{
			// A confirmed edit marks the popup as edited and reloads the clan so the shown data
			// matches the server.
			m_wasEdited = true;

			// Update data.
			SetState(State.WAITING_FOR_CLAN_DATA);
		} // End of if().
	} // End of OnClanEditPopupClosed.


	/// <summary>
	/// Raises the player profile popup closed event.
	/// </summary>
	/// <param name='canceled'>If set to <c>true</c> canceled.</param>
	/// <param name='param'>Parameter.</param>
	private void OnPlayerProfilePopupClosed(bool canceled, string[] param)
	{
		if(!canceled)
		{
			// A change made from a member's profile is treated like an edit: the clan is reloaded
			// and the caller is told.
			m_wasEdited = true;

			// Update data.
			SetState(State.WAITING_FOR_CLAN_DATA);
		} // End of if().
	} // End of OnPlayerProfilePopupClosed.


	/// <summary>
	/// Raises the clan query complete event.
	/// </summary>
	/// <param name='success'>If set to <c>true</c> success.</param>
	/// <param name='clan'>Clan.</param>
	private void OnClanQueryComplete(bool success, ClanProperties clan)
	{
		if(!success || clan == null)
		{
			m_clanProperties = null;
			SetState(State.ERROR);
		} // End of if().
		else
		{
			m_clanProperties = clan;
			m_clanNameLabel.text = clan.displayName;
			m_clanIDLabel.text = clan.uuid;
			m_clanDescriptionLabel.text = clan.description;
			m_clanIcon.mainTexture = Utils.GetResource(ClanIcons.GetPath(clan.icon)) as Texture2D;
			m_locationValueLabel.text = (string.IsNullOrEmpty(clan.location) ? StringManager.Instance.GetString("CLAN_DEFAULT_LOCATION")
								 : CountryManager.Instance.GetName(clan.location));
			// requiredRank is stored zero-based and shown one-based, so a stored 4 displays as
			// "5"; {0:n0} adds group separators, e.g. 12345 shows as "12,345".
			m_rankValueLabel.text = string.Format("{0:n0}", (clan.requiredRank + 1));
			// The mode's integer value indexes CLAN_MODE_STRING_IDS, so the enum order must match
			// the array order: 0 open, 1 closed, 2 invite only.
			m_typeValueLabel.text = StringManager.Instance.GetString(CLAN_MODE_STRING_IDS[(int)clan.mode]);
			m_scoreValueLabel.text = string.Format("{0:n0}", clan.score);
			m_capacityValueLabel.text = string.Format("{0:n0}/{1:n0}", clan.memberCount, clan.capacity);

			m_memberScroll.ResetPosition();
			for(int i = 0; i < m_memberElements.Length; i++)
			{
				// Slots past the member count, or every slot when members is null, are hidden;
				// members beyond MAX_MEMBER_ELEMENTS are never shown.
				if(clan.members == null || clan.members.Length <= i)
				{
					m_memberElements[i].Hide();
				} // End of if().
				else
				{
					m_memberElements[i].Show(clan.members[i], i, OnClanMemberClicked);
				} // End of else.
			} // End of for().
			m_membersGrid.repositionNow = true;
			m_memberScroll.ResetPosition();

			// Should buttons be shown?
			ClanMember playerInClan = null;
			// The player counts as a member only when their gsid matches a listed member; with no
			// manager instance every viewer is treated as a non-member.
			if(clan.members != null && GameSparksManager.instance != null)
			{
				for(int i = 0; i < clan.members.Length; i++)
				{
					if(clan.members[i].gsid == GameSparksManager.instance.gsid)
					{
						playerInClan = clan.members[i];
					} // End of if().
				} // End of for().
			} // End of if().

			// Buttons hidden by the caller win over membership, so a profile opened with "false"
			// never offers join, leave or edit.
			if(!m_allowButtons)
			{
				// Do not show any buttons.
				m_editButton.transform.parent.gameObject.SetActive(false);
				m_joinButton.transform.parent.gameObject.SetActive(false);
				m_leaveButton.transform.parent.gameObject.SetActive(false);
				SetState(State.IDLE);
			} // End of if().
			else if(playerInClan == null)
			{
				// Player is not a member, check for show join button.
				SetState(State.WAITING_FOR_PLAYER_MEMBERSHIP_DATA);
			} // End of if().
			else if(playerInClan.role != ClanMember.Role.ADMIN)
			{
				// Do not show edit.
				m_editButton.transform.parent.gameObject.SetActive(false);
				m_joinButton.transform.parent.gameObject.SetActive(false);
				m_leaveButton.transform.parent.gameObject.SetActive(true);
				m_buttonsGrid.repositionNow = true;
				SetState(State.IDLE);
			} // End of if().
			else
			{
				// Show Edit, don't join, show leave.
				m_editButton.transform.parent.gameObject.SetActive(true);
				m_joinButton.transform.parent.gameObject.SetActive(false);
				m_leaveButton.transform.parent.gameObject.SetActive(true);
				m_buttonsGrid.repositionNow = true;
				SetState(State.IDLE);
			} // End of else.
		} // End of else.
	} // End of OnClanQueryComplete().


	/// <summary>
	/// Raises the can join query complete event.
	/// </summary>
	/// <param name='success'>If set to <c>true</c> success.</param>
	/// <param name='canJoin'>If set to <c>true</c> can join.</param>
	private void OnCanJoinQueryComplete(bool success, bool canJoin)
	{
		if(!success)
		{
			SetState(State.ERROR);
		} // End of if().
		else
		{
			// Update interface.
			m_editButton.transform.parent.gameObject.SetActive(false);
			m_joinButton.transform.parent.gameObject.SetActive(canJoin);
			m_leaveButton.transform.parent.gameObject.SetActive(false);
			m_buttonsGrid.repositionNow = true;

			// Done.
			SetState(State.IDLE);
		} // End of else.
	} // End of OnCanJoinQueryComplete().


	/// <summary>
	/// Raises the join clan request complete event.
	/// </summary>
	/// <param name='success'>If set to <c>true</c> success.</param>
	/// <param name='clan'>Clan.</param>
	private void OnJoinClanRequestComplete(bool success, ClanProperties clan)
	{
		if(!success)
		{
			SetState(State.ERROR);
		} // End of if().
		else
		{
			MenuConnectingOverlay.Instance.Hide();

			// A null clan on success leaves the popup open with the overlay hidden; only a
			// returned clan moves to the chat screen.
			if(clan != null)
			{
				// Close popup.
				PopupManager.Instance.Close();

				// Redirect to Chat Room.
				MenuManager.Instance.SetScreen("ClanChatScreen", true);
			} // End of if().
			else
			{
				// Invitation?  Communication with friends and stuff.
				SetState(State.IDLE);
			} // End of else.
		} // End of else.
	} // End of OnJoinClanRequestComplete().


	/// <summary>
	/// Raises the leave clan request complete event.
	/// </summary>
	/// <param name='success'>If set to <c>true</c> success.</param>
	private void OnLeaveClanRequestComplete(bool success)
	{
		if(!success)
		{
			SetState(State.ERROR);
		} // End of if().
		else
		{
			MenuConnectingOverlay.Instance.Hide();

			// Close popup.
			PopupManager.Instance.Close();

			// Redirect to Clan Landing Screen.
			MenuManager.Instance.SetScreen("ClanLandingScreen", true);
		} // End of else.
	} // End of OnLeaveClanRequestComplete().


	/// <summary>
	/// Raises the clan member clicked event.
	/// </summary>
	/// <param name='gameSparksID'>Game sparks I.</param>
	private void OnClanMemberClicked(string gameSparksID)
	{
		// Show member profile.
		PopupManager.Instance.Show("PlayerProfilePopup", OnPlayerProfilePopupClosed, 
								   new string[] { gameSparksID, m_gameSparksID });
	} // End of OnClanMemberClicked().


	/// <summary>
	/// Sets the state.
	/// </summary>
	/// <param name='state'>state.</param>
	private void SetState(State state)
	{
		m_state = state;
		// Every state change restarts the timer that ERROR uses for its three-second delay.
		m_timer = 0.0f;

		switch(m_state)
		{
			case State.WAITING_FOR_CLAN_DATA:
			{
				MenuConnectingOverlay.Instance.Show();
				MenuErrorOverlay.Instance.Hide();
				m_statsContainer.SetActive(false);
				m_membersContainer.SetActive(false);
				m_buttonsContainer.SetActive(false);

				// With no clan manager the request is never sent and the popup stays in this
				// waiting state.
				if(GameSparksClanManager.Instance != null)
				{
					GameSparksClanManager.Instance.QueryClan(OnClanQueryComplete, m_gameSparksID);
				} // End of if().
			} break;

			case State.WAITING_FOR_PLAYER_MEMBERSHIP_DATA:
			{
				if(GameSparksClanManager.Instance != null)
				{
					GameSparksClanManager.Instance.CanJoinClan(OnCanJoinQueryComplete, m_gameSparksID);
				} // End of if().
			} break;

			case State.WAITING_FOR_JOIN_RESPONSE:
			{
				MenuConnectingOverlay.Instance.Show();
				if(GameSparksClanManager.Instance != null)
				{
					GameSparksClanManager.Instance.JoinClan(OnJoinClanRequestComplete, m_gameSparksID);
				} // End of if().
			} break;

			case State.WAITING_FOR_LEAVE_RESPONSE:
			{
				MenuConnectingOverlay.Instance.Show();
				if(GameSparksClanManager.Instance != null)
				{
					GameSparksClanManager.Instance.LeaveClan(OnLeaveClanRequestComplete);
				} // End of if().
			} break;

			case State.IDLE:
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				m_statsContainer.SetActive(true);
				m_membersContainer.SetActive(true);
				m_buttonsContainer.SetActive(true);
				m_memberScroll.ResetPosition();
			} break;

			case State.ERROR:
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_CAPTION"),
											   StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_TEXT"));
				m_statsContainer.SetActive(false);
				m_membersContainer.SetActive(false);
				m_buttonsContainer.SetActive(false);
			} break;
		} // End of switch().
	} // End of SetState().
} // End of class.

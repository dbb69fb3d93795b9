/*
 * Runs a clan chat menu screen as a per-frame state machine. OnShow starts it at TITLE_APPEARING;
 * Update fades the title in, slides the bottom and right panels in, and then RETRIEVING queries
 * the player's clan. OnQueryPlayerClanCallback fills the header, joins the chat and switches to
 * IDLE. Chat messages are buffered by CollectMessage and applied in LateUpdate, which updates the
 * element with the same id or creates a new one. Leaving runs TITLE_DISAPPEARING, ELEMENTS_EXITING
 * (which leaves the chat) and DONE, which navigates away.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ClanChatScreen : MenuScreen
{
	//----------------------------------------------------------------------
	private const float SCROLL_VIEW_OFFSET = 900f;
	private const float SCROLL_SPIRNG_PANEL_STRENGTH = 10f;

	/// <summary>
	/// The bottom panel sits 1680 units below its resting position before it enters and after it
	/// exits.
	/// </summary>
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_START_POS = new Vector3(0f, -1680f, 0f);
	private static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_END_POS = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// The right-side buttons sit 430 units to the right of their resting position before they
	/// enter and after they exit.
	/// </summary>
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_START_POS = new Vector3(430f, 0f, 0f);
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_END_POS = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// Seconds per state, indexed by (int)State, so the entries must stay in the same order as the
	/// State enum. The zero entries are states this table does not time; ERROR and
	/// GIFT_REQUEST_ERROR use a fixed 3 seconds in Update instead.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[]
	{
		0.15f,	//TITLE_APPEARING,
		0.25f,	//ELEMENTS_ENTERING,
		0f,		//RETRIEVING,
		0f,		//IDLE,
		0f,		//SENDING_GIFT_REQUEST,
		0.15f,	//TITLE_DISAPPEARING,
		0.25f,	//ELEMENTS_EXITING,
		0f,		//ERROR,
		0f,		//GIFT_REQUEST_ERROR,
		0f,		//DONE,
	};

	/// <summary>
	/// The order of these values must match STATE_DURATION, because Update casts the state to int
	/// to index it.
	/// </summary>
	private enum State
	{
		TITLE_APPEARING,
		ELEMENTS_ENTERING,
		RETRIEVING,
		IDLE,
		SENDING_GIFT_REQUEST,
		TITLE_DISAPPEARING,
		ELEMENTS_EXITING,
		ERROR,
		GIFT_REQUEST_ERROR,
		DONE,
	};

	//----------------------------------------------------------------------
	private State m_state;
	/// <summary>
	/// Seconds since the last SetState. It is built from unscaled delta time, so the animations
	/// still run when Time.timeScale is zero.
	/// </summary>
	private float m_timer;
	/// <summary>
	/// Cleared in OnShow and set only by a successful clan query. OnButtonClicked acts only in
	/// IDLE, which is reached only after this has been set.
	/// </summary>
	private ClanProperties m_clanProperties = null;
	private UILabel m_titleLabel;
	private Transform m_bottomElementsAnimationContainer;
	private Transform m_rightElementsAnimationContainer;
	private GameObject m_contentContainer;
	private UIPanel m_scrollPanel;
	private UIScrollView m_scrollView;
	private UITable m_elementTable;
	/// <summary>
	/// Recreated in OnShow. OnHide destroys each element's GameObject and then empties the list.
	/// </summary>
	private List<ClanChatScreenElement> m_elements;
	private UILabel m_clanCapacityLabel;
	private UILabel m_clanNameLabel;
	private UITexture m_clanIcon;
	private ClanChatScreenInput m_inputHandler;
	private UIButton m_requestGiftButton;
	private GameObject m_requestGiftTimerContainer;
	private UILabel m_requestGiftTimerLabel;
	/// <summary>
	/// Screen that DONE switches to; while empty, DONE goes back instead.
	/// </summary>
	private string m_selectedScreenID = string.Empty;
	private string m_selectedScreenParam = string.Empty;
	/// <summary>
	/// Records whether EnterChat was called, so ExitChat runs at most once, from either
	/// ELEMENTS_EXITING or OnHide.
	/// </summary>
	private bool m_registeredToChat = false;
	/// <summary>
	/// Buffer that CollectMessage fills and LateUpdate empties each frame.
	/// </summary>
	private List<ClanChatMessage> m_collectedMessages;

	//----------------------------------------------------------------------
	#region IMPLEMENTATION

	protected override void OnInit()
	{
		Utils.BindComponent<UILabel>(ref m_titleLabel, "Title", this.transform);
		Utils.BindTransform(ref m_bottomElementsAnimationContainer, "BottomElementsAnimationContainer", this.transform);
		Utils.BindTransform(ref m_rightElementsAnimationContainer, "RightSideButtonsAnimationContainer", this.transform);
		Utils.BindGameObject(ref m_contentContainer, "ContentContainer", this.transform);
		Utils.BindComponent<UIPanel>(ref m_scrollPanel, "ScrollPanel", this.transform);
		Utils.BindComponent<UIScrollView>(ref m_scrollView, "ScrollPanel", this.transform);
		Utils.BindComponent<UITable>(ref m_elementTable, "ElementTable", this.transform);
		Utils.BindComponent<UILabel>(ref m_clanCapacityLabel, "ClanCapacityLabel", this.transform);
		Utils.BindComponent<UILabel>(ref m_clanNameLabel, "ClanNameLabel", this.transform);
		Utils.BindComponent<UITexture>(ref m_clanIcon, "ClanIcon", this.transform);
		Utils.BindComponent<ClanChatScreenInput>(ref m_inputHandler, "Input", this.transform);
		// The input handler is initialized as soon as it is bound, before any state can open it.
		m_inputHandler.Init();
		Utils.BindComponent<UIButton>(ref m_requestGiftButton, "RequestGiftButton", this.transform);
		// The timer container is looked up under the gift button and its label under the
		// container, so these two bindings must run after the button is bound and in this order.
		Utils.BindGameObject(ref m_requestGiftTimerContainer, "RequestTimerContainer", m_requestGiftButton.transform);
		Utils.BindComponent<UILabel>(ref m_requestGiftTimerLabel, "RequestTimerLabel", m_requestGiftTimerContainer.transform);

		m_collectedMessages = new List<ClanChatMessage>();
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	public void Update()
	{
		// Does nothing until the base screen has set m_initialized.
		if(!m_initialized)
			return;

		m_timer += Time.unscaledDeltaTime;

		switch(m_state)
		{
		case State.TITLE_APPEARING:
			{
				// Eases the alpha from 0 to 1 over 0.15 s; once the timer reaches that duration,
				// SetState resets the timer for the next phase.
				m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);
				if(m_timer >= STATE_DURATION[(int)m_state])
					SetState(State.ELEMENTS_ENTERING);
			}
			break;

		case State.ELEMENTS_ENTERING:
			{
				// Refreshes the gift button during the entry animation, so its countdown is
				// already correct when the panel slides in.
				UpdateRequestGiftButton();
				m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_START_POS, BOTTOM_ELEMENTS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				m_rightElementsAnimationContainer.localPosition = Easing.Apply(RIGHT_SIDE_BUTTONS_ANIMATION_START_POS, RIGHT_SIDE_BUTTONS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				if(m_timer >= STATE_DURATION[(int)m_state])
					SetState(State.RETRIEVING);
			}
			break;

		// Left only by OnQueryPlayerClanCallback, which switches to IDLE or ERROR.
		case State.RETRIEVING:
			break;

		case State.IDLE:
			{
				UpdateRequestGiftButton();

				// Escape works as back only when input is enabled, the tutorial allows the back
				// button and the chat input is closed. Otherwise, a fulfilled gift shows the
				// received popup, but only while the input is closed and no popup is showing.
				if(Input.GetKeyDown(KeyCode.Escape) && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton") && !m_inputHandler.isActive)
					m_menuManager.Back();
				else if(!m_inputHandler.isActive && ClanGiftManager.Instance.GetFulfilled() != null && !PopupManager.Instance.showing)
					PopupManager.Instance.Show("ClanGiftReceivedPopup");

				AdjustScrollPanel();
			}
			break;

		// Left only by OnSendGiftRequestCallback.
		case State.SENDING_GIFT_REQUEST:
			break;

		case State.TITLE_DISAPPEARING:
			{
				UpdateRequestGiftButton();
				m_titleLabel.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);
				if(m_timer >= STATE_DURATION[(int)m_state])
					SetState(State.ELEMENTS_EXITING);
			}
			break;

		case State.ELEMENTS_EXITING:
			{
				UpdateRequestGiftButton();
				m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_END_POS, BOTTOM_ELEMENTS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				m_rightElementsAnimationContainer.localPosition = Easing.Apply(RIGHT_SIDE_BUTTONS_ANIMATION_END_POS, RIGHT_SIDE_BUTTONS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				if(m_timer >= STATE_DURATION[(int)m_state])
					SetState(State.DONE);
			}
			break;

		case State.ERROR:
			// The error overlay stays up for 3 seconds. Clearing the selected screen makes DONE go
			// back rather than open another screen.
			if(m_timer >= 3f)
			{
				m_selectedScreenID = string.Empty;
				SetState(State.TITLE_DISAPPEARING);
			}
			break;

		case State.GIFT_REQUEST_ERROR:
			// After 3 seconds the screen returns to IDLE, and SetState hides the error overlay.
			if(m_timer >= 3f)
				SetState(State.IDLE);
			break;

		case State.DONE:
			break;
		}
	}

	/// <summary>
	/// Applies the messages that arrived since the last frame, after Update has run.
	/// </summary>
	void LateUpdate()
	{
		if(m_collectedMessages.Count > 0)
		{
			for(int i=0; i<m_collectedMessages.Count; ++i)
			{
				ClanChatMessage message = m_collectedMessages[i];
				switch (message.type)
				{
					case ClanChatMessage.Type.PLAYER_JOINED:
						// Join and leave messages carry the new member count; the capacity label
						// shows it against the clan capacity stored by the query callback.
						m_clanCapacityLabel.text = string.Format(StringManager.Instance.GetString("CLAN_CHAT_CAPACITY"), ((ClanChatPlayerJoinedMessage)message).memberCount, m_clanProperties.capacity);
						break;
					case ClanChatMessage.Type.PLAYER_LEFT:
						m_clanCapacityLabel.text = string.Format(StringManager.Instance.GetString("CLAN_CHAT_CAPACITY"), ((ClanChatPlayerLeftMessage)message).memberCount, m_clanProperties.capacity);
						break;
				}
				
				//Let's see if we have already an element that refers to this "id" so the message has been updated
				ClanChatScreenElement element = null;
				// Linear search over every element for one whose message has the same id.
				foreach(ClanChatScreenElement el in m_elements)
				{
					if(el != null && el.message != null && el.message.id == message.id)
					{
						element = el;
						break;
					}
				}

				//Update existing element
				if(element != null)
				{
					// An element already showing this id is updated in place, so a changed message
					// does not appear twice.
					element.OnMessageUpdated(message);
				}
				//Create new element
				else
				{
					// The factory picks the element type from the message type. When it returns
					// null, the message is dropped and no element is added.
					element = ClanChatScreenElementFactory.Create(message.type, m_elementTable.transform, OnElementClicked, OnElementRefreshedLayout);
					if(element != null)
					{
						element.Show(message);
						m_elements.Add(element);
						// The table is repositioned before its bounds are measured, so the scroll
						// target below includes the new element.
						m_elementTable.Reposition();

						//Needs to adjust the scrollview or all the new content will be blocked.
						SpringPanel.Begin(m_scrollView.gameObject, new Vector3(0f, NGUIMath.CalculateRelativeWidgetBounds(m_scrollView.transform).size.y - SCROLL_VIEW_OFFSET, 0f), SCROLL_SPIRNG_PANEL_STRENGTH);
					}
				}
			}

			// The buffer is cleared only after every message has been handled.
			m_collectedMessages.Clear();
		}
	}

	protected override void OnShow(string[] param)
	{
		// The top bar appears at once, but its input stays off until SetState enters IDLE.
		TopBar.Instance.Show(TopBar.Mode.BACK);
		TopBar.Instance.allowInput = false;

		RegionMap.Instance.Hide();
		MissionCompleteNotification.Instance.allow = true;
		m_selectedScreenID = string.Empty;
		m_selectedScreenParam = string.Empty;
		m_registeredToChat = false;
		m_clanProperties = null;
		// Each showing starts with an empty element list; OnHide destroys the old elements.
		m_elements = new List<ClanChatScreenElement>();
		// Starts the state machine; the title is faded in and the panels are placed at their start
		// positions.
		SetState(State.TITLE_APPEARING);

		AnalyticsManager.Instance.Report("clan-chat-screen-shown");
	}

	protected override void OnHide()
	{
		if(m_elements != null)
		{
			for(int i=0; i<m_elements.Count; ++i)
			{
				// Destroys each element's GameObject and nulls its slot before the list is
				// cleared.
				GameObject.Destroy(m_elements[i].gameObject);
				m_elements[i] = null;
			}
			m_elements.Clear();
		}
		// Leaves the chat when the screen is hidden without passing through ELEMENTS_EXITING.
		if(GameSparksClanManager.Instance != null && m_registeredToChat)
		{
			GameSparksClanManager.Instance.ExitChat();
			m_registeredToChat = false;
		}
		// Drops messages that arrived but were never applied, so they do not appear on the next
		// showing.
		m_collectedMessages.Clear();
	}

	protected override void OnButtonClicked(string name)
	{
		// Buttons are ignored outside IDLE, so no popup opens during animations, queries or gift
		// requests.
		if(m_state != State.IDLE)
			return;

		switch(name)
		{
		case "SearchButton":
			// The search popup receives "reset" and the current clan's gsid.
			PopupManager.Instance.Show("ClanSearchPopup", OnClanSearchPopupClosed, new string[]{"reset", m_clanProperties.gsid});
			break;
		case "ClanInfoButton":
			PopupManager.Instance.Show("ClanProfilePopup", OnClanProfilePopupClosed, m_clanProperties.gsid);
			break;
		case "RequestGiftButton":
			PopupManager.Instance.Show("ClanGiftRequestPopup", OnClanGiftRequestPopupClosed);
			break;
		case "ClanRaidButton":
			break;
		case "SendMessageButton":
			m_inputHandler.Open();
			break;
		case "LeaderboardsButton":
			PopupManager.Instance.Show("LeaderboardsPopup", "clans");
			break;
		}
	}

	/// <summary>
	/// Returns true only once the exit animation has reached DONE. From IDLE it starts the exit and
	/// returns false; from any other state it refuses without changing state.
	/// </summary>
	public override bool OnBackNavigation()
	{
		if(m_state == State.DONE)
			return true;

		if(m_state == State.IDLE)
			SetState(State.TITLE_DISAPPEARING);

		return false;
	}

	/// <summary>
	/// On success with a clan, fills the header, joins the chat once and switches to IDLE. A failed
	/// query or a null clan switches to ERROR.
	/// </summary>
	private void OnQueryPlayerClanCallback(bool success, ClanProperties clan)
	{
		if(success && clan != null)
		{
			m_clanProperties = clan;
			m_clanIcon.mainTexture = Utils.GetResource(ClanIcons.GetPath(clan.icon)) as Texture2D;
			m_clanNameLabel.text = clan.displayName;
			m_clanCapacityLabel.text = string.Format(StringManager.Instance.GetString("CLAN_CHAT_CAPACITY"), clan.memberCount, clan.capacity);

			if(GameSparksClanManager.Instance != null && !m_registeredToChat)
			{
				// CollectMessage is passed as both callbacks, so every message from either
				// callback goes through the same buffer.
				GameSparksClanManager.Instance.EnterChat(CollectMessage, CollectMessage, m_clanProperties.gsid);
				m_registeredToChat = true;
			}

			SetState(State.IDLE);
		}
		else
		{
			SetState(State.ERROR);
		}
	}

	/// <summary>
	/// Ignores null messages and messages without an id. IndexOf uses the list's equality check, so
	/// an equal message replaces the buffered one in its slot instead of being added a second time.
	/// </summary>
	private void CollectMessage(ClanChatMessage message)
	{
		//Messages are processed on LateUpdate.
		if(message != null && !string.IsNullOrEmpty(message.id))
		{
			int index = m_collectedMessages.IndexOf(message);
			if(index < 0)
				m_collectedMessages.Add(message);
			else
				m_collectedMessages[index] = message;
		}
	}

	private void OnElementClicked(ClanChatScreenElement element, string userID)
	{
		if(element != null && !string.IsNullOrEmpty(userID))
		{
			// Opens the profile of the clicked user along with the current clan's gsid.
			PopupManager.Instance.Show("PlayerProfilePopup", null, new string[]{userID, m_clanProperties.gsid});
		}
	}

	private void OnElementRefreshedLayout(ClanChatScreenElement element)
	{
		// Relayout only happens in IDLE; a resize during the animations does not reposition the
		// table.
		if(element != null && m_state == State.IDLE)
		{
			m_elementTable.Reposition();

			//Needs to adjust the scrollview or all the new content will be blocked.
			SpringPanel.Begin(m_scrollView.gameObject, new Vector3(0f, NGUIMath.CalculateRelativeWidgetBounds(m_scrollView.transform).size.y - SCROLL_VIEW_OFFSET, 0f), SCROLL_SPIRNG_PANEL_STRENGTH);
		}
	}

	private void OnClanProfilePopupClosed(bool canceled, string[] param)
	{
		// A confirmed profile popup re-runs the clan query, which refreshes the header and may
		// change the clan shown.
		if(!canceled)
			SetState(State.RETRIEVING);
	}

	private void OnClanSearchPopupClosed(bool canceled, string[] param)
	{
	}

	private void OnClanGiftRequestPopupClosed(bool canceled, string[] param)
	{
		// param[0] is the choice passed to GenerateRequest. If GenerateRequest returns null,
		// nothing is sent and the state stays IDLE.
		if(!canceled && param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
		{
			ClanGiftRequest request = ClanGiftManager.Instance.GenerateRequest(param[0]);
			if(request != null)
			{
				SetState(State.SENDING_GIFT_REQUEST);
				if(GameSparksClanGiftManager.Instance != null)
					GameSparksClanGiftManager.Instance.SendGiftRequest(OnSendGiftRequestCallback, request);
			}
		}
	}

	private void OnSendGiftRequestCallback(bool success, ClanGiftRequest request)
	{
		// A failure or a null request is reported to analytics and shows the gift error overlay
		// for 3 seconds.
		if(!success || request == null)
		{
			AnalyticsManager.Instance.Report("clan-gift-request-error");
			SetState(State.GIFT_REQUEST_ERROR);
		}
		else
		{
			if(request.requestedGift != null)
				AnalyticsManager.Instance.Report("clan-gift-requested", new Dictionary<string, string>{{"type", request.requestedGift.type.ToString().ToLower()}, {"param", request.requestedGift.param}, {"amount", request.requestedGift.amount.ToString()}});
			
			// Stores the request's id and end date in the profile, refreshes the button so the
			// countdown appears at once, then saves the profile.
			Profile.Instance.clanGifting.SetRequest(request.id, request.endDate);
			UpdateRequestGiftButton();
			Profile.Instance.Save();
			SetState(State.IDLE);
		}
	}
	
	private void AdjustScrollPanel()
	{
	}

	/// <summary>
	/// Enables the button when no request is stored or the stored end date has passed against
	/// online time. Otherwise it disables the button and shows the time left.
	/// </summary>
	private void UpdateRequestGiftButton()
	{
		ProfileClanGifting.RequestEntry request = Profile.Instance.clanGifting.GetRequest();
		DateTime now = OnlineTimeManager.Instance.GetTime();

		if(request == null || request.endDate < now)
		{
			m_requestGiftButton.isEnabled = true;
			m_requestGiftTimerContainer.SetActive(false);
		}
		else
		{
			m_requestGiftButton.isEnabled = false;
			TimeSpan remainingTime = request.endDate - now;
			// For example, 1 h 5 min 9 s remaining shows 01:05:09; TimeSpan.Hours leaves out whole
			// days.
			m_requestGiftTimerLabel.text = string.Format("{0:00}:{1:00}:{2:00}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
			m_requestGiftTimerContainer.SetActive(true);
		}
	}

	private void OnClanGiftReceivedPopupClosed(bool canceled, string[] param)
	{
	}

	/// <summary>
	/// Changing state always resets the timer and then runs the entry actions of the new state.
	/// </summary>
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0f;

		switch(m_state)
		{
		case State.TITLE_APPEARING:
			{
				// Hides the content and puts both panels at their start positions, ready for
				// ELEMENTS_ENTERING to slide them in.
				m_titleLabel.alpha = 0f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
				m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				m_contentContainer.SetActive(false);
			}
			break;

		case State.ELEMENTS_ENTERING:
			{
				m_titleLabel.alpha = 1f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
				m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", Fabric.EventAction.PostEvent);
			}
			break;

		case State.RETRIEVING:
			{
				// Shows the connecting overlay, snaps the panels to rest and hides the content
				// until the clan query answers.
				MenuConnectingOverlay.Instance.Show(null);
				MenuErrorOverlay.Instance.Hide();
				m_titleLabel.alpha = 1f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
				m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_END_POS;
				m_contentContainer.SetActive(false);
				if(GameSparksClanManager.Instance != null)
					GameSparksClanManager.Instance.QueryPlayerClan(OnQueryPlayerClanCallback);
			}
			break;

		case State.IDLE:
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				// Turns top-bar input back on and shows the content, then signals that the
				// screen's entry transition has finished.
				TopBar.Instance.allowInput = true;
				m_titleLabel.alpha = 1f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS;
				m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_END_POS;
				m_contentContainer.SetActive(true);

				EventManager.RaiseOnMenuScreenTransitionEnded(this);
			}
			break;

		case State.SENDING_GIFT_REQUEST:
			{
				MenuConnectingOverlay.Instance.Show(StringManager.Instance.GetString("CLAN_CHAT_GIFT_REQUEST_SENDING_OVERLAY_TITLE"));
				MenuErrorOverlay.Instance.Hide();
			}
			break;

		case State.TITLE_DISAPPEARING:
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				// Signals the start of the exit transition and turns off top-bar input for the
				// rest of the exit.
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
				TopBar.Instance.allowInput = false;
			}
			break;

		case State.ELEMENTS_EXITING:
			{
				// Leaves the chat as the panels start to slide out, so no new messages arrive
				// during the exit.
				if(GameSparksClanManager.Instance != null && m_registeredToChat)
				{
					GameSparksClanManager.Instance.ExitChat();
					m_registeredToChat = false;
				}
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				m_titleLabel.alpha = 0f;
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", Fabric.EventAction.PostEvent);
			}
			break;

		case State.ERROR:
			{
				MenuConnectingOverlay.Instance.Hide();
				m_contentContainer.SetActive(false);
				MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_CAPTION"), StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_TEXT"));
			}
			break;

		case State.GIFT_REQUEST_ERROR:
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("CLAN_CHAT_GIFT_REQUEST_ERROR_OVERLAY_TITLE"), StringManager.Instance.GetString("CLAN_CHAT_GIFT_REQUEST_ERROR_OVERLAY_TEXT"));
			}
			break;

		case State.DONE:
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				m_titleLabel.alpha = 0f;
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
				m_rightElementsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				// With no selected screen, goes back, and opens BaseScreen when Back returns
				// false. Otherwise it switches to the selected screen with its parameter.
				if(string.IsNullOrEmpty(m_selectedScreenID))
				{
					if(!MenuManager.Instance.Back())
						MenuManager.Instance.SetScreen("BaseScreen", true);
				}
				else
				{
					MenuManager.Instance.SetScreen(m_selectedScreenID, m_selectedScreenParam, false);
				}
			}
			break;
		}
	}

	#endregion
}

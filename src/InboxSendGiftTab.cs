/*
 * Lists the player's eligible friends so the player can send them gifts, and drives the request
 * flow through a small state machine. Show clears the old rows and enters UPDATING_FACEBOOK_DATA,
 * which asks FriendManager for friends; OnFriendsUpdated builds the rows and moves the tab to
 * IDLE. The send button opens a gift-type popup. When it closes, OnGiftTypePopupClosed builds one
 * gift per checked row, sends them and waits in SENDING_WAIT. OnSendCallback then records each
 * recipient and removes that row, or enters ERROR_SENDING, which returns to IDLE after three
 * seconds. busy reports true in every state except IDLE.
 */
using UnityEngine;
using System.Collections.Generic;
using GameSparks;

public class InboxSendGiftTab : InboxTabBase
{
	private enum State
	{
		UPDATING_FACEBOOK_DATA,
		IDLE,
		SENDING_WAIT,
		ERROR_SENDING
	}
	
	private State			m_state;
	private float 			m_timer;
	
	private UIScrollView	m_sendGiftsScrollView; // Set in UI editor
	private UIGrid			m_sendGiftsGrid; // Set in UI editor
	private List<InboxSendGiftPopupItem> m_sendGiftsItems;
	
	private UIToggle		m_selectAllToggle; // Set in UI editor
	private UIButton		m_sendAllButton; // Set in UI editor
	private UILabel			m_comeBackLaterLabel; // Set in UI editor
	private UIScrollView	m_scrollView; // Set in UI editor
	
	/// <summary>
	/// The same delegate instance is kept so that OnFriendToggleChanged can detach it and attach it
	/// again.
	/// </summary>
	private EventDelegate	m_onSelectAllDelegate;
	
	#region InboxTabBase overrides
	public override void Init ()
	{
		Utils.BindComponent(ref m_sendGiftsScrollView, "ItemsPanel", transform);
		Utils.BindComponent(ref m_sendGiftsGrid, "ItemsGrid", transform);
		Utils.BindComponent(ref m_selectAllToggle, "SelectAllToggle", transform);
		Utils.BindComponent(ref m_comeBackLaterLabel, "ComeBackLabel", transform);
		Utils.BindComponent(ref m_scrollView, "ItemsPanel", transform);
		Utils.BindComponent(ref m_sendAllButton, "SendToAllButton", transform);
		
		m_onSelectAllDelegate = new EventDelegate(OnSelectAllToggleChanged);
		m_selectAllToggle.onChange.Add(m_onSelectAllDelegate);
	}
	
	public override void Show(string param = null)
	{
		ResetView();
		
		gameObject.SetActive(true);
		
		SetState(State.UPDATING_FACEBOOK_DATA);
	}
	
	public override void Hide()
	{
		// Reset the reminder
		m_scrollView.ResetPosition();
		
		gameObject.SetActive(false);
	}

	public void Update()
	{
		m_timer += Time.unscaledDeltaTime;
		
		switch(m_state)
		{
		case State.UPDATING_FACEBOOK_DATA:
			break;
		case State.IDLE:
			break;
		case State.SENDING_WAIT:
			break;
		case State.ERROR_SENDING:
			// The timer adds unscaled time from the last SetState, so the error overlay stays for
			// three real seconds even while game time is paused.
			if (m_timer >= 3f)
			{
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
				
				SetState(State.IDLE);
			}
			break;
		}
	}
	
	public override void Refresh()
	{
	}
	
	public override void OnButtonPressed(string name)
	{
		switch(name)
		{
		case "SendToAllButton":
			SendGiftsToSelectedFriends();
			break;
		}
	}
	
	public override bool busy
	{
		get { return m_state != State.IDLE; }
	}
	#endregion
	
	#region Private
	private void OnFriendToggleChanged(bool check, FacebookFriend friend)
	{
		// The select-all handler is detached while its value is recomputed. Without this,
		// unchecking one friend would turn select-all off, and its handler would then uncheck
		// every other friend.
		m_selectAllToggle.onChange.Remove(m_onSelectAllDelegate);

		// The value starts true and drops to false at the first unchecked row, so it ends up true
		// only when every row is checked, or when there are no rows.
		m_selectAllToggle.value = true;
		foreach (InboxSendGiftPopupItem item in m_sendGiftsItems)
		{
			if (!item.isChecked)
			{
				m_selectAllToggle.value = false;
				break;
			}
		}

		m_selectAllToggle.onChange.Add(m_onSelectAllDelegate);
	}
	
	private void OnSelectAllToggleChanged()
	{
		if (m_sendGiftsItems != null)
		{
			bool selectAll = m_selectAllToggle.value;
			for (int i = 0; i < m_sendGiftsItems.Count; ++i)
			{
				m_sendGiftsItems[i].ChangeToggle(selectAll);
			}
		}
	}
	
	private void SendGiftsToSelectedFriends()
	{
		// The player's choice comes back through OnGiftTypePopupClosed, where the popup's first
		// result string names the gift type.
		PopupManager.Instance.Show("SendGiftTypePopup", OnGiftTypePopupClosed, (string[])null);
	}
	
	private void OnFriendsUpdated(Dictionary<string, FacebookFriend> friends)
	{
		// When the player is not logged in or the friend data isn't ready, the tab shows the
		// come-back message, hides select-all, disables sending and goes idle without building any
		// rows.
		if (!Facebook.Unity.FB.IsLoggedIn || FriendManager.Instance == null || !FriendManager.Instance.isReady)
		{
			m_comeBackLaterLabel.gameObject.SetActive(true);
			m_selectAllToggle.gameObject.SetActive(false);
			m_sendAllButton.isEnabled = false;
			
			SetState(State.IDLE);
			
			return;
		}

		if (friends != null)
		{
			foreach (KeyValuePair<string, FacebookFriend> kvp in friends)
			{
				// Only friends that pass the gifting eligibility check get a row.
				if (Profile.Instance.gifting.IsEligible(kvp.Value.id))
				{
					m_sendGiftsItems.Add(InboxSendGiftPopupItem.Create(m_sendGiftsGrid.transform, kvp.Value, OnFriendToggleChanged));
					m_sendGiftsItems[m_sendGiftsItems.Count - 1].Refresh();
				}
			}
		}
		
		m_sendGiftsGrid.Reposition();
		m_sendGiftsGrid.repositionNow = true;
		
		m_comeBackLaterLabel.gameObject.SetActive(m_sendGiftsItems == null || !(m_sendGiftsItems.Count > 0));
		// Select-all is shown only when there are two or more rows, because a single row has
		// nothing to select in bulk.
		m_selectAllToggle.gameObject.SetActive(m_sendGiftsItems != null && m_sendGiftsItems.Count > 1);
		m_sendAllButton.isEnabled = m_sendGiftsItems != null && m_sendGiftsItems.Count > 0;
		
		SetState(State.IDLE);
	}
	
	private void OnGiftTypePopupClosed(bool canceled, string[] param)
	{
		if (!canceled && param != null && param.Length > 0)
		{
			// Any result other than the two known gift types is ignored: nothing is sent and the
			// state stays as it is.
			if (param[0] == SendGiftTypePopup.GiftType.STAMINA.ToString() ||
			    param[0] == SendGiftTypePopup.GiftType.GACHA_TOKENS.ToString())
			{
				FacebookGift.Type giftType = GetGiftTypeFromString(param[0]);
				
				// The amount starts at 1 and is then replaced by the configured value for the
				// chosen type.
				int amount = 1;
				switch (giftType)
				{
				case FacebookGift.Type.STAMINA:
					amount = Config.Instance.GetValue("FacebookFriendGiftValueStamina", 1);
					break;
				case FacebookGift.Type.GACHA_TOKEN:
					amount = Config.Instance.GetValue("FacebookFriendGiftValueGachaToken", 1);
					break;
				}
				
				List<FacebookGift> sendGifts = new List<FacebookGift>();
				foreach (InboxSendGiftPopupItem item in m_sendGiftsItems)
				{
					if (item.isChecked)
					{
						FacebookGift newGift = new FacebookGift {type = giftType, amount = amount, param = string.Empty, sender = FacebookManager.instance.self, target = item.friend};
						sendGifts.Add(newGift);
					}
				}
				
				// Reset items
				for (int i = 0; i < m_sendGiftsItems.Count; ++i)
				{
					// Unchecking each row fires its callback, so select-all is recomputed and ends
					// up false.
					m_sendGiftsItems[i].ChangeToggle(false);
				}
				
				// Send to selected friends
				if (sendGifts.Count > 0)
				{
					// If no row was checked, nothing is sent and the tab stays in its current
					// state.
					GameSparksFacebookGiftManager.Instance.Send(OnSendCallback, sendGifts.ToArray());
					SetState(State.SENDING_WAIT);
				}
			}
		}
	}
	
	private void OnSendCallback(bool success, FacebookGift[] sentGifts)
	{
		if (success)
		{
			foreach (FacebookGift sentGift in sentGifts)
			{
				// The give date is stored per recipient id, using the online time source.
				Profile.Instance.gifting.SetGivenGiftDate(sentGift.target.id, OnlineTimeManager.Instance.GetTime());
				
				// Remove gift from item list
				for (int i = 0; i < m_sendGiftsItems.Count; ++i)
				{
					// A row is matched to a sent gift by comparing the friend id with the gift's
					// target id.
					if (m_sendGiftsItems[i].friend.id == sentGift.target.id)
					{
						DestroyImmediate(m_sendGiftsItems[i].gameObject);
						m_sendGiftsItems[i] = null; 
						m_sendGiftsItems.RemoveAt(i);
					}
				}
			}
			
			m_sendGiftsGrid.Reposition();
			Profile.Instance.Save();
			
			SetState(State.IDLE);
		}
		else
		{
			SetState(State.ERROR_SENDING);
		}
	}
	
	private FacebookGift.Type GetGiftTypeFromString(string typeString)
	{
		// The comparison ignores case. Any string that matches neither type falls back to STAMINA.
		FacebookGift.Type returnType = FacebookGift.Type.STAMINA;
		if (typeString.ToLower() == SendGiftTypePopup.GiftType.GACHA_TOKENS.ToString().ToLower())
		{
			returnType = FacebookGift.Type.GACHA_TOKEN;
		}
		else if (typeString.ToLower() == SendGiftTypePopup.GiftType.STAMINA.ToString().ToLower())
		{
			returnType = FacebookGift.Type.STAMINA;
		}
		
		return returnType;
	}
	
	private void ResetView()
	{
		// Clean up or create ItemsList
		if (m_sendGiftsItems != null && m_sendGiftsItems.Count > 0)
		{
			for (int i = 0; i < m_sendGiftsItems.Count; ++i)
			{
				// Destroy removes the objects at the end of the frame, and the list is replaced
				// with an empty one right after.
				Destroy(m_sendGiftsItems[i].gameObject);
				m_sendGiftsItems[i] = null;
			}
		}
		m_sendGiftsItems = new List<InboxSendGiftPopupItem>();
		
		m_sendGiftsGrid.Reposition();
		m_sendGiftsGrid.repositionNow = true;
	}
	
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0f;
		
		switch(m_state)
		{
		case State.UPDATING_FACEBOOK_DATA:
			// The come-back label is hidden while loading, so a message left from an earlier
			// showing does not stay visible.
			m_comeBackLaterLabel.gameObject.SetActive(false);
			MenuConnectingOverlay.Instance.Show();
			MenuErrorOverlay.Instance.Hide();
			
			// OnFriendsUpdated is the callback that ends this state by moving the tab to IDLE.
			FriendManager.Instance.UpdateFriends(OnFriendsUpdated);
			
			break;
		case State.IDLE:
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Hide();
			break;
		case State.SENDING_WAIT:
			MenuConnectingOverlay.Instance.Show();
			MenuErrorOverlay.Instance.Hide();
			break;
		case State.ERROR_SENDING:
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_INBOX_CONNECT_ERROR"), string.Empty);
			break;
		}
	}
	#endregion
}

using UnityEngine;
using System.Collections.Generic;
using GameSparks;

/// <summary>
/// Inbox tab that lists received gifts and claims them one at a time or all together, sending a
/// gift back to each sender that is still eligible.
/// </summary>
public class InboxReceiveGiftTab : InboxTabBase
{
	private enum State
	{
		GETTING_RECEIVED_GIFTS_LIST,
		IDLE,
		RECEIVING_WAIT,
		ERROR_CLAIMING_GIFT
	}
	
	private State			m_state;
	private float 			m_timer;
	
	private UIScrollView	m_receiveGiftsScrollView; // Set in UI editor
	private UIGrid			m_receiveGiftsGrid; // Set in UI editor
	private List<InboxReceiveGiftPopupItem> m_receiveGiftsItems;
	
	private UIButton		m_acceptAllButton; // Set in UI editor
	private UILabel			m_comeBackLaterLabel; // Set in UI editor
	private UIScrollView	m_scrollView; // Set in UI editor
	
	#region InboxTabBase overrides
	public override void Init ()
	{
		Utils.BindComponent(ref m_receiveGiftsScrollView, "ItemsPanel", transform);
		Utils.BindComponent(ref m_receiveGiftsGrid, "ItemsGrid", transform);
		Utils.BindComponent(ref m_comeBackLaterLabel, "ComeBackLabel", transform);
		Utils.BindComponent(ref m_scrollView, "ItemsPanel", transform);
		Utils.BindComponent(ref m_acceptAllButton, "AcceptAllButton", transform);
	}
	
	public override void Show(string param = null)
	{
		gameObject.SetActive(true);
		
		// Clean up or create ItemsList
		if (m_receiveGiftsItems != null && m_receiveGiftsItems.Count > 0)
		{
			// Rows from the previous Show are destroyed so a reopened tab never shows the same
			// gift twice; the list is then rebuilt from the server reply.
			for (int i = 0; i < m_receiveGiftsItems.Count; ++i)
			{
				Destroy(m_receiveGiftsItems[i].gameObject);
				m_receiveGiftsItems[i] = null;
			}
		}
		m_receiveGiftsItems = new List<InboxReceiveGiftPopupItem>();
		
		SetState(State.GETTING_RECEIVED_GIFTS_LIST);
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
		case State.IDLE:
			break;
		case State.RECEIVING_WAIT:
			break;
		case State.GETTING_RECEIVED_GIFTS_LIST:
			break;
		case State.ERROR_CLAIMING_GIFT:
			// The error overlay stays up for 3 seconds of unscaled time, so it still clears while
			// the game is paused, then the tab returns to IDLE.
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
		case "AcceptAllButton":
			if (m_receiveGiftsItems != null && m_receiveGiftsItems.Count > 0)
			{
				AcceptGifts(m_receiveGiftsItems);
			}
			break;
		}
	}

	public override bool busy
	{
		// Any state other than IDLE counts as busy, including the 3 second error display.
		get { return m_state != State.IDLE; }
	}
	#endregion
	
	#region Private
	private void AcceptSingleGift(InboxReceiveGiftPopupItem giftPopupItem)
	{
		AcceptGifts(new List<InboxReceiveGiftPopupItem>(new InboxReceiveGiftPopupItem[]{giftPopupItem}));
	}
	
	private void AcceptGifts(List<InboxReceiveGiftPopupItem> giftsToAccept)
	{
		if (giftsToAccept == null || giftsToAccept.Count == 0)
		{
			return;
		}
		
		// Indexed by position in giftsToAccept, so a null item or gift leaves a null entry in the
		// array rather than shifting later ids.
		string[] sentGiftIds = new string[giftsToAccept.Count];
		List<FacebookGift> sendGifts = new List<FacebookGift>(); // We only want to send back gifts if the gift sender isn't in the special gift list
		for (int i = 0; i < giftsToAccept.Count; ++i)
		{
			if (giftsToAccept[i] == null || giftsToAccept[i].gift == null)
			{
				continue;
			}

			sentGiftIds[i] = giftsToAccept[i].gift.id;
			
			// gift back if not special
			if (giftsToAccept[i].gift.sender != null && Profile.Instance.gifting.IsEligible(giftsToAccept[i].gift.sender.id) && FacebookManager.instance.self != null) // null check is in case you're not logged in through FB, you can still be a valid user so don't break the integation flow
			{
				// The return gift mirrors the received one: same amount and type, with sender and
				// target swapped.
				sendGifts.Add(new FacebookGift{amount = giftsToAccept[i].gift.amount, type = giftsToAccept[i].gift.type, target = giftsToAccept[i].gift.sender, sender = FacebookManager.instance.self});
				
				// We only set the time when we actually send the gift and the timer isn't the time of
				// the last sent I can send you back a gift sort of thing, the time is per user i can send back a gift
				Profile.Instance.gifting.SetGivenGiftDate(giftsToAccept[i].gift.sender.id, OnlineTimeManager.Instance.GetTime());
			}
		}

		// If the gift manager instance is null, no callback ever arrives and the tab stays in
		// RECEIVING_WAIT.
		SetState(State.RECEIVING_WAIT);
		
		if (GameSparksFacebookGiftManager.Instance != null)
		{
			GameSparksFacebookGiftManager.Instance.SetClaimedAndSend(OnGiftsClaimed, sentGiftIds, sendGifts.ToArray());
		}
	}
	
	private void SetState(State state)
	{
		m_state = state;
		// Every transition restarts the timer that Update uses for the error timeout.
		m_timer = 0f;
		
		switch(m_state)
		{
		case State.GETTING_RECEIVED_GIFTS_LIST:
			MenuConnectingOverlay.Instance.Show();
			MenuErrorOverlay.Instance.Hide();
			
			if (GameSparksFacebookGiftManager.Instance != null)
			{
				GameSparksFacebookGiftManager.Instance.GetRecieved(OnGotReceivedList);
			}
			break;
		case State.IDLE:
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Hide();
			break;
		case State.RECEIVING_WAIT:
			MenuConnectingOverlay.Instance.Show();
			MenuErrorOverlay.Instance.Hide();
			break;
		case State.ERROR_CLAIMING_GIFT:
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_INBOX_CONNECT_ERROR"), string.Empty);
			break;
		}
	}
	
	private void OnGotReceivedList(bool success, FacebookGift[] gifts)
	{
		if (success && gifts != null)
		{
			for (int i = 0; i < gifts.Length; ++i)
			{
				// Gifts without a sender get no row, so they can never be claimed from this tab.
				if (gifts[i] != null && gifts[i].sender != null)
				{
					InboxReceiveGiftPopupItem giftColumn = InboxReceiveGiftPopupItem.Create(m_receiveGiftsGrid.transform, gifts[i], AcceptSingleGift);
					m_receiveGiftsItems.Add(giftColumn);
					
					giftColumn.Refresh();
				}
			}
		}
		
		m_receiveGiftsGrid.Reposition();
		m_receiveGiftsGrid.repositionNow = true;
		
		// With no rows, the come-back-later label is shown and Accept All is disabled; this also
		// runs when the request failed.
		m_comeBackLaterLabel.gameObject.SetActive(m_receiveGiftsItems == null || !(m_receiveGiftsItems.Count > 0));
		m_acceptAllButton.isEnabled = m_receiveGiftsItems != null && m_receiveGiftsItems.Count > 0;
		
		SetState(State.IDLE);
	}
	
	private void OnGiftsClaimed(bool success, FacebookGift[] claimed, FacebookGift[] sent)
	{
		if (success && claimed != null && claimed.Length > 0)
		{
			// Consume the claimed gift
			for (int i = 0; i < m_receiveGiftsItems.Count; ++i)
			{
				foreach (FacebookGift gift in claimed)
				{
					if (m_receiveGiftsItems[i].gift.id == gift.id)
					{
						ConsumeGift(gift);
						
						DestroyImmediate(m_receiveGiftsItems[i].gameObject);
						
						m_receiveGiftsItems.RemoveAt(i);
						// Steps back after RemoveAt so the element that moved into slot i is not
						// skipped.
						--i;
						break;
					}
				}
			}
			
			// Saved once after all claimed gifts are credited, not once per gift.
			Profile.Instance.Save();
			
			m_receiveGiftsGrid.Reposition();
			
			SetState(State.IDLE);
		}
		else
		{
			SetState(State.ERROR_CLAIMING_GIFT);
		}
	}
	
	/// <summary>
	/// Consume the gift!
	/// </summary>
	/// <param name="gift">Gift.</param>
	private void ConsumeGift(FacebookGift gift)
	{
		// Gift types other than STAMINA and GACHA_TOKEN are removed from the list but credit
		// nothing.
		switch (gift.type)
		{
			case FacebookGift.Type.STAMINA:
				Profile.Instance.stamina.currentStamina += gift.amount;
			break;
			
			case FacebookGift.Type.GACHA_TOKEN:
				Profile.Instance.player.gachaTokens += gift.amount;
			break;
		}
	}
	#endregion
}

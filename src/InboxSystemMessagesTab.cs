using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Inbox tab listing the server system messages that are live now and translated into the current
/// language.
/// </summary>
public class InboxSystemMessagesTab : InboxTabBase
{

	//---------------------------------(    )---------------------------------//
	// PRIVATE
	//---------------------------------(    )---------------------------------//
	private UITable m_table;
	private List<InboxSystemMessageElement> m_messages;
	private UILabel m_noMessagesLabel;
	private UIScrollView m_scrollView;



	//---------------------------------(    )---------------------------------//
	// PUBLIC
	//---------------------------------(    )---------------------------------//
	//---------------------------------(    )---------------------------------//
	public override void Init()
	{
		// Bind
		Utils.BindComponent<UITable>(ref m_table, "ItemsTable", transform);
		Utils.BindComponent<UIScrollView>(ref m_scrollView, "ItemsPanel", transform);
		Utils.BindComponent<UILabel>(ref m_noMessagesLabel, "NoMessagesLabel", transform);
		m_messages = new List<InboxSystemMessageElement>();
	}

	//---------------------------------(    )---------------------------------//
	// Shows this screen.
	// [param] any string that needs to be passed into the menu (can be null)
	//---------------------------------(    )---------------------------------//
	public override void Show(string param = null)
	{
		gameObject.SetActive(true);

		// Set as read
		bool needsSave = false;
		foreach(InboxSystemMessageElement element in m_messages)
		{
			// Only messages shown by the last Refresh are marked; a message added later stays
			// NEW until the tab is shown again.
			if (Profile.Instance.systemMessages.GetMessageStatus(element.message.id) == ProfileSystemMessages.Status.NEW)
			{
				needsSave = true;

				// Mark as seen
				Profile.Instance.systemMessages.SetMessageStatus(element.message.id, ProfileSystemMessages.Status.SEEN);
			}
		}

		// Save?
		if (needsSave)
		{
			// The profile is saved once, and only if at least one status changed, so reopening an
			// already read inbox writes nothing.
			Profile.Instance.Save();
		}
	}

	//---------------------------------(    )---------------------------------//
	// Hides this screen.
	//---------------------------------(    )---------------------------------//
	public override void Hide()
	{
		// The scroll is reset before deactivating, so the next Show starts from the top of the
		// list.
		m_scrollView.ResetPosition();
		gameObject.SetActive(false);
	}

	//---------------------------------(    )---------------------------------//
	// Recalculate grids, reload content, etc.
	//---------------------------------(    )---------------------------------//
	public override void Refresh()
	{
		// if online time is not ready, there's nothing to be done
		if(!OnlineTimeManager.Instance.ready)
			return;
		
		// Clear existing elements
		foreach(InboxSystemMessageElement element in m_messages)
		{
			// The rows are destroyed and rebuilt on every refresh, so nothing from a previous
			// language or message set is left behind.
			GameObject.Destroy(element.gameObject);
		}
		m_messages.Clear();

		// Create new ones out of the server messages
		SystemMessageProperties properties;
		// Both bounds are strict, so a message is not shown at the exact instant of its start or
		// end date.
		for(int i = 0; i < SystemMessageManager.Instance.messages.Count; ++i) {
			properties = SystemMessageManager.Instance.messages[i];

			// Check expiration time
			if(OnlineTimeManager.Instance.GetTime() > properties.startDate && OnlineTimeManager.Instance.GetTime() < properties.endDate) {

				// Check current language, only add if the message is translated to this language
				if(properties.content.ContainsKey(StringManager.Instance.currentLanguageID)) {
					// Add to list
					InboxSystemMessageElement newMessage = InboxSystemMessageElement.Create(m_table, properties, OnMessageClicked);
					// Untranslated messages are skipped here, which lets the click handler index
					// content by the current language without a missing-key check.
					m_messages.Add(newMessage);
				}
			}
		}

		// Refresh grid
		m_table.repositionNow = true;

		// Show no messages
		m_noMessagesLabel.gameObject.SetActive(m_messages.Count <= 0);
	}

	//---------------------------------(        )---------------------------------//
	// Callback triggered when the user clicks on a specific message box.
	//---------------------------------(        )---------------------------------//
	private void OnMessageClicked(SystemMessageProperties _message) {
		// This relies on the language not having changed since Refresh; otherwise the content
		// lookup may miss its key.
		if(_message != null) {
			Application.OpenURL(_message.content[StringManager.Instance.currentLanguageID].buttonURL);
		}
	}

	//---------------------------------(    )---------------------------------//
	// Some tab wants to send a click event.
	// [name] - The name of the button
	//---------------------------------(    )---------------------------------//
	public override void OnButtonPressed(string name)
	{
	
	}



    //---------------------------------(    )---------------------------------//
    // GETTERS/SETTERS
    //---------------------------------(    )---------------------------------//
	public override bool busy { get { return false; } }
} 

/*
 * Gifts tab that holds a send-gifts and a receive-gifts sub-tab and shows one of them at a time.
 * Init binds both by child name and initialises them. Show reopens the last chosen sub-tab, which
 * is receive after Init. Button names it does not recognise, and the busy query, are passed to the
 * current sub-tab.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class InboxGiftsTab : InboxTabBase
{
	private enum Tab
	{
		SEND_GIFTS,
		RECEIVE_GIFTS,
		NUM,
	}

	private InboxTabBase[] m_tabs;

	private Tab m_currentTab = Tab.RECEIVE_GIFTS;

	public override void Init()
	{
		// Slot order must match the Tab enum (0 send, 1 receive), because SetTab and busy index
		// this array by (int)Tab.
		m_tabs = new InboxTabBase[2];
		Utils.BindComponent<InboxTabBase>(ref m_tabs[0], "SendGiftsTab", transform);
		Utils.BindComponent<InboxTabBase>(ref m_tabs[1], "ReceiveGiftsTab", transform);

		foreach (MenuTab tab in m_tabs)
		{
			tab.Init();
		}

		m_currentTab = Tab.RECEIVE_GIFTS;
	}

	public override void Show(string param = null)
	{
		gameObject.SetActive(true);

		SetTab(m_currentTab);
	}

	public override void Hide()
	{
		foreach (MenuTab tab in m_tabs)
		{
			tab.Hide();
		}

		gameObject.SetActive(false);
	}

	public override void Refresh()
	{
		for (int i = 0; i < m_tabs.Length; i++)
		{
			m_tabs[i].Refresh();
		}
	}

	public override void OnButtonPressed(string name)
	{
		switch (name)
		{
		case "SendGiftTabButton":
			SetTab(Tab.SEND_GIFTS);
			break;
		case "ReceiveGiftTabButton":
			SetTab(Tab.RECEIVE_GIFTS);
			break;
		case "InviteButton":
			// The invite button does nothing unless the player is logged into Facebook.
			if (FB.IsLoggedIn)
			{
				FriendManager.Instance.InviteFriends();
			}
			break;
		default:
			m_tabs[(int)m_currentTab].OnButtonPressed(name);
			break;
		}
	}

	public override bool busy
	{
		get { return m_tabs[(int)m_currentTab].busy; }
	}

	private void SetTab(Tab tab)
	{
		m_currentTab = tab;

		// NUM equals the sub-tab count (2). The chosen sub-tab is shown and every other one is
		// hidden.
		for (int i = 0; i < (int)Tab.NUM; ++i)
		{
			if (i == (int)tab)
			{
				m_tabs[i].Show();
			}
			else
			{
				m_tabs[i].Hide();
			}
		}
	}
}

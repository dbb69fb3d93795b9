using UnityEngine;
using Facebook.Unity;

/// <summary>
/// Inbox with three tabs; the gifts tab needs a Facebook login.
/// </summary>
public class InboxPopup : PopupBase
{
	private enum Tab
	{
		SYSTEM_MESSAGES = 0,
		NEWS = 1,
		GIFTS = 2,

		/// <summary>
		/// NUM is the tab count and must stay last.
		/// </summary>
		NUM
	};
	
	// Members
	private InboxTabBase[] m_tabs;
	private Tab m_currentTab;

	// Use this for initialization
	protected override void OnInit() {
		m_tabs = new InboxTabBase[3];
		Utils.BindComponent<InboxTabBase>(ref m_tabs[(int)Tab.SYSTEM_MESSAGES], "SystemMessagesTab", transform);
		Utils.BindComponent<InboxTabBase>(ref m_tabs[(int)Tab.NEWS], "NewsTab", transform);
		Utils.BindComponent<InboxTabBase>(ref m_tabs[(int)Tab.GIFTS], "GiftsTab", transform);

		// Let all tabs initialize
		foreach(MenuTab tab in m_tabs) {
			tab.Init();
		}
	}
	
	// Called when the popup is shown
	protected override void OnShow(string[] param) {
		// "reset" returns the inbox to the messages tab; otherwise the current tab stays, and news
		// is shown again after coming back from the Facebook popup.
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]) && param[0].ToLower() == "reset") {
			// Force tab refresh
			m_tabs[(int)Tab.SYSTEM_MESSAGES].Refresh();

			// Reset tabs
			SetTab(Tab.SYSTEM_MESSAGES);
		} else if(m_currentTab == Tab.NEWS) {
			// If switching back from connect facebook popup, show news
			m_tabs[(int)Tab.NEWS].Show();
		}

		// Analytics
		AnalyticsManager.Instance.Report("inbox-popup-shown");
	}
	
	// Called when the popup gets hidden
	protected override void OnHide() {
	}
	
	// Called every frame
	protected override void OnUpdate() {
		// Check input
		if(Input.GetKeyDown(KeyCode.Escape) && !m_tabs[(int)m_currentTab].busy) {
			// Hide overlays and tabs
			MenuConnectingOverlay.Instance.Hide();
			MenuErrorOverlay.Instance.Hide();
			foreach(MenuTab tab in m_tabs) {
				tab.Hide();
			}
			
			// Let the caller know we're done here
			if(m_callback != null) {
				m_callback(true);
			}
			
			// Close the popup
			m_popupManager.Back();
			return;
		}
	}

	// Called when a button in the popup is clicked
	protected override void OnButtonClicked(string name) {
		switch(name) {
			// Close button
			case "CloseButton": {
				// Let the caller know we're done here
				if(m_callback != null) {
					m_callback(true);
				}
				
				// Ensure all tabs are properly hidden
				foreach(MenuTab tab in m_tabs) {
					tab.Hide();
				}
				
				// Close the popup
				m_popupManager.Back();
			} break;
			
			//Nav: Messages
			case "TabNavSystemMessagesButton": {
				SetTab(Tab.SYSTEM_MESSAGES);
			} break;
			
			//Nav: News
			case "TabNavNewsButton": {
				SetTab(Tab.NEWS);
			} break;
				
			//Nav: Gifts
			case "TabNavGiftsButton": {
				if(IsConnectedToFacebook()) {
					SetTab(Tab.GIFTS);
				} else {
					// If current tab is news, hide it first before displaying fb connect popup
					if(m_currentTab == Tab.NEWS) {
						m_tabs[(int)Tab.NEWS].Hide();
					}
					// The news tab is hidden first so it does not show through the Facebook popup.
					PopupManager.Instance.Show("FacebookConnectPopup", OnFacebookConnectPopupClosed, "reset");
				}
			} break;

			// Any other button
			default: {
				m_tabs[(int)m_currentTab].OnButtonPressed(name);
			} break;
		}
	}
	
	/// <summary>
	/// Display a different menu tab.
	/// </summary>
	/// <param name="tab">The tab to be displayed.</param>
	private void SetTab(Tab tab) {
		// Update tab index
		m_currentTab = tab;

		// Call Show() on the selected tab, Hide() on the others
		for(int i = 0; i < (int)Tab.NUM; ++i) {
			if(i == (int)tab) {
				// Display this tab
				m_tabs[i].Show();
			} else {
				// Hide all other tabs
				m_tabs[i].Hide();
			}
		}
	}
	
	// True when connected to facebook
	private bool IsConnectedToFacebook() {
		return FB.IsLoggedIn;
	}
	
	/// <summary>
	/// Facebook connect popup closed.
	/// </summary>
	private void OnFacebookConnectPopupClosed(bool canceled, string[] param) {
		if(IsConnectedToFacebook()) {
			// Open gifts tab
			SetTab(Tab.GIFTS);
		} else {
			// If the login failed, the previous tab is shown again, including news that was hidden
			// before the connect popup opened.
			SetTab(m_currentTab);
		}
	}
}

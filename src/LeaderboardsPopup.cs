using UnityEngine;

/// <summary>
/// Popup holding three leaderboard tabs; only the current tab is shown, and unhandled buttons are
/// forwarded to it.
/// </summary>
public class LeaderboardsPopup : PopupBase {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private enum Tab {
		CLANS,
		PLAYERS,
		FRIENDS,
		/// <summary>
		/// Count sentinel used to size the tab array and bound loops; keep it last.
		/// </summary>
		NUM
	}
	
	//------------------------------------------------------------------//
	// ATTRIBUTES														//
	//------------------------------------------------------------------//
	private LeaderboardsTabBase[] m_tabs;
	private Tab m_currentTab;
	
	//------------------------------------------------------------------//
	// PARENT OVERRIDES													//
	//------------------------------------------------------------------//
	protected override void OnInit() {	
		// Get references to the other tabs
		m_tabs = new LeaderboardsTabBase[(int)Tab.NUM];
		// Array slots are indexed by Tab value, so the enum order must match these bindings.
		Utils.BindComponent<LeaderboardsTabBase>(ref m_tabs[(int)Tab.CLANS], "ClansTab", this.transform);
		Utils.BindComponent<LeaderboardsTabBase>(ref m_tabs[(int)Tab.PLAYERS], "PlayersTab", this.transform);
		Utils.BindComponent<LeaderboardsTabBase>(ref m_tabs[(int)Tab.FRIENDS], "FriendsTab", this.transform);
		
		// Bind tab callbacks
		foreach (LeaderboardsTabBase i in m_tabs) {
			// Every tab reports failures through OnTabError, which closes the whole popup.
			i.Init(OnTabError);
		}
		
		// Update current tab
		m_currentTab = Tab.PLAYERS;
	}
	
	protected override void OnShow(string[] param) {
		// If a tab has been specified in the params, show it
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			// Matching is case-insensitive; an unrecognised name leaves the current tab unchanged.
			switch(param[0].ToLower()) {
				case "players": {				SetTab(Tab.PLAYERS);			} break;
				case "clans": {				SetTab(Tab.CLANS);			} break;
				case "friends": {				SetTab(Tab.FRIENDS);			} break;
			}
		}
		
		// Track analytics!
		AnalyticsManager.Instance.Report("leaderboards-popup-shown");
	}
	
	protected override void OnHide() {
	}
	
	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Back is ignored while the current tab is busy, so a pending request is not torn down
			// under it.
			if(!m_tabs[(int)m_currentTab].busy 
			&& TutorialManager.Instance.IsButtonAllowed("TopBarBackButton")) {
				// Cleanup all tabs
				foreach(LeaderboardsTabBase i in m_tabs) {
					i.Cleanup();
				}
				
				// Callback manager and get back
				if(m_callback != null) m_callback(true, null);
				m_popupManager.Back();
			}
		}
	}
	
	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton": {
				// Callback manager and get back
				if(m_callback != null) m_callback(true, null);
				
				// Cleanup all tabs
				foreach(LeaderboardsTabBase i in m_tabs) {
					i.Cleanup();
				}
				
				m_popupManager.Back();
			} break;
			
			//------------------------------------------------------------------//
			// TABS																//
			//------------------------------------------------------------------//
			case "TabNavClansButton": 		{	SetTab(Tab.CLANS);      	} break;
			case "TabNavPlayersButton": 	{	SetTab(Tab.PLAYERS);      	} break;
			case "TabNavFriendsButton": 	{	SetTab(Tab.FRIENDS);      	} break;
			
			// Names not handled here go to the visible tab only, so hidden tabs never react to
			// clicks.
			default: {
				// Let current tab handle it
				m_tabs[(int)m_currentTab].OnButtonPressed(name);
			} break;
		}
	}
	
	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Update current tab.
	/// </summary>
	private void SetTab(Tab _tab) {
		// Update tab
		m_currentTab = _tab;
		
		// Update visuals
		for(int i = 0; i < (int)Tab.NUM; i++) {
			// Exactly one tab is shown; every other one is hidden on each switch.
			if(i == (int)_tab) {
				m_tabs[i].Show();
			} else {
				m_tabs[i].Hide();
			}
		}
	}
	
	/// <summary>
	/// A tab returned an exception.
	/// </summary>
	/// <param name="_tab">The offender.</param>
	private void OnTabError(LeaderboardsTabBase _tab) {
		// Cleanup all tabs
		foreach(LeaderboardsTabBase i in m_tabs) {
			i.Cleanup();
		}
		
		// Callback manager and get back
		if(m_callback != null) m_callback(true, null);
		// Both overlays are hidden because a failing tab may have left either open when the popup
		// closes.
		MenuConnectingOverlay.Instance.Hide();
		MenuErrorOverlay.Instance.Hide();
		m_popupManager.Back();
	}
}

using UnityEngine;

using System.Collections.Generic;
using GameSparks;

/// <summary>
/// Solo raids results popup.
/// </summary>
public class SoloRaidsResultsPopup : PopupBase {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const int MAX_TOP_PLAYERS = 3;

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//	
	// TOP 3
	private UIGrid m_topPlayersGrid;
	private LeaderboardsPopupTopPlayerElement[] m_topPlayers;

	// SELF
	private GameObject m_selfContainer;
	private LeaderboardsPopupPlayerElement m_selfElement;

	//------------------------------------------------------------------------//
	// PUBLIC METHODS           											  //
	//------------------------------------------------------------------------//

	//------------------------------------------------------------------------//
	// INTERNAL METHODS															//
	//------------------------------------------------------------------------//
	//------------------------------------------------------------------//
	// GENERIC MONOBEHAVIOUR METHODS									//
	//------------------------------------------------------------------//
	/// <summary>
	/// Component is being created.
	/// </summary>
	protected override void OnInit() {
		// Top3
		Utils.BindComponent(ref m_topPlayersGrid, "TopPlayersGrid", this.transform);

		// Self
		Utils.BindGameObject(ref m_selfContainer, "SelfContainer", this.transform);
		m_selfElement = LeaderboardsPopupPlayerElement.Create(m_selfContainer.transform);

		// Create Top3; force 3 because we are using its reposition functionality
		m_topPlayers = new LeaderboardsPopupTopPlayerElement[MAX_TOP_PLAYERS];
		for(int i = 0; i < m_topPlayers.Length; i++) {
			m_topPlayers[i] = LeaderboardsPopupTopPlayerElement.Create(m_topPlayersGrid.transform);
		}

		// Reposition grid
		m_topPlayersGrid.repositionNow = true;
	}

	/// <summary>
	/// Popup specific implementation for the shown event.
	/// </summary>
	protected override void OnShow(string[] param) {
		// Grab result info
		SoloRaidResult results = LevelManager.Instance.soloRaids.previousCycleResults;

		// Sanity check
		if (results == null || results.leaderboardResults == null || results.leaderboardResults.entries == null || results.leaderboardResults.entries.Count < MAX_TOP_PLAYERS)
		{
			return;
		}

		// Refresh all things
		RefreshTopPlayers(results);
		RefreshSelf(results);

		// Mark this battle as now appeared to the player
		Profile.Instance.soloRaids.history.Add(results.cycleId.ToString());
		Profile.Instance.Save();

		//send analytics
		AnalyticsManager.Instance.Report("solo-raids-results-popup-shown", "raidCycleID", results.cycleId.ToString());
	}

	/// <summary>
	/// Popup specific implementation for the hidden event.
	/// </summary>
	protected override void OnHide() {}

	/// <summary>
	/// Called every frame while the popup is open.
	/// </summary>
	protected override void OnUpdate() {
		// Check back button
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Hide this popup
			m_popupManager.Back();

			// Notify observers
			if(m_callback != null) {
				m_callback(true, null);		// As if the user has pressed the close button
			}

			// Notify overservers
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}

	/// <summary>
	/// One of the menu's buttons has been pressed.
	/// </summary>
	/// <param name="_buttonName">The button's name.</param>
	protected override void OnButtonClicked(string _buttonName) {
		// Depending on the button's name...
		switch(_buttonName) {
			// Close
			case "ContinueButton": {
				// Hide this popup
				m_popupManager.Back();

				// Notify observers
				if(m_callback != null) {
					m_callback(false, null);
				}
			} break;
		}
	}

	/// <summary>
	/// The results have updated.
	/// </summary>
	private void RefreshTopPlayers(SoloRaidResult results) {
		// Sanity checks
		if (results != null && results.leaderboardResults != null && results.leaderboardResults.entries != null && results.leaderboardResults.entries.Count >= MAX_TOP_PLAYERS)
		{
			m_topPlayers[0].Show(results.leaderboardResults.entries[0], GetRewardsForPosition(results, 1), OnTopPlayerClicked);
			m_topPlayers[1].Show(results.leaderboardResults.entries[1], GetRewardsForPosition(results, 2), OnTopPlayerClicked);
			m_topPlayers[2].Show(results.leaderboardResults.entries[2], GetRewardsForPosition(results, 3), OnTopPlayerClicked);
		}
	}
	
	/// <summary>
	/// The results have updated.
	/// </summary>
	private void RefreshSelf(SoloRaidResult results) {
		// Update self - only if ordered
		if (results != null && results.leaderboardResults != null && results.leaderboardResults.self != null)
		{
			// The self row appears only when the results include the player's own entry, otherwise
			// it is hidden.
			m_selfElement.Show(results.leaderboardResults.self, LeaderboardsPopupPlayerElement.DisplayMode.SELF_PLAYER);
		}
		else 
		{
			m_selfElement.Hide();
		}
	}

	/// <summary>
	/// A top player has been clicked!
	/// </summary>
	private void OnTopPlayerClicked(string _gameSparksID) {
		PopupManager.Instance.Show("PlayerProfilePopup", _gameSparksID);
	}

	private List<Reward> GetRewardsForPosition(SoloRaidResult results, int position)
	{
		foreach (RewardTier tier in results.rewardTiers)
		{
			// A tier matches when from <= position and to >= position, so a tier from 1 to 3
			// matches each of positions 1 to 3; with no match the
			// rewards are null.
			if (tier.from <= position && tier.to >= position) return tier.rewards;
		}

		return null;
	}
}

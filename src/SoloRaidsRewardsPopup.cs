using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Popup that grants the previous raid cycle's reward tier, shows the matching trophy and the
/// player's leaderboard row, and records the cycle as claimed in the profile.
/// </summary>
public class SoloRaidsRewardsPopup : PopupBase {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const int 	MAX_REWARDS 			= 3;
	private const float REWARD_ELEMENT_SCALE 	= 2.1f;
	
	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// UI
	private UILabel 					m_trophyPlaceLabel = null;
	private UITexture 					m_trophyTexture = null;
	
	private GameObject					m_selfContainer = null;
	private LeaderboardsPopupPlayerElement	m_selfElement = null;

	private UIGrid						m_rewardsGrid = null;
	private MenuEventReward[]			m_rewards = null;
	
	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	protected override void OnInit() {
		// Cache UI references
		Utils.BindComponent(ref m_trophyPlaceLabel, "TrophyPlaceLabel", transform);
		Utils.BindComponent(ref m_trophyTexture, 	"TrophyTexture", 	transform);

		// Initialize other elements
		Utils.BindGameObject(ref m_selfContainer, "SelfContainer", transform);
		Utils.BindComponent(ref m_rewardsGrid, "RewardsGrid", transform);

		m_selfElement = LeaderboardsPopupPlayerElement.Create(m_selfContainer.transform);
		// Reward slots are spawned once here and reused on every show; a tier with more than
		// MAX_REWARDS rewards only displays the first three.
		m_rewards = new MenuEventReward[MAX_REWARDS];
		for(int i = 0; i < m_rewards.Length; i++) {
			m_rewards[i] = MenuEventReward.Create(m_rewardsGrid.transform);
			m_rewards[i].transform.localScale = Vector3.one * REWARD_ELEMENT_SCALE;
		}
		// Forces the grid to lay out the freshly created slots on its next update.
		m_rewardsGrid.repositionNow = true;
	}

	/// <summary>
	/// A popup is opened.
	/// </summary>
	/// <param name="_params">Params.</param>
	protected override void OnShow(string[] _params) {
		// Current state!
		SoloRaidResult state = LevelManager.Instance.soloRaids.previousCycleResults;
		// Without a previous cycle or a reward tier there is nothing to claim, so the popup closes
		// and still fires the callback so the caller's popup chain continues.
		if(state == null || state.selfRewards == null) {
			// Close immediately, shouldn't even be opening!
			m_popupManager.Back();	// Required before callback to let it open the next popup
			if(m_callback != null) {
				m_callback(true, null);
			}
			return;
		}

		// Refresh all panels!
		RefreshTrophy(state);
		RefreshSelf(state);
		RefreshRewards(state);

		// Analytics!
		AnalyticsManager.Instance.Report(
			"solo-raids-rewards-popup-shown",
			new Dictionary<string, string> {
				{ "raidCycleID", 	state.cycleId.ToString() },
				{ "playerPosition", state.leaderboardResults.self.position.ToString() },
				{ "rewardTier", 	string.Format("{0}-{1}", (state.selfRewards == null ? 0 : state.selfRewards.from), (state.selfRewards == null ? 0 : state.selfRewards.to)) }
			}
		);
	}

	protected override void OnHide() {}

	protected override void OnUpdate() {	
	}

	/// <summary>
	/// One of the main buttons has been pressed.
	/// </summary>
	protected override void OnButtonClicked(string _name) {
		switch(_name) {
			case "ClaimButton": {
				// Add current cycle to claimed (just in case it was already added during cycle, although not possible)
				SoloRaidResult state = LevelManager.Instance.soloRaids.previousCycleResults;
				// Rewards are only consumed when the tier actually lists some; an empty tier still
				// marks the cycle as claimed below.
				if(state != null && state.selfRewards != null && state.selfRewards.rewards != null && state.selfRewards.rewards.Count > 0) {
					RewardsManager.Instance.Consume(new GeneratedReward(state.selfRewards.rewards));
				}
				// Recording the cycle id in the history before saving is what keeps this popup
				// from being offered again for the same cycle.
				Profile.Instance.soloRaids.history.Add(LevelManager.Instance.soloRaids.previousCycleResults.cycleId.ToString());
				Profile.Instance.Save();

				// Go back (close rewards popup)
				m_popupManager.Back();		// Required before callback to let it open the next popup
				if(m_callback != null) {
					m_callback(true, null);
				}
			} break;
		}
	}

	//------------------------------------------------------------------//
	// INTERNAL METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Refresh the trophy panel.
	/// </summary>
	/// <param name="_results">Results to be displayed.</param>
	private void RefreshTrophy(SoloRaidResult _results) {
		// Nothing to do if no results or no rewards
		if(_results == null || _results.selfRewards == null) return;

		// Aux vars
		if(_results.selfRewards.from == 1) {
			// 1st place
			m_trophyTexture.mainTexture = Utils.GetTexture("UI/Raids/UI_Raid_Trophy_Gold") as Texture2D;
			m_trophyPlaceLabel.text = StringManager.Instance.GetString("POPUP_SOLO_RAIDS_REWARDS_POPUP_FIRST_PLACE");
		} else if(_results.selfRewards.from == 2) {
			// 2nd place
			m_trophyTexture.mainTexture = Utils.GetTexture("UI/Raids/UI_Raid_Trophy_Silver") as Texture2D;
			m_trophyPlaceLabel.text = StringManager.Instance.GetString("POPUP_SOLO_RAIDS_REWARDS_POPUP_SECOND_PLACE");
		} else if(_results.selfRewards.from == 3) {
			// 3rd place
			m_trophyTexture.mainTexture = Utils.GetTexture("UI/Raids/UI_Raid_Trophy_Bronze") as Texture2D;
			m_trophyPlaceLabel.text = StringManager.Instance.GetString("POPUP_SOLO_RAIDS_REWARDS_POPUP_THIRD_PLACE");
		} else {
			// Rest
			m_trophyTexture.mainTexture = Utils.GetTexture("UI/Raids/UI_Raid_Trophy_Generic") as Texture2D;
			// Tiers starting below third place show a generic trophy with the tier's upper bound,
			// e.g. a 4-10 tier reads as top 10.
			m_trophyPlaceLabel.text = string.Format(StringManager.Instance.GetString("POPUP_SOLO_RAIDS_REWARDS_POPUP_TOP_FORMAT"), _results.selfRewards.to);
		}
	}

	/// <summary>
	/// Refresh the selfplayer panel.
	/// </summary>
	/// <param name="_results">Results to be displayed.</param>
	private void RefreshSelf(SoloRaidResult _results) {
		// Do it!
		if(_results != null && _results.leaderboardResults != null && _results.leaderboardResults.self != null) {
			// The self row uses the OTHER display mode.
			m_selfElement.Show(_results.leaderboardResults.self, LeaderboardsPopupPlayerElement.DisplayMode.OTHER);
		} else {
			m_selfElement.Hide();
		}
	}

	/// <summary>
	/// Refresh the rewards panel.
	/// </summary>
	/// <param name="_results">Results to be displayed.</param>
	private void RefreshRewards(SoloRaidResult _results) {
		// Nothing to do if no results
		if(_results == null || _results.selfRewards == null || _results.selfRewards.rewards == null || _results.selfRewards.rewards.Count <= 0) return;

		// Show or hide each reward slot
		for(int i = 0; i < m_rewards.Length; i++) {
			// Slots beyond the number of rewards are hidden, so with 2 rewards the third slot is
			// hidden and the grid reflows to two.
			if(i < _results.selfRewards.rewards.Count) {
				m_rewards[i].Show(new RewardDisplayProperties(_results.selfRewards.rewards[i]));
			} else {
				m_rewards[i].Hide();
			}
		}

		// Full refresh!
		m_rewardsGrid.repositionNow = true;
	}
}

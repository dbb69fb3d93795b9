/*
 * Combines a solo raid's reward tiers and leaderboard, then picks the tier that covers the
 * player's own position.
 */
using System.Collections.Generic;
using GameSparks.Core;

public class SoloRaidResult {
	
	public SoloRaidResult() {
		cycleId = -1;
		leaderboardResults = null;
		rewardTiers = null;
		selfRewards = null;
	}
	
	public SoloRaidResult(GSData data) {
		cycleId = -1;
		leaderboardResults = null;
		rewardTiers = null;
		selfRewards = null;
		
		// This overwrites the -1 default, so a missing cycle reads as 0.
		cycleId = data.GetInt("cycle").GetValueOrDefault();
		
		var data_rewards = data.GetGSDataList("rewards");
		if (data_rewards != null) {
			rewardTiers = GameSparks.RewardTier.GetRewardsFromJSON(data_rewards);
		}
		
		var data_leaderboard = data.GetGSData("leaderboard");
		if (data_leaderboard != null) {
			leaderboardResults = new SoloRaidLeaderboard(data_leaderboard);
		}
		
		if (rewardTiers != null && leaderboardResults != null && leaderboardResults.self != null) {
			int position = leaderboardResults.self.position;
			// A position of 0 or less matches no tier. Otherwise the first tier whose inclusive
			// from and to contain the position wins: with tiers 1 to 1 and 2 to 10, position 5
			// takes the second.
			if (position > 0) {
				for (int i = 0; i < rewardTiers.Count; i++) {
					if (position >= rewardTiers[i].from && position <= rewardTiers[i].to) {
						selfRewards = rewardTiers[i];
						break;
					}
				}
			}
		}
	}
	
	public int cycleId {
		get; set;
	}
	
	public SoloRaidLeaderboard leaderboardResults {
		get; set;
	}
	
	public List<GameSparks.RewardTier> rewardTiers {
		get; set;
	}
	
	public GameSparks.RewardTier selfRewards {
		get; set;
	}
}

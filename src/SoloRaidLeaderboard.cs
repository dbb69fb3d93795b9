/*
 * Parses a solo raid leaderboard: the "data" list becomes entries and the "self" object becomes
 * the player's own entry. A missing list leaves entries empty, and a missing self leaves it null.
 */
using System.Collections.Generic;
using GameSparks.Core;

public class SoloRaidLeaderboard {
	
	public List<Entry> entries;
	public Entry self;
	
	public SoloRaidLeaderboard() {
		entries = new List<Entry>();
		self = null;
	}
	
	public SoloRaidLeaderboard(GSData data) {
		entries = new List<Entry>();
		self = null;
		var data_entries = data.GetGSDataList("data");
		var data_self = data.GetGSData("self");
		if (data_entries != null) {
			for (int i = 0; i < data_entries.Count; i++) {
				var entry = new Entry(data_entries[i]);
				entries.Add(entry);
			}
		}
		if (data_self != null) {
			self = new Entry(data_self);
		}
	}
	
	public class Entry {
		
		public Entry() {
			// The default constructor gives empty strings, while the GSData constructor can leave
			// them null when keys are missing.
			gsid = string.Empty;
			displayName = string.Empty;
			portrait = string.Empty;
		}
		
		public Entry(GSData data) {
			gsid = data.GetString("userId");
			displayName = data.GetString("displayName");
			// position comes from "rank" and rank comes from "userRank"; missing numbers read as
			// 0.
			position = data.GetInt("rank").GetValueOrDefault();
			positionDelta = data.GetInt("rankDelta").GetValueOrDefault();
			score = data.GetLong("score").GetValueOrDefault();
			tier = data.GetInt("tier").GetValueOrDefault();
			rank = data.GetInt("userRank").GetValueOrDefault();
			portrait = data.GetString("portrait");
		}
		
		public string gsid {
			get; set;
		}
		
		public string displayName {
			get; set;
		}
		
		public string portrait {
			get; set;
		}
		
		public int rank {
			get; set;
		}
		
		public int position {
			get; set;
		}
		
		public int positionDelta {
			get; set;
		}
		
		public int tier {
			get; set;
		}
		
		public long score {
			get; set;
		}
	}
}

/*
 * Turns leaderboard data into clan entries, each holding its contributors. The list constructor
 * builds one ClanLeaderboardEntry per GSData item. Each entry in turn builds one
 * ClanLeaderboardContributor per value under its "contributors" object, so parsing runs top down
 * in one pass. Nothing here sets self, so it stays null unless a caller assigns it.
 */
using System.Collections.Generic;
using GameSparks.Core;


public class ClanLeaderboard {
	
	public ClanLeaderboard () {
	}
	
	public ClanLeaderboard (List<GSData> data) {
		var entries = new List<ClanLeaderboardEntry>();
		for (int i = 0; i < data.Count; i++) {
			var data_entry = data[i];
			var entry = new ClanLeaderboardEntry(data_entry);
			entries.Add(entry);
		}
		// Entries are stored as an array in input order, and an empty list gives an empty array.
		this.entries = entries.ToArray();
	}
	
	public ClanLeaderboardEntry self {
		get; set;
	}
	
	public ClanLeaderboardEntry[] entries {
		get; set;
	}
}

public class ClanLeaderboardContributor {
	
	public ClanLeaderboardContributor (GSData data) {
		id = data.GetString("id");
		name = data.GetString("name");
		portrait = data.GetString("portrait");
		score = data.GetInt("score").GetValueOrDefault();
	}

	public string id {
		get; private set;
	}
	
	public string name {
		get; private set;
	}

	public string portrait {
		get; private set;
	}

	public int score {
		get; private set;
	}
}

public class ClanLeaderboardEntry {
	
	public ClanLeaderboardEntry () {}
	public ClanLeaderboardEntry (GSData data) {
		teamId = data.GetString("teamId");
		name = data.GetString("name");
		uuid = data.GetString("uuid");
		// The portrait comes from the "icon" key and position from "rank"; missing numbers become
		// 0.
		portrait = data.GetString("icon");
		cycle = data.GetInt("cycle").GetValueOrDefault();
		score = data.GetInt("score").GetValueOrDefault();
		position = data.GetInt("rank").GetValueOrDefault();
		
		var contributors = new List<ClanLeaderboardContributor>();
		var data_contributors = data.GetGSData("contributors");
		// Only the values of the contributors object are used and their keys are dropped. Each
		// value must be a nested object, since the result of the as cast goes straight into the
		// contributor constructor.
		foreach (var data_contributor_entry in data_contributors.BaseData.Values) {
			var data_contributor = data_contributor_entry as GSData;
			var contributor = new ClanLeaderboardContributor(data_contributor);
			contributors.Add(contributor);
		}
		this.contributors = contributors.ToArray();
		// Member count is derived from the contributors read, so an entry with three contributor
		// objects reports 3. For parsed entries, capacity is always 20 and positionDelta is 0.
		memberCount = this.contributors.Length;
		capacity = 20;
		positionDelta = 0;
	}
	
	public string teamId {
		get; set;
	}
	
	public string name {
		get; set;
	}

	public string portrait {
		get; set;
	}
	
	public string uuid {
		get; set;
	}
	
	public int cycle {
		get; set;
	}
	
	public int score {
		get; set;
	}
	
	public int position {
		get; set;
	}

	public int positionDelta {
		get; set;
	}
	
	public int capacity {
		get; set;
	}
	
	public int memberCount {
		get; set;
	}
	
	public ClanLeaderboardContributor[] contributors {
		get; set;
	}

}

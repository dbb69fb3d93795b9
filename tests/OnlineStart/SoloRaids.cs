// The online test start's solo raid server script (a test helper, not part of the game). A cycle lasts three days
// from midnight (UTC): on day N tier N opens, the third day is the intermission. The world keeps the cycle
// ("soloRaid": cycle, start, the closed cycle's board as "previous") and each player's score in the cycle
// (players.<id>.soloRaid); a cycle whose end has passed is closed on the next request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameSparks.Core;

public static partial class Server
{
	private const int RAID_CYCLE_DAYS = 3;
	private const int RAID_PLAY_DAYS = 2;

	/// <summary>The cycle's prizes by place (the script's settings).</summary>
	private const string RAID_REWARDS = "{\"rewards\": [" +
		"{\"from\": 1, \"to\": 1, \"rewards\": {\"credits\": 20}}, " +
		"{\"from\": 2, \"to\": 2, \"rewards\": {\"credits\": 10}}, " +
		"{\"from\": 3, \"to\": 10, \"rewards\": {\"gold\": 500}}]}";

	[ModuleInitializer]
	internal static void HandleSoloRaids()
	{
		GSServer.Handle("SoloRaid_GetCurrentState", _request => {
			GSData raid = RaidCycle();
			DateTime start = raid.GetDate("start").Value;
			DateTime intermission = start.AddDays(RAID_PLAY_DAYS);
			GSRequestData state = new GSRequestData()
				.AddDate("startTime", start).AddDate("firstDayTime", start)
				.AddDate("intermissionTime", intermission).AddDate("endTime", start.AddDays(RAID_CYCLE_DAYS))
				.AddBoolean("started", true).AddBoolean("intermission", DateTime.UtcNow >= intermission).AddBoolean("ended", false)
				.AddNumber("day", Math.Min(RAID_PLAY_DAYS, (int)(DateTime.UtcNow - start).TotalDays + 1));
			GSRequestData settings = new GSRequestData(RAID_REWARDS);
			return new GSRequestData().AddObject("state", state)
				.AddObject("raid", new GSRequestData().AddNumber("cycle", raid.GetInt("cycle").Value).AddObject("settings", settings));
		});

		// The score and tier sent are the player's in this cycle.
		GSServer.Handle("SoloRaid_SubmitScore", _request => {
			GSData raid = RaidCycle();
			GSData mine = Section(player, "soloRaid");
			mine.BaseData["cycle"] = raid.GetInt("cycle").Value;
			mine.BaseData["score"] = _request.GetLong("Score").Value;
			mine.BaseData["tier"] = _request.GetInt("Tier").Value;
			Save();
			return new GSRequestData().AddNumber("score", mine.GetInt("score").Value).AddNumber("tier", mine.GetInt("tier").Value);
		});

		// The player's best place, score and tier, as their public profile shows them.
		GSServer.Handle("SoloRaid_HintRetestBestRank", _request => {
			GSData self = RaidBoard(RaidBoardEntries(RaidCycle().GetInt("cycle").Value)).GetGSData("self");
			int best = player.GetInt("bestSoloRaidPosition") ?? 0;
			if(self != null && self.GetInt("rank") > 0 && (best == 0 || self.GetInt("rank") < best)) {
				player.BaseData["bestSoloRaidPosition"] = self.GetInt("rank").Value;
				player.BaseData["bestSoloRaidScore"] = self.GetLong("score").Value;
				player.BaseData["bestSoloRaidTier"] = self.GetInt("tier").Value;
				Save();
			}
			return null;
		});

		// The social board holds the player and the Facebook friends (Facebook.cs).
		GSServer.Handle("SoloRaid_GetLeaderboard", _request => {
			List<GSData> entries = RaidBoardEntries(RaidCycle().GetInt("cycle").Value);
			if(_request.GetString("Social") == "true") entries = SocialBoard(entries);
			return new GSRequestData().AddObject("result", RaidBoard(entries));
		});

		GSServer.Handle("SoloRaid_GetPreviousLeaderboard", _request => {
			GSData previous = RaidCycle().GetGSData("previous");
			return new GSRequestData().AddObject("result", RaidBoard(previous != null ? previous.GetGSDataList("data") : new List<GSData>()));
		});

		GSServer.Handle("SoloRaid_GetPreviousResults", _request => {
			GSData previous = RaidCycle().GetGSData("previous");
			if(previous == null) return null;
			GSRequestData result = new GSRequestData(RAID_REWARDS).AddNumber("cycle", previous.GetInt("cycle").Value)
				.AddObject("leaderboard", RaidBoard(previous.GetGSDataList("data")));
			return new GSRequestData().AddObject("result", result);
		});

		GSServer.Handle("SoloRaid_GetRewardsData", _request => new GSRequestData(RAID_REWARDS));
	}

	/// <summary>The current cycle, made on the first request and rolled over (closing the last) once its end has passed.</summary>
	private static GSData RaidCycle()
	{
		GSData raid = Section(world, "soloRaid");
		if(raid.GetInt("cycle") == null) {
			raid.BaseData["cycle"] = 1;
			raid.BaseData["start"] = RaidDate(DateTime.UtcNow.Date);
		}
		while(DateTime.UtcNow >= raid.GetDate("start").Value.AddDays(RAID_CYCLE_DAYS)) {
			int cycle = raid.GetInt("cycle").Value;
			raid.BaseData["previous"] = new GSRequestData().AddNumber("cycle", cycle).AddObjectList("data", RaidBoardEntries(cycle));
			raid.BaseData["cycle"] = cycle + 1;
			raid.BaseData["start"] = RaidDate(raid.GetDate("start").Value.AddDays(RAID_CYCLE_DAYS));
		}
		Save();
		return raid;
	}

	/// <summary>The players who scored in the cycle, best first, placed from 1.</summary>
	private static List<GSData> RaidBoardEntries(int _cycle)
	{
		List<GSData> entries = new List<GSData>();
		foreach(string id in Section(world, "players").BaseData.Keys.ToList()) {
			GSData raid = Section(Section(world, "players"), id).GetGSData("soloRaid");
			if(raid == null || raid.GetInt("cycle") != _cycle) continue;
			entries.Add(RaidBoardEntry(id, raid.GetLong("score").Value, raid.GetInt("tier").Value));
		}
		entries = entries.OrderByDescending(e => e.GetLong("score")).ToList();
		for(int i = 0; i < entries.Count; i++) entries[i].BaseData["rank"] = i + 1;
		return entries;
	}

	/// <summary>A player's line on a board, before it is placed.</summary>
	private static GSData RaidBoardEntry(string _userId, long _score, int _tier)
	{
		GSData profilePlayer = PlayerSection(_userId, "player");
		return new GSRequestData().AddString("userId", _userId).AddString("displayName", profilePlayer.GetString("displayName"))
			.AddNumber("score", _score).AddNumber("tier", _tier).AddNumber("userRank", PlayerRank(_userId)).AddString("portrait", profilePlayer.GetString("portrait"));
	}

	/// <summary>A board as the game reads it: the entries and the signed-in player's own.</summary>
	private static GSData RaidBoard(List<GSData> _entries)
	{
		GSRequestData board = new GSRequestData().AddObjectList("data", _entries);
		GSData self = _entries.FirstOrDefault(e => e.GetString("userId") == GSServer.UserId);
		if(self != null) board.AddObject("self", self);
		return board;
	}

	private static string RaidDate(DateTime _utc)
	{
		return _utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
	}
}

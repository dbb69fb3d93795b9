// The online test start's solo raid server script (a test helper, not part of the game). A cycle lasts three days
// from midnight (UTC): on day N tier N opens, the third day is the intermission. The world keeps the cycle in
// "soloRaid" (cycle, start, the players' scores in it as "scores", which the leaderboards rank, and the closed
// cycle's board as "previous"); a cycle whose end has passed is closed on the next request.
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
		"{\"from\": 3, \"to\": 3, \"rewards\": {\"gold\": 500}}]}";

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
			RaidCycle();
			RaidScores().BaseData[GSServer.UserId] = new GSRequestData().AddNumber("score", _request.GetLong("Score").Value).AddNumber("tier", _request.GetInt("Tier").Value);
			Save();
			return new GSRequestData().AddNumber("score", RaidScore(GSServer.UserId, "score")).AddNumber("tier", RaidScore(GSServer.UserId, "tier"));
		});

		// The best place shown in a public profile is read from the scores: nothing more to keep.
		GSServer.Handle("SoloRaid_HintRetestBestRank", _request => null);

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
			raid.BaseData["previous"] = new GSRequestData().AddNumber("cycle", cycle).AddObjectList("data", RaidLeaderboard(null).GetGSDataList("data"));
			raid.BaseData["scores"] = new GSData();
			raid.BaseData["cycle"] = cycle + 1;
			raid.BaseData["start"] = RaidDate(raid.GetDate("start").Value.AddDays(RAID_CYCLE_DAYS));
		}
		Save();
		return raid;
	}

	/// <summary>A closed cycle's board as the game reads it: its entries, and the signed-in player's own where it has one.</summary>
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

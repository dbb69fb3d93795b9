// The online test start's server side for leaderboards and public profiles: the country board (the raid's board of
// SoloRaids.cs, as nobody's country is known), the clans ranked by score with their members' raid scores, and a
// player's public profile made from the profile document the server keeps.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameSparks.Core;

public static partial class Server
{
	[ModuleInitializer]
	internal static void HandleLeaderboards()
	{
		GSServer.Handle("SoloRaid_GetCountryLeaderboard", _request => new GSRequestData().AddObject("result", RaidBoard(RaidBoardEntries(RaidCycle().GetInt("cycle").Value))));

		GSServer.Handle("ClanScore_GetLeaderboard", _request => new GSRequestData().AddObjectList("result", Clans().BaseData.Keys
			.OrderByDescending(id => Clans().GetGSData(id).GetInt("score") ?? 0).Select((id, i) => (GSData)new GSRequestData()
				.AddString("teamId", id).AddString("name", Clans().GetGSData(id).GetString("name")).AddString("uuid", Clans().GetGSData(id).GetString("uuid"))
				.AddString("icon", Clans().GetGSData(id).GetString("icon")).AddNumber("cycle", _request.GetInt("cycle") ?? 0)
				.AddNumber("score", Clans().GetGSData(id).GetInt("score") ?? 0).AddNumber("rank", i + 1).AddObject("contributors", ClanContributors(id))).ToList()));

		GSServer.Handle("Profile_GetPublic", _request => {
			string userId = string.IsNullOrEmpty(_request.GetString("userId")) ? GSServer.UserId : _request.GetString("userId");
			if(Section(world, "players").GetGSData(userId) == null) throw Error(6, "No player");
			return new GSRequestData().AddObject("profile", PublicProfile(userId));
		});
	}

	/// <summary>The clan's members with what each brought to its score (their raid score).</summary>
	private static GSData ClanContributors(string _clanId)
	{
		GSRequestData contributors = new GSRequestData();
		foreach(string id in Members(_clanId).BaseData.Keys) {
			contributors.AddObject(id, new GSRequestData().AddString("id", id).AddString("name", PlayerName(id))
				.AddString("portrait", PlayerSection(id, "player").GetString("portrait")).AddNumber("score", RaidScore(id)));
		}
		return contributors;
	}

	/// <summary>The player's score in the current raid cycle (SoloRaids.cs keeps them), 0 without one.</summary>
	private static long RaidScore(string _userId)
	{
		GSData raid = Section(Section(world, "players"), _userId).GetGSData("soloRaid");
		return raid != null && raid.GetInt("cycle") == RaidCycle().GetInt("cycle") ? raid.GetLong("score") ?? 0 : 0;
	}

	/// <summary>What others see of a player (PublicProfile): the player's stats, clan, best raid (as the raid's hint keeps it), teams and pets.</summary>
	private static GSData PublicProfile(string _userId)
	{
		GSData player = PlayerSection(_userId, "player");
		GSRequestData profile = new GSRequestData().AddString("uuid", PlayerSection(_userId, "meta").GetString("uuid") ?? _userId.Substring(0, 8).ToUpperInvariant())
			.AddString("displayName", player.GetString("displayName")).AddString("portrait", player.GetString("portrait"));
		foreach(string key in new[] { "xp", "rank", "reviveCap", "rosterCapacity", "staminaCap" }) profile.AddNumber(key, player.GetInt(key) ?? 0);
		GSData entry = Section(world, "players").GetGSData(_userId);
		foreach(string key in new[] { "bestSoloRaidScore", "bestSoloRaidTier", "bestSoloRaidPosition" }) profile.AddNumber(key, entry.GetInt(key) ?? 0);

		string clanId = PlayerClanId(_userId);
		if(clanId != null) {
			profile.AddString("clanId", clanId).AddString("clanUuid", Clans().GetGSData(clanId).GetString("uuid")).AddString("clanName", Clans().GetGSData(clanId).GetString("name"))
				.AddString("clanIcon", Clans().GetGSData(clanId).GetString("icon")).AddNumber("clanRole", Role(clanId, _userId));
		}

		GSData roster = Section(PlayerSection(_userId, "roster"), "pets");
		GSRequestData teams = new GSRequestData();
		GSData savedTeams = Section(PlayerSection(_userId, "teams"), "teams");
		foreach(string team in savedTeams.BaseData.Keys) {
			List<GSData> pets = savedTeams.GetStringList(team).Where(slot => roster.GetGSData(slot) != null).Select(slot => PublicPet(roster.GetGSData(slot))).ToList();
			string leaderSkill = pets.Count > 0 ? roster.GetGSData(savedTeams.GetStringList(team)[0])?.GetString("leaderSkillID") : null;
			teams.AddObject(team, new GSRequestData().AddObjectList("pets", pets).AddString("leaderSkillID", leaderSkill));
		}
		List<GSData> all = roster.BaseData.Keys.Select(slot => roster.GetGSData(slot)).ToList();
		GSData bestCrit = all.OrderByDescending(pet => pet.GetFloat("criticalHitChance") ?? 0).FirstOrDefault();
		return profile.AddObject("teams", teams).AddObjectList("pets", all.Select(PublicPet).ToList())
			.AddObject("bestCrit", bestCrit != null ? PublicPet(bestCrit) : new GSRequestData().AddString("petID", "").AddNumber("criticalHitChance", 0));
	}

	private static GSData PublicPet(GSData _pet)
	{
		return new GSRequestData().AddString("petID", _pet.GetString("petID")).AddNumber("level", _pet.GetInt("level") ?? 0)
			.AddNumber("criticalHitChance", _pet.GetFloat("criticalHitChance") ?? 0).AddBoolean("introBonus", _pet.ContainsKey("introBonusExpiration"));
	}
}

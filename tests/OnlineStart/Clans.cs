// The online test start's server side for clans: the clans of the world, their members by role, created, found, joined,
// left, edited, and members promoted or kicked, as the game's requests ask. As the game's popups read the roles, an
// admin (1) runs the clan (edits it, promotes, demotes and kicks members): the creator is one, and when the last admin
// leaves, the longest-standing member becomes one. Others are members (2).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameSparks.Core;

public static partial class Server
{
	/// <summary>
	/// Suggest lists only clans below this count, Join refuses at or above it, and ClanData reports
	/// it as maxMemberCount.
	/// </summary>
	private const int CLAN_CAPACITY = 50;
	/// <summary>
	/// A member's role is the value stored under their id in the clan's "members" section. ClanData
	/// sorts by this number, so admins (1) come before members (2).
	/// </summary>
	private const int ADMIN = 1, MEMBER = 2;

	[ModuleInitializer]
	internal static void HandleClans()
	{
		GSServer.Handle("Clan_Get", _request => {
			// A missing or empty teamId means the caller's own clan. With no clan, this throws
			// rather than returning an empty result.
			string id = string.IsNullOrEmpty(_request.GetString("teamId")) ? PlayerClanId(GSServer.UserId) : _request.GetString("teamId");
			if(id == null || Clans().GetGSData(id) == null) throw Error(-1, "No clan");
			return new GSRequestData().AddObject("clan", ClanData(id, _request.GetInt("listMembers") == 1));
		});

		// Only open clans (mode 0) with room are suggested, the same conditions Join checks.
		// Members are not listed.
		GSServer.Handle("Clan_Suggest", _request => new GSRequestData().AddObjectList("clans", Clans().BaseData.Keys
			.Where(id => Members(id).BaseData.Count < CLAN_CAPACITY && Clans().GetGSData(id).GetInt("mode") == 0)
			.Select(id => ClanData(id, false)).ToList()));

		GSServer.Handle("Clan_Search", _request => {
			// An empty or blank search matches nothing, because the filter requires a length above
			// zero. A name matches on any case-insensitive substring; a uuid must match whole,
			// ignoring case.
			string search = (_request.GetString("searchString") ?? "").Trim();
			return new GSRequestData().AddObjectList("clans", Clans().BaseData.Keys
				.Where(id => search.Length > 0 && (Clans().GetGSData(id).GetString("name").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
					|| string.Equals(Clans().GetGSData(id).GetString("uuid"), search, StringComparison.OrdinalIgnoreCase)))
				.Select(id => ClanData(id, false)).ToList());
		});

		GSServer.Handle("Clan_Create", _request => {
			if(PlayerClanId(GSServer.UserId) != null) throw Error(1, "Already in a clan");
			string name = _request.GetString("name");
			if(Clans().BaseData.Keys.Any(id => string.Equals(Clans().GetGSData(id).GetString("name"), name, StringComparison.OrdinalIgnoreCase))) throw Error(2, "Name taken");
			// The id is the first 24 hex digits of a new Guid, and the uuid is its first 8
			// upper-cased. For example, an id starting "a1b2c3d4" gives the uuid "A1B2C3D4".
			string clanId = Guid.NewGuid().ToString("N").Substring(0, 24);
			GSRequestData clan = new GSRequestData().AddString("uuid", clanId.Substring(0, 8).ToUpperInvariant()).AddNumber("score", 0).AddNumber("league", 0);
			Clans().BaseData[clanId] = clan;
			SetClanFields(clan, _request);
			// The creator is stored as the clan's only member and admin.
			Members(clanId).BaseData[GSServer.UserId] = ADMIN;
			Save();
			return new GSRequestData().AddObject("result", ClanData(clanId, true));
		});

		GSServer.Handle("Clan_Edit", _request => {
			string clanId = PlayerClanId(GSServer.UserId);
			// Role reads MEMBER for anyone not listed, so only a stored ADMIN value passes.
			if(clanId == null || Role(clanId, GSServer.UserId) != ADMIN) throw Error(3, "Not allowed");
			SetClanFields(Clans().GetGSData(clanId), _request);
			Save();
			return new GSRequestData().AddObject("clan", ClanData(clanId, true));
		});

		// result 1 joined; 0 refused (full, not open, rank too low, already in a clan).
		GSServer.Handle("Clan_Join", _request => {
			string clanId = _request.GetString("teamId");
			GSData clan = clanId != null ? Clans().GetGSData(clanId) : null;
			if(clan == null) throw Error(-1, "No clan");
			// Refusals return result 0 instead of throwing. A clan without requiredRank accepts
			// any rank, since it counts as 0.
			if(PlayerClanId(GSServer.UserId) != null || Members(clanId).BaseData.Count >= CLAN_CAPACITY || clan.GetInt("mode") != 0
				|| PlayerRank(GSServer.UserId) < (clan.GetInt("requiredRank") ?? 0)) {
				return new GSRequestData().AddNumber("result", 0);
			}
			Members(clanId).BaseData[GSServer.UserId] = MEMBER;
			// The memberCount already includes the joiner.
			PostChatEx(clanId, new GSRequestData().AddString("mtype", "msgTypePlayerJoined").AddString("pid", GSServer.UserId)
				.AddString("pname", PlayerName(GSServer.UserId)).AddNumber("memberCount", Members(clanId).BaseData.Count));
			Save();
			return new GSRequestData().AddNumber("result", 1).AddObject("clan", ClanData(clanId, true));
		});

		GSServer.Handle("Clan_Leave", _request => {
			string clanId = PlayerClanId(GSServer.UserId);
			if(clanId == null) throw Error(-1, "No clan");
			RemoveMember(clanId, GSServer.UserId);
			Save();
			return null;
		});

		GSServer.Handle("Clan_Kick", _request => {
			string clanId = PlayerClanId(GSServer.UserId);
			string userId = _request.GetString("userId");
			// The target must have a stored role in the caller's clan; GetInt is null otherwise.
			if(clanId == null || userId == null || Members(clanId).GetInt(userId) == null || Role(clanId, GSServer.UserId) != ADMIN) throw Error(3, "Not allowed");
			RemoveMember(clanId, userId);
			Save();
			return null;
		});

		GSServer.Handle("Clan_SetUserLevel", _request => {
			string clanId = PlayerClanId(GSServer.UserId);
			string userId = _request.GetString("userId");
			// A request without a role counts as MEMBER, so it demotes the target. Only 1 and 2
			// are accepted.
			int role = _request.GetInt("role") ?? MEMBER;
			if(clanId == null || userId == null || Members(clanId).GetInt(userId) == null || Role(clanId, GSServer.UserId) != ADMIN || (role != ADMIN && role != MEMBER)) throw Error(3, "Not allowed");
			Members(clanId).BaseData[userId] = role;
			Save();
			return null;
		});
	}

	//======================================
	// Clans
	//======================================
	public static GSData Clans()
	{
		return Section(world, "clans");
	}

	/// <summary>The members of a clan: role by player id.</summary>
	public static GSData Members(string _clanId)
	{
		return Section(Clans().GetGSData(_clanId), "members");
	}

	public static int Role(string _clanId, string _userId)
	{
		// Non-members also get MEMBER here, so callers check membership separately.
		return Members(_clanId).GetInt(_userId) ?? MEMBER;
	}

	/// <summary>The id of the player's clan, null without one.</summary>
	public static string PlayerClanId(string _userId)
	{
		// Scans every clan and returns the first whose members include the player, or null.
		return Clans().BaseData.Keys.FirstOrDefault(id => Members(id).ContainsKey(_userId));
	}

	/// <summary>A section of a player's profile document ("player", "soloRaids", ...), empty when missing.</summary>
	public static GSData PlayerSection(string _userId, string _section)
	{
		// Section creates whatever is missing, so reading an unknown player's section adds empty
		// documents to the world, which the next Save writes out.
		return Section(Section(Section(Section(world, "players"), _userId), "profile"), _section);
	}

	public static int PlayerRank(string _userId)
	{
		return PlayerSection(_userId, "player").GetInt("rank") ?? 0;
	}

	/// <summary>The clan as the game reads it (ClanProperties), with its members (ClanMember) when asked.</summary>
	public static GSData ClanData(string _clanId, bool _listMembers)
	{
		GSData clan = Clans().GetGSData(_clanId);
		GSRequestData data = new GSRequestData().AddString("teamId", _clanId);
		foreach(string key in new[] { "uuid", "name", "description", "icon", "location", "mode", "requiredRank", "score", "league" }) {
			// Keys the clan lacks are still sent, with a null value, so every key is present.
			data.Add(key, clan.BaseData.TryGetValue(key, out object value) ? value : null);
		}
		data.AddNumber("maxMemberCount", CLAN_CAPACITY).AddNumber("memberCount", Members(_clanId).BaseData.Count);
		if(_listMembers) {
			// Admins are listed before members; within a role, OrderBy keeps the members' key
			// order.
			data.AddObjectList("members", Members(_clanId).BaseData.Keys.OrderBy(id => Role(_clanId, id)).Select(id => (GSData)new GSRequestData()
				.AddString("id", id).AddString("name", PlayerSection(id, "player").GetString("displayName"))
				.AddString("portrait", PlayerSection(id, "player").GetString("portrait")).AddNumber("role", Role(_clanId, id)).AddNumber("rank", PlayerRank(id))).ToList());
		}
		return data;
	}

	private static void SetClanFields(GSData _clan, GSData _request)
	{
		foreach(string key in new[] { "name", "description", "icon", "location", "mode", "requiredRank" }) {
			// Fields absent from the request become null, so an edit replaces all six fields, not
			// only the ones sent.
			_clan.BaseData[key] = _request.BaseData.TryGetValue(key, out object value) ? value : null;
		}
	}

	private static void RemoveMember(string _clanId, string _userId)
	{
		Members(_clanId).BaseData.Remove(_userId);
		// The last member leaving deletes the clan, and no chat message is posted.
		if(Members(_clanId).BaseData.Count == 0) {
			Clans().BaseData.Remove(_clanId);
			return;
		}
		if(!Members(_clanId).BaseData.Keys.Any(id => Role(_clanId, id) == ADMIN)) {
			// With no admin left, the first id in the members' key order becomes admin.
			Members(_clanId).BaseData[Members(_clanId).BaseData.Keys.First()] = ADMIN;
		}
		// This is posted after any promotion, with the count taken after the removal.
		PostChatEx(_clanId, new GSRequestData().AddString("mtype", "msgTypePlayerLeft").AddString("pid", _userId).AddString("pname", PlayerName(_userId))
			.AddNumber("memberCount", Members(_clanId).BaseData.Count));
	}
}

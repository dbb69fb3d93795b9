// The online test start's server side for clan chat and clan gifts. The team chat itself is the GameSparks stand-in's;
// the server adds to its history the members' names and the clan's extended messages (joined, left, gift requests),
// which it also pushes to the connected player as they happen. The world's own players post their chat lines when
// the server starts, and answer each gift request once with their contribution, as members who are online would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameSparks.Core;

public static partial class Server
{
	private const int GIFT_OPEN = 0, GIFT_FULFILLED = 1, GIFT_CLAIMED = 2;

	[ModuleInitializer]
	internal static void HandleClanChat()
	{
		foreach(string clanId in Clans().BaseData.Keys) {
			foreach(GSData line in Clans().GetGSData(clanId).GetGSDataList("chat") ?? new List<GSData>()) {
				GSServer.SendTeamChatMessage(clanId, line.GetString("from"), PlayerName(line.GetString("from")), line.GetString("message"));
			}
		}

		GSServer.Handle(".ListTeamChatRequest", _request => {
			string clanId = _request.GetString("teamId");
			if(clanId == null || Clans().GetGSData(clanId) == null) return null;
			GSRequestData names = new GSRequestData();
			foreach(string id in Members(clanId).BaseData.Keys) names.AddString(id, PlayerName(id));
			return new GSRequestData().AddObject("names", names).AddObjectList("extMessages", ChatEx(clanId).Select(m => (GSData)m).ToList());
		});

		GSServer.Handle("ClanGift_Request", _request => {
			string clanId = PlayerClanId(GSServer.UserId);
			if(clanId == null) throw Error(-1, "No clan");
			GSData asked = _request.GetGSData("request");
			GSRequestData request = new GSRequestData().AddObject("_id", new GSRequestData().AddString("$oid", NewId())).AddNumber("status", GIFT_OPEN)
				.AddNumber("progress", 0).AddString("pid", GSServer.UserId).AddString("pname", PlayerName(GSServer.UserId))
				.AddObject("gift", asked.GetGSData("gift")).AddObject("contribution", asked.GetGSData("contribution"))
				.AddNumber("maxContribution", asked.GetInt("maxContribution") ?? 1).AddNumber("contributionReward", asked.GetInt("goldReward") ?? 0)
				.Add("endDate", asked.BaseData["endDate"]).AddObjectList("contributors", new List<GSData>());
			Section(Clans().GetGSData(clanId), "gifts").BaseData[request.GetGSData("_id").GetString("$oid")] = request;
			PostChatEx(clanId, new GSRequestData().AddString("mtype", "msgTypeGiftRequest").AddObject("request", request));
			foreach(string member in Members(clanId).BaseData.Keys.Where(id => id != GSServer.UserId && Section(world, "players").GetGSData(id) != null).ToList()) {
				Contribute(clanId, request, member);
			}
			Save();
			return new GSRequestData().AddObject("request", request);
		});

		GSServer.Handle("ClanGift_Contribute", _request => {
			string clanId = PlayerClanId(GSServer.UserId);
			GSData request = clanId != null ? Section(Clans().GetGSData(clanId), "gifts").GetGSData(_request.GetString("id") ?? "") : null;
			if(request == null || request.GetInt("status") != GIFT_OPEN || request.GetString("pid") == GSServer.UserId) throw Error(4, "Can't contribute");
			Contribute(clanId, request, GSServer.UserId);
			Save();
			return new GSRequestData().AddObject("request", request);
		});

		GSServer.Handle("ClanGift_GetFulfilled", _request => new GSRequestData().AddObjectList("result", Clans().BaseData.Keys
			.SelectMany(id => Section(Clans().GetGSData(id), "gifts").BaseData.Keys.Select(g => Section(Clans().GetGSData(id), "gifts").GetGSData(g)))
			.Where(g => g.GetString("pid") == GSServer.UserId && g.GetInt("status") == GIFT_FULFILLED).ToList()));

		GSServer.Handle("ClanGift_SetClaimed", _request => {
			GSData request = Clans().BaseData.Keys.Select(id => Section(Clans().GetGSData(id), "gifts").GetGSData(_request.GetString("id") ?? "")).FirstOrDefault(g => g != null);
			if(request == null || request.GetString("pid") != GSServer.UserId || request.GetInt("status") != GIFT_FULFILLED) throw Error(5, "Can't claim");
			request.BaseData["status"] = GIFT_CLAIMED;
			Save();
			return new GSRequestData().AddObject("request", request);
		});
	}

	public static string PlayerName(string _userId)
	{
		return PlayerSection(_userId, "player").GetString("displayName");
	}

	/// <summary>The clan's extended chat messages, oldest first.</summary>
	private static List<GSData> ChatEx(string _clanId)
	{
		GSData clan = Clans().GetGSData(_clanId);
		if(clan.GetGSDataList("chatEx") == null) clan.BaseData["chatEx"] = new List<object>();
		return clan.GetGSDataList("chatEx");
	}

	/// <summary>Adds an extended message to the clan's chat and pushes it to the connected player.</summary>
	public static void PostChatEx(string _clanId, GSRequestData _message)
	{
		_message.AddObject("_id", new GSRequestData().AddString("$oid", NewId())).AddNumber("when", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
		ChatEx(_clanId);
		((System.Collections.IList)Clans().GetGSData(_clanId).BaseData["chatEx"]).Add(_message);
		GSServer.SendScriptMessage(new GSRequestData(_message.JSON).AddString("extype", "msgTypeClanChatEx"));
	}

	/// <summary>A member's contribution to a gift request: counted once a member, up to its maximum; fulfilled at the gift's amount.</summary>
	private static void Contribute(string _clanId, GSData _request, string _userId)
	{
		List<GSData> contributors = _request.GetGSDataList("contributors");
		GSData mine = contributors.FirstOrDefault(c => c.GetString("id") == _userId);
		if(mine == null) {
			contributors.Add(mine = new GSRequestData().AddString("id", _userId).AddString("name", PlayerName(_userId)).AddNumber("count", 0));
		}
		if((mine.GetInt("count") ?? 0) >= (_request.GetInt("maxContribution") ?? 1)) throw Error(4, "Can't contribute");
		mine.BaseData["count"] = (mine.GetInt("count") ?? 0) + 1;
		_request.BaseData["contributors"] = contributors;
		_request.BaseData["progress"] = (_request.GetInt("progress") ?? 0) + (_request.GetGSData("contribution").GetInt("amount") ?? 1);
		if(_request.GetInt("progress") >= (_request.GetGSData("gift").GetInt("amount") ?? 1)) _request.BaseData["status"] = GIFT_FULFILLED;
		PostChatEx(_clanId, new GSRequestData().AddString("mtype", "msgTypeGiftRequest").AddObject("request", _request));
	}

	private static string NewId()
	{
		return Guid.NewGuid().ToString("N").Substring(0, 24);
	}
}

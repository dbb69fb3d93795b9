// The online test start's server side for Facebook: the world's players with a "facebookId" are registered with the
// Facebook stand-in as this device's user's friends; the first of them has sent the player a gift (made in the world's
// "facebookGifts" the first time the gifts are asked for by a player linked to Facebook). The FacebookGift_* events
// send, list and claim gifts between Facebook ids, and the raid's social board holds the player and these friends.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameSparks.Core;

public static partial class Server
{
	[ModuleInitializer]
	internal static void HandleFacebook()
	{
		foreach(string id in FacebookFriends()) Facebook.Unity.FacebookUsers.AddFriend(Section(world, "players").GetGSData(id).GetString("facebookId"), PlayerName(id));

		GSServer.Handle("FacebookGift_GetReceived", _request => {
			GSData gifts = FacebookGifts();
			string me = GSServer.FacebookId;
			return new GSRequestData().AddObjectList("received", gifts.BaseData.Keys.Select(gifts.GetGSData).Where(g => IsMine(g, me) && g.GetInt("status") == 0).ToList());
		});
		GSServer.Handle("FacebookGift_Send", _request => new GSRequestData().AddObjectList("sent", SendFacebookGifts(_request.GetGSDataList("gifts"))));
		GSServer.Handle("FacebookGift_SetClaimed", _request => new GSRequestData().AddObjectList("modified", ClaimFacebookGifts(_request.GetStringList("gifts"))));
		GSServer.Handle("FacebookGift_SetClaimedAndSend", _request => new GSRequestData()
			.AddObjectList("claimed", ClaimFacebookGifts(_request.GetStringList("claim"))).AddObjectList("sent", SendFacebookGifts(_request.GetGSDataList("send"))));
	}

	/// <summary>The world's players with a Facebook id: the Facebook friends of this device's user.</summary>
	private static List<string> FacebookFriends()
	{
		return Section(world, "players").BaseData.Keys.Where(id => Section(world, "players").GetGSData(id).GetString("facebookId") != null).ToList();
	}

	/// <summary>The raid's social board: the player (with no score yet, last) and, when linked to Facebook, the friends, placed from 1.</summary>
	private static List<GSData> SocialBoard(List<GSData> _entries)
	{
		List<string> friends = GSServer.FacebookId != null ? FacebookFriends() : new List<string>();
		List<GSData> social = _entries.Where(e => e.GetString("userId") == GSServer.UserId || friends.Contains(e.GetString("userId"))).ToList();
		if(!social.Any(e => e.GetString("userId") == GSServer.UserId)) social.Add(RaidBoardEntry(GSServer.UserId, 0, 0));
		for(int i = 0; i < social.Count; i++) social[i].BaseData["rank"] = i + 1;
		return social;
	}

	/// <summary>The gifts by id; the first friend's gift to the player is made when there are none yet.</summary>
	private static GSData FacebookGifts()
	{
		if(world.GetGSData("facebookGifts") == null && GSServer.FacebookId != null && FacebookFriends().Count > 0) {
			string friend = FacebookFriends()[0];
			GSData sender = new GSRequestData().AddString("id", Section(world, "players").GetGSData(friend).GetString("facebookId")).AddString("name", PlayerName(friend)).AddString("avatar", "");
			SendFacebookGifts(new List<GSData> { new GSRequestData().AddNumber("type", (int)FacebookGift.Type.GACHA_TOKEN).AddString("param", "").AddNumber("amount", 1)
				.AddObject("sender", sender).AddObject("target", new GSRequestData().AddString("id", GSServer.FacebookId)) });
		}
		return Section(world, "facebookGifts");
	}

	/// <summary>Whether the gift is to _facebookId, the player's Facebook id (null when not linked).</summary>
	private static bool IsMine(GSData _gift, string _facebookId)
	{
		return _facebookId != null && _gift.GetGSData("target")?.GetString("id") == _facebookId;
	}

	/// <summary>Keeps each gift, unclaimed, under a new id; the gifts as kept.</summary>
	private static List<GSData> SendFacebookGifts(List<GSData> _gifts)
	{
		List<GSData> sent = new List<GSData>();
		foreach(GSData gift in _gifts ?? new List<GSData>()) {
			string id = System.Guid.NewGuid().ToString("N").Substring(0, 24);
			GSData kept = new GSRequestData(gift.JSON).AddObject("_id", new GSRequestData().AddString("$oid", id)).AddNumber("status", 0);
			Section(world, "facebookGifts").BaseData[id] = kept;
			sent.Add(kept);
		}
		Save();
		return sent;
	}

	/// <summary>Marks the player's unclaimed gifts of these ids claimed; the gifts claimed.</summary>
	private static List<GSData> ClaimFacebookGifts(List<string> _ids)
	{
		List<GSData> claimed = new List<GSData>();
		GSData gifts = FacebookGifts();
		string me = GSServer.FacebookId;
		foreach(string id in (_ids ?? new List<string>()).Where(id => id != null)) {
			GSData gift = gifts.GetGSData(id);
			if(gift == null || !IsMine(gift, me) || gift.GetInt("status") != 0) continue;
			gift.BaseData["status"] = 1;
			claimed.Add(gift);
		}
		Save();
		return claimed;
	}
}

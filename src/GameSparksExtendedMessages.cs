/*
 * Builds clan chat message objects from extended message data, choosing the subclass by its
 * "mtype" value. Only player joined, player left and gift request produce a message. Every other
 * type, and data with no mtype, gives null, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GameSparks.Core;
using System.Security.Cryptography;

public static class GameSparksExtendedMessages {

	// ExMessage-related stuff
	public const String MSG_TYPE_CLAN_CHAT_EXTENDED = "msgTypeClanChatEx";
	public const String MSG_TYPE_PLAYER_JOINED = "msgTypePlayerJoined";
	public const String MSG_TYPE_PLAYER_LEFT = "msgTypePlayerLeft";
	public const String MSG_TYPE_JOIN_REQUEST = "msgTypeJoinRequest";
	public const String MSG_TYPE_GIFT_REQUEST = "msgTypeGiftRequest";
	public const String MSG_TYPE_NEW_WEEK = "msgTypeNewWeek";
	public const String MSG_TYPE_RAID_VICTORY = "msgTypeRaidVictory";

	public static ClanChatMessage GetExtendedClanChatMessage(GSData message) {
		var mtype = message.GetString("mtype");
		if (string.IsNullOrEmpty(mtype)) {
			return null;
		}
		
		// when and _id are read once and shared by every case below.
		var when = message.GetLong("when");
		var _id = message.GetGSData("_id").GetString("$oid");
		
		switch (mtype) {
		case MSG_TYPE_PLAYER_JOINED:
			// When "when" is absent, the timestamp falls back to the local current time, the same
			// rule used by the other two cases.
			return new ClanChatPlayerJoinedMessage() {
				playerID = message.GetString("pid"),
				playerDisplayName = message.GetString("pname"),
				memberCount = message.GetInt("memberCount").GetValueOrDefault(),
				timestamp = when.HasValue ? Utils.GetDateTimeFromEpochTime(when.Value) : DateTime.Now,
				id = _id
			};

		case MSG_TYPE_PLAYER_LEFT:
			// Besides the player who left, this carries the leader id and name from "leaderid" and
			// "leadername".
			return new ClanChatPlayerLeftMessage() {
				playerID = message.GetString("pid"),
				playerDisplayName = message.GetString("pname"),
				newLeaderID = message.GetString("leaderid"),
				newLeaderDisplayName = message.GetString("leadername"),
				memberCount = message.GetInt("memberCount").GetValueOrDefault(),
				timestamp = when.HasValue ? Utils.GetDateTimeFromEpochTime(when.Value) : DateTime.Now,
				id = _id
			};
		  
		case MSG_TYPE_GIFT_REQUEST:
			// The whole "request" object is passed to ClanGiftRequest to parse.
			return new ClanChatGiftRequestMessage() {
				request = new ClanGiftRequest(message.GetGSData("request")),
				timestamp = when.HasValue ? Utils.GetDateTimeFromEpochTime(when.Value) : DateTime.Now,
				id = _id
			};
		  
		case MSG_TYPE_JOIN_REQUEST:
			return null;

		case MSG_TYPE_NEW_WEEK:
			return null;

		case MSG_TYPE_RAID_VICTORY:
			return null;

		default:
			return null;
		}
	}
}

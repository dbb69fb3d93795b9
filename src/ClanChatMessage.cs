using System;

/// <summary>
/// One entry of the clan chat. Two messages with the same id are the same entry, so a newer copy
/// of a message (e.g. a gift request whose progress changed) replaces the older one.
/// </summary>
public abstract class ClanChatMessage
{
	/// <summary>
	/// TEXT must stay 0: the chat manager sends only messages of type 0.
	/// </summary>
	public enum Type
	{
		TEXT = 0,
		PLAYER_JOINED,
		PLAYER_LEFT,
		NEW_WEEK_STARTED,
		JOIN_REQUEST,
		GIFT_REQUEST,
		RAID_VICTORY
	}

	/// <summary>
	/// The server's id of the message.
	/// </summary>
	public string id { get; set; }

	/// <summary>
	/// When it was posted, in UTC.
	/// </summary>
	public DateTime timestamp { get; set; }

	public abstract Type type { get; }

	public override bool Equals(object _other)
	{
		ClanChatMessage other = _other as ClanChatMessage;
		return other != null && other.type == type && other.id == id;
	}

	public override int GetHashCode()
	{
		return id != null ? id.GetHashCode() : 0;
	}
}

/// <summary>
/// A line written by a clan member.
/// </summary>
public class ClanChatTextMessage : ClanChatMessage
{
	public string senderID { get; set; }
	public string senderDisplayName { get; set; }
	public string text { get; set; }

	public override Type type { get { return Type.TEXT; } }
}

/// <summary>
/// A player joined the clan, which now has memberCount members.
/// </summary>
public class ClanChatPlayerJoinedMessage : ClanChatMessage
{
	public string playerID { get; set; }
	public string playerDisplayName { get; set; }
	public int memberCount { get; set; }

	public override Type type { get { return Type.PLAYER_JOINED; } }
}

/// <summary>
/// A player left the clan; when the leader left, the new leader is named.
/// </summary>
public class ClanChatPlayerLeftMessage : ClanChatMessage
{
	public string playerID { get; set; }
	public string playerDisplayName { get; set; }
	public string newLeaderID { get; set; }
	public string newLeaderDisplayName { get; set; }
	public int memberCount { get; set; }

	public override Type type { get { return Type.PLAYER_LEFT; } }
}

/// <summary>
/// A member asks the clan for a gift.
/// </summary>
public class ClanChatGiftRequestMessage : ClanChatMessage
{
	public ClanGiftRequest request { get; set; }

	public override Type type { get { return Type.GIFT_REQUEST; } }
}

/// <summary>
/// A player asks to join the clan.
/// </summary>
public class ClanChatJoinRequestMessage : ClanChatMessage
{
	public override Type type { get { return Type.JOIN_REQUEST; } }
}

/// <summary>
/// A new clan week has started.
/// </summary>
public class ClanChatNewWeekStartedMessage : ClanChatMessage
{
	public override Type type { get { return Type.NEW_WEEK_STARTED; } }
}

/// <summary>
/// The clan won a raid.
/// </summary>
public class ClanChatRaidVictoryMessage : ClanChatMessage
{
	public override Type type { get { return Type.RAID_VICTORY; } }
}

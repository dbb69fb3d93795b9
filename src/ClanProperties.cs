/*
 * Reads a clan's settings and member list from GameSparks data, marking the object invalid when no
 * data is given; missing numbers become 0 and each member entry becomes a ClanMember.
 */
using System.Collections.Generic;

using GameSparks.Core;

public class ClanProperties
{
    public bool valid { get; set; }
	public string gsid { get; set; }
	public string uuid { get; set; }
	public string displayName { get; set; }
	public string description { get; set; }
	public string icon { get; set; }
	public string location { get; set; }
	public Clan.Mode mode { get; set; }
	public int requiredRank { get; set; }
	public int capacity { get; set; }
	public int memberCount { get; set; }
	public int score { get; set; }
	public int league { get; set; }
	public ClanMember[] members { get; set; }

	public ClanProperties()
	{
		valid = true;
	}

	public ClanProperties(GSData data)
	{
		if (data == null)
		{
			valid = false;
			return;
		}

		valid = true;
		int? m = data.GetInt("mode");
		int? rr = data.GetInt("requiredRank");
		int? mc = data.GetInt("maxMemberCount");
		int? cmc = data.GetInt("memberCount");
		int? s = data.GetInt("score");
		int? l = data.GetInt("league");

		gsid = data.GetString("teamId");
		uuid = data.GetString("uuid");
		displayName = data.GetString("name");
		description = data.GetString("description");
		icon = data.GetString("icon");
		location = data.GetString("location");
		// A missing mode casts 0 to Clan.Mode.
		mode = (Clan.Mode)(m ?? 0);
		requiredRank = rr ?? 0;
		// capacity comes from the maxMemberCount key, while memberCount holds the current count.
		capacity = mc ?? 0;
		memberCount = cmc ?? 0;
		score = s ?? 0;
		league = l ?? 0;

		List<GSData> members = data.GetGSDataList("members");
		List<ClanMember> memberL = new List<ClanMember>();
		// Without a members list the array stays null rather than empty, so callers must check
		// before iterating; a null entry inside the list still yields a ClanMember with valid
		// false.
		if (members != null)
		{
			foreach (GSData member in members)
			{
				ClanMember c = new ClanMember(member);
				memberL.Add(c);
			}

			this.members = memberL.ToArray();
		}
		else
		{
			this.members = null;
		}
	}
}

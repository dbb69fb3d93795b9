/*
 * Wraps one clan member read from GameSparks data; a null source yields an instance marked invalid
 * with its other fields unset.
 */
using GameSparks.Core;

public class ClanMember
{
	public enum Role
	{
		INVALID = -1,
		LEADER = 0,
		ADMIN = 1,
		NONE = 2
	}

	public bool valid { get; set; }
	public string gsid { get; set; }
	public Role role { get; set; }
	public string displayName { get; set; }
	public string portrait { get; set; }
	public int rank { get; set; }

	public ClanMember()
	{
		valid = true;
	}

	public ClanMember(GSData data)
	{
		if (data == null)
		{
			valid = false;
			return;
		}

		valid = true;
		int? r = data.GetInt("role");
		int? k = data.GetInt("rank");

		gsid = data.GetString("id");
		displayName = data.GetString("name");
		portrait = data.GetString("portrait");
		// A missing role defaults to 2, NONE, and a missing rank to 0.
		role = (Role)(r.HasValue ? r.Value : 2);
		rank = k.HasValue ? k.Value : 0;
	}
}

/*
 * Holds the fixed table of clan icon ids and their texture paths, and maps ids to paths. ICONS has
 * sixty entries with ids "icon000" to "icon059", and the picker pages read it in order by index.
 * GetPath builds a dictionary from ICONS on first use and reuses it for later lookups. Null, empty
 * or unknown ids resolve to the default icon path, so callers always get a path to load.
 */
using System.Collections.Generic;

public class ClanIcons
{
	public struct Entry
	{
		public string id;

		public string path;

		public Entry(string _id, string _path)
		{
			id = _id;
			path = _path;
		}
	}

	/// <summary>
	/// Same path as the first entry of ICONS, used as the fallback for unknown ids.
	/// </summary>
	public const string DEFAULT_ICON = "UI/Clans/UI_Clan_Icon_000";

	/// <summary>
	/// Array order sets the order shown in the picker: page 0 gets entries 0 to 19, page 1 entries
	/// 20 to 39.
	/// </summary>
	public static readonly Entry[] ICONS = new Entry[60]
	{
		new Entry("icon000", "UI/Clans/UI_Clan_Icon_000"),
		new Entry("icon001", "UI/Clans/UI_Clan_Icon_001"),
		new Entry("icon002", "UI/Clans/UI_Clan_Icon_002"),
		new Entry("icon003", "UI/Clans/UI_Clan_Icon_003"),
		new Entry("icon004", "UI/Clans/UI_Clan_Icon_004"),
		new Entry("icon005", "UI/Clans/UI_Clan_Icon_005"),
		new Entry("icon006", "UI/Clans/UI_Clan_Icon_006"),
		new Entry("icon007", "UI/Clans/UI_Clan_Icon_007"),
		new Entry("icon008", "UI/Clans/UI_Clan_Icon_008"),
		new Entry("icon009", "UI/Clans/UI_Clan_Icon_009"),
		new Entry("icon010", "UI/Clans/UI_Clan_Icon_010"),
		new Entry("icon011", "UI/Clans/UI_Clan_Icon_011"),
		new Entry("icon012", "UI/Clans/UI_Clan_Icon_012"),
		new Entry("icon013", "UI/Clans/UI_Clan_Icon_013"),
		new Entry("icon014", "UI/Clans/UI_Clan_Icon_014"),
		new Entry("icon015", "UI/Clans/UI_Clan_Icon_015"),
		new Entry("icon016", "UI/Clans/UI_Clan_Icon_016"),
		new Entry("icon017", "UI/Clans/UI_Clan_Icon_017"),
		new Entry("icon018", "UI/Clans/UI_Clan_Icon_018"),
		new Entry("icon019", "UI/Clans/UI_Clan_Icon_019"),
		new Entry("icon020", "UI/Clans/UI_Clan_Icon_020"),
		new Entry("icon021", "UI/Clans/UI_Clan_Icon_021"),
		new Entry("icon022", "UI/Clans/UI_Clan_Icon_022"),
		new Entry("icon023", "UI/Clans/UI_Clan_Icon_023"),
		new Entry("icon024", "UI/Clans/UI_Clan_Icon_024"),
		new Entry("icon025", "UI/Clans/UI_Clan_Icon_025"),
		new Entry("icon026", "UI/Clans/UI_Clan_Icon_026"),
		new Entry("icon027", "UI/Clans/UI_Clan_Icon_027"),
		new Entry("icon028", "UI/Clans/UI_Clan_Icon_028"),
		new Entry("icon029", "UI/Clans/UI_Clan_Icon_029"),
		new Entry("icon030", "UI/Clans/UI_Clan_Icon_030"),
		new Entry("icon031", "UI/Clans/UI_Clan_Icon_031"),
		new Entry("icon032", "UI/Clans/UI_Clan_Icon_032"),
		new Entry("icon033", "UI/Clans/UI_Clan_Icon_033"),
		new Entry("icon034", "UI/Clans/UI_Clan_Icon_034"),
		new Entry("icon035", "UI/Clans/UI_Clan_Icon_035"),
		new Entry("icon036", "UI/Clans/UI_Clan_Icon_036"),
		new Entry("icon037", "UI/Clans/UI_Clan_Icon_037"),
		new Entry("icon038", "UI/Clans/UI_Clan_Icon_038"),
		new Entry("icon039", "UI/Clans/UI_Clan_Icon_039"),
		new Entry("icon040", "UI/Clans/UI_Clan_Icon_040"),
		new Entry("icon041", "UI/Clans/UI_Clan_Icon_041"),
		new Entry("icon042", "UI/Clans/UI_Clan_Icon_042"),
		new Entry("icon043", "UI/Clans/UI_Clan_Icon_043"),
		new Entry("icon044", "UI/Clans/UI_Clan_Icon_044"),
		new Entry("icon045", "UI/Clans/UI_Clan_Icon_045"),
		new Entry("icon046", "UI/Clans/UI_Clan_Icon_046"),
		new Entry("icon047", "UI/Clans/UI_Clan_Icon_047"),
		new Entry("icon048", "UI/Clans/UI_Clan_Icon_048"),
		new Entry("icon049", "UI/Clans/UI_Clan_Icon_049"),
		new Entry("icon050", "UI/Clans/UI_Clan_Icon_050"),
		new Entry("icon051", "UI/Clans/UI_Clan_Icon_051"),
		new Entry("icon052", "UI/Clans/UI_Clan_Icon_052"),
		new Entry("icon053", "UI/Clans/UI_Clan_Icon_053"),
		new Entry("icon054", "UI/Clans/UI_Clan_Icon_054"),
		new Entry("icon055", "UI/Clans/UI_Clan_Icon_055"),
		new Entry("icon056", "UI/Clans/UI_Clan_Icon_056"),
		new Entry("icon057", "UI/Clans/UI_Clan_Icon_057"),
		new Entry("icon058", "UI/Clans/UI_Clan_Icon_058"),
		new Entry("icon059", "UI/Clans/UI_Clan_Icon_059")
	};

	/// <summary>
	/// Built lazily by the first call to GetPath and kept for the life of the program.
	/// </summary>
	private static Dictionary<string, string> m_pathsByID = null;

	public static string GetPath(string id)
	{
		if (m_pathsByID == null)
		{
			m_pathsByID = new Dictionary<string, string>();
			for (int i = 0; i < ICONS.Length; i++)
			{
				// Dictionary.Add throws on a duplicate key, so every id in ICONS must be unique.
				m_pathsByID.Add(ICONS[i].id, ICONS[i].path);
			}
		}
		// The null and empty check comes first because a dictionary lookup throws on a null key.
		if (!string.IsNullOrEmpty(id) && m_pathsByID.ContainsKey(id))
		{
			return m_pathsByID[id];
		}
		// An id missing from the table, such as a removed icon, displays the default icon.
		return "UI/Clans/UI_Clan_Icon_000";
	}
}

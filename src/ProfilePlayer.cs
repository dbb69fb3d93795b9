/*
 * Holds the player's core stats: team and roster sizes, currency and token balances, stamina and
 * revive caps, rank, xp, starter pet, portrait, display name and the name edit count. Reset reads
 * starting sizes and balances from Config, passing a fallback number with each key. Load uses the
 * same Config lookups for any of those keys missing from the data. Property setters clamp numbers
 * into range, and Load applies only some of those clamps. Balances and caps are held as
 * ObscuredInt and convert to and from int implicitly.
 */
using UnityEngine;
using GameSparks.Core;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class ProfilePlayer : ProfileEntryBase
{
    const string DEFAULT_PLAYER_NAMES_PREFIX = "Guest";

    int m_teamSize;
    int m_rosterCapacity;
    int m_rosterSlotsPurchased;
    ObscuredInt m_staminaCap;
    ObscuredInt m_reviveCap;
    ObscuredInt m_gold;
    ObscuredInt m_credits;
    ObscuredInt m_gachaTokens;
    ObscuredInt m_rank;
    ObscuredInt m_xp;
    string m_starterPet;
    string m_displayName;
    string m_portrait;
    int m_displayNameEditCount;

	public ProfilePlayer() : base()
	{
		m_key = "player";
	}

	public override void Reset()
	{
        m_teamSize = 4;
        m_rosterCapacity = Config.Instance.GetValue<int>("ProfileRosterInitialCapacity", 20);
        m_rosterSlotsPurchased = 0;
        m_credits = Config.Instance.GetValue<int>("ProfileCreditsInitialValue", 0);
        m_gold = Config.Instance.GetValue<int>("ProfileGoldInitialValue", 0);
        m_gachaTokens = Config.Instance.GetValue<int>("ProfileGachaTokensInitialValue", 0);
        m_staminaCap = Config.Instance.GetValue<int>("ProfileStaminaInitialValue", 5);
        m_reviveCap = 0;
        m_xp = 0;
        m_rank = 0;
		m_starterPet = string.Empty;
        // The default name is "Guest" followed by the GameSparksManager uuid with every '#'
        // removed, so a uuid of "ab#12" gives "Guestab12". With no manager instance the name is
        // just "Guest".
        m_displayName = GameSparksManager.instance != null ? string.Format("{0}{1}", DEFAULT_PLAYER_NAMES_PREFIX, GameSparksManager.instance.uuid.Replace("#", string.Empty)) : DEFAULT_PLAYER_NAMES_PREFIX;
        m_portrait = "fire-drillbot-1";
        m_displayNameEditCount = 0;
	}

	public override void Load (GSData data, int version)
	{
        // The ?? operator covers a missing key, and the clamp then keeps the team between 1 and 4:
        // a stored 0 loads as 1 and a stored 7 as 4. A missing key gives 1, not Reset's 4.
        m_teamSize = Mathf.Clamp(data.GetInt("teamSize") ?? 1, 1, 4);
        m_rosterCapacity = Mathf.Max(1, data.GetInt("rosterCapacity") ?? Config.Instance.GetValue<int>("ProfileRosterInitialCapacity", 20));
        // From here to staminaCap and reviveCap, values are taken as stored, without the setters'
        // clamps. Only xp and rank below are raised to 0.
        m_rosterSlotsPurchased = data.GetInt("rosterSlotsPurchased") ?? 0;
        m_credits = data.GetInt("credits") ?? Config.Instance.GetValue<int>("ProfileCreditsInitialValue", 0);
        m_gold = data.GetInt("gold") ?? Config.Instance.GetValue<int>("ProfileGoldInitialValue", 0);
        m_gachaTokens = data.GetInt("gachaTokens") ?? Config.Instance.GetValue<int>("ProfileGachaTokensInitialValue", 0);
        m_staminaCap = data.GetInt("staminaCap") ?? Config.Instance.GetValue<int>("ProfileStaminaInitialValue", 5);
        m_reviveCap = data.GetInt("reviveCap") ?? 0;
        m_xp = Mathf.Max(0, data.GetInt("xp") ?? 0);
        m_rank = Mathf.Max(0, data.GetInt("rank") ?? 0);
        m_starterPet = data.GetString ("starterPet");
        m_displayNameEditCount = data.GetInt("displayNameEditCount") ?? 0;
        // The portrait is cleared first, so a profile without the key loads with an empty portrait
        // instead of Reset's default.
        m_portrait = string.Empty;
        if (data.ContainsKey("portrait"))
            m_portrait = data.GetString ("portrait");

        // The guest name is rebuilt on every load and is replaced only when the data stores a
        // name.
        m_displayName = GameSparksManager.instance != null ? string.Format("{0}{1}", DEFAULT_PLAYER_NAMES_PREFIX, GameSparksManager.instance.uuid.Replace("#", string.Empty)) : DEFAULT_PLAYER_NAMES_PREFIX;
        if (data.ContainsKey("displayName"))
			m_displayName = data.GetString ("displayName");
	}

	public override GSData Save ()
	{
		var data = new GSRequestData ();
        data.AddNumber ("teamSize", m_teamSize);
        data.AddNumber ("rosterCapacity", m_rosterCapacity);
        data.AddNumber ("rosterSlotsPurchased", m_rosterSlotsPurchased);
        data.AddNumber ("staminaCap", m_staminaCap);
        data.AddNumber ("reviveCap", m_reviveCap);
        data.AddNumber ("credits", m_credits);
        data.AddNumber ("gold", m_gold);
        data.AddNumber ("gachaTokens", m_gachaTokens);
        data.AddNumber ("xp", m_xp);
        data.AddNumber ("rank", m_rank);
		data.AddString ("starterPet", m_starterPet);
		data.AddString ("portrait", m_portrait);
		data.AddString ("displayName", m_displayName);
        data.AddNumber("displayNameEditCount", m_displayNameEditCount);

		return data;
	}

	public int teamSize
    {
        get { return m_teamSize; }
        // Same 1 to 4 range as Load.
        set { m_teamSize = Mathf.Clamp(value, 1, 4); }
    }

    public int rosterCapacity
    {
        get { return m_rosterCapacity; }
        set { m_rosterCapacity = Mathf.Max(1, value); }
    }

    public int rosterSlotsPurchased
    {
        get { return m_rosterSlotsPurchased; }
        set { m_rosterSlotsPurchased = Mathf.Max(0, value); }
    }

    public int staminaCap
    {
        get { return m_staminaCap; }
        // The stamina cap cannot go below 1, while the revive cap and the balances can reach 0.
        set { m_staminaCap = Mathf.Max(1, value); }
    }

    public int reviveCap
    {
        get { return m_reviveCap; }
        set { m_reviveCap = Mathf.Max(0, value); }
    }

    public int gold
    {
        get { return m_gold; }
        set { m_gold = Mathf.Max(0, value); }
    }

    public int credits
    {
        get { return m_credits; }
        set { m_credits = Mathf.Max(0, value); }
    }

    public int gachaTokens
    {
        get { return m_gachaTokens; }
        set { m_gachaTokens = Mathf.Max(0, value); }
    }

    public int rank
    {
        get { return m_rank; }
        set { m_rank = Mathf.Max(0, value); }
    }

    public int xp
    {
        get { return m_xp; }
        set { m_xp = Mathf.Max(0, value); }
    }

    public string starterPet
    {
        get { return m_starterPet; }
        set { m_starterPet = value; }
    }

  
    public string displayName
    {
        get { return m_displayName; }
        set { m_displayName = value; }
    }

    public string portrait
    {
        get { return m_portrait; }
        set { m_portrait = value; }
    }

    public int displayNameEditCount
    {
        get { return m_displayNameEditCount; }
        // Unlike the numeric setters above, this one stores the value without a clamp.
        set { m_displayNameEditCount = value; }
    }
}

using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Class to define player rank properties.
/// </summary>
public class PlayerRankProperties
{
	/// <summary>
	/// The index.
	/// </summary>
	private int m_index;

	/// <summary>
	/// The xp required to reach this rank.
	/// </summary>
	private int m_xp;

	/// <summary>
	/// The stamina capacity.
	/// </summary>
	private int m_staminaCap;

	/// <summary>
	/// The roster capacity.
	/// </summary>
	private int m_rosterCapacity;

	/// <summary>
	/// The player revive cap.
	/// </summary>
	private int m_reviveCap;

	/// <summary>
	/// The gold reward.
	/// </summary>
	private int m_gold;

	/// <summary>
	/// The rewards.
	/// </summary>
	private List<string> m_rewards;

	/// <summary>
	/// Initializes a new instance of the <see cref="PlayerRankProperties"/> class.
	/// </summary>
	/// <param name="xml">The XML node for this Properties instance.</param>
	public PlayerRankProperties(XmlNode xml)
	{
		// Missing attributes default to 0. A rank with xp 0 is passed straight through by
		// AddPlayerXP.
		m_xp = XMLHelper.GetAttributeInt(xml, "xp", 0);
		m_staminaCap = XMLHelper.GetAttributeInt(xml, "staminaCap", 0);
		m_rosterCapacity = XMLHelper.GetAttributeInt(xml, "rosterCapacity", 0);
		m_reviveCap = XMLHelper.GetAttributeInt(xml, "reviveCap", 0);
		m_gold = XMLHelper.GetAttributeInt(xml, "gold", 0);
		m_rewards = new List<string>();
		foreach (XmlNode node in xml.SelectNodes("Rewards/Reward"))
		{
			// A Reward without an id adds an empty string to the list.
			m_rewards.Add(XMLHelper.GetAttributeString(node, "id", string.Empty));
		}
	}

	/// <summary>
	/// Gets or sets the index.
	/// </summary>
	public int index
	{
		// index is never set by the constructor; it stays 0 until assigned.
		get
		{
			return m_index;
		}
		set
		{
			m_index = value;
		}
	}

	/// <summary>
	/// Gets xp required to reach this rank.
	/// </summary>
	public int xp
	{
		get
		{
			return m_xp;
		}
	}

	/// <summary>
	/// Gets the stamina capacity.
	/// </summary>
	public int staminaCap
	{
		get
		{
			return m_staminaCap;
		}
	}

	/// <summary>
	/// Gets the roster capacity.
	/// </summary>
	public int rosterCapacity
	{
		get
		{
			return m_rosterCapacity;
		}
	}

	/// <summary>
	/// Gets the player revive cap.
	/// </summary>
	public int reviveCap
	{
		get
		{
			return m_reviveCap;
		}
	}

	/// <summary>
	/// Gets the gold reward.
	/// </summary>
	public int gold
	{
		get
		{
			return m_gold;
		}
	}

	/// <summary>
	/// Gets the rewards.
	/// </summary>
	public List<string> rewards
	{
		get
		{
			return m_rewards;
		}
	}
}

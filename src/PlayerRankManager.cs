using System.Xml;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A Manager class to handle PlayerRank instances.
/// </summary>
public class PlayerRankManager : ManagerBase
{
	/// <summary>
	/// The path to the XML file containing the PlayerRank definitions.
	/// </summary>
	private const string PATH = "XML/PlayerRanks.xml";

	/// <summary>
	/// The collection of PlayerRank properties.
	/// </summary>
	private PlayerRankProperties[] m_ranks;

	/// <summary>
	/// The Singleton instance of this class.
	/// </summary>
	private static PlayerRankManager m_instance = null;

	/// <summary>
	/// Gets Instance of this Singleton class.
	/// </summary>
	public static PlayerRankManager Instance
	{
		get
		{
			return m_instance;
		}
	}

	/// <summary>
	/// Callback sent when the script is loaded compiled, used to set the Singleton instance.
	/// </summary>
	public void Awake()
	{
		if (m_instance != null)
		{
			Object.Destroy(gameObject);
			return;
		}
		m_instance = this;
	}

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	public override void Init()
	{
		XmlDocument xml = null;
		try
		{
			xml = Utils.GetXMLDocument(PATH);
		}
		catch (System.Exception)
		{
			return;
		}
		XmlNodeList nodes = xml.SelectNodes("PlayerRanks/PlayerRank");
		// Rank indices follow the order of the nodes in the XML, so the file must list ranks from
		// lowest to highest.
		m_ranks = new PlayerRankProperties[nodes.Count];
		for (int i = 0; i < m_ranks.Length; ++i)
		{
			m_ranks[i] = new PlayerRankProperties(nodes[i]);
		}
		m_initialized = true;
	}

	/// <summary>
	/// Gets the player ranks.
	/// </summary>
	public PlayerRankProperties[] ranks
	{
		get
		{
			return m_ranks;
		}
	}

	/// <summary>
	/// Add player xp and rank up if needed.
	/// </summary>
	/// <returns>Whether the player ranked up.</returns>
	/// <param name="xp">The xp to add.</param>
	public bool AddPlayerXP(int xp)
	{
		// At the last rank, no further XP is stored. Zero or negative XP is also ignored.
		if (Profile.Instance.player.rank >= m_ranks.Length - 1 || xp <= 0)
		{
			return false;
		}

		int rank = Profile.Instance.player.rank;
		int xpCurrent = Profile.Instance.player.xp;

		int tempRank = rank;
		int tempXPCurrent = xpCurrent;
		int tempXPtoAdd = xp;

		// XP left over on reaching the top rank is discarded, because the loop stops there.
		while (tempXPtoAdd > 0 && tempRank < m_ranks.Length - 1)
		{
			// Each rank's xp is the amount needed within that rank, and progress resets to 0 on
			// each step. For example, at xp 80/100 adding 50 gives the next rank with 30.
			if (tempXPCurrent + tempXPtoAdd < m_ranks[tempRank].xp)
			{
				tempXPCurrent += tempXPtoAdd;
				tempXPtoAdd = 0;
			}
			else
			{
				tempXPtoAdd -= (m_ranks[tempRank].xp - tempXPCurrent);
				tempXPCurrent = 0;
				tempRank++;
			}
		}

		if (tempRank > Profile.Instance.player.rank)
		{
			EventManager.RaiseOnPlayerRankIncreased(tempRank);
			AnalyticsManager.Instance.Report("player-rank-up", new Dictionary<string, string>()
			{
				{
					"fromRank",
					(rank + 1).ToString()
				},
				{
					"toRank",
					(tempRank + 1).ToString()
				}
			});
		}

		Profile.Instance.player.rank = tempRank;
		Profile.Instance.player.xp = tempXPCurrent;

		if (tempRank > rank)
		{
			// Stamina is refilled up to the new cap but never lowered if the player already has
			// more.
			Profile.Instance.stamina.currentStamina = System.Math.Max(Profile.Instance.stamina.currentStamina, m_ranks[tempRank].staminaCap);
			Profile.Instance.player.staminaCap = m_ranks[tempRank].staminaCap;
			// Purchased roster slots are added on top of the new rank's base capacity.
			Profile.Instance.player.rosterCapacity = m_ranks[tempRank].rosterCapacity + Profile.Instance.player.rosterSlotsPurchased;
			Profile.Instance.player.reviveCap = m_ranks[tempRank].reviveCap;

			// Gold is granted for every rank gained, excluding the starting rank, so a multi-rank
			// jump pays each reward once.
			for (int i = tempRank; i > rank; --i)
			{
				Profile.Instance.player.gold += m_ranks[i].gold;
			}
		}
		return (tempRank > rank);
	}
}

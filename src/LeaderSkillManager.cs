using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Provides functionality for managing the leader skill groups and their assignment probabilities
/// </summary>
public class LeaderSkillManager : ManagerBase
{
	/// <summary>
	/// Root index file: it lists the rarity assignment probabilities and the paths of the files
	/// that hold the leader skill groups.
	/// </summary>
	private const string XML_PATH = "XML/LeaderSkills/LeaderSkills.xml";

	private Dictionary<string, LeaderSkillGroupProperties> m_leaderSkillGroups;
	/// <summary>
	/// Has one entry per rarity value from 0 to 6, created in Init. Lookups by rarity in
	/// GetProperties depend on that entry existing.
	/// </summary>
	private Dictionary<Pet.Rarity, float> m_assignmentProbabity;

    private static LeaderSkillManager m_instance;

    public LeaderSkillManager() { }

    public static LeaderSkillManager Instance
    {
        get { return m_instance; }
    }

    /// <summary>
    /// Each Awake overwrites the static instance, so the most recently woken component is the one
    /// Instance returns.
    /// </summary>
    public void Awake()
    {
        m_instance = this;
    }


	/// <summary>
	/// Setup the leader skill manager, including defining the leader skills
	/// </summary>
	public override void Init() 
	{
		#region Load Global Leader Skill Assignment Probabilities
		// If the index file fails to load, Init returns before creating either dictionary, so both
		// stay null.
		XmlDocument xmlDoc;
		try 
		{
			xmlDoc = Utils.GetXMLDocument(XML_PATH);
		}
		catch (Exception) 
		{
			return;
		}

		// Fetch all of the pet assignment probabilities
		m_assignmentProbabity = new Dictionary<Pet.Rarity, float>();

		// Seeds every rarity value from 0 to 6 with probability 0. This way, a rarity the XML does
		// not mention still has an entry and simply reads as unassignable.
		for (int i = 0; i < 7; i++) 
		{
			m_assignmentProbabity.Add((Pet.Rarity)i, 0);
		}
		foreach (XmlNode node in xmlDoc.SelectNodes("LeaderSkills/AssignmentProbabilities/AssignmentProbability")) 
		{
			// A rarity listed twice in the XML keeps the value of its last entry.
			Pet.Rarity rarity = Pet.ParseRarity(XMLHelper.GetAttributeString(node, "rarity", string.Empty));
			// Values outside 0..1 are clamped. For example, 1.5 becomes 1 and -0.2 becomes 0.
			float probability = Mathf.Clamp01(XMLHelper.GetAttributeFloat(node, "probability", 0));

			m_assignmentProbabity[rarity] = probability;
		}
		#endregion

		#region Load Leader Skill Groups
		// Create the group dictionary
		m_leaderSkillGroups = new Dictionary<string, LeaderSkillGroupProperties>();

		// Go through the xml files which is stored in the Files key 
		foreach (XmlNode node in xmlDoc.SelectNodes("LeaderSkills/Files/File"))
		{
			// Each File entry points to a separate XML document that holds one or more
			// LeaderSkillGroup elements.
			string path = XMLHelper.GetAttributeString(node, "path", string.Empty);
			XmlDocument groupDoc;
			try
			{
				// A group file that fails to load is logged and skipped; later files are still read.
				groupDoc = Utils.GetXMLDocument(path);
			}
			catch (Exception e) 
			{
				Debug.LogWarningFormat("Failed to load leader skill groups from '{0}' ({1})", path, e.Message);
				continue;
			}

			foreach (XmlNode groupNode in groupDoc.SelectNodes("LeaderSkills/LeaderSkillGroup")) {

				// Convert this node into a group object
				LeaderSkillGroupProperties group = new LeaderSkillGroupProperties(groupNode);

				// Make sure the group is valid, and a group with the group ID does not exist
				if (group == null || string.IsNullOrEmpty(group.id) || m_leaderSkillGroups.ContainsKey(group.id))
				{
					// Duplicate IDs are skipped rather than replaced, so the first file in the
					// index that defines a group ID wins.
					continue;
				}

				m_leaderSkillGroups.Add(group.id, group);
			}
		}
		#endregion
	}
	
	/// <summary>
	/// Gets the properties for the specified group
	/// </summary>
	/// <param name="id">Group ID</param>
	/// <returns>Accompanying group information</returns>
	public LeaderSkillGroupProperties GetGroupProperties(string id)
	{
		// Returns null for an empty or unknown ID instead of throwing.
		if (string.IsNullOrEmpty(id) || !m_leaderSkillGroups.ContainsKey(id))
		{
			return null;
		}

		return m_leaderSkillGroups[id];
	}

	/// <summary>
	/// Gets the leader skill assigned to a pet
	/// </summary>
	/// <param name="slot">Roster slot</param>
	/// <param name="pet">Pet</param>
	/// <param name="leader">Leader pet</param>
	/// <returns>Leader skill data</returns>
	public LeaderSkill GetSkill(ProfileRoster.Slot slot, Pet pet = null, Pet leader = null)
	{
		// A slot with no resolvable properties yields no skill object at all, rather than a
		// neutral one.
		LeaderSkillProperties props = GetProperties(slot);
		
		if (props == null)
		{
			return null;
		}
		
		return LeaderSkillFactory.GetLeaderSkill(props, pet, leader);
	}

	/// <summary>
	/// Gets the leader skill properties assigned to a roster slot
	/// </summary>
	/// <param name="slot">Roster slot</param>
	/// <returns>Leader skill data</returns>
	public LeaderSkillProperties GetProperties(ProfileRoster.Slot slot)
	{
		// A slot id of -1 means the slot has no pet assigned, and it resolves to no skill.
		if (slot == null || slot.id == -1 || string.IsNullOrEmpty(slot.leaderSkillID) || !m_leaderSkillGroups.ContainsKey(slot.leaderSkillID))
		{
			return null;
		}

		return GetProperties(PetManager.Instance.GetProperties(slot.petID), slot.leaderSkillID);
	}

	/// <summary>
	/// Gets the leader skill properties of a group for a pet
	/// </summary>
	/// <param name="petProps">Pet properties</param>
	/// <param name="skillID">Group ID</param>
	/// <returns>Leader skill data</returns>
	public LeaderSkillProperties GetProperties(PetProperties petProps, string skillID)
	{
		if (petProps == null || string.IsNullOrEmpty(skillID) || !m_leaderSkillGroups.ContainsKey(skillID))
		{
			return null;
		}

		// Make sure the rarity has a non-zero assignment probability
		if (m_assignmentProbabity[petProps.rarity] > 0)
		{
			// Groups hold at most one skill per rarity. A pet whose rarity the group does not
			// cover gets null.
			if (m_leaderSkillGroups[skillID].skills.ContainsKey(petProps.rarity))
			{
				return m_leaderSkillGroups[skillID].skills[petProps.rarity];
			}
		}

		return null;
	}

	/// <summary>
	/// Assigns a skill to a pet
	/// </summary>
	/// <param name="elemental"></param>
	/// <returns></returns>
	public string AssignSkill(Character.ElementalType elemental)
	{
		// Make sure the group is valid
		if (elemental == Character.ElementalType.NONE || m_leaderSkillGroups == null)
		{
			return string.Empty;
		}

		List<string> groupIDs = new List<string>();
		List<float> probabilities = new List<float>();

		// Gathers every group that can be given to a pet of this element, together with its
		// weight, for the weighted random pick below.
		foreach (LeaderSkillGroupProperties group in m_leaderSkillGroups.Values)
		{
			// Make sure the group has a non-zero group probability
			if (group.probability > 0)
			{
				// Make sure the group has an element that matches the provided element
				// OR
				// The group has "NONE" elements, meaning it has leader skills for every element
				if (group.elemental == elemental || group.elemental == Character.ElementalType.NONE)
				{
					// Get the group with the assigned probabilities
					groupIDs.Add(group.id);
					probabilities.Add(group.probability);
				}
			}
		}

		// Weighted pick. For example, weights 0.5 and 1.5 give the second group three times the
		// chance of the first. The returned index lines up with groupIDs because both lists were
		// filled in the same order.
		int groupIndex = Utils.GetRandomItemByProbability(probabilities);

		return groupIDs[groupIndex];
	}

	/// <summary>
	/// Assigns a skill to a pet
	/// </summary>
	/// <param name="props"></param>
	/// <returns></returns>
	public string AssignSkill(PetProperties props)
	{
		// Make sure the group is valid
		if (props == null || m_leaderSkillGroups == null)
		{
			return string.Empty;
		}

		// The pet's rarity does not affect which group is chosen. Rarity only matters later, when
		// the skill properties are looked up.
		return AssignSkill(props.elementalType);
	}

	/// <summary>
	/// Gets the attack boost amount if the current pet has one, otherwise 1
	/// </summary>
	/// <param name="skill"></param>
	/// <param name="pet"></param>
	/// <returns></returns>
	public float GetAttackModifier(LeaderSkillProperties skill, PetProperties pet)
	{
		// Make sure the skill and pet to copy are valid
		if (skill == null || pet == null)
		{
			return 1f;
		}

		switch(skill.type)
		{
			case LeaderSkill.Type.ATTACK_BOOST:
			{
				AttackBoostLeaderSkillProperties p = skill as AttackBoostLeaderSkillProperties;
				// A skill element of NONE applies the boost to pets of every element.
				if (pet.elementalType == p.elementalType || p.elementalType == Character.ElementalType.NONE)
				{
					return p.boost;
				}
				return 1f;
			}
			// The combined skill's single boost value is used for both attack and hit points.
			case LeaderSkill.Type.ATTACK_AND_HIT_POINTS_BOOST:
			{
				AttackAndHitPointsBoostLeaderSkillProperties p = skill as AttackAndHitPointsBoostLeaderSkillProperties;
				if (pet.elementalType == p.elementalType || p.elementalType == Character.ElementalType.NONE)
				{
					return p.boost;
				}
				return 1f;
			}
			default:
			{
				return 1f;
			}
		}
	}

	/// <summary>
	/// Gets the hit points boost amount if the current pet has one, otherwise 1
	/// </summary>
	/// <param name="skill"></param>
	/// <param name="pet"></param>
	/// <returns></returns>
	public float GetHitPointsModifier(LeaderSkillProperties skill, PetProperties pet)
	{
		// Make sure the skill and pet to copy are valid
		if (skill == null || pet == null)
		{
			return 1f;
		}

		switch(skill.type)
		{

			case LeaderSkill.Type.HIT_POINTS_BOOST:
			{
				HitPointsBoostLeaderSkillProperties p = skill as HitPointsBoostLeaderSkillProperties;
				if (pet.elementalType == p.elementalType || p.elementalType == Character.ElementalType.NONE)
				{
					return p.boost;
				}
				return 1f;
			}
			case LeaderSkill.Type.ATTACK_AND_HIT_POINTS_BOOST:
			{
				AttackAndHitPointsBoostLeaderSkillProperties p = skill as AttackAndHitPointsBoostLeaderSkillProperties;
				if (pet.elementalType == p.elementalType || p.elementalType == Character.ElementalType.NONE)
				{
					return p.boost;
				}
				return 1f;
			}
			default:
			{
				return 1f;
			}
		}
	}

	
	/// <summary>
	/// Gets a list of the keys (IDs) of the leader skill groups (useful for iterating through the groups)
	/// </summary>
	public Dictionary<string, LeaderSkillGroupProperties>.KeyCollection ids
	{
		// Throws if Init never created the dictionary.
		get { return m_leaderSkillGroups.Keys; }
	}
}

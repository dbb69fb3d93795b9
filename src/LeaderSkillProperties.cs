/*
 * Describes leader skills loaded from XML. A base properties class reads the attributes every
 * skill shares. A mana-boost subclass adds an element, a turn interval and an amount, which its
 * runtime skill uses to grant mana on every Nth turn. The skill type is set by subclass Load
 * overrides. Group ID and tier are never read from XML and are assigned afterwards through their
 * setters.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;


public class LeaderSkillProperties
{
	protected LeaderSkill.Type m_type;
	protected Pet.Rarity m_rarity;
	
	protected string m_titleStringID;
	protected string m_descriptionStringID;
	protected string m_hudImage;
	protected string m_menuImage;
	protected string m_groupID;
	protected int m_tier;

	/// <summary>
	/// Maps each element to the string ID of its display name. NONE maps to the all-elements entry,
	/// which matches the rule that a NONE skill applies to every element. Looking up an element
	/// missing from this table throws KeyNotFoundException.
	/// </summary>
	protected static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_STRING_ID = new Dictionary<Character.ElementalType, string>()
	{
		{ Character.ElementalType.FIRE,		   "LEADER_SKILL_ELEMENTAL_FIRE"  },
		{ Character.ElementalType.WATER, 	   "LEADER_SKILL_ELEMENTAL_WATER" },
		{ Character.ElementalType.NATURE, 	   "LEADER_SKILL_ELEMENTAL_NATURE"},
		{ Character.ElementalType.LIGHT,       "LEADER_SKILL_ELEMENTAL_LIGHT" },
		{ Character.ElementalType.DARK,		   "LEADER_SKILL_ELEMENTAL_DARK"  },
		{ Character.ElementalType.NONE, 	   "LEADER_SKILL_ELEMENTAL_ALL"   }
	};

	public LeaderSkillProperties(XmlNode xml)
	{
		// Because Load is virtual, this call already runs the most derived override, so a
		// subclass's Load executes before that subclass's own constructor body.
		Load(xml);
	}

	/// <summary>
	/// Overrides must call base.Load so the shared attributes are read. m_type stays at its enum
	/// default unless an override sets it.
	/// </summary>
	public virtual void Load(XmlNode xml)
	{
		m_rarity = Pet.ParseRarity(XMLHelper.GetAttributeString(xml, "rarity", string.Empty));
		m_titleStringID = XMLHelper.GetAttributeString(xml, "title", string.Empty);
		m_descriptionStringID = XMLHelper.GetAttributeString(xml, "description", string.Empty);
		m_hudImage = XMLHelper.GetAttributeString(xml, "hudImage", string.Empty);
		m_menuImage = XMLHelper.GetAttributeString(xml, "menuImage", string.Empty);
	}
	
	public virtual LeaderSkill.Type type
	{
		get { return m_type; }
	}
	
	public virtual Pet.Rarity rarity
	{
		get { return m_rarity; }
	}

	public virtual string titleStringID
	{
		get { return m_titleStringID; }
	}

	public virtual string descriptionStringID
	{
		get { return m_descriptionStringID; }
	}

	public virtual string hudImage
	{
		get { return m_hudImage; }
	}

	public virtual string menuImage
	{
		get { return m_menuImage; }
	}

	public virtual string groupID
	{
		get { return m_groupID; }
		set { m_groupID = value; }
	}

	public virtual int tier
	{
		get { return m_tier; }
		set { m_tier = value; }
	}

	public virtual string GetFormattedDescription()
	{
		return string.Empty;
	}
}

public class ManaBoostLeaderSkill : LeaderSkill
{
	private ManaBoostLeaderSkillProperties m_properties;

	public ManaBoostLeaderSkill(ManaBoostLeaderSkillProperties properties, Pet pet, Pet leader) : base(pet, leader)
	{
		m_properties = properties;
	}

	public override Type type	{	get { return Type.MANA_BOOST;	} }
	public override LeaderSkillProperties properties { get { return m_properties; } }

	public override int GetManaBonus(int turnCount)
	{
		// Returns 0 when no pet is attached or when the turn or element doesn't match. With
		// turnCount 4 and value 1, turns 4, 8 and 12 each give 1 mana and every other turn gives
		// 0. Turn 0 gives nothing even though 0 % 4 == 0.
		if (m_pet != null)
		{
			// Make sure the turn count is greater than 0, and the turn count is divisible by the property's specified turn to apply the bonus
			if (turnCount > 0 && turnCount % m_properties.turnCount == 0)
			{
				// Only pets of the skill's element (or any element for NONE) get the bonus
				if (m_pet.elementalType == m_properties.elementalType || m_properties.elementalType == Character.ElementalType.NONE)
				{
					return m_properties.value;
				}
			}
		}

		return 0;
	}
}

public class ManaBoostLeaderSkillProperties : LeaderSkillProperties
{
	private Character.ElementalType m_elementalType;
	private int m_turnCount; // How many turns before the mana boost takes affect
	private int m_value; // How many mana to add to the pet

	public ManaBoostLeaderSkillProperties(XmlNode xml) : base(xml)
	{
		Load(xml);
	}
	
	public override void Load(XmlNode xml)
	{
		base.Load(xml);
		
		m_type	  = LeaderSkill.Type.MANA_BOOST;
		m_elementalType = Character.ParseElementalType(XMLHelper.GetAttributeString(xml, "elemental", string.Empty));
		// When the attributes are missing, the skill boosts every 4 turns and gives 1 mana per
		// boost.
		m_turnCount = XMLHelper.GetAttributeInt(xml, "turnCount", 4);
		m_value = XMLHelper.GetAttributeInt(xml, "value", 1);
	}
	
	public Character.ElementalType elementalType { get { return m_elementalType; } }
	public int turnCount { get { return m_turnCount; } }
	public int value { get { return m_value; } }

	public override string GetFormattedDescription()
	{
		// The localized template receives the mana amount as {0}, the element's display name as
		// {1} and the turn interval as {2}.
		return string.Format(StringManager.Instance.GetString(m_descriptionStringID), 
		                     m_value, 
		                     StringManager.Instance.GetString(ELEMENTAL_STRING_ID[m_elementalType]),
		                     m_turnCount);
	}
}

/*
 * Turns one enemy definition node from XML into a fixed set of values. The constructor reads every
 * attribute and child element once, with a fallback for each missing one, and the class then
 * exposes what it stored through getters only. EnemyManager builds one of these per definition
 * file and keys its caches by the id read here. EnemyResourcesProperties holds the names of the
 * enemy's model, portrait and effects, and AttackFactory builds the optional attack settings.
 */
using UnityEngine;
using System.Xml;

public class EnemyProperties
{
	private string 						m_path 						= string.Empty; // To identify the properties.
	
	/// <summary>
	/// Key that EnemyManager stores these properties under. It is empty when the node has no id
	/// attribute, and it also prefixes the attack ids built below.
	/// </summary>
	private string						m_id						= string.Empty;
	private Enemy.Type 					m_type 						= Enemy.Type.NORMAL;
	private Character.ElementalType 	m_elementalType				= Character.ElementalType.NONE;
	/// <summary>
	/// Filled from the attackTimer attribute, not from an attribute named attackTotal; it is 1 when
	/// that attribute is absent.
	/// </summary>
	private int							m_attackTotal				= 1;
	private string						m_petID						= string.Empty;
	private float						m_hitPoints					= 1f;
	private float						m_damage					= 1f;
	
	/// <summary>
	/// Stays null when the definition has no Resources child element.
	/// </summary>
	private EnemyResourcesProperties	m_resources					= null;
	
	/// <summary>
	/// Each attack stays null when its child element is missing.
	/// </summary>
	private AttackProperties			m_primaryAttack				= null;
	private AttackProperties			m_secondaryAttack			= null;

	/// <summary>
	/// Every XMLHelper read takes a fallback, so a missing attribute leaves the same default as the
	/// field initializer. When the type or elementalType attribute is absent, its parser receives
	/// an empty string.
	/// </summary>
	public EnemyProperties(XmlNode xml, string path)
	{
		m_path						= path;
		m_id						= XMLHelper.GetAttributeString(xml,"id",string.Empty);
		m_type 						= Enemy.ParseType(XMLHelper.GetAttributeString (xml,"type",string.Empty));
		m_elementalType				= Character.ParseElementalType(XMLHelper.GetAttributeString(xml,"elementalType",string.Empty));
		m_attackTotal				= XMLHelper.GetAttributeInt(xml,"attackTimer",1);
		m_petID						= XMLHelper.GetAttributeString(xml,"petID",string.Empty);
		m_hitPoints					= XMLHelper.GetAttributeFloat(xml,"hitPoints",1f);
		m_damage					= XMLHelper.GetAttributeFloat(xml,"damage",1f);
		
		// SelectSingleNode with a bare name matches only a direct child element. If there are
		// several, the first one is used.
		XmlNode resourcesXML = xml.SelectSingleNode("Resources");
		if(resourcesXML != null)
		{
			m_resources				= new EnemyResourcesProperties(resourcesXML);
		}
		
		XmlNode attackXML = xml.SelectSingleNode("PrimaryAttack");
		if(attackXML != null)
		{
			m_primaryAttack			= AttackFactory.GetProperties(attackXML);
			// Each attack id is built from the enemy id, so primary and secondary ids of one enemy
			// always differ. For example, id "slime" yields "slime-primary-attack" and
			// "slime-secondary-attack".
			m_primaryAttack.id		= string.Format("{0}-primary-attack",m_id);
		}
		
		attackXML = xml.SelectSingleNode("SecondaryAttack");
		if(attackXML != null)
		{
			m_secondaryAttack		= AttackFactory.GetProperties(attackXML);
			m_secondaryAttack.id	= string.Format("{0}-secondary-attack",m_id);
		}
	}

	public string path
	{
		get { return m_path; }
	}
	
	public string id
	{
		get { return m_id; }
	}
	
	public Enemy.Type type
	{
		get { return m_type; }
	}

	public Character.ElementalType elementalType
	{
		get { return m_elementalType; }
	}

	public int attackTotal
	{
		get { return m_attackTotal; }
	}

	public string petID
	{
		get { return m_petID; }
	}

	public float hitPoints
	{
		get { return m_hitPoints; }
	}

	public float damage
	{
		get { return m_damage; }
	}

	public EnemyResourcesProperties resources
	{
		get { return m_resources; }
	}
	
	public AttackProperties primaryAttack
	{
		get { return m_primaryAttack; }
	}
	
	public AttackProperties secondaryAttack
	{
		get { return m_secondaryAttack; }
	}
}

/// <summary>
/// Names of the display, visual and audio assets for one enemy, read from the Resources element.
/// Every string defaults to empty when its attribute is missing, and scale defaults to 1.
/// </summary>
public class EnemyResourcesProperties
{
	private string								m_model							= string.Empty;
	private float								m_scale							= 1f;
	private string								m_portrait						= string.Empty;
	private string								m_displayName					= string.Empty;
	private	string								m_enterArenaVisualEffect		= string.Empty;
	private	string								m_enterArenaSoundEffect			= string.Empty;
	private	string								m_exitArenaVisualEffect			= string.Empty;
	private	string								m_exitArenaSoundEffect			= string.Empty;
	private	string								m_deathVisualEffect				= string.Empty;
	private string								m_deathVisualEffect2			= string.Empty;
	private	string								m_deathSoundEffect				= string.Empty;
	private string								m_signalVisualEffect			= string.Empty;
	private string								m_signalSoundEffect				= string.Empty;
	private string								m_painSoundEffect				= string.Empty;
	
	/// <summary>
	/// Each attribute is read on its own, so any subset may be given in any order.
	/// </summary>
	public EnemyResourcesProperties(XmlNode xml)
	{
		m_model							= XMLHelper.GetAttributeString(xml,"model",string.Empty);
		m_scale							= XMLHelper.GetAttributeFloat(xml,"scale",1f);
		m_displayName					= XMLHelper.GetAttributeString(xml,"displayName",string.Empty);
		m_portrait						= XMLHelper.GetAttributeString(xml,"portrait",string.Empty);
		m_enterArenaVisualEffect		= XMLHelper.GetAttributeString(xml,"enterArenaVisualEffect",string.Empty);
		m_enterArenaSoundEffect			= XMLHelper.GetAttributeString(xml,"enterArenaSoundEffect",string.Empty);
		m_exitArenaVisualEffect			= XMLHelper.GetAttributeString(xml,"exitArenaVisualEffect",string.Empty);
		m_exitArenaSoundEffect			= XMLHelper.GetAttributeString(xml,"exitArenaSoundEffect",string.Empty);
		m_deathVisualEffect				= XMLHelper.GetAttributeString(xml,"deathVisualEffect",string.Empty);
		m_deathVisualEffect2			= XMLHelper.GetAttributeString(xml,"deathVisualEffect2",string.Empty);
		m_deathSoundEffect				= XMLHelper.GetAttributeString(xml,"deathSoundEffect",string.Empty);
		m_signalVisualEffect			= XMLHelper.GetAttributeString(xml,"signalVisualEffect",string.Empty);
		m_signalSoundEffect				= XMLHelper.GetAttributeString(xml,"signalSoundEffect",string.Empty);
		m_painSoundEffect				= XMLHelper.GetAttributeString(xml,"painSoundEffect",string.Empty);
	}

	public string model
	{
		get { return m_model; }
	}
	
	public float scale
	{
		get { return m_scale; }
	}
	
	public string displayName
	{
		get { return m_displayName; }
	}
	
	public string portrait
	{
		get { return m_portrait; }
	}

	public string enterArenaVisualEffect
	{
		get { return m_enterArenaVisualEffect; }
	}

	public string enterArenaSoundEffect
	{
		get { return m_enterArenaSoundEffect; }
	}

	public string exitArenaVisualEffect
	{
		get { return m_exitArenaVisualEffect; }
	}

	public string exitArenaSoundEffect
	{
		get { return m_exitArenaSoundEffect; }
	}

	public string deathVisualEffect
	{
		get { return m_deathVisualEffect; }
	}
	
	public string deathVisualEffect2
	{
		get { return m_deathVisualEffect2; }
	}
	
	public string deathSoundEffect
	{
		get { return m_deathSoundEffect; }
	}

	public string signalVisualEffect
	{
		get { return m_signalVisualEffect; }
	}
	
	public string signalSoundEffect
	{
		get { return m_signalSoundEffect; }
	}

	public string painSoundEffect
	{
		get { return m_painSoundEffect; }
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Values parsed from one pet file (schema at the top of PetManager); missing attributes fall back to
/// the defaults below. The data editor changes some of them in place and writes the file back with
/// SaveXML.
/// </summary>
public class PetProperties
{
	/// <summary>
	/// Resources-relative path of the file this came from; SaveXML writes back to it.
	/// </summary>
	private string							m_path						= string.Empty;
	/// <summary>
	/// The parsed node is kept so SaveXML rewrites only what the editor changes and leaves every
	/// other part of the file as it was.
	/// </summary>
	private XmlNode							m_xml						= null;

	private string							m_id						= string.Empty;
	private Character.ElementalType			m_elementalType				= Character.ElementalType.NONE;
	private Pet.Rarity						m_rarity					= Pet.Rarity.COMMON;
	private Pet.Rarity						m_rarityCap					= Pet.Rarity.COMMON;
	private Pet.Category					m_category					= Pet.Category.DEFAULT;
	private float							m_drag						= 1f;
	private bool							m_placeholder				= false;
	private float							m_baseCriticalHitChance		= 0f;
	private float							m_maxCriticalHitChance		= 0f;
	private TimeSpan						m_introBonusDuration		= TimeSpan.Zero;
	private int								m_evolutionIndex			= 0;

	private PetResourcesProperties			m_resources					= null;
	private PetLevelProperties[]			m_levels					= null;
	private AttackProperties				m_specialAttack				= null;
	private PetEvolutionProperties			m_evolution					= null;

	private Dictionary<CameraManager.Event, CameraParams>				m_cameraParams	= null;
	private Dictionary<SlowMotionManager.Event, SlowMotionParams>		m_slowMotion	= null;

	public PetProperties(XmlNode xml, string path)
	{
		m_path						= path;
		m_xml						= xml;
		m_id						= XMLHelper.GetAttributeString(xml, "id", string.Empty);
		m_elementalType				= Character.ParseElementalType(XMLHelper.GetAttributeString(xml, "elementalType", string.Empty));
		m_rarity					= Pet.ParseRarity(XMLHelper.GetAttributeString(xml, "rarity", "common"));
		// Without a cap the pet cannot rise above its own rarity.
		m_rarityCap					= Pet.ParseRarity(XMLHelper.GetAttributeString(xml, "rarityCap", m_rarity.ToString()));
		m_category					= Pet.ParseCategory(XMLHelper.GetAttributeString(xml, "category", string.Empty));
		m_drag						= XMLHelper.GetAttributeFloat(xml, "drag", 1f);
		m_placeholder				= XMLHelper.GetAttributeBool(xml, "placeholder", false);
		// Chances are fractions: 0.05 is a 5% chance of a critical hit.
		m_baseCriticalHitChance		= XMLHelper.GetAttributeFloat(xml, "baseCriticalHitChance", 0f);
		m_maxCriticalHitChance		= XMLHelper.GetAttributeFloat(xml, "maxCriticalHitChance", m_baseCriticalHitChance);
		// In hours, like the gacha intervals; 0 means the pet never comes with an intro bonus.
		m_introBonusDuration		= TimeSpan.FromHours(XMLHelper.GetAttributeFloat(xml, "introBonusDuration", 0f));

		XmlNode node = xml.SelectSingleNode("Resources");
		if(node != null)
		{
			m_resources				= new PetResourcesProperties(node);
		}

		// Level 0 is the first entry; a roster slot's level indexes this array.
		List<PetLevelProperties> levels = new List<PetLevelProperties>();
		foreach(XmlNode levelXML in xml.SelectNodes("Levels/Level"))
		{
			levels.Add(new PetLevelProperties(levelXML));
		}
		m_levels					= levels.ToArray();

		node = xml.SelectSingleNode("SpecialAttack");
		if(node != null)
		{
			m_specialAttack			= AttackFactory.GetProperties(node);
			if(string.IsNullOrEmpty(m_specialAttack.id))
			{
				m_specialAttack.id	= string.Format("{0}-special-attack", m_id);
			}
		}

		// No Evolution node means the pet does not evolve.
		node = xml.SelectSingleNode("Evolution");
		if(node != null)
		{
			m_evolution				= new PetEvolutionProperties(node);
		}

		// Per-pet camera and slow motion reactions, in the shape of Camera.xml and SlowMotion.xml;
		// they take precedence over the general ones for the same event.
		foreach(XmlNode paramsXML in xml.SelectNodes("Camera/Params"))
		{
			CameraParams param = new CameraParams(paramsXML);
			if(m_cameraParams == null)
			{
				m_cameraParams = new Dictionary<CameraManager.Event, CameraParams>();
			}
			m_cameraParams[param.eventType] = param;
		}
		foreach(XmlNode paramsXML in xml.SelectNodes("SlowMotion/Params"))
		{
			SlowMotionParams param = new SlowMotionParams(paramsXML);
			if(m_slowMotion == null)
			{
				m_slowMotion = new Dictionary<SlowMotionManager.Event, SlowMotionParams>();
			}
			m_slowMotion[param.eventType] = param;
		}
	}

	/// <summary>
	/// Writes the editable values (id, element, rarities, drag, levels, evolution) into the parsed
	/// node and saves its document over Assets/Resources/path.
	/// </summary>
	public void SaveXML()
	{
		XmlElement element = (XmlElement)m_xml;
		element.SetAttribute("id", m_id);
		element.SetAttribute("elementalType", m_elementalType.ToString().ToLower());
		element.SetAttribute("rarity", m_rarity.ToString().ToLower());
		element.SetAttribute("rarityCap", m_rarityCap.ToString().ToLower());
		element.SetAttribute("drag", m_drag.ToString(CultureInfo.InvariantCulture));

		XmlNode levelsXML = m_xml.SelectSingleNode("Levels");
		if(levelsXML == null)
		{
			levelsXML = m_xml.AppendChild(m_xml.OwnerDocument.CreateElement("Levels"));
		}
		levelsXML.RemoveAll();
		foreach(PetLevelProperties level in m_levels)
		{
			level.ToXML((XmlElement)levelsXML.AppendChild(m_xml.OwnerDocument.CreateElement("Level")));
		}

		if(m_evolution != null)
		{
			XmlElement evolutionXML = (XmlElement)m_xml.SelectSingleNode("Evolution");
			if(evolutionXML == null)
			{
				evolutionXML = (XmlElement)m_xml.AppendChild(m_xml.OwnerDocument.CreateElement("Evolution"));
			}
			evolutionXML.SetAttribute("evolvesTo", m_evolution.evolvesTo);
			evolutionXML.SetAttribute("goldCost", m_evolution.goldCost.ToString(CultureInfo.InvariantCulture));
		}

		m_xml.OwnerDocument.Save(string.Format("{0}/Resources/{1}", Application.dataPath, m_path));
	}

	//==============================================================================
	//	Properties
	//==============================================================================
	public string filePath
	{
		get { return m_path; }
	}

	public string id
	{
		get { return m_id; }
		set { m_id = value; }
	}

	public Character.ElementalType elementalType
	{
		get { return m_elementalType; }
		set { m_elementalType = value; }
	}

	public Pet.Rarity rarity
	{
		get { return m_rarity; }
		set { m_rarity = value; }
	}

	/// <summary>
	/// The highest rarity this pet's evolution line reaches; the menus show stars up to it.
	/// </summary>
	public Pet.Rarity rarityCap
	{
		get { return m_rarityCap; }
		set { m_rarityCap = value; }
	}

	public Pet.Category category
	{
		get { return m_category; }
	}

	/// <summary>
	/// How fast a flying pet loses speed, as a rigidbody's linear drag.
	/// </summary>
	public float drag
	{
		get { return m_drag; }
		set { m_drag = value; }
	}

	/// <summary>
	/// Placeholder pets are not counted or shown in profiles.
	/// </summary>
	public bool placeholder
	{
		get { return m_placeholder; }
	}

	public float baseCriticalHitChance
	{
		get { return m_baseCriticalHitChance; }
	}

	public float maxCriticalHitChance
	{
		get { return m_maxCriticalHitChance; }
	}

	public TimeSpan introBonusDuration
	{
		get { return m_introBonusDuration; }
	}

	/// <summary>
	/// Position in the evolution line: 0 for a pet nothing evolves into, 1 for its evolution, and so
	/// on. PetManager sets it once every pet is loaded.
	/// </summary>
	public int evolutionIndex
	{
		get { return m_evolutionIndex; }
		set { m_evolutionIndex = value; }
	}

	public PetResourcesProperties resources
	{
		get { return m_resources; }
	}

	public PetLevelProperties[] levels
	{
		get { return m_levels; }
	}

	public AttackProperties specialAttack
	{
		get { return m_specialAttack; }
	}

	public PetEvolutionProperties evolution
	{
		get { return m_evolution; }
	}

	public Dictionary<CameraManager.Event, CameraParams> cameraParams
	{
		get { return m_cameraParams; }
	}

	public Dictionary<SlowMotionManager.Event, SlowMotionParams> slowMotion
	{
		get { return m_slowMotion; }
	}
}

/// <summary>
/// A pet's stats at one level, from a Levels/Level node.
/// </summary>
public class PetLevelProperties
{
	private int									m_xp							= 0;
	private float								m_hitPoints						= 1f;
	private float								m_damage						= 1f;
	private float								m_speed							= 1f;
	private int									m_mana							= 1;
	private int									m_upgradeCost					= 0;
	private int									m_upgradeFuelXPValue			= 0;
	private int									m_sellValue						= 0;

	public PetLevelProperties()
	{
	}

	public PetLevelProperties(XmlNode xml)
	{
		// XP needed to go from this level to the next.
		m_xp							= XMLHelper.GetAttributeInt(xml, "xp", 0);
		m_hitPoints						= XMLHelper.GetAttributeFloat(xml, "hitPoints", 1f);
		m_damage						= XMLHelper.GetAttributeFloat(xml, "damage", 1f);
		// Launch speed at full power, in world units per second.
		m_speed							= XMLHelper.GetAttributeFloat(xml, "speed", 1f);
		// Turns (or ally assists) that fill the special attack.
		m_mana							= XMLHelper.GetAttributeInt(xml, "mana", 1);
		// Gold for the whole level's XP; partial XP costs its share.
		m_upgradeCost					= XMLHelper.GetAttributeInt(xml, "upgradeCost", 0);
		// XP this pet gives when used up to upgrade another one.
		m_upgradeFuelXPValue			= XMLHelper.GetAttributeInt(xml, "upgradeFuelXPValue", 0);
		m_sellValue						= XMLHelper.GetAttributeInt(xml, "sellValue", 0);
	}

	public void ToXML(XmlElement xml)
	{
		xml.SetAttribute("xp", m_xp.ToString(CultureInfo.InvariantCulture));
		xml.SetAttribute("hitPoints", m_hitPoints.ToString(CultureInfo.InvariantCulture));
		xml.SetAttribute("damage", m_damage.ToString(CultureInfo.InvariantCulture));
		xml.SetAttribute("speed", m_speed.ToString(CultureInfo.InvariantCulture));
		xml.SetAttribute("mana", m_mana.ToString(CultureInfo.InvariantCulture));
		xml.SetAttribute("upgradeCost", m_upgradeCost.ToString(CultureInfo.InvariantCulture));
		xml.SetAttribute("upgradeFuelXPValue", m_upgradeFuelXPValue.ToString(CultureInfo.InvariantCulture));
		xml.SetAttribute("sellValue", m_sellValue.ToString(CultureInfo.InvariantCulture));
	}

	public int xp { get { return m_xp; } set { m_xp = value; } }
	public float hitPoints { get { return m_hitPoints; } set { m_hitPoints = value; } }
	public float damage { get { return m_damage; } set { m_damage = value; } }
	public float speed { get { return m_speed; } set { m_speed = value; } }
	public int mana { get { return m_mana; } set { m_mana = value; } }
	public int upgradeCost { get { return m_upgradeCost; } }
	public int upgradeFuelXPValue { get { return m_upgradeFuelXPValue; } set { m_upgradeFuelXPValue = value; } }
	public int sellValue { get { return m_sellValue; } set { m_sellValue = value; } }
}

/// <summary>
/// Names of a pet's model, portrait, strings and effects; each missing attribute becomes an empty
/// string, and scale defaults to 1.
/// </summary>
public class PetResourcesProperties
{
	private string								m_model							= string.Empty;
	private float								m_scale							= 1f;
	private string								m_portrait						= string.Empty;
	private string								m_name							= string.Empty;
	private string								m_description					= string.Empty;
	private string								m_trail							= string.Empty;
	private string								m_wakeUpVisualEffect			= string.Empty;
	private string								m_wakeUpSoundEffect				= string.Empty;
	private string								m_painVisualEffect				= string.Empty;
	private string								m_painSoundEffect				= string.Empty;
	private string								m_bounceVisualEffect			= string.Empty;
	private string								m_bounceSoundEffect				= string.Empty;
	private string								m_specialFlyingVisualEffect		= string.Empty;

	public PetResourcesProperties(XmlNode xml)
	{
		// The model is a prefab path with a CircleCollider2D and a GAF clip on its root.
		m_model							= XMLHelper.GetAttributeString(xml, "model", string.Empty);
		m_scale							= XMLHelper.GetAttributeFloat(xml, "scale", 1f);
		// The portrait is a texture path; name and description are string ids.
		m_portrait						= XMLHelper.GetAttributeString(xml, "portrait", string.Empty);
		m_name							= XMLHelper.GetAttributeString(xml, "name", string.Empty);
		m_description					= XMLHelper.GetAttributeString(xml, "description", string.Empty);
		// The trail is a prefab path holding a TrailRenderer, shown while the pet flies.
		m_trail							= XMLHelper.GetAttributeString(xml, "trail", string.Empty);
		m_wakeUpVisualEffect			= XMLHelper.GetAttributeString(xml, "wakeUpVisualEffect", string.Empty);
		m_wakeUpSoundEffect				= XMLHelper.GetAttributeString(xml, "wakeUpSoundEffect", string.Empty);
		m_painVisualEffect				= XMLHelper.GetAttributeString(xml, "painVisualEffect", string.Empty);
		m_painSoundEffect				= XMLHelper.GetAttributeString(xml, "painSoundEffect", string.Empty);
		m_bounceVisualEffect			= XMLHelper.GetAttributeString(xml, "bounceVisualEffect", string.Empty);
		m_bounceSoundEffect				= XMLHelper.GetAttributeString(xml, "bounceSoundEffect", string.Empty);
		m_specialFlyingVisualEffect		= XMLHelper.GetAttributeString(xml, "specialFlyingVisualEffect", string.Empty);
	}

	public string model { get { return m_model; } }
	public float scale { get { return m_scale; } }
	public string portrait { get { return m_portrait; } }
	public string name { get { return m_name; } }
	public string description { get { return m_description; } }
	public string trail { get { return m_trail; } }
	public string wakeUpVisualEffect { get { return m_wakeUpVisualEffect; } }
	public string wakeUpSoundEffect { get { return m_wakeUpSoundEffect; } }
	public string painVisualEffect { get { return m_painVisualEffect; } }
	public string painSoundEffect { get { return m_painSoundEffect; } }
	public string bounceVisualEffect { get { return m_bounceVisualEffect; } }
	public string bounceSoundEffect { get { return m_bounceSoundEffect; } }
	public string specialFlyingVisualEffect { get { return m_specialFlyingVisualEffect; } }
}

using System.Xml;
using UnityEngine;

/// <summary>
/// Attack settings shared by every attack kind, read from an attack node (a pet's SpecialAttack, an
/// enemy's PrimaryAttack or SecondaryAttack, a pickup's or projectile's Attack). Subclasses read
/// their own extra attributes in Load after the base ones.
/// </summary>
public class AttackProperties
{
	//==============================================================================
	//	Attributes
	//==============================================================================
	protected string m_id;
	protected Attack.Type m_type;
	/// <summary>
	/// A factor on the attacker's damage; 1 deals the attacker's own damage.
	/// </summary>
	protected float m_damage;
	protected float m_speed;
	protected int m_limit;
	protected float m_cooldown;
	protected Attack.TargetSorting m_targetSorting;

	protected string m_title;
	protected string m_description;
	protected string m_hudImage;
	protected string m_menuImage;

	protected string m_startVisualEffect;
	protected string m_activeVisualEffect;
	protected string m_executeVisualEffect;
	protected string m_endVisualEffect;
	protected string m_targetVisualEffect;

	protected string m_startSoundEffect;
	protected string m_activeSoundEffect;
	protected string m_executeSoundEffect;
	protected string m_endSoundEffect;

	//==============================================================================
	//	Construction
	//==============================================================================
	/// <summary>
	/// Load re-reads every attribute from the node, so the subclasses calling it again from their
	/// own constructors end with the same values.
	/// </summary>
	public AttackProperties(XmlNode xml)
	{
		Load(xml);
	}

	public virtual void Load(XmlNode xml)
	{
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
		m_type = Attack.ParseType(XMLHelper.GetAttributeString(xml, "type", string.Empty));
		m_damage = XMLHelper.GetAttributeFloat(xml, "damage", 1f);
		// Speed is a factor on the launch speed of a pet flying with this attack armed.
		m_speed = XMLHelper.GetAttributeFloat(xml, "speed", 1f);
		// Executions allowed in one launch; 0 or less means no limit.
		m_limit = XMLHelper.GetAttributeInt(xml, "limit", 1);
		// Seconds before the same target can be hit again by this attack; 0 means no wait.
		m_cooldown = XMLHelper.GetAttributeFloat(xml, "cooldown", 0f);
		m_targetSorting = Attack.ParseTargetSorting(XMLHelper.GetAttributeString(xml, "targetSorting", string.Empty));

		m_title = XMLHelper.GetAttributeString(xml, "title", string.Empty);
		m_description = XMLHelper.GetAttributeString(xml, "description", string.Empty);
		m_hudImage = XMLHelper.GetAttributeString(xml, "hudImage", string.Empty);
		m_menuImage = XMLHelper.GetAttributeString(xml, "menuImage", string.Empty);

		m_startVisualEffect = XMLHelper.GetAttributeString(xml, "startVisualEffect", string.Empty);
		m_activeVisualEffect = XMLHelper.GetAttributeString(xml, "activeVisualEffect", string.Empty);
		m_executeVisualEffect = XMLHelper.GetAttributeString(xml, "executeVisualEffect", string.Empty);
		m_endVisualEffect = XMLHelper.GetAttributeString(xml, "endVisualEffect", string.Empty);
		m_targetVisualEffect = XMLHelper.GetAttributeString(xml, "targetVisualEffect", string.Empty);

		m_startSoundEffect = XMLHelper.GetAttributeString(xml, "startSoundEffect", string.Empty);
		m_activeSoundEffect = XMLHelper.GetAttributeString(xml, "activeSoundEffect", string.Empty);
		m_executeSoundEffect = XMLHelper.GetAttributeString(xml, "executeSoundEffect", string.Empty);
		m_endSoundEffect = XMLHelper.GetAttributeString(xml, "endSoundEffect", string.Empty);
	}

	//==============================================================================
	//	Properties
	//==============================================================================
	public string id { get { return m_id; } set { m_id = value; } }
	public Attack.Type type { get { return m_type; } }
	public float damage { get { return m_damage; } }
	public float speed { get { return m_speed; } }
	public int limit { get { return m_limit; } }
	public float cooldown { get { return m_cooldown; } }
	public Attack.TargetSorting targetSorting { get { return m_targetSorting; } }

	public string title { get { return m_title; } }
	public string description { get { return m_description; } }
	public string hudImage { get { return m_hudImage; } }
	public string menuImage { get { return m_menuImage; } }

	public string startVisualEffect { get { return m_startVisualEffect; } }
	public string activeVisualEffect { get { return m_activeVisualEffect; } }
	public string executeVisualEffect { get { return m_executeVisualEffect; } }
	public string endVisualEffect { get { return m_endVisualEffect; } }
	public string targetVisualEffect { get { return m_targetVisualEffect; } }

	public string startSoundEffect { get { return m_startSoundEffect; } }
	public string activeSoundEffect { get { return m_activeSoundEffect; } }
	public string executeSoundEffect { get { return m_executeSoundEffect; } }
	public string endSoundEffect { get { return m_endSoundEffect; } }
}

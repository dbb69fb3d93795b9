using UnityEngine;
using System.Xml;

//----------------------------------------------------
public class ProjectileProperties {
	//------------------------------------------------
	private string m_id;
	private string m_visual;                // Mesh visual representing the projectile
	private float m_radius;                 // The bounding sphere of the projectile
	private float m_homingDelay;            // Amount of movement with no homing applied
	private float m_homingMinSpeedFactor;   // Multiplier for SpeedPerSec in the Attack, this is what the reference speed would be if the homing delay is greater than the speed up
	private float m_homingMaxSpeedFactor;   // Multiplier for SpeedPerSec in the Attack, this is what the reference speed would be after the initial speed up due to homing
	private float m_homingSpeedUpDuration;	// How long to lerp between the min and max speed factor once homing has started
	private float m_homingRotationSpeed;	// What rate to rotate the scene object to face the target (simulate homing into the target)
	private float m_lifetimeMin;            // Minimum lifetime in seconds
	private float m_lifetimeMax;            // Maximum lifetime in seconds
	private bool m_rotate;                  // Whether the scene object should be rotated to face the direction of travel
	private bool m_pierce;                  // Whether the projectile passes through obstacles and hits multiple targets, or disappears after hitting 1st one
	private int m_wallBounces;              // The amount obstacles the projectile will rebound off before disappearing
	private int m_characterBounces;         // The amount of characters the projectile will rebound off before disappearing
	private string m_activeVisualEffect;    // The visual effect while the projectile is moving along
	private string m_activeSoundEffect;     // The sound effect while the projectile is moving along
	private string m_hitVisualEffect;       // The visual effect when the projectile hits a character
	private string m_hitSoundEffect;        // The sound effect when the projectile hits a character
	private string m_endVisualEffect;       // The visual effect when the projectile gets destroyed
	private string m_endSoundEffect;        // The sound effect when the projectile gets destroyed
    private float m_visualScale;                                // How much the visualised scene object should be scaled
	private AttackProperties m_attack;      // Details of the attack used when hit
	//------------------------------------------------

	//------------------------------------------------
    public ProjectileProperties(XmlNode xml)
    {
        Load(xml);
    }
	//------------------------------------------------
    public void Load(XmlNode xml)
    {
        // Load overwrites every field from attributes or their defaults, so calling it again fully
        // resets the instance. The exception is m_attack, which keeps its previous value when the
        // new node has no Attack child.
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_visual = XMLHelper.GetAttributeString(xml, "visual", string.Empty);
        m_radius = XMLHelper.GetAttributeFloat(xml, "radius", 0.1f);
        // Homing defaults: 0.5 delay, speed factor ramping from 0.5 to 1.0 over 0.5, and 90
        // rotation speed.
        m_homingDelay = XMLHelper.GetAttributeFloat(xml, "homingDelay", 0.5f);
        m_homingMinSpeedFactor = XMLHelper.GetAttributeFloat(xml, "homingMinSpeedFactor", 0.5f);
        m_homingMaxSpeedFactor = XMLHelper.GetAttributeFloat(xml, "homingMaxSpeedFactor", 1.0f);
		m_homingSpeedUpDuration = XMLHelper.GetAttributeFloat(xml, "homingSpeedUpDuration", 0.5f);
		m_homingRotationSpeed = XMLHelper.GetAttributeFloat(xml, "homingRotationSpeed", 90.0f);
        // A missing lifetime bound defaults to infinity, so a projectile with neither attribute
        // has no time limit.
        m_lifetimeMin = XMLHelper.GetAttributeFloat(xml, "lifetimeMin", Mathf.Infinity);
		m_lifetimeMax = XMLHelper.GetAttributeFloat(xml, "lifetimeMax", Mathf.Infinity);        
		m_rotate = XMLHelper.GetAttributeBool(xml, "rotate", true);        
		m_pierce = XMLHelper.GetAttributeBool(xml, "pierce", false);        
		m_wallBounces = XMLHelper.GetAttributeInt(xml, "wallBounces", 0);        
		m_characterBounces = XMLHelper.GetAttributeInt(xml, "characterBounces", 0);        
		m_activeVisualEffect = XMLHelper.GetAttributeString(xml, "activeVisualEffect", string.Empty);
		m_activeSoundEffect = XMLHelper.GetAttributeString(xml, "activeSoundEffect", string.Empty);
		m_hitVisualEffect = XMLHelper.GetAttributeString(xml, "hitVisualEffect", string.Empty);
		m_hitSoundEffect = XMLHelper.GetAttributeString(xml, "hitSoundEffect", string.Empty);
		m_endVisualEffect = XMLHelper.GetAttributeString(xml, "endVisualEffect", string.Empty);
		m_endSoundEffect = XMLHelper.GetAttributeString(xml, "endSoundEffect", string.Empty);
        // The XML attribute is named visualEffectScale even though it feeds visualScale.
        m_visualScale = XMLHelper.GetAttributeFloat(xml, "visualEffectScale", 1f);
        
        // Backwards compatability
        if (xml.Attributes["lifetime"] != null)
        {
            // This runs after lifetimeMin and lifetimeMax are read, so a legacy "lifetime"
            // attribute overrides both. For example, lifetime="2" gives a fixed 2..2 range.
            m_lifetimeMin = XMLHelper.GetAttributeFloat(xml, "lifetime", 0.0f);
            m_lifetimeMax = m_lifetimeMin;
        }
        
        // Only the first Attack child is used. Without one, attack stays null and callers must
        // check for it.
        XmlNode attackNode = xml.SelectSingleNode("Attack");
        if (attackNode != null)
        {
            m_attack = AttackFactory.GetProperties(attackNode);
        }        
	}
	//------------------------------------------------

	//------------------------------------------------
    public string id
    {
        get { return m_id; }
        // The new id is pushed into the attack too, so both ids stay equal. Writing m_id directly
        // skips this.
        set
        {
            m_id = value;
            if (m_attack != null)
            {
                m_attack.id = value;
            }
        }
    }
	//------------------------------------------------	
    public string visual
    {
        get { return m_visual; }
    }
	//------------------------------------------------
    public float radius
    {
        get { return m_radius; }
    }
	//------------------------------------------------
    public float homingDelay
    {
        get { return m_homingDelay; }
    }
	//------------------------------------------------
    public float homingMinSpeedFactor
    {
        get { return m_homingMinSpeedFactor; }
    }
	//------------------------------------------------
    public float homingMaxSpeedFactor
    {
        get { return m_homingMaxSpeedFactor; }
    }
	//------------------------------------------------
	public float homingSpeedUpDuration
	{
		get { return m_homingSpeedUpDuration; }
	}
	//------------------------------------------------
    public float homingRotationSpeed
    {
        get { return m_homingRotationSpeed; }
    }
	//------------------------------------------------
    public float lifetimeMin
    {
        get { return m_lifetimeMin; }
    }	
	//------------------------------------------------
	public float lifetimeMax
	{
        get { return m_lifetimeMax; }
	}	
	//------------------------------------------------
    public bool rotate
    {
        get { return m_rotate; }
    }
	//------------------------------------------------
    public bool pierce
    {
        get { return m_pierce; }
    }
	//------------------------------------------------
    public int wallBounces
    {
        get { return m_wallBounces; }
    }
	//------------------------------------------------
    public int characterBounces
    {
        get { return m_characterBounces; }
    }
	//------------------------------------------------
    public string activeSoundEffect
    {
        get { return m_activeSoundEffect; }
    }
	//------------------------------------------------
    public string activeVisualEffect
    {
        get { return m_activeVisualEffect; }
    }
	//------------------------------------------------
    public string hitSoundEffect
    {
        get { return m_hitSoundEffect; }
    }
	//------------------------------------------------
    public string hitVisualEffect
    {
        get { return m_hitVisualEffect; }
    }
	//------------------------------------------------
    public string endSoundEffect
    {
        get { return m_endSoundEffect; }
    }
	//------------------------------------------------
    public string endVisualEffect
    {
        get { return m_endVisualEffect; }
    }
    //------------------------------------------------
    public float visualScale
    {
        get { return m_visualScale; }
    }
	//------------------------------------------------
	public AttackProperties attack
    {
        get { return m_attack; }        
    }
	//------------------------------------------------
}
//----------------------------------------------------

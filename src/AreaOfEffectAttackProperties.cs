/*
 * Holds an area attack's settings, read from XML attribute values: radius (default 1), cone angle
 * (default 360, clamped to 0–360), execute-effect scale (default 1) and push speed (default 0). It
 * also sets the attack type to AREA_OF_EFFECT.
 */
using System;
using System.Xml;
using UnityEngine;

public class AreaOfEffectAttackProperties : AttackProperties
{
    #region Members
    private float m_radius;
    private float m_angle;
    private float m_visualEffectScale;
    private float m_pushSpeed;
    #endregion
    
    #region Constructors
    public AreaOfEffectAttackProperties(XmlNode xml)
        : base(xml)
    {
        Load(xml);
    }
    #endregion

    #region Methods
    public override void Load(XmlNode xml)
    {
        base.Load(xml);
        m_type = Attack.Type.AREA_OF_EFFECT;
        m_radius = XMLHelper.GetAttributeFloat(xml,"radius",1);
        // An out-of-range value is clamped, so 400 becomes 360 and -10 becomes 0. At 0, only
        // targets exactly along the facing direction pass the cone test.
        m_angle = Mathf.Clamp(XMLHelper.GetAttributeFloat(xml,"angle",360),0,360);
        m_visualEffectScale = XMLHelper.GetAttributeFloat(xml,"visualEffectScale",1);
        // The default of 0 turns pushing off, since the attack only pushes when pushSpeed > 0.
        m_pushSpeed = XMLHelper.GetAttributeFloat(xml,"pushSpeed",0);
    }
    #endregion

    #region Convenience methods
    public float radius { get { return m_radius; }}
    public float angle { get { return m_angle; }}
    public float visualEffectScale { get { return m_visualEffectScale; }}
    public float pushSpeed { get { return m_pushSpeed; }}
    #endregion
}

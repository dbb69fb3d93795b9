/*
 * Reads the dash-specific settings from an XML node on top of the shared attack properties and
 * exposes them read-only; the constructor runs Load right after the base constructor.
 */
using System.Xml;
using UnityEngine;

public class DashAttackProperties : AttackProperties
{
    private string m_flyingVisualEffect;
    private float m_visualEffectScale;

    private float m_trailTime;
    private float m_trailStartWidth;
    private float m_trailEndWidth;

    private float m_hittingEnemyVelocityPenalty;

    public DashAttackProperties(XmlNode xml)
        : base(xml)
    {
        Load(xml);
    }

    public override void Load(XmlNode xml)
    {
        base.Load(xml);

        // Assigned after base.Load, so the type is DASH whatever the base loaded.
        m_type = Attack.Type.DASH;

        // Missing attributes fall back to these defaults, such as scale 1 and a trail lasting 2
        // that narrows from width 2 to 0.7.
        m_flyingVisualEffect = XMLHelper.GetAttributeString(xml, "flyingVisualEffect", string.Empty);
        m_visualEffectScale = XMLHelper.GetAttributeFloat(xml, "visualEffectScale", 1.0f);
        m_trailTime = XMLHelper.GetAttributeFloat(xml, "trailTime", 2.0f);
        m_trailStartWidth = XMLHelper.GetAttributeFloat(xml, "trailStartWidth", 2.0f);
        m_trailEndWidth = XMLHelper.GetAttributeFloat(xml, "trailEndWidth", 0.7f);
        m_hittingEnemyVelocityPenalty = XMLHelper.GetAttributeFloat(xml, "hittingEnemyVelocityPenalty", 0.1f);
        // Adds 1 to whatever damage base.Load left, and each Load call raises it again: a loaded
        // 1.5 becomes 2.5.
        m_damage += 1;
    }

    public string flyingVisualEffect { get { return m_flyingVisualEffect; } }
    public float visualEffectScale { get { return m_visualEffectScale; } }
    public float trailTime { get { return m_trailTime; } }
    public float trailStartWidth { get { return m_trailStartWidth; } }
    public float trailEndWidth { get { return m_trailEndWidth; } }
    public float hittingEnemyVelocityPenalty { get { return m_hittingEnemyVelocityPenalty; } }
}

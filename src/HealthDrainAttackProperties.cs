using System.Xml;
using UnityEngine;

/// <summary>
/// XML tuning for the drain: flying effect and its scale, and the share of the damage dealt that
/// heals the player.
/// </summary>
public class HealthDrainAttackProperties : AttackProperties
{
	private string m_flyingVisualEffect;
	private float m_visualEffectScale;
	private float m_healFactor;

	public HealthDrainAttackProperties(XmlNode xml)
		: base(xml)
	{
		Load(xml);
	}

	public override void Load(XmlNode xml)
	{
		base.Load(xml);

		// The type is forced to HEALTH_DRAIN whatever the XML says.
		m_type = Attack.Type.HEALTH_DRAIN;

		m_flyingVisualEffect = XMLHelper.GetAttributeString(xml, "flyingVisualEffect", string.Empty);
		m_visualEffectScale = XMLHelper.GetAttributeFloat(xml, "visualEffectScale", 1.0f);
		// With the default of 1 the player heals as much as the target lost.
		m_healFactor = XMLHelper.GetAttributeFloat(xml, "healFactor", 1.0f);
	}

	public string flyingVisualEffect { get { return m_flyingVisualEffect; } }
	public float visualEffectScale { get { return m_visualEffectScale; } }
	public float healFactor { get { return m_healFactor; } }
}

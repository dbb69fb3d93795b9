/*
 * Reads a health buff's amount from XML as a float, which HealthBuff multiplies by the level's
 * initial hit points.
 */
using System.Xml;
using UnityEngine;

public class HealthBuffProperties : BuffProperties
{
	//------------------------------------------------------------------------/
	// Attributes
	//------------------------------------------------------------------------/
	private float m_amount;

	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	public HealthBuffProperties(XmlNode xml) : base(xml) {
		// Passes 0 as the default; with amount 0, HealthBuff calls Heal with 0.
		m_amount = XMLHelper.GetAttributeFloat(xml, "amount", 0f);
	}

	public float amount {
		get { return m_amount; }
	}

	public override float value {
		get {
			return m_amount;
		}
	}
}

/*
 * Reads a speed buff's amount from XML as a float, which SpeedBuff passes to the pet and reports
 * as its speed boost.
 */
using System.Xml;
using UnityEngine;

public class SpeedBuffProperties : BuffProperties
{
	//------------------------------------------------------------------------/
	// Attributes
	//------------------------------------------------------------------------/
	private float m_amount;

	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	public SpeedBuffProperties(XmlNode xml) : base(xml) {
		// Passes 0 as the default for the amount attribute.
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

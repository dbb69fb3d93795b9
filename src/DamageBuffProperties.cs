/*
 * Reads a damage buff's multiplier from XML on top of the shared fields, exposing it as both
 * factor and value.
 */
using System.Xml;
using UnityEngine;

public class DamageBuffProperties : BuffProperties
{
	//------------------------------------------------------------------------/
	// Attributes
	//------------------------------------------------------------------------/
	private float m_factor;

	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	public DamageBuffProperties(XmlNode xml) : base(xml) {
		// Passes 1 as the default so a missing factor attribute leaves damage unchanged, matching
		// Buff.GetDamageModifier.
		m_factor = XMLHelper.GetAttributeFloat(xml, "factor", 1f);
	}

	public float factor {
		get { return m_factor; }
	}

	/// <summary>
	/// Reports the same multiplier as factor, so a value of 1.5 means a 1.5 times damage modifier.
	/// </summary>
	public override float value {
		get {
			return m_factor;
		}
	}
}

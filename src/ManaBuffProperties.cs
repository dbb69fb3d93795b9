/*
 * Reads a mana buff's amount as a float fraction of the pet's special-attack total, which ManaBuff
 * uses to refill that counter.
 */
using System.Xml;
using UnityEngine;

public class ManaBuffProperties : BuffProperties
{
	//------------------------------------------------------------------------/
	// Attributes
	//------------------------------------------------------------------------/
	private float m_amount;

	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	public ManaBuffProperties(XmlNode xml) : base(xml) {
		// Passes 0 as the default; ManaBuff still grants at least 1 point.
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

/*
 * Reads a gold buff's integer amount from XML after the shared fields and exposes it both as
 * amount and, converted to float, as value.
 */
using System.Xml;
using UnityEngine;

public class GoldBuffProperties : BuffProperties
{
	//------------------------------------------------------------------------/
	// Attributes
	//------------------------------------------------------------------------/
	private int m_amount;

	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	public GoldBuffProperties(XmlNode xml) : base(xml) {
		// Passes 0 as the default for the amount attribute.
		m_amount = XMLHelper.GetAttributeInt(xml, "amount", 0);
	}

	public int amount {
		get { return m_amount; }
	}

	/// <summary>
	/// Converts the integer amount implicitly, so an amount of 50 reports 50f.
	/// </summary>
	public override float value {
		get {
			return m_amount;
		}
	}
}

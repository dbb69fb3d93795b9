/*
 * Reads an aiming-assist buff's settings from XML, adding a bounce count to the shared fields that
 * the base constructor parses.
 */
using System.Xml;
using UnityEngine;

public class AimingAssistBuffProperties : BuffProperties
{
	private int m_bounces;

	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	public AimingAssistBuffProperties(XmlNode xml) : base(xml) {
		// Passes 2 as the default for the bounces attribute; value is not overridden, so it stays
		// 0.
		m_bounces = XMLHelper.GetAttributeInt(xml, "bounces", 2);
	}

	public int bounces {
		get { return m_bounces; }
	}
}

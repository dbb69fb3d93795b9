/*
 * Read-only settings for one progress gate, taken from attributes of an XML node. A missing id
 * becomes empty, a missing defaultValue becomes false, and a missing reportAnalytics becomes true.
 */
using UnityEngine;
using System.Xml;

public class ProgressGateProperties
{
	private string m_id;
	private bool m_defaultValue;
	private bool m_reportAnalytics;

	public ProgressGateProperties( XmlNode xml )
	{
		m_id = XMLHelper.GetAttributeString( xml, "id", string.Empty );
		m_defaultValue = XMLHelper.GetAttributeBool( xml, "defaultValue", false );
		m_reportAnalytics = XMLHelper.GetAttributeBool( xml, "reportAnalytics", true );
	}

	public string id
	{
		get { return m_id; }
	}

	public bool defaultValue
	{
		get { return m_defaultValue; }
	}

	public bool reportAnalytics
	{
		get { return m_reportAnalytics; }
	}
}

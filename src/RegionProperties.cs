/*
 * Holds one campaign region's display, map and music settings and its ordered levels. These are
 * built from the region's XML node and can be written back as XML in the same shape. Levels are
 * kept both in load order and in a lookup by ID, and both hold the same LevelProperties objects.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Region Properties - Includes the region's display data, music and the list of
/// campaign levels that belong to it
/// </summary>
public class RegionProperties
{
	private List<LevelProperties> m_levels;
	private Dictionary<string, LevelProperties> m_levelsByID;
	
	private string m_id;
	private string m_displayName;
	private string m_mapPrefab;
	private string m_musicBossID;
	private string m_musicMainID;
	private string m_musicAmbientID;
	private int m_index;

	public RegionProperties(XmlNode xml)
	{
		FromXML(xml);
	}
	
	public void FromXML(XmlNode xml)
	{
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
		m_displayName = XMLHelper.GetAttributeString(xml, "displayName", string.Empty);
		m_mapPrefab = XMLHelper.GetAttributeString(xml, "mapPrefab", string.Empty);
		m_musicBossID = XMLHelper.GetAttributeString(xml, "musicBoss", string.Empty);
		m_musicMainID = XMLHelper.GetAttributeString(xml, "musicMain", string.Empty);
		m_musicAmbientID = XMLHelper.GetAttributeString(xml, "musicAmbient", string.Empty);

		// Create the level list
		m_levels = new List<LevelProperties>();
		m_levelsByID = new Dictionary<string, LevelProperties>();

		// Every element child node is treated as a level reference, and its "path" attribute names
		// the level file to load; comment nodes are skipped.
		foreach (XmlNode childNode in xml.ChildNodes)
		{
			if (childNode.NodeType != XmlNodeType.Element) continue;
			LevelProperties curLevel = new LevelProperties(XMLHelper.GetAttributeString(childNode, "path", string.Empty));
			
			// A duplicate level ID keeps the first definition. The later one is logged and
			// dropped, so it never takes a slot in either collection.
			if (m_levelsByID.ContainsKey(curLevel.id))
			{
				Debug.LogWarning(string.Format("Multiple definitions found for level ID '{0}'", curLevel.id));
				continue;
			}
			
			// The index is taken before adding, so it equals the level's position in m_levels and
			// stays contiguous even when duplicates are skipped. With IDs a, a, b, level b gets
			// index 1.
			curLevel.index = m_levels.Count;

			m_levels.Add(curLevel);
			m_levelsByID.Add(curLevel.id, curLevel);
		}
	}

	/// <summary>
	/// Writes only each level's path, the one level attribute FromXML reads back. The whitespace
	/// calls indent the region one tab and each Level element two tabs.
	/// </summary>
	public void ToXML(XmlWriter writer)
	{
		writer.WriteWhitespace("\n\t");
		writer.WriteStartElement("Region");
		writer.WriteAttributeString("id", m_id);
		writer.WriteAttributeString("displayName", m_displayName);
		writer.WriteAttributeString("mapPrefab", m_mapPrefab);
		writer.WriteAttributeString("musicBoss", m_musicBossID);
		writer.WriteAttributeString("musicMain", m_musicMainID);
		writer.WriteAttributeString("musicAmbient", m_musicAmbientID);
		
		foreach (LevelProperties properties in m_levels)
		{
			writer.WriteWhitespace("\n\t\t");
			writer.WriteStartElement("Level");
			writer.WriteAttributeString("path", properties.path);
			writer.WriteEndElement();
		}
		writer.WriteWhitespace("\n\t");
		writer.WriteEndElement();
	}

	// Properties
	public string id { get { return m_id; } }
	public string displayName { get { return m_displayName; } }
	public string mapPrefab { get { return m_mapPrefab; } }
	public string musicBossID { get { return m_musicBossID; } }
	public string musicMainID { get { return m_musicMainID; } }
	public string musicAmbientID { get { return m_musicAmbientID; } }
	public List<LevelProperties> levels { get { return m_levels; } }
	public Dictionary<string, LevelProperties> levelsByID { get { return m_levelsByID; } }
	/// <summary>
	/// Not read from XML. The campaign loader assigns it as the region's position in its region
	/// list.
	/// </summary>
	public int index { get { return m_index; } set { m_index = value; } }
}

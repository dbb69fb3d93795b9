using System.Collections.Generic;
using System.Xml;
using UnityEngine;

//----------------------------------------------------------------------------------------------------------
// Properties of a LevelTier, read from {REGION-ID}/{REGION-ID}.xml
//----------------------------------------------------------------------------------------------------------
public class SoloRaidTierProperties {
	//------------------------------------------------------------------------------------------------------
	// Public functions -------------------------------------------------------------------------------------
	public SoloRaidTierProperties( XmlNode _xml ) {
		FromXML( _xml );
	}

	public void FromXML( XmlNode _xml )
	{
		// Set simple values
		m_id			= XMLHelper.GetAttributeString( _xml, "id", string.Empty);
		m_musicTrack	= XMLHelper.GetAttributeString( _xml, "musicTrack", string.Empty);
		m_ambientTrack	= XMLHelper.GetAttributeString( _xml, "ambientTrack", string.Empty);
		
		// Add level properties to the list
		m_levels		= new List<LevelProperties>();
		m_levelsByID	= new Dictionary<string, LevelProperties>();
		
		// Every element child node of the tier becomes a level built from its "path" attribute.
		foreach(XmlNode n in _xml.ChildNodes) {
			if(n.NodeType != XmlNodeType.Element) continue;
			// Get info for each level
			LevelProperties level = new LevelProperties(XMLHelper.GetAttributeString(n, "path", string.Empty));
			
			// Add this level info to the world level info collections
			if(m_levelsByID.ContainsKey(level.id))
			{
				Debug.LogWarning(string.Format("Multiple definitions found for level ID '{0}'", level.id));
				continue;
			}

			// Add all to collections
			level.index = m_levels.Count;	// Used often, since levels within a region are played in sequence
			m_levels.Add(level);					// Add to ordered collection
			m_levelsByID.Add(level.id, level);		// Add to indexed collection
		} 
	}

	public void ToXML( XmlWriter _writer ) {
		_writer.WriteWhitespace("\n\t");
		// Writes the tier with its level paths only; the level ids and indices are worked out
		// again from those paths when the file is read back.
		_writer.WriteStartElement("Tier");
		_writer.WriteAttributeString( "id",				m_id );
		_writer.WriteAttributeString( "musicTrack",		m_musicTrack );
		_writer.WriteAttributeString( "ambientTrack",	m_ambientTrack );

		// Level paths
		foreach( LevelProperties level in m_levels ) {
			_writer.WriteWhitespace("\n\t\t");
			_writer.WriteStartElement("Level");
			_writer.WriteAttributeString("path", level.path);
			_writer.WriteEndElement();					
		}

		_writer.WriteWhitespace("\n\t");
		_writer.WriteEndElement();
	}

	//------------------------------------------------------------------------------------------------------
	// Public accessors -------------------------------------------------------------------------------------
	public string id					{ get { return m_id; } }
	public string musicTrack 			{ get { return m_musicTrack; } }
	public string ambientTrack 			{ get { return m_ambientTrack; } }
	public List<LevelProperties> levels 	{ get { return m_levels; } }
	public Dictionary<string, LevelProperties> levelsByID { get { return m_levelsByID; } }
	
	/// <summary>
	/// Set from outside for navigation; ToXML does not write it and FromXML does not set it.
	/// </summary>
	public int index { 
		get { return m_index; }
		set { m_index = value; }
	}

	//------------------------------------------------------------------------------------------------------
	// Private members --------------------------------------------------------------------------------------
	private List<LevelProperties>					m_levels;	// Ordered collection of level IDs
	private Dictionary<string, LevelProperties>	m_levelsByID;	// Indexed collection of level IDs

	private string m_id;					// Unique ID
	private string	m_musicTrack;
	private string	m_ambientTrack;
	

	// Can store the index of the tier for easy navigation
	private int m_index;	// But won't serialize it!
}

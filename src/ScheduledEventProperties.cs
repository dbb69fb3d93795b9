using System.Collections.Generic;
using System.Xml;
using UnityEngine;

//----------------------------------------------------------------------------------------------------------
// Properties of a Scheduled Event, read from XML/Levels/ScheduledEvents/ScheduledEvents.xml
//----------------------------------------------------------------------------------------------------------
public class ScheduledEventProperties {
	//------------------------------------------------------------------------------------------------------
	// Public types -----------------------------------------------------------------------------------------
	public enum Type {
		DEFAULT,
		PET_INTRO,
	}

	//------------------------------------------------------------------------------------------------------
	// Public functions -------------------------------------------------------------------------------------
	public ScheduledEventProperties( XmlNode _xml ) {
		// Builds the event from a <ScheduledEvent> node; each child node becomes one level.
		FromXML( _xml );
	}

	public void FromXML( XmlNode _xml ) {
		// Set values
		m_id			= XMLHelper.GetAttributeString(_xml, "id", string.Empty);
		m_type			= ParseType(XMLHelper.GetAttributeString(_xml, "type", string.Empty));
		m_displayName	= XMLHelper.GetAttributeString(_xml, "displayName", string.Empty);
		m_description	= XMLHelper.GetAttributeString(_xml, "description", string.Empty);
		m_bannerPath	= XMLHelper.GetAttributeString(_xml, "bannerPath", string.Empty);
		m_musicTrack	= XMLHelper.GetAttributeString(_xml, "musicTrack", string.Empty);
		m_ambientTrack	= XMLHelper.GetAttributeString(_xml, "ambientTrack", string.Empty);
		
		// Add level properties to the list
		m_levels		= new List<LevelProperties>();
		m_levelsByID	= new Dictionary<string, LevelProperties>();
		
		// Every element child node is read as a level; comment or whitespace nodes are skipped.
		foreach( XmlNode line in _xml.ChildNodes) {
			if( line.NodeType != XmlNodeType.Element ) continue;
			// Get info for each level
			LevelProperties level = new LevelProperties(XMLHelper.GetAttributeString(line, "path", string.Empty));
			
			// Add this level info to the world level info collections
			if( m_levelsByID.ContainsKey(level.id)) {
				Debug.LogWarning(string.Format("Multiple definitions found for level ID '{0}'", level.id));
				continue;
			}
			
			// Add all to collections
			level.index = m_levels.Count;	// Used often, since levels within a scheduled event are played in sequence (will store the index in the scheduled event, NOT the whole game!)
			m_levels.Add(level);			// Add to ordered collection
			m_levelsByID.Add(level.id, level);	// Add to indexed collection
		} 
	}

	public void ToXML( XmlWriter _writer ) {
		_writer.WriteWhitespace("\n\t");
		_writer.WriteStartElement("ScheduledEvent");
		_writer.WriteAttributeString( "id",				m_id );
		// The type is written as the string ParseType reads back ("intro" for PET_INTRO).
		_writer.WriteAttributeString( "type",			m_type == Type.PET_INTRO ? "intro" : m_type.ToString().ToLower() );
		_writer.WriteAttributeString( "displayName",	m_displayName );
		_writer.WriteAttributeString( "description",	m_description );
		_writer.WriteAttributeString( "bannerPath",		m_bannerPath );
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
	public string displayName			{ get { return m_displayName; } }
	public string description			{ get { return m_description; } }
	public Type type					{ get { return m_type; } }
	public string bannerPath 			{ get { return m_bannerPath; } }
	public string musicTrack			{ get { return m_musicTrack; } }
	public string ambientTrack			{ get { return m_ambientTrack; } }
	public List<LevelProperties> levels { get { return m_levels; } }
	public Dictionary<string, LevelProperties> levelsByID { get { return m_levelsByID; } }
	
	/// <summary>
	/// Set by ScheduledEventsManager.Load as the position in its list; ToXML does not write it.
	/// </summary>
	public int index { 
		get { return m_index; }
		set { m_index = value; }
	}

	//------------------------------------------------------------------------------------------------------
	// Private members --------------------------------------------------------------------------------------
	private List<LevelProperties>				m_levels;		// Ordered collection of level IDs
	private Dictionary<string, LevelProperties>	m_levelsByID;	// Indexed collection of level IDs
	
	private string m_id;					// Unique ID
	private string	m_displayName;		// For the UI
	private string	m_description;		// For the UI
	private Type		m_type;
	private string	m_bannerPath;
	private string	m_musicTrack;
	private string	m_ambientTrack;
	
	// Can store the index of the scheduled event for easy navigation
	private int m_index;	// But won't serialize it!

	// Helpers ----------------------------------
	public static Type ParseType(string _s) {
		// An empty or missing type gives DEFAULT, as does any value other than "intro".
		if( string.IsNullOrEmpty(_s) ) return Type.DEFAULT;
		switch(Utils.NormalizedString(_s)) {
			case "intro": return Type.PET_INTRO;
			default: 		return Type.DEFAULT;
		}
	}
}

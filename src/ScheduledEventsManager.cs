using System.Collections.Generic;
using System.Xml;
using UnityEngine;

//----------------------------------------------------------------------------------------------------------
// Properties and manager of different ScheduledEvents, read from XML/Levels/ScheduledEvents/ScheduledEvents.xml
//----------------------------------------------------------------------------------------------------------
public class ScheduledEventsManager {

	//------------------------------------------------------------------------------------------------------
	// Constants --------------------------------------------------------------------------------------------
	public const string XML_PATH = "XML/Levels/ScheduledEvents/ScheduledEvents.xml";
	
	//------------------------------------------------------------------------------------------------------
	// Public functions -------------------------------------------------------------------------------------
	public ScheduledEventsManager() {}

	// Called by LevelManager.Init() so init internal stuff is OK
	public void Init() {
		// Init only loads the XML; there is no current event or level until SetEvent and SetLevel
		// are called.
		Load();
	}

	public void NewLevel(string _eventID, string _levelID, string _path) {
	}

	// Get a specific level node
	public LevelProperties GetLevel( string _eventID, string _levelID ) {
		// Check given strings
		if( string.IsNullOrEmpty( _eventID ) || string.IsNullOrEmpty( _levelID ) || !m_eventsByID.ContainsKey( _eventID ) || m_eventsByID[_eventID] == null || ! m_eventsByID[_eventID].levelsByID.ContainsKey( _levelID ) ) return null;
		// Return matching level
		return m_eventsByID[_eventID].levelsByID[_levelID];
	}

	// Set Scheduled Event and, optionally, Scheduled Event level
	public void SetEvent(string id) {
		// An unknown id clears the current event, but the current level stays as it was until
		// SetLevel is called.
		if(string.IsNullOrEmpty(id) || !m_eventsByID.ContainsKey(id)) {
			m_currentEvent = null;
		} else {
			m_currentEvent = m_eventsByID[id];
		}
	}

	/// <summary>
	/// Call after SetEvent, because the level is only looked up inside the current event.
	/// </summary>
	public void SetLevel(string id) {
		if(m_currentEvent == null) {
			m_currentLevel = null;
		} else
		if(string.IsNullOrEmpty(id) || !m_currentEvent.levelsByID.ContainsKey(id)) {
			m_currentLevel = null;
		} else {
			m_currentLevel = m_currentEvent.levelsByID[id];
		}
	}

	//------------------------------------------------------------------------------------------------------
	// Public accessors -------------------------------------------------------------------------------------
	public ScheduledEventProperties currentEvent { get { return m_currentEvent; } }
	public LevelProperties currentLevel { get { return m_currentLevel; } }
	public List<ScheduledEventProperties> events { get { return m_events; } }
	public Dictionary<string, ScheduledEventProperties> eventsByID { get { return m_eventsByID; } }

	//------------------------------------------------------------------------------------------------------
	// Private members --------------------------------------------------------------------------------------
	private ScheduledEventProperties				m_currentEvent;
	private LevelProperties 						m_currentLevel;
	private List<ScheduledEventProperties>				m_events;	// Get event by index
	private Dictionary<string, ScheduledEventProperties>	m_eventsByID;	// Get event by ID

	//------------------------------------------------------------------------------------------------------
	// Parsing private methods ------------------------------------------------------------------------------
	// Loads the list of ScheduledEvents from XML/Levels/ScheduledEvents/ScheduledEvents.xml
	private void Load() {
		XmlDocument scheduledEvents;
		try	{
			// If loading fails, m_events and m_eventsByID stay null, and GetLevel, SetEvent and
			// ScheduleManager.Init will then throw when they read them.
			scheduledEvents = Utils.GetXMLDocument(XML_PATH);
		} catch( System.Exception e ){
			Debug.LogWarning( string.Format( "Failed to load scheduled events level index XML file from '{0}' ({1})", XML_PATH, e.Message ) );
			return;
		}
		// Add events to the list
		m_events = new List<ScheduledEventProperties>();
		m_eventsByID = new Dictionary<string,ScheduledEventProperties>();	// Init
		foreach( XmlNode line in scheduledEvents.SelectNodes( "ScheduledEvents/ScheduledEvent" ) ) {
			// Get info for each event
			ScheduledEventProperties _event = new ScheduledEventProperties( line );

			// Add this event info to the world event info collections
			if( m_eventsByID.ContainsKey(_event.id)) {
				Debug.LogWarning(string.Format("Multiple definitions found for scheduled event ID '{0}'", _event.id));
				continue;
			}

			// Add all to collections
			_event.index = m_events.Count;	// Index to match the global scheduled event index!
			m_events.Add(_event );			// Add to ordered collection
			m_eventsByID.Add(_event.id, _event );	// Add to indexed collection
		} 
	}
}

using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

/// <summary>
/// Manages the global schedule of the game.
/// </summary>
public class ScheduleManager :  ManagerBase {

	//------------------------------------------------------------------------//
	// CLASSES																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Base limited-time event entry.
	/// </summary>
	public class Entry {
		public string id;				// Unique ID, mainly to check it against the profile
		public System.DateTime startingDate;
		public System.DateTime endingDate;
		
		public Entry(string _id, System.DateTime _startingDate, System.DateTime _endingDate) {
			id = _id;
			startingDate = _startingDate;
			endingDate = _endingDate;
		}
	}


	//------------------------------------------------------------------------//
	// CONSTS																  //
	//------------------------------------------------------------------------//
	private const string XML_PATH = "XML/Schedule.xml";


	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// All the events for this month (empty list is none).
	private List<Entry> m_events;
	
	// Currently active events (subset of the previous one, based on the date of the current time).
	private List<Entry> m_activeEvents;
	private Dictionary<string, Entry> m_activeEventsByID;

	#region properties
	public List<Entry> events {
		get { return m_events; }
	}
	
	public List<Entry> activeEvents {
		get { return m_activeEvents; }
	}
	
	public Dictionary<string, Entry> activeEventsByID {
		get { return m_activeEventsByID; }
	}
	#endregion


	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Singleton pattern.
	/// </summary>
	private static ScheduleManager m_instance = null;
	public static ScheduleManager Instance {
		get { return m_instance; }
	}
	
	/// <summary>
	/// Singleton initialization.
	/// </summary>
	public void Awake() {
		if(m_instance != null) {
			Debug.LogError("Multiple instances of ScheduleManager detected");
			Destroy(this.gameObject);
			return;
		}
		m_instance = this;
	}
	
	/// <summary>
	/// Load the scheduled events from the xml.
	/// </summary>
	public override void Init() {
		m_events = new List<Entry>();
		m_activeEvents = new List<Entry>();
		m_activeEventsByID = new Dictionary<string, Entry>();
		
		// Load all scheduled events from the xml.
		XmlDocument doc = null;
		try{
			doc = Utils.GetXMLDocument(XML_PATH);
		}catch(System.Exception e){
			#if UNITY_EDITOR
			Debug.LogWarning("Couldn't load scheduled events from " + XML_PATH + "! " + e.Message);
			#endif
			return;
		}

		// Must check that scheduled events actually exist!
		HashSet<string> allEventsAvailable = new HashSet<string>();
		foreach( ScheduledEventProperties eventProp in LevelManager.Instance.scheduledEvents.events ) {
			allEventsAvailable.Add( eventProp.id );
		}

		// Iterate through all defined scheduled events
		XmlNodeList scheduledEvents = doc.SelectSingleNode("Schedule").ChildNodes;
		foreach(XmlNode scheduleNode in scheduledEvents) {
			// Get the date of the event
			string formattedDate = XMLHelper.GetAttributeString(scheduleNode, "date", string.Empty);
			if(string.IsNullOrEmpty(formattedDate) || scheduleNode.ChildNodes == null || scheduleNode.ChildNodes.Count <= 0)
				continue;
			
			// Parse given date
			// Use Regular Expressions to allow for easy date formatting (i.e. "2013/8/29 or 2013-08-29" will be parsed into "20130829")
			formattedDate = new Regex("[^0-9]").Replace(formattedDate, string.Empty);
			DateTime date;
			try {
				// Base date: start of the day specified
				date = DateTime.ParseExact(formattedDate, "yyyyMMdd", null);
				date = DateTime.SpecifyKind(date, DateTimeKind.Utc);	// We have to allow it to be UTC (leave the DateTimeKind to unspecified makes produces crashes Windows)
				date = OnlineTimeManager.NextMidnightAfterDate(date);	// HACK As the base date is 0h of day specified just move to the next one!
			} catch(System.Exception) {	// If something goes wrong, ignore this values
				continue;
			}
			
			// All good! Parse events this day
			foreach(XmlNode eventNode in scheduleNode.ChildNodes) {
				string eventID = XMLHelper.GetAttributeString(eventNode, "id", string.Empty);
				double eventDuration = Mathf.Max(0, XMLHelper.GetAttributeFloat(eventNode, "duration", 24)); // If not specified, 24h
				string eventStartTime = XMLHelper.GetAttributeString(eventNode, "startTime", string.Empty);
				if(string.IsNullOrEmpty(eventID)) continue;
				if( !allEventsAvailable.Contains( eventID ) ) continue;	// If this scheduled event is not known, skip

				// Specify event starting date and duration
				TimeSpan startTime = TimeSpan.Zero;
				if(!string.IsNullOrEmpty(eventStartTime)) {
					TimeSpan.TryParse(eventStartTime, out startTime);
				}
				m_events.Add( new Entry(eventID, date + startTime, date + startTime + TimeSpan.FromHours(eventDuration)) );
			}
		}
		
		// Done!
		m_initialized = true;
		Refresh();
	}

	/// <summary>
	/// Subscribe to external events.
	/// </summary>
	public void OnEnable() {
		EventManager.OnProfileLoaded += OnProfileLoaded;
	}
	
	/// <summary>
	/// Unsubscribe from external events.
	/// </summary>
	public void OnDisable() {
		EventManager.OnProfileLoaded -= OnProfileLoaded;
	}
	

	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Update currently active events based on current time.
	/// </summary>
	public void Refresh() {
		// Nothing if not yet initialized
		if(!m_initialized) return;
		
		// Reset currently active events
		m_activeEvents.Clear();
		m_activeEventsByID.Clear();
		
		// Wait for time manager to be ready
		if(OnlineTimeManager.Instance == null || !OnlineTimeManager.Instance.ready) return;

		// Traverse all scheduled events and check if any is currently active
		DateTime time = OnlineTimeManager.Instance.GetTime();
		foreach(Entry e in m_events) {
			if(!m_activeEventsByID.ContainsKey(e.id)						// Not added a second time for overlapping schedules
				&& e.startingDate <= time && e.endingDate > time) {	// Check current time
				// This event is active!
				m_activeEvents.Add(e);
				m_activeEventsByID.Add(e.id, e);
			}
		}

		// Check which events are in the profile and are not supposed to be active at this point (or just don't exist)
		List<string> eventsToDelete = new List<string>();	// Don't erase while iterating containers, do it after the loop
		foreach(ProfileScheduledEvents.EventEntry entry in Profile.Instance.scheduledEvents.eventEntrys.Values) {
			// Not in the active events list?
			if(!m_activeEventsByID.ContainsKey(entry.id)) {
				eventsToDelete.Add(entry.id);
			}
		}

		// Delete marked events
		foreach(string entry in eventsToDelete) {
			Profile.Instance.scheduledEvents.RemoveEvent(entry);
		}

		// Save profile if affected
		if(eventsToDelete.Count > 0) {
			Profile.Instance.Save();
		}
	}
		

	//------------------------------------------------------------------------//
	// EVENTS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// A profile has been loaded.
	/// </summary>
	private void OnProfileLoaded() {
		Refresh();
	}
}

/*
 * Records, for each scheduled event id, the event's status, end date and the status of each of its
 * levels. It saves and loads them as GameSparks data: a list of events, each holding a list of
 * levels. Unknown events read as NEW and unknown levels as UNLOCKED, so an entry only has to exist
 * once something changes. SetLevelStatus creates the event if needed, updates the level, then
 * rescans all events and marks COMPLETED any that are not yet completed and have levels that are
 * all completed.
 */
using GameSparks.Core;
using System;
using System.Collections.Generic;

//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
public class ProfileScheduledEvents : ProfileEntryBase
{
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	public class LevelEntry
	{
		/// <summary>
		/// Saved lower-case and parsed ignoring case.
		/// </summary>
		public enum Status { UNLOCKED, COMPLETED };

		public string id;
		public Status status;

		public int startCount; // Number of times the user has started this level. This field will not increment from repeated user actions only when they actually commit an action to advance the state
		/// <summary>
		/// The GSData constructor and ToGSData handle only id and status, so these counters are 0
		/// after a load.
		/// </summary>
		public int winCount;
		public int loseCount;
		public int abortCount;

		//----------------------------------------------------------------------------------------------------
		public LevelEntry(string _id, Status _status)
		{
			id = _id;
			status = _status;
			startCount = 0;
			winCount = 0;
			loseCount = 0;
			abortCount = 0;
		}

		//----------------------------------------------------------------------------------------------------
		public LevelEntry(GSData data)
		{
			id = data.GetString("id");
			// ignoreCase lets this accept the lower-case text ToGSData writes; an unknown or
			// missing status makes Enum.Parse throw.
			status = (LevelEntry.Status)Enum.Parse(typeof(LevelEntry.Status), data.GetString("status"), true /*ignoreCase*/);
		}

		//----------------------------------------------------------------------------------------------------
		public GSData ToGSData()
		{
			GSRequestData data = new GSRequestData();
				data.AddString("id", id);
				// Lower-cased name, e.g. COMPLETED is stored as "completed".
				data.AddString("status", status.ToString().ToLower());
			return data;
		}
	}

	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	public class EventEntry
	{
		public enum Status { NEW, SEEN, COMPLETED };

		public string id;
		public Status status;
		public DateTime endDate;
		/// <summary>
		/// Keyed by level id, the same id each LevelEntry holds.
		/// </summary>
		public Dictionary<string, LevelEntry> levels;

		//----------------------------------------------------------------------------------------------------
		public EventEntry(string _id, Status _status, DateTime _endDate)
		{
			id = _id;
			status = _status;
			endDate = _endDate;
			levels = new Dictionary<string, LevelEntry>();
		}

		//----------------------------------------------------------------------------------------------------
		public EventEntry(GSData data)
		{
			id = data.GetString("id");
			status = (Status)Enum.Parse(typeof(Status), data.GetString("status"), true /*ignoreCase*/);
			// .Value throws if the end date is absent; ToGSData writes it on every save, even when
			// it is default(DateTime).
			endDate = GameSparksTimeFix.GetDateUTC(data, "endDate").Value;

			levels = new Dictionary<string, LevelEntry>();
			List<GSData> levelEntries = data.GetGSDataList("levels");
			foreach(GSData levelData in levelEntries)
			{
				LevelEntry levelEntry = new LevelEntry(levelData);
				// Dictionary.Add throws on a repeated level id.
				levels.Add(levelEntry.id, levelEntry);
			}
		}

		//----------------------------------------------------------------------------------------------------
		public GSData ToGSData()
		{
			GSRequestData data = new GSRequestData();
				data.AddString("id", id);
				data.AddString("status", status.ToString().ToLower());
				GameSparksTimeFix.AddDateUTC(data, "endDate", endDate);

				List<GSData> levelDataEntries = new List<GSData>();
				foreach(LevelEntry level in levels.Values)
				{
					levelDataEntries.Add(level.ToGSData());
				}
				// Levels are written in dictionary enumeration order.
				data.AddObjectList("levels", levelDataEntries);

			return data;
		}
	}

	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	private Dictionary<string, EventEntry> m_events;

	//----------------------------------------------------------------------------------------------------
	public ProfileScheduledEvents()
	{
		m_key = "scheduledEvents";
	}

	//----------------------------------------------------------------------------------------------------
	public override void Reset()
	{
		m_events = new Dictionary<string, ProfileScheduledEvents.EventEntry>();
	}

	//----------------------------------------------------------------------------------------------------
	public override void Load(GSData data, int version)
	{
		// Replaces, rather than merges with, the current events.
		m_events = new Dictionary<string, ProfileScheduledEvents.EventEntry>();

		List<GSData> eventEntries = data.GetGSDataList("events");
		foreach(GSData eventData in eventEntries)
		{
			ProfileScheduledEvents.EventEntry eventEntry = new ProfileScheduledEvents.EventEntry(eventData);
			// A repeated event id throws.
			m_events.Add(eventEntry.id, eventEntry);
		}
	}

	//----------------------------------------------------------------------------------------------------
	public override GSData Save()
	{
		GSRequestData data = new GSRequestData();

		List<GSData> eventDataEntries = new List<GSData>();
		foreach(EventEntry eventEntry in m_events.Values)
		{
			eventDataEntries.Add(eventEntry.ToGSData());
		}
		data.AddObjectList("events", eventDataEntries);

		return data;
	}

	//----------------------------------------------------------------------------------------------------
	public Dictionary<string, ProfileScheduledEvents.EventEntry> eventEntrys
	{
		get
		{
			// Returns the live dictionary, not a copy.
			return m_events;
		}
	}

	//----------------------------------------------------------------------------------------------------
	// Removes the event from the profile's record, as though the player has never seen it. Used similarly to a SetEvent, this method intended to override
	// whatever status an event has in the profile YOU SHOULD NOT BE USING THIS. PROBABLY YOU ARE WRONG TO DO SO
	public void RemoveEvent(string id)
	{
		// An unknown id is ignored; afterwards the event reads as NEW again.
		if (m_events.ContainsKey(id))
		{
			m_events.Remove(id);
		}
	}

	//----------------------------------------------------------------------------------------------------
	// defaults to NEW
	public EventEntry.Status GetEventStatus(string id)
	{
		if (m_events.ContainsKey(id))
		{
			return m_events[id].status;
		}
		else
		{
			return ProfileScheduledEvents.EventEntry.Status.NEW; // default new if not created yet
		}
	}

	//----------------------------------------------------------------------------------------------------
	// defaults to UNLOCKED
	public LevelEntry.Status GetLevelStatus(string eventID, string levelID)
	{
		if (m_events.ContainsKey(eventID) && m_events[eventID].levels.ContainsKey(levelID))
		{
			return m_events[eventID].levels[levelID].status;
		}
		else
		{
			return ProfileScheduledEvents.LevelEntry.Status.UNLOCKED; // default unlocked if not created yet
		}
	}

	//----------------------------------------------------------------------------------------------------
	public void SetEventStatus(string id, EventEntry.Status status, DateTime endDate = default(DateTime))
	{
		// An existing entry keeps its end date and only its status changes; the endDate argument
		// is then ignored.
		if(!m_events.ContainsKey(id))
		{
			// Try to retrieve the ending date from the server if not given
			if (endDate == default(DateTime) && ScheduleManager.Instance != null && ScheduleManager.Instance.activeEventsByID != null && ScheduleManager.Instance.activeEventsByID.ContainsKey(id))
			{
				endDate = ScheduleManager.Instance.activeEventsByID[id].endingDate;
			}

			// With no date given and no matching active event, the entry keeps default(DateTime).
			EventEntry entry = new EventEntry(id, status, endDate);

			m_events.Add(entry.id, entry);
		}
		else
		{
			m_events[id].status = status;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public void SetLevelStatus(string eventID, string levelID, LevelEntry.Status status)
	{
		// If event is not even added, add event first.
		if(!m_events.ContainsKey(eventID))
		{
			// Created as NEW, then possibly promoted to COMPLETED by the scan below.
			SetEventStatus(eventID, EventEntry.Status.NEW);
		}

		// Then add or modify the level entry
		if(!m_events[eventID].levels.ContainsKey(levelID))
		{
			LevelEntry entry = new LevelEntry(levelID, status);
			m_events[eventID].levels.Add(entry.id, entry);
		}
		else
		{
			m_events[eventID].levels[levelID].status = status;
		}

		// Updated event entry state: check if event was completed after retrieving all level completion data
		foreach(KeyValuePair<string, ProfileScheduledEvents.EventEntry> evnt in m_events)
		{
			// The scan covers every event, not only eventID, and skips those already completed.
			if(evnt.Value.status != ProfileScheduledEvents.EventEntry.Status.COMPLETED)
			{
				// Starts true only when the event has levels, so an event with no levels is never
				// promoted here. Example: levels A completed and B unlocked leave the event as it
				// is; completing B then marks it COMPLETED.
				bool eventFullyCompleted = evnt.Value.levels.Count > 0;
				foreach (KeyValuePair<string, ProfileScheduledEvents.LevelEntry> lvl in evnt.Value.levels)
				{
					if (lvl.Value.status != ProfileScheduledEvents.LevelEntry.Status.COMPLETED)
					{
						eventFullyCompleted = false;
						break;
					}
				}

				if (eventFullyCompleted)
				{
					evnt.Value.status = ProfileScheduledEvents.EventEntry.Status.COMPLETED;
				}
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	public LevelEntry GetLevelEntry(string eventID, string levelID)
	{
		// Returns the stored entry itself, so changes to its fields are kept in memory.
		if (m_events.ContainsKey(eventID) && m_events[eventID].levels.ContainsKey(levelID))
		{
			return m_events[eventID].levels[levelID];
		}

		return null;
	}
}

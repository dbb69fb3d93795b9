using UnityEngine;
using System.Collections.Generic;

//----------------------------------------------------------------------------------------------------------
// Manager class for levels and their elements. Singleton.
//----------------------------------------------------------------------------------------------------------
public class LevelManager : ManagerBase
{
	//------------------------------------------------------------------------------------------------------
	// Public types -----------------------------------------------------------------------------------------
	public enum Mode
	{
		CAMPAIGN,
		SCHEDULED_EVENT,
		SOLO_RAID,
	}

	//------------------------------------------------------------------------------------------------------
	// Public functions -------------------------------------------------------------------------------------
	public static LevelManager Instance { get { return m_instance; } }

	// Component methods ------------------------
	public void Awake() 
	{
		// The most recently woken instance becomes the singleton, and the mode resets to CAMPAIGN
		// on every Awake.
		m_instance	= this;
		m_mode		= Mode.CAMPAIGN;
	}

	// Common loading point for all managers ----
	public override void Init()
	{
		// Init sub-managers
		m_campaign		= new CampaignManager();
		m_scheduledEvents	= new ScheduledEventsManager();
		m_soloRaids		= new SoloRaidsManager();

		// Sub-managers load in this order; ScheduleManager.Init reads scheduledEvents.events, so
		// this Init has to run before it.
		m_campaign.Init();
		m_scheduledEvents.Init();
		m_soloRaids.Init();

		// Update and OnProfileLoaded do nothing until this flag is set, which keeps them away from
		// sub-managers that are still null.
		m_initialized = true;
	}

	// Subscribe to profileloaded listener
	private void OnEnable() {
		EventManager.OnProfileLoaded += OnProfileLoaded;
	}

	// Unsubscribe to profileloaded listener
	private void OnDisable() {
		EventManager.OnProfileLoaded -= OnProfileLoaded;
	}

	// Check for new events from time to time
	public void Update() {
		// Just in case
		if(!m_initialized) return;

		// Solo Raids
		if(m_soloRaids != null) m_soloRaids.Update();	// Check if need to refresh daily secret level!
	}

	// Save everything
	public void Save() 
	{
	}

	/// <summary>
	/// Adds a level of one empty wave to a region, event or tier, for the level editor to fill and
	/// save at _path. The region's list of level files is edited by hand.
	/// </summary>
	public void NewLevel(Mode _mode, string _regionID, string _levelID, string _path) 
	{
		LevelProperties level = new LevelProperties();
		level.id = _levelID;
		level.path = _path;
		level.waves = new WaveProperties[] { new WaveProperties() };

		List<LevelProperties> levels = null;
		Dictionary<string, LevelProperties> levelsByID = null;
		switch(_mode) {
			case Mode.CAMPAIGN:			levels = m_campaign.regionsByID[_regionID].levels;			levelsByID = m_campaign.regionsByID[_regionID].levelsByID;			break;
			case Mode.SCHEDULED_EVENT:	levels = m_scheduledEvents.eventsByID[_regionID].levels;	levelsByID = m_scheduledEvents.eventsByID[_regionID].levelsByID;	break;
			case Mode.SOLO_RAID:		levels = m_soloRaids.tiersByID[_regionID].levels;			levelsByID = m_soloRaids.tiersByID[_regionID].levelsByID;			break;
		}
		level.index = levels.Count;
		levels.Add(level);
		levelsByID.Add(_levelID, level);
	}

	// Public accessors -------------------------
	public Mode mode { 
		get { return m_mode; }
		set { m_mode = value; }
	}

	public CampaignManager campaign {
		get { return m_campaign; }
	}

	public ScheduledEventsManager scheduledEvents {
		get { return m_scheduledEvents; }
	}

	public SoloRaidsManager soloRaids {
		get { return m_soloRaids; }
	}

	// Return the current level for the current mode
	public LevelProperties currentLevel {
		get { 
			// An unknown mode falls back to the campaign level.
			switch(m_mode)
			{
				case Mode.CAMPAIGN:			return m_campaign.currentLevel;
				case Mode.SCHEDULED_EVENT:	return m_scheduledEvents.currentLevel;
				case Mode.SOLO_RAID:		return m_soloRaids.currentLevel;
			}
			return m_campaign.currentLevel;
		}
	}

	// The current tier mode container id
	public string currentContainerID {
		get { 
			switch(m_mode)
			{
				case Mode.CAMPAIGN:			return m_campaign.currentRegion.id;
				// Throws if no scheduled event has been set, because SetEvent leaves currentEvent
				// null for an unknown id.
				case Mode.SCHEDULED_EVENT:	return m_scheduledEvents.currentEvent.id;
				case Mode.SOLO_RAID:		return m_soloRaids.currentTier.id;
			}
			return string.Empty;
		}
	}

	// Helpers
	public static Mode ParseMode(string _s) {
		// Matching uses Utils.NormalizedString, so variants such as "Solo Raid" can map here; any
		// unrecognised or empty text gives CAMPAIGN.
		switch(Utils.NormalizedString(_s)) {
			case "campaign":	return Mode.CAMPAIGN;
			case "event":		return Mode.SCHEDULED_EVENT;
			case "scheduledevent":	return Mode.SCHEDULED_EVENT;
			case "soloraid":	return Mode.SOLO_RAID;
			case "soloraids":	return Mode.SOLO_RAID;
			default:				return Mode.CAMPAIGN;
		}
	}

	//------------------------------------------------------------------------------------------------------
	// Private members --------------------------------------------------------------------------------------
	private Mode m_mode;
	private CampaignManager m_campaign;
	private ScheduledEventsManager m_scheduledEvents;
	private SoloRaidsManager m_soloRaids;

	private static LevelManager m_instance;
	
	//------------------------------------------------------------------------------------------------------
	// Event Logic ------------------------------------------------------------------------------------------
	// Something to do after a profile has been loaded?
	private void OnProfileLoaded() {
		// Ignore if not initialized
		if( !m_initialized ) return;

		// Campaign
		m_campaign.VerifyProfile();

		// Solo raids
		m_soloRaids.VerifyProfile();
	}
}

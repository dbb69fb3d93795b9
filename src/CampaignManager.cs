using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Holds the region and level definitions along with the current region and level selection. It
/// also keeps the profile's unlock state consistent with the level order.
/// </summary>
public class CampaignManager
{
    #region Variables
	public const string XML_PATH = "XML/Levels/Campaign/Levels.xml";

	private RegionProperties m_currentRegion;
	private LevelProperties m_currentLevel;

	private List<RegionProperties> m_regions;
	private Dictionary<string, RegionProperties> m_regionsByID;

	// For all levels in the campaign, this stores which enemies are part of the level
	// NOTE: This is regardless of whether or not the player has seen the enemies or not,
	// so while playing a level, this is expected to be filtered by the enemies that the
	// player has seen
	private Dictionary<string, Dictionary<string, HashSet<string>>> m_encounteredEnemies;
    #endregion

    #region Constructors
	/// <summary>
	/// Constructor
	/// </summary>
	public CampaignManager() { }
    #endregion
	
    #region Initialization
	/// <summary>
	/// Initializes the datafillcampaign data
	/// </summary>
	public void Init()
	{
		// The order matters. VerifyProfile and CollectEncounteredEnemyInfo both walk m_regions,
		// which only exists after Load.
		Load();
		
		VerifyProfile();
	
		CollectEncounteredEnemyInfo();
	}

	/// <summary>
	/// Starts (really just initializes) the given level.  We probably don't need to
	/// do this now that we're setting the target region/level before loading the
	/// level, but this allows us to avoid loading rounds/attempts, which we probably
	/// don't need to do for campaign levels.  If that changes, we can just remove this.
	/// </summary>
	/// <param name="levelID"></param>
	public void NewLevel(string regionID, string levelID, string path)
	{
	}
	#endregion
	
    #region Accessors
	/// <summary>
	/// Gets the properties for the specified level
	/// </summary>
	/// <param name="levelID">Level ID</param>
	/// <returns>Associated data</returns>
	public LevelProperties GetLevel(string regionID, string levelID)
	{
		// Make sure the level and region names are valid and the region exists
		if (string.IsNullOrEmpty(regionID) ||
			string.IsNullOrEmpty(levelID) ||
			!m_regionsByID.ContainsKey(regionID) ||
			m_regionsByID[regionID] == null ||
			!m_regionsByID[regionID].levelsByID.ContainsKey(levelID))
		{
			return null;
		}

		// Return the level data
		return m_regionsByID[regionID].levelsByID[levelID];
	}
	
	/// <summary>
	/// Gets the list of all regions
	/// </summary>
	public List<RegionProperties> regions { get { return m_regions; } }
	
	/// <summary>
	/// Gets the dictionary of regions by their ID
	/// </summary>
	public Dictionary<string, RegionProperties> regionsByID { get { return m_regionsByID; } }
    #endregion

	/// <summary>
	/// Sets the campaing manager's current region
	/// </summary>
	/// <param name="id"></param>
	public void SetRegion(string id)
	{
		// If there is no id, or the manager is uninitialized, or there is no region with
		// the given id, set the current region to null
		if (string.IsNullOrEmpty(id) || m_regionsByID == null || !m_regionsByID.ContainsKey(id))
		{
			m_currentRegion = null;
		}
		// Otherwise set the campaign manager's current region to the region with the
		// given id
		else
		{
			m_currentRegion = m_regionsByID[id];
		}
	}

	/// <summary>
	/// Sets the campaign manager's current level
	/// </summary>
	/// <param name="id"></param>
	public void SetLevel(string id)
	{
		// If the current region is null, set the current level to null
		if (m_currentRegion == null)
		{
			// A level can only be selected within the current region, so SetRegion has to be
			// called first.
			m_currentLevel = null;
		}
		// If there is no id or the current region does not have the given level,
		// set the current level to null
		else if (string.IsNullOrEmpty(id) || !m_currentRegion.levelsByID.ContainsKey(id))
		{
			m_currentLevel = null;
		}
		// Otherwise set the current level to the level with the given id
		else
		{
			m_currentLevel = m_currentRegion.levelsByID[id];
		}
	}

	/// <summary>
	/// Gets which enemies are part of the current level based on the current region/level
	/// If the player is on a non-campaign level (like debug), it returns null
	/// </summary>
	/// <returns>Hashset of enemy ids for what enemies are part of the current level</returns>
	public HashSet<string> GetEncounteredEnemies()
	{
		// If the current region/level aren't known or the current level is marked
		// as a debug level, return null
		if ((m_currentRegion == null) || (m_currentLevel == null) || m_currentLevel.debug)
		{
			return null;
		}

		return GetEncounteredEnemies(m_currentRegion.id, m_currentLevel.id);
    }

	/// <summary>
	/// Gets which enemies are part of the given level
	/// If the given region/level have not been recorded as encountered, returns null
	/// </summary>
	/// <returns>Hashset of enemy ids for what enemies are part of the given level</returns>
	public HashSet<string> GetEncounteredEnemies(string regionID, string levelID)
	{
		// Returns null both before initialisation and for IDs that were never recorded.
		if ((m_encounteredEnemies == null) ||
			!m_encounteredEnemies.ContainsKey(regionID) ||
			!m_encounteredEnemies[regionID].ContainsKey(levelID))
		{
			return null;
		}

		return m_encounteredEnemies[regionID][levelID];
	}

    #region Properties
	/// <summary>
	/// Gets the campaign manager's current region
	/// </summary>
	public RegionProperties currentRegion { get { return m_currentRegion; } }

	/// <summary>
	/// Gets the campaign manager's current level
	/// </summary>
	public LevelProperties currentLevel { get { return m_currentLevel; } }
    #endregion



    #region Data Loading / Saving
	/// <summary>
	/// Loads the campaign level index XML data
	/// </summary>
	private void Load()
	{
		// Attempt to get the level index file from the resources folder
		XmlDocument xmlDoc;
		// If the index file fails to load, a warning is logged and m_regions stays null.
		try 
		{
			xmlDoc = Utils.GetXMLDocument(XML_PATH);
		}
		catch (Exception e) 
		{
			// An error occurred while loading the file
			Debug.LogWarning(string.Format("Failed to load campaign level index XML file from '{0}' ({1})", XML_PATH, e.Message));
			return;
		}

		// Create a master list of the available regions
		m_regions = new List<RegionProperties>();
		m_regionsByID = new Dictionary<string, RegionProperties>();

		int totalLevels = 0;

		foreach (XmlNode regionNode in xmlDoc.SelectNodes("Levels/Region"))
		{
			// Load in the region data
			RegionProperties region = new RegionProperties(regionNode);

			// Make sure there is only one definition for the given region
			if (m_regionsByID.ContainsKey(region.id))
			{
				// The first definition of a region ID wins, and later duplicates are logged and
				// dropped.
				Debug.LogWarning(string.Format("Multiple definitions found for region ID '{0}'", region.id));
				continue;
			}

			// The index is the position in m_regions, which is the document order with duplicates
			// removed.
			region.index = m_regions.Count;

			// Add the region to the master lists
			m_regions.Add(region);
			m_regionsByID.Add(region.id, region);

			totalLevels += region.levels.Count;
		}
	}

	/// <summary>
	/// Performs post load / pre game logic for collecting which enemies are part of each level
	/// </summary>
	private void CollectEncounteredEnemyInfo()
	{
		System.DateTime startTime = System.DateTime.Now;

		// Master structure to store the information
		m_encounteredEnemies = new Dictionary<string, Dictionary<string, HashSet<string>>>();

		// Container to store the ids of the enemies involved in the levels.
		// We want this declared outside the loop instead of inside the loop setting it null so we can
		// re-use the heap space instead of thrashing it with new allocation and then garbage collection
		HashSet<string> curEnemyList = new HashSet<string>();

		for (int regionIdx = 0; regionIdx < m_regions.Count; ++regionIdx)
		{
			RegionProperties curRegion = m_regions[regionIdx];
			m_encounteredEnemies.Add(curRegion.id, new Dictionary<string, HashSet<string>>());

			for (int levelIdx = 0; levelIdx < curRegion.levels.Count; ++levelIdx)
			{
				LevelProperties curLevel = curRegion.levels[levelIdx];
				curEnemyList.Clear();

				// Go over every wave and add all the enemies
				for (int waveIdx = 0; waveIdx < curLevel.waves.Length; ++waveIdx)
				{
					WaveProperties curWave = curLevel.waves[waveIdx];

					for (int enemyIdx = 0; enemyIdx < curWave.enemies.Count; ++enemyIdx)
					{
						// This eliminates repetitions automatically since the list type is a hashset
						curEnemyList.Add(curWave.enemies[enemyIdx].id);
					}
				}

				// Since the hashset is getting re-used for each level, make a new copy of the hashset with the
				// current enemy ids
				m_encounteredEnemies[curRegion.id].Add(curLevel.id, new HashSet<string>(curEnemyList));
			}
		}
	}
	#endregion

	/// <summary>
	/// Verifies that the given profile matches the campaign levels data range.
	/// This essentially makes sure that level reqs are updated to match profile
	/// stuff when the profile doesn't match (or doesn't have) this data.
	/// </summary>
	public void VerifyProfile()
	{
		// Keep track of prev region/level. Make sure to initialize to first region/level.
		string prevRegionID = m_regions[0].id;
		// Prev starts as the first level itself. That first level therefore only changes status
		// when it is already COMPLETED, which means it is never unlocked here.
		string prevLevelID = m_regions[0].levels[0].id;

		// Go through all regions in the order they appear, adding regions to the profile
		// where they should go.
		foreach (RegionProperties curRegion in m_regions)
		{
			// This walk crosses region boundaries. Completing the last level of a region unlocks
			// the first level of the next region.
			foreach (LevelProperties curLevel in curRegion.levels)
			{
				// Check the status of the previous level.  If it's completed, then
				// unlock this level too if it is still locked
				if (Profile.Instance.campaign.GetLevelStatus(prevRegionID, prevLevelID) == ProfileCampaign.Status.COMPLETED)
				{
					// Only LOCKED levels are promoted. Levels that are UNLOCKED or COMPLETED keep
					// their status.
					if (Profile.Instance.campaign.GetLevelStatus(curRegion.id, curLevel.id) == ProfileCampaign.Status.LOCKED)
					{
						Profile.Instance.campaign.SetLevelStatus(curRegion.id, curLevel.id, ProfileCampaign.Status.UNLOCKED);
					}
				}

				prevRegionID = curRegion.id;
				prevLevelID = curLevel.id;
			}
		}

		// Check if any regions don't have the correct status indicated by the level statuses.
		// This is important for the case where you have an unbeaten level, but some of the
		// later levels available because of an upgrade check.
		for (int i = 0; i < m_regions.Count - 1; ++i)
		{
			RegionProperties curRegion = m_regions[i];

			// Determine wether or not the region status should be completed.
			if (curRegion != null && Profile.Instance.campaign.GetRegionStatus(curRegion.id) != ProfileCampaign.Status.COMPLETED)
			{
				bool isCompleted = true;

				// Loop through all levels to determine whether all levels in the region are completed.
				foreach (LevelProperties curLevel in curRegion.levels)
				{
					// A region with no levels counts as completed, because the loop never clears
					// the flag.
					if (Profile.Instance.campaign.GetLevelStatus(curRegion.id, curLevel.id) != ProfileCampaign.Status.COMPLETED)
					{
						isCompleted = false;
						break;
					}
				}

				// If all levels are completed, we should set the region to be completed too.
				if (isCompleted)
				{
					Profile.Instance.campaign.SetRegionStatus(curRegion.id, ProfileCampaign.Status.COMPLETED);
				}
			}
		}

		// Set up all region statuses.
		foreach (RegionProperties curRegion in m_regions)
		{
			// Writes each region's current status back through the setter, so the setter's side
			// effects run once for every region.
			Profile.Instance.campaign.SetRegionStatus(curRegion.id, Profile.Instance.campaign.GetRegionStatus(curRegion.id));
		}

		// Set the current region/level to the maximum region/level that hasn't been completed yet.
		SetRegion(Profile.Instance.campaign.maxUnlockedRegion);
		SetLevel(Profile.Instance.campaign.maxUnlockedLevelInMaxUnlockedRegion);
	}
}

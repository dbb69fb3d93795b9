/*
 * Tracks campaign progress as a map of regions to levels, each LOCKED, UNLOCKED or COMPLETED, plus
 * the furthest unlocked region and, per region, the furthest unlocked level. Reset seeds one
 * unlocked region and level from Config, and Load and Save carry the map through GSData lists. The
 * setters keep the furthest-unlocked ids current by ranking entries with the index LevelManager's
 * campaign data gives them. UnlockNextLevel calls those setters based on LevelManager's current
 * region and level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;

public class ProfileCampaign : ProfileEntryBase {

    /// <summary>
    /// Only id and status go through GSData, so the four counters are zero after every load.
    /// </summary>
    public class LevelEntry {
        public string id;
        public Status status;
        public int startCount;
        public int winCount;
        public int loseCount;
        public int abortCount;

        public LevelEntry(string _id, Status _status) {
            id = _id;
            status = _status;
            startCount = 0;
            winCount = 0;
            loseCount = 0;
            abortCount = 0;
        }

        /// <summary>
        /// Status is parsed case-insensitively because ToGSData writes it lower-cased, e.g.
        /// "unlocked" becomes UNLOCKED. A missing or unknown status string makes Enum.Parse throw.
        /// </summary>
        public LevelEntry(GSData data) {
            id = data.GetString("id");
            status = (Status)Enum.Parse(typeof(Status), data.GetString("status"), true);
        }

        public GSData ToGSData() {
            return new GSRequestData()
            .AddString("id", id)
            .AddString("status", status.ToString().ToLower());
        }
    }

    public class RegionEntry {
        public string id;
        public Status status;
        public string maxUnlockedLevel;
        public Dictionary<string, LevelEntry> levels;  // id, entry <Lazy loaded by campaign section>

        public RegionEntry(string _id, Status _status) {
            id = _id;
            status = _status;
            levels = new Dictionary<string, LevelEntry>();
        }

        /// <summary>
        /// Chains to the first constructor only to set id and create the dictionary. The status,
        /// maxUnlockedLevel and levels read from the data then replace those defaults. A repeated
        /// level id makes Add throw.
        /// </summary>
        public RegionEntry(GSData data) : this(data.GetString("id"), Status.LOCKED) {
            status = (Status)Enum.Parse(typeof(Status), data.GetString("status"), true);
            maxUnlockedLevel = data.GetString("maxUnlockedLevel");

            // Levels
            levels = new Dictionary<string, LevelEntry>();
            if (data.GetGSDataList("levels") != null) {
                foreach(GSData entry in data.GetGSDataList("levels")) {
                    LevelEntry levelEntry = new LevelEntry(entry);
                    levels.Add(levelEntry.id, levelEntry);
                }
            }
        }

        public GSData ToGSData() {
            GSRequestData data = new GSRequestData()
            .AddString("id", id)
            .AddString("status", status.ToString().ToLower())
            .AddString("maxUnlockedLevel", maxUnlockedLevel);

            // A completed region is written without its levels list. On reload its level map is
            // empty, so GetLevelStatus and GetLevelEntry report COMPLETED for any of its levels.
            if (status != Status.COMPLETED) {
                List<GSData> levelsData = new List<GSData>();
                foreach(LevelEntry entry in levels.Values) {
                    levelsData.Add(entry.ToGSData());
                }
                data.AddObjectList("levels", levelsData);
            }

            return data;
        }
    }

    public enum Status {
        LOCKED = 0,
        UNLOCKED,
        COMPLETED
    }

    // Data
    private Dictionary<string, RegionEntry> m_regions;  // id, entry
    private string m_maxUnlockedRegion;

    public ProfileCampaign() {
        m_key = "campaign";
    }
        
    /// <summary>
    /// Replaces the whole map rather than clearing it. It then seeds the starting region and level
    /// ids from Config, both UNLOCKED, and marks them as furthest unlocked.
    /// </summary>
    public override void Reset() {
        m_regions = new Dictionary<string, RegionEntry>();

        LevelEntry level = new LevelEntry(Config.Instance.GetValue<string>("ProfileInitialCampaignLevelID"), Status.UNLOCKED);
        RegionEntry region = new RegionEntry(Config.Instance.GetValue<string>("ProfileInitialCampaignRegionID"), Status.UNLOCKED);
        region.levels.Add(level.id, level);
        region.maxUnlockedLevel = level.id;
        m_regions.Add(region.id, region);
        m_maxUnlockedRegion = region.id;
    }

    /// <summary>
    /// A repeated region id makes Add throw, and Profile.FromGSData handles that by resetting this
    /// section.
    /// </summary>
    public override void Load(GSData data, int version) {
        m_maxUnlockedRegion = data.GetString("maxUnlockedRegion");

        m_regions = new Dictionary<string, RegionEntry>();
        foreach(GSData regionData in data.GetGSDataList("regions")) {
            RegionEntry entry = new RegionEntry(regionData);
            m_regions.Add(entry.id, entry);
        }
    }

    public override GSData Save() {
        GSRequestData data = new GSRequestData();
        data.AddString("maxUnlockedRegion", m_maxUnlockedRegion);

        List<GSData> regionsData = new List<GSData>();
        foreach(RegionEntry entry in m_regions.Values) {
            regionsData.Add(entry.ToGSData());
        }
        data.AddObjectList("regions", regionsData);

        return data;
    }

    // Getters/Setters
    public Dictionary<string, RegionEntry> regions {
        get { 
            return m_regions; 
        }
    }

    /// <summary>
    /// Falls back to the configured starting region while the stored id is null or empty.
    /// </summary>
    public string maxUnlockedRegion {
        get {
            if (string.IsNullOrEmpty(m_maxUnlockedRegion)) {
                return Config.Instance.GetValue<string>("ProfileInitialCampaignRegionID");
            } else {
                return m_maxUnlockedRegion;
            }
        }
    }

    /// <summary>
    /// Returns the configured starting level unless the furthest region is in the map and has a
    /// non-empty furthest level.
    /// </summary>
    public string maxUnlockedLevelInMaxUnlockedRegion {
        get {
            if (m_regions != null && !string.IsNullOrEmpty(m_maxUnlockedRegion) && m_regions.ContainsKey(m_maxUnlockedRegion) && !string.IsNullOrEmpty(m_regions[m_maxUnlockedRegion].maxUnlockedLevel)) {
                return m_regions[m_maxUnlockedRegion].maxUnlockedLevel;
            } else {
                return Config.Instance.GetValue<string>("ProfileInitialCampaignLevelID");
            }
        }
    }

    public Status GetRegionStatus(string id) {
        if (m_regions.ContainsKey(id)) {
            return m_regions[id].status;
        } else {
            return Status.LOCKED;
        }
    }

    /// <summary>
    /// Counts the COMPLETED levels stored for the region. A completed region, or one without a
    /// level map, keeps no level records, so its count comes from LevelManager's data, or 0 if that
    /// data is missing. Example: a completed region with 8 levels returns 8, and an unlocked region
    /// storing 3 levels, 2 of them COMPLETED, returns 2.
    /// </summary>
    public int GetRegionCompletedLevels(string id) {
        if (!string.IsNullOrEmpty(id) && m_regions.ContainsKey(id) && m_regions[id] != null) {
            if (m_regions[id].status == Status.COMPLETED
                || m_regions[id].levels == null) {
                if (LevelManager.Instance.initialized
                    && LevelManager.Instance.campaign != null
                    && LevelManager.Instance.campaign.regionsByID.ContainsKey(id)) {
                    return LevelManager.Instance.campaign.regionsByID[id].levels.Count;
                }
                return 0;
            }

            int completedLevelsCount = 0;
            foreach(LevelEntry level in m_regions[id].levels.Values) {
                if (level != null && level.status == Status.COMPLETED) {
                    completedLevelsCount++;
                }
            }

            return completedLevelsCount;
        }

        return 0;
    }

    public Status GetLevelStatus(string regionID, string levelID) {
        if (string.IsNullOrEmpty(regionID) || string.IsNullOrEmpty(levelID) || m_regions == null || !m_regions.ContainsKey(regionID)) {
            return Status.LOCKED;
        }
        if (m_regions[regionID].status == Status.COMPLETED) {
            return Status.COMPLETED;
        }
        if (m_regions[regionID].levels.ContainsKey(levelID)) {
            return m_regions[regionID].levels[levelID].status;
        } else {
            return Status.LOCKED;
        }
    }


    /// <summary>
    /// Adds or updates the region, then rescans every stored region. Among those LevelManager knows
    /// that aren't LOCKED, the highest index wins. Example: indices 0 COMPLETED, 1 UNLOCKED and 2
    /// LOCKED pick index 1. If none qualify, the old value stays.
    /// </summary>
    public void SetRegionStatus(string id, Status status) {
        if (!m_regions.ContainsKey(id)) {
            RegionEntry region = new RegionEntry(id, status);
            m_regions.Add(region.id, region);
        } else {
            m_regions[id].status = status;
        }
        int maxOrder = -1;
        foreach(RegionEntry region in m_regions.Values) {
            if (LevelManager.Instance != null
                && LevelManager.Instance.campaign != null
                && LevelManager.Instance.campaign.regionsByID.ContainsKey(region.id)) {
                int order = LevelManager.Instance.campaign.regionsByID[region.id].index;
                if (order >= maxOrder && region.status != Status.LOCKED) {
                    m_maxUnlockedRegion = region.id;
                    maxOrder = order;
                }
            }
        }
    }

    /// <summary>
    /// Ignores empty ids. A missing region is first created UNLOCKED, or LOCKED if the level is
    /// being locked. A COMPLETED region stores no levels, so the call returns without change.
    /// </summary>
    public void SetLevelStatus(string regionID, string levelID, Status status) {
        if (string.IsNullOrEmpty(regionID) || string.IsNullOrEmpty(levelID)) {
            return;
        }
        if (!m_regions.ContainsKey(regionID)) {
            SetRegionStatus(regionID, status == Status.LOCKED ? Status.LOCKED : Status.UNLOCKED);
        }
        if (m_regions[regionID].status == Status.COMPLETED) {
            return;
        }

        if (!m_regions[regionID].levels.ContainsKey(levelID)) {
            LevelEntry level = new LevelEntry(levelID, status);
            m_regions[regionID].levels.Add(level.id, level);
        } else {
            m_regions[regionID].levels[levelID].status = status;
        }

        // Ranks levels the same way SetRegionStatus ranks regions: the stored non-LOCKED level
        // with the highest index in LevelManager's data becomes the region's maxUnlockedLevel.
        // Levels that LevelManager doesn't know are skipped.
        int maxOrder = -1;
        foreach(LevelEntry level in m_regions[regionID].levels.Values) {
            if (level != null
                && LevelManager.Instance != null
                && LevelManager.Instance.campaign != null
                && LevelManager.Instance.campaign.regionsByID != null
                && LevelManager.Instance.campaign.regionsByID.ContainsKey(regionID)
                && LevelManager.Instance.campaign.regionsByID[regionID] != null
                && LevelManager.Instance.campaign.regionsByID[regionID].levelsByID != null
                && LevelManager.Instance.campaign.regionsByID[regionID].levelsByID.ContainsKey(level.id)
            ) {
                int order = LevelManager.Instance.campaign.regionsByID[regionID].levelsByID[level.id].index;
                if (order >= maxOrder && level.status != Status.LOCKED) {
                    m_regions[regionID].maxUnlockedLevel = level.id;
                    maxOrder = order;
                }
            }
        }
    }


    /// <summary>
    /// Uses LevelManager's current indices and has three cases. At the last level of the last
    /// region, nothing changes. At the last level of another region, that region is completed and
    /// the next region and its first level are unlocked. Otherwise the next level in the same
    /// region is unlocked. Returns the id of the region to continue in.
    /// </summary>
    public string UnlockNextLevel() {
        if (LevelManager.Instance.campaign.currentRegion.index >= LevelManager.Instance.campaign.regions.Count - 1
            && LevelManager.Instance.currentLevel.index >= LevelManager.Instance.campaign.currentRegion.levels.Count - 1
        ) {
            // last level, nothing to do
            return LevelManager.Instance.campaign.currentRegion.id;
        }
        // Example: with 5 levels in region 0, current level index 4 takes this branch, unlocks
        // region 1 and its level 0, and returns region 1's id.
        if (LevelManager.Instance.currentLevel.index >= LevelManager.Instance.campaign.currentRegion.levels.Count - 1) {
            // complete region (already complete), unlock next one
            SetRegionStatus(LevelManager.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.index].id, ProfileCampaign.Status.COMPLETED);
            SetRegionStatus(LevelManager.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.index + 1].id, ProfileCampaign.Status.UNLOCKED);
            SetLevelStatus(LevelManager.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.index + 1].id, LevelManager.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.index + 1].levels[0].id, ProfileCampaign.Status.UNLOCKED);
            // Passes m_maxUnlockedRegion as just recomputed, which is the highest-index non-locked
            // region and not necessarily the one just unlocked.
            EventManager.RaiseOnRegionUnlocked(m_maxUnlockedRegion);
            return LevelManager.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.index + 1].id;
        }
        // unlock next level
        SetLevelStatus(LevelManager.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.index].id, LevelManager.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.index].levels[LevelManager.Instance.currentLevel.index + 1].id, ProfileCampaign.Status.UNLOCKED);
        EventManager.RaiseOnLevelUnlocked(LevelManager.Instance.campaign.regions[LevelManager.Instance.campaign.currentRegion.index].levels[LevelManager.Instance.currentLevel.index + 1].id);
        return LevelManager.Instance.campaign.currentRegion.id;
    }

    /// <summary>
    /// Returns null when the region isn't stored, or when a non-completed region has no record of
    /// the level.
    /// </summary>
    public LevelEntry GetLevelEntry(string regionID, string levelID) {
        if (string.IsNullOrEmpty(regionID) || string.IsNullOrEmpty(levelID) || !m_regions.ContainsKey(regionID)) {
            return null;
        }
        if (m_regions[regionID].levels.ContainsKey(levelID)) {
            return m_regions[regionID].levels[levelID];
        }
        // Completed regions keep no level records, so a COMPLETED placeholder is created and
        // stored. Later calls get that same object, and Save leaves it out because the region is
        // completed.
        if (m_regions[regionID].status == Status.COMPLETED) {
            LevelEntry fakeLevel = new LevelEntry(levelID, Status.COMPLETED);
            m_regions[regionID].levels.Add(levelID, fakeLevel);
            return fakeLevel;
        }
        return null;
    }
}

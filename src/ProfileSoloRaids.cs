using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Profile section stored under "soloRaids": raid progress per tier and level, best score, current
/// tier &amp; level id, and the ids of raids already played.
/// </summary>
[System.Serializable]
public class ProfileSoloRaids : ProfileEntryBase
{
	string												m_id;						// Current tier & level ID!
	int													m_score;					// Max tower score obtained
	Dictionary<string, TierEntry>						m_tiers;					// Key: Tier Id; Value: Tier Entry
	HashSet<string>										m_history;					// For analytics! Store ids of the raids played already

	// CONSTRUCTOR
	// --------------------------------------------------------------------
	public ProfileSoloRaids() { m_key = "soloRaids"; }

	// INHERITED METHODS
	// --------------------------------------------------------------------
	public override void Reset() { Reset(false); }
	/// <summary>
	/// With keepHistory true the played-raid ids survive the reset; they are only kept if a history
	/// set already exists.
	/// </summary>
	public void Reset(bool keepHistory) {
		// Create new tiers dictionary
		m_tiers = new Dictionary<string, TierEntry>();

		// Add initial tier id (first unlocked) to the dictionary
		LevelEntry initialLevel = new LevelEntry(Config.Instance.GetValue<string>("ProfileInitialSoloRaidsLevelID"), LevelEntry.Status.UNLOCKED);
		// The first tier and its first level both come from config and must match ids known to the
		// level manager, since later lookups index tiersByID by these ids.
		TierEntry initialTier = new TierEntry(Config.Instance.GetValue<string>("ProfileInitialSoloRaidsTierID"), TierEntry.Status.UNLOCKED);
		initialTier.levels.Add(initialLevel.id, initialLevel);
		initialTier.maxUnlockedLevel = initialLevel.id;
		// DateTime.MinValue puts the unlock date in the past, so the first tier is never waiting
		// on a timer.
		initialTier.unlockDate = DateTime.MinValue;		// Initial tiers unlock instantly!
		m_tiers.Add(initialTier.id, initialTier);
		m_id = "";

		// Clear history?
		if(!keepHistory || m_history == null) {
			m_history = new HashSet<string>();
		}

		// Reset other vars
		m_score = 0;
	}

	public override void Load(GSData data, int version) {
		// Just copy value from cloudData.data["soloRaids"]
		// Tiers
		m_score = (data.GetInt("score") != null) ? data.GetInt("score").Value : 0;
		// May be null when the stored document has no "id"; Reset uses "" instead.
		m_id = data.GetString("id");
		m_tiers = new Dictionary<string, TierEntry>();
		// Duplicate tier ids in stored data make Add throw and abort the whole load.
		foreach( GSData tierData in data.GetGSDataList("tiers") ) {
			TierEntry tier = new TierEntry(tierData);
			m_tiers.Add(tier.id, tier);
		}

		// History
		if(data.GetStringList("history") != null) {
			m_history = new HashSet<string>(data.GetStringList("history"));
		} else {
			m_history = new HashSet<string>();
		}
	}

	/// <summary>
	/// Per-level counters (start, win, lose, abort) are not written, so they return as 0 after a
	/// save and load.
	/// </summary>
	public override GSData Save() {
		GSRequestData ret = new GSRequestData();
		ret.AddNumber("score", m_score);
		ret.AddString("id", m_id);
		List<GSData> tiersData = new List<GSData>();
		foreach(TierEntry tier in m_tiers.Values) {
			tiersData.Add(tier.ToGSData());
		}
		ret.AddObjectList("tiers", tiersData);
		ret.AddStringList("history", new List<string>(m_history));
		return ret;
	}

	// GETTERS & SETTETS
	// --------------------------------------------------------------------
	public Dictionary<string, TierEntry> tiers { get { return m_tiers; } }
	public int score {
        get { return m_score; }
        // Clamped so the score is never negative.
        set { m_score = Mathf.Max(0, value); }
    }

	public string id {
		get { return m_id; }
		set { m_id = value; }
	}

	public HashSet<string> history { get { return m_history; } }
	/// <summary>
	/// Gets the maximum tier unlocked
	/// </summary>
	/// <returns>The maximum tier unlocked.</returns>
	public string GetMaxUnlockedTierID() {
		// Returns "" when the level manager is not ready or no unlocked tier is known to it.
		string ret = "";

		// Lookup max unlocked tier
		if(LevelManager.Instance != null && LevelManager.Instance.initialized && m_tiers != null) {
			int maxIndex = -1;
			foreach(TierEntry entry in m_tiers.Values) {
				if(!string.IsNullOrEmpty(entry.id)) {
					// Do we have information about this tier?
					if(LevelManager.Instance.soloRaids.tiersByID.ContainsKey(entry.id)) {
						int currentIndex = LevelManager.Instance.soloRaids.tiersByID[entry.id].index;		// Get index of the tier in the raid dict
						// Uses >= so an index-0 tier beats the -1 start; among equal indices the
						// last one iterated wins. PENDING, SEEN and COMPLETED all count as
						// unlocked here.
						if(currentIndex >= maxIndex && entry.status != TierEntry.Status.LOCKED) {			// Make sure it's an unlocked tier...
							ret = entry.id;
							maxIndex = currentIndex;
						}
					}
				}
			}
		}

		// Done!
		return ret;
	}

	public TierEntry.Status GetTierStatus(string id) {
		// Unknown tiers read as LOCKED, so a missing entry and an explicit lock look the same.
		if(m_tiers.ContainsKey(id)) return m_tiers[id].status;
		return TierEntry.Status.LOCKED;
	}

	public LevelEntry.Status GetLevelStatus(string tierID, string levelID) {
		if(m_tiers.ContainsKey(tierID) && m_tiers[tierID].levels.ContainsKey(levelID)) return m_tiers[tierID].levels[levelID].status;
		return LevelEntry.Status.LOCKED;
	}

	/// <summary>
	/// Sets the tier status, and if unlocked, unlocks the first level
	/// </summary>
	/// <param name="id">Tier ID.</param>
	/// <param name="status">Status.</param>
	public void SetTierStatus(string id, TierEntry.Status status) {
		if(!m_tiers.ContainsKey(id)) {
			TierEntry newEntry = new TierEntry(id, status);
			m_tiers.Add(newEntry.id, newEntry);
		} else {
			m_tiers[id].status = status;
		}

		// Timestamp?
		if(status == TierEntry.Status.PENDING && OnlineTimeManager.Instance != null) {
			m_tiers[id].unlockDate = OnlineTimeManager.Instance.NextMidnight();
		}

		// Unlock first level?
		if(status == TierEntry.Status.UNLOCKED) {
			// Requires the tier id to exist in the level manager's raid data, otherwise the
			// dictionary lookup throws.
			string firstLevelId = LevelManager.Instance.soloRaids.tiersByID[id].levels[0].id;
			// Re-unlocks the first level only when the tier has no progress or that level is
			// locked, so existing progress is not overwritten.
			if(string.IsNullOrEmpty(m_tiers[id].maxUnlockedLevel) || GetLevelStatus(id, firstLevelId) == LevelEntry.Status.LOCKED) {	// If the tier has been completely reset unlock this level too!
				SetLevelStatus(id, firstLevelId, LevelEntry.Status.UNLOCKED);
			}
		}
	}

	/// <summary>
	/// Sets the level status, creating an entry for its tier if there is none yet.
	/// </summary>
	/// <param name="tierID">Tier ID.</param>
	/// <param name="levelID">ID.</param>
	/// <param name="status">Status.</param>
	public void SetLevelStatus(string tierID, string levelID, LevelEntry.Status status) {
		// If tier entry not found, create an entry for the tier
		if(!m_tiers.ContainsKey(tierID)) {
			// Calling SetTierStatus with UNLOCKED re-enters SetLevelStatus for the first level;
			// that inner call finishes before this one continues.
			SetTierStatus(tierID, status != LevelEntry.Status.LOCKED ? TierEntry.Status.UNLOCKED : TierEntry.Status.LOCKED);
		}

		// If level entry not found, create an entry for the level
		if(!m_tiers[tierID].levels.ContainsKey(levelID)) {
			LevelEntry newEntry = new LevelEntry(levelID, status);
			m_tiers[tierID].levels.Add(newEntry.id, newEntry);
		} else {
			m_tiers[tierID].levels[levelID].status = status;
		}

		// Recalculate max unlocked level
		int maxIndex = -1;
		// Every stored level id must exist in the level manager's tier data or this lookup throws.
		// Example: levels at index 0 and 2 unlocked makes the index-2 level the max.
		foreach(LevelEntry entry in m_tiers[tierID].levels.Values) {
			int currentIndex = LevelManager.Instance.soloRaids.tiersByID[tierID].levelsByID[entry.id].index;		// Get index of the level in the raid tier
			if(currentIndex >= maxIndex && entry.status != LevelEntry.Status.LOCKED) {
				m_tiers[tierID].maxUnlockedLevel = entry.id;
				maxIndex = currentIndex;
			}
		}
	}

	/// <summary>
	/// Sets the current level as completed, unlocking if necessary the next tier, level or tier._s.
	/// </summary>
	/// <returns>The new current tier ID.</returns>
	public string UnlockNextLevel() {
		// Three cases: last level of the last tier completes that tier only; last level of any
		// other tier completes it and opens the next as PENDING; otherwise the next level in the
		// tier is unlocked.
		if(LevelManager.Instance.soloRaids.currentTier.index >= LevelManager.Instance.soloRaids.tiers.Count - 1 &&	// If is last tier and...
			LevelManager.Instance.currentLevel.index >= LevelManager.Instance.soloRaids.currentTier.levels.Count - 1		// ...is last level...
		) {
			// Complete current tier
			SetTierStatus(LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index].id, TierEntry.Status.COMPLETED);

			// Done! Return same tier
			return LevelManager.Instance.soloRaids.currentTier.id;
		}
		// Next tier?
		else if(LevelManager.Instance.currentLevel.index >= LevelManager.Instance.soloRaids.currentTier.levels.Count - 1) {
			// Complete current tier
			SetTierStatus(LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index].id, TierEntry.Status.COMPLETED);

			// Unlock next tier
			SetTierStatus(LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index + 1].id, TierEntry.Status.PENDING);

			// Unlock first level of next tier
			SetLevelStatus(
				LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index + 1].id,	// Next tier
				LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index + 1].levels[0].id,
				LevelEntry.Status.UNLOCKED	// First level
			);

            // Done! Return new tier
			return LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index + 1].id;
		}
		// Unlock next level!
		else {
			// Unlock next level on the current tier
			SetLevelStatus(
				LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index].id,	// Current tier
				LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index].levels[LevelManager.Instance.currentLevel.index + 1].id,	// Next level
				LevelEntry.Status.UNLOCKED
			);

            // Raised only for a next level inside the same tier, not when a new tier opens.
            EventManager.RaiseOnLevelUnlocked(LevelManager.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.index].levels[LevelManager.Instance.currentLevel.index + 1].id);

            // Done! Return same tier
            return LevelManager.Instance.soloRaids.currentTier.id;
		}
	}

	/// <summary>
	/// If exists, returns the level entry for a given level in a given tier
	/// </summary>
	/// <returns>The level entry.</returns>
	/// <param name="tierID">Tier I.</param>
	/// <param name="levelID">Level I.</param>
	public LevelEntry GetLevelEntry(string tierID, string levelID) {
		if(m_tiers.ContainsKey(tierID) && m_tiers[tierID].levels.ContainsKey(levelID)) return m_tiers[tierID].levels[levelID];
		return null;
	}

	/// <summary>
	/// Unknown or empty tier ids are ignored.
	/// </summary>
	public void ResetUsedPets(string tierID) {
		if(!string.IsNullOrEmpty(tierID) && m_tiers.ContainsKey(tierID))
		{
			m_tiers[tierID].usedSlotIDs.Clear();
		}
	}

	public void ResetTierResetDate(string tierID) {
		if(!string.IsNullOrEmpty(tierID) && m_tiers.ContainsKey(tierID))
		{
			// Sets the next reset to the coming midnight; needs OnlineTimeManager to exist.
			m_tiers[tierID].resetDate = OnlineTimeManager.Instance.NextMidnight();
		}
	}

	// ENTRY CLASS
	// --------------------------------------------------------------------
	public class LevelEntry {
		public enum Status {
			LOCKED = 0,
			UNLOCKED,
			COMPLETED
		};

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

		// Parse from GS object
		public LevelEntry(GSData data) {	// GS Object SHOULD be the one returned by a ToGSData() call of a previous entry
			// Counters are not stored, so loaded entries start every count at 0.
			id = data.GetString("id");
			// Case-insensitive so the lower-case names written by ToGSData parse back; an unknown
			// name throws.
			status = (Status)System.Enum.Parse(typeof(Status), data.GetString("status"), true);
		}

		// Convert to GS object in order to store on CloudData
		public GSData ToGSData() {
			GSRequestData ret = new GSRequestData();
			ret.AddString("id", id);
			// Stored lower case; the loader depends on case-insensitive parsing.
			ret.AddString("status", status.ToString().ToLower());
			return ret;
		}
	}

	public class TierEntry {
		public enum Status {
			LOCKED = 0,
			PENDING,	// Locked for some time
			UNLOCKED,
			SEEN,
			COMPLETED
		};
	
		public string id;
		public Status status;
		public DateTime unlockDate;
		public DateTime resetDate;
		public HashSet<int> usedSlotIDs;
		public string maxUnlockedLevel;
		public Dictionary<string, LevelEntry> levels;

		public TierEntry(string _id, Status _status) {
			id = _id;
			status = _status;
			// unlockDate is left at its default, DateTime.MinValue, which reads as already
			// unlocked.
			resetDate = DateTime.MinValue;
			usedSlotIDs = new HashSet<int>();
			levels = new Dictionary<string, LevelEntry>();
		}

		public TierEntry(GSData data) {
			id = data.GetString("id");
			status = (Status)System.Enum.Parse(typeof(Status), data.GetString("status"), true);
			// Casts the nullable date, so a stored tier without "unlockDate" or "resetDate"
			// throws.
			unlockDate = (DateTime)data.GetDateUTC("unlockDate");
			resetDate = (DateTime)data.GetDateUTC("resetDate");
			maxUnlockedLevel = data.GetString("maxUnlockedLevel");
			usedSlotIDs = new HashSet<int>();
			// A missing "usedSlotIDs" list makes this loop throw.
			foreach (int i in data.GetIntList("usedSlotIDs"))
			{
				usedSlotIDs.Add(i);
			}
			levels = new Dictionary<string, LevelEntry>();
			foreach(GSData entry in data.GetGSDataList("levels")) {
				LevelEntry newEntry = new LevelEntry(entry);
				levels.Add(newEntry.id, newEntry);
			}
		}

		public GSData ToGSData() {
			GSRequestData ret = new GSRequestData()
				.AddString("id", id)
				.AddString("status", status.ToString().ToLower())
				.AddDateUTC("unlockDate", unlockDate)
				.AddDateUTC("resetDate", resetDate)
				.AddString("maxUnlockedLevel", maxUnlockedLevel);
			ret.AddNumberList("usedSlotIDs", new List<int>(usedSlotIDs));
			List<GSData> levelsData = new List<GSData>();
			foreach(LevelEntry entry in levels.Values) {
				levelsData.Add(entry.ToGSData());
			}
			ret.AddObjectList("levels", levelsData);
			return ret;
		}

		/// <summary>
		/// Only acts on UNLOCKED tiers; PENDING, SEEN and COMPLETED keep their progress. Clears
		/// slots and levels and leaves just the first level unlocked.
		/// </summary>
		public void Reset() {

			// Only reset unlocked tier with initialized level manager!
			if(status != Status.UNLOCKED || !LevelManager.Instance.initialized) return;

			// Reset all entries
			resetDate = OnlineTimeManager.Instance.NextMidnight();
			usedSlotIDs = new HashSet<int>();
			levels = new Dictionary<string, LevelEntry>();
			LevelEntry newEntry = new LevelEntry(LevelManager.Instance.soloRaids.tiersByID[id].levels[0].id, LevelEntry.Status.UNLOCKED);
			levels.Add(newEntry.id, newEntry);
			maxUnlockedLevel = newEntry.id;
		}
	}


}

/*
 * Loads a level in stages, spread over frames, so that progress can be shown while it loads.
 * Load() shuffles the current level's waves and builds three lists of IDs to cache: pickups, team
 * pets and enemies. It then enters LOADING_ARENA. Each Update call takes one step: it caches one
 * list entry per frame, then unloads unused assets, runs the garbage collector and ends in DONE.
 * SetState runs the entry work for each state, and m_loadingIndex is shared by all three caching
 * states. Awake must run before Load, and Update does nothing until Load has been called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Class responsible for pre-load the resources.
/// </summary>
public class LevelLoader : MonoBehaviour {
    //------------------------------------------------------------------//
    // ENUMS															//
    //------------------------------------------------------------------//
    private enum State {
        /// <summary>
        /// CalculateLoadingProgress uses the integer values of these states as indexes into
        /// STATE_WEIGHT. It also sums the weights of all states that come before the current one.
        /// Reordering or adding states therefore means changing STATE_WEIGHT to match.
        /// </summary>
        INITIAL = 0,
        LOADING_ARENA,
        LOADING_PICKUPS,
        LOADING_PETS,
        LOADING_ENEMIES,
        CLEANUP,
        DONE,

        /// <summary>
        /// NUM is not a loader state. It only gives the number of states, which is the length of
        /// STATE_WEIGHT.
        /// </summary>
        NUM
    }

    /* PUBLIC METHODS */
    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Awake the component.
    /// </summary>
    public void Awake() {
        // set up the instance
        m_instance = this;

        // initial state
        SetState(LevelLoader.State.INITIAL);
    }

    /// <summary>
    /// Loads the current level.
    /// </summary>
    public void Load() {
        // On entering DONE, this start time is subtracted from the current time to give the
        // loadingTime value sent to analytics.
        m_loadingStartTime = DateTime.Now;
        m_lodingStartFrame = Time.frameCount;

        // clear the prefab caches of everything
        PetManager.Instance.ClearCache();
        EnemyManager.Instance.ClearCache();
        PickupManager.Instance.ClearCache();
        ProjectileManager.Instance.ClearCache();
		VisualEffectManager.Instance.ClearCache();

        // calculate the hash seed
        int hashSeed = 0;
        // A scheduled event is seeded from its starting date, and only if the event is still
        // active. A solo raid is seeded from its end date plus the tier and level IDs. Every other
        // case keeps seed 0, so repeating the same event or raid gives the same seed.
        if (LevelManager.Instance.mode == LevelManager.Mode.SCHEDULED_EVENT &&
            ScheduleManager.Instance.activeEventsByID.ContainsKey(LevelManager.Instance.scheduledEvents.currentEvent.id)) {
            // scheduled events
            hashSeed = Utils.GetHash(ScheduleManager.Instance.activeEventsByID[LevelManager.Instance.scheduledEvents.currentEvent.id].startingDate.ToString("yyyyMMddhhmmss"));
        } else if (LevelManager.Instance.mode == LevelManager.Mode.SOLO_RAID) {
            // soloraids
            DateTime time = LevelManager.Instance.soloRaids.endDate;
            hashSeed = Utils.GetHash(time.ToString("yyyyMMddhhmmss") + LevelManager.Instance.soloRaids.currentTier.id + LevelManager.Instance.soloRaids.currentLevel.id);
        }

        // The waves must be shuffled before the loops below. totalWaves limits the loops to the
        // first waves of the shuffled array, so the caches match the waves that will be played.
        LevelManager.Instance.currentLevel.ShuffleWaves(hashSeed);

        // unique pickup IDs
        HashSet<string> pickupIDs = new HashSet<string>();
        for (int w = 0; w < LevelManager.Instance.currentLevel.totalWaves; w++) {
            WaveProperties wave = LevelManager.Instance.currentLevel.waves[w];

            // wave pickups
            foreach (WavePickupProperties wavePickup in wave.pickups) {
                // Only pickups with a probability above zero are cached. The HashSet removes IDs
                // repeated across waves and enemy drops.
                if (wavePickup.probability > 0f) {
                    pickupIDs.Add(wavePickup.id);
                }
            }

            // enemy pickups
            foreach (WaveEnemyProperties waveEnemy in wave.enemies) {
                foreach (WavePickupProperties wavePickup in waveEnemy.pickups) {
                    if (wavePickup.probability > 0f) {
                        pickupIDs.Add(wavePickup.id);
                    }
                }
            }
        }

        m_pickupIDs = new List<string>();
        foreach (string id in pickupIDs) {
            // Each pickup ID is added once for each unit of its cacheSize, and Update caches one
            // entry per frame. For example, ID A with cacheSize 3 and ID B with cacheSize 1 give
            // A, A, A, B, though the HashSet does not fix the order of the IDs.
            for (int i = 0; i < PickupManager.Instance.GetProperties(id).cacheSize; i++) {
                m_pickupIDs.Add(id);
            }
        }

        // get the current team
        Team team = LevelManager.Instance.mode == LevelManager.Mode.SOLO_RAID ? 
            LevelManager.Instance.soloRaids.team : 
            Profile.Instance.teams.currentTeam;

        // unique pet IDs
        Dictionary<string, int> petIDs = new Dictionary<string, int>();
        // A slot ID of -1 marks an empty team slot. Duplicates are counted, so two slots holding
        // the same pet ID put that pet ID in the list twice.
        for (int i = 0; i < Profile.Instance.player.teamSize; i++) {
            if (team.GetSlotID(i) != -1) {
                ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(team.GetSlotID(i));
                if ((slot != null) && (!string.IsNullOrEmpty(slot.petID))) {
                    if (petIDs.ContainsKey(slot.petID)) {
                        petIDs[slot.petID]++;
                    } else {
                        petIDs.Add(slot.petID, 1);
                    }
                }
            }
        }

        m_petIDs = new List<string>();
        foreach (KeyValuePair<string, int> petID in petIDs) {
            for (int i = 0; i < petID.Value; i++) {
                m_petIDs.Add(petID.Key);
            }
        }

        // unique enemy IDs
        Dictionary<string, int> accumEnemyIDs = new Dictionary<string, int>();
        for (int w = 0; w < LevelManager.Instance.currentLevel.totalWaves; w++) {
            WaveProperties wave = LevelManager.Instance.currentLevel.waves[w];

            // Enemies are counted one wave at a time. Across waves the code keeps the largest
            // count that any single wave needs, not the sum. For example, 3 of enemy X in one wave
            // and 2 in another cache X three times.
            Dictionary<string, int> enemyIDs = new Dictionary<string, int>();
            foreach (WaveEnemyProperties waveEnemy in wave.enemies) {
                if (enemyIDs.ContainsKey(waveEnemy.id)) {
                    enemyIDs[waveEnemy.id]++;
                } else {
                    enemyIDs.Add(waveEnemy.id, 1);
                }
            }

            foreach (string key in enemyIDs.Keys) {
                if (accumEnemyIDs.ContainsKey(key)) {
                    accumEnemyIDs[key] = Mathf.Max(accumEnemyIDs[key], enemyIDs[key]);
                } else {
                    accumEnemyIDs.Add(key, enemyIDs[key]);
                }
            }
        }

        m_enemyIDs = new List<string>();
        foreach (KeyValuePair<string, int> enemyID in accumEnemyIDs) {
            for (int i = 0; i < enemyID.Value; i++) {
                m_enemyIDs.Add(enemyID.Key);
            }
        }

        // This event is raised once all three ID lists are ready, and before the arena starts
        // loading.
        EventManager.RaiseOnLevelLoadingStarted();

        // reports analytics
        AnalyticsManager.Instance.Report("level-loading-started", new Dictionary<string, string>() {
            { "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
            { "regionID", LevelManager.Instance.currentContainerID },
            { "levelID", LevelManager.Instance.currentLevel.id }
        }, false);

        // next state: loading the arena
        SetState(LevelLoader.State.LOADING_ARENA);
    }

    /* PUBLIC GETTERS */
    //------------------------------------------------------------------//
    // GETTERS															//
    //------------------------------------------------------------------//
    /// <summary>
    /// Gets the current loading progress.
    /// </summary>
    /// <value>The progress.</value>
    public float progress { get { return m_progress; } }

    /// <summary>
    /// Gets whether the loader has finished or not.
    /// </summary>
    public bool done { get { return m_state == LevelLoader.State.DONE; } }

    /* PRIVATE METHODS */
    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Update the component.
    /// </summary>
    public void Update() {
        // Update advances by at most one step per frame. INITIAL and DONE have no case here, so
        // nothing happens in them.
        switch (m_state) {
            // LOADING_ARENA
            case LevelLoader.State.LOADING_ARENA: {
                    // The arena itself is loaded when SetState enters LOADING_ARENA, so this state
                    // only moves on, one frame later.
                    SetState(LevelLoader.State.LOADING_PICKUPS);
                } break;

            // LOADING_PICKUPS
            case LevelLoader.State.LOADING_PICKUPS: {
                    // For an empty list, nothing is cached and the index goes from 0 to 1, which
                    // moves on to the next state in one frame. Progress uses the index from before
                    // the increment, so with 4 entries it reports 0, 1/4, 2/4 and 3/4 of this
                    // state's share.
                    if (m_pickupIDs.Count > 0) {
                        PickupManager.Instance.Cache(m_pickupIDs[m_loadingIndex], 1, false);
                        m_progress = CalculateLoadingProgress(m_state, (float)m_loadingIndex / (float)m_pickupIDs.Count);
                    }

                    m_loadingIndex++;

                    if (m_loadingIndex >= m_pickupIDs.Count) {
                        SetState(LevelLoader.State.LOADING_PETS);
                    }
                } break;

            // LOADING_PETS
            case LevelLoader.State.LOADING_PETS: {
                    if (m_petIDs.Count > 0) {
                        PetManager.Instance.Cache(m_petIDs[m_loadingIndex], 1, false);
                        m_progress = CalculateLoadingProgress(m_state, (float)m_loadingIndex / (float)m_petIDs.Count);
                    }

                    m_loadingIndex++;

                    if (m_loadingIndex >= m_petIDs.Count) {
                        SetState(LevelLoader.State.LOADING_ENEMIES);
                    }
                } break;

            // LOADING_ENEMIES
            case LevelLoader.State.LOADING_ENEMIES: {
                    if (m_enemyIDs.Count > 0) {
                        EnemyManager.Instance.Cache(m_enemyIDs[m_loadingIndex], 1, false);
                        m_progress = CalculateLoadingProgress(m_state, (float)m_loadingIndex / (float)m_enemyIDs.Count);
                    }

                    m_loadingIndex++;

                    if (m_loadingIndex >= m_enemyIDs.Count) {
                        SetState(LevelLoader.State.CLEANUP);
                    }
                } break;

            // CLEANUP
            case LevelLoader.State.CLEANUP: {
                    // Runs once, after all caching is done and before DONE is reported.
                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                    SetState(LevelLoader.State.DONE);
                } break;
        }
    }

    /// <summary>
    /// Calculates the loading progress.
    /// </summary>
    /// <returns>The loalding progress.</returns>
    /// <param name="state">State.</param>
    /// <param name="internalProgress">Internal progress.</param>
    private float CalculateLoadingProgress(LevelLoader.State state, float internalProgress) {
        // calculate progress pct without internal progress
        float quantitySum = 0f;
        // quantitySum is the total weight of the states before the given state, which gives the
        // start of its progress range. quantityMax adds the given state's own weight, which gives
        // the end of that range. The weights sum to 4.6. For LOADING_PETS, the range runs from
        // 0.5/4.6 (about 0.109) to 1.5/4.6 (about 0.326).
        float quantityMax = 0f;
        float weightSum = 0f;
        for (int i = 0; i < (int)State.NUM; i++) {
            if (i < (int)state) {
                quantitySum += STATE_WEIGHT[i];
            }

            if (i <= (int)state) {
                quantityMax += STATE_WEIGHT[i];
            }

            weightSum += STATE_WEIGHT[i];
        }

        if (weightSum <= 0) {
            return 0f;
        }

        float pctMin = quantitySum / weightSum;
        float pctMax = quantityMax / weightSum;
        // The weight here is read from m_state rather than from the state argument. Every caller
        // in this class passes m_state, so the two are the same. A state with zero weight reports
        // only the start of its range.
        if (STATE_WEIGHT[(int)m_state] == 0) {
            return pctMin;
        }

        // add internal progress
        float progress = pctMin + Mathf.Clamp01(internalProgress) * (STATE_WEIGHT[(int)m_state] / weightSum);

        // The clamp keeps the result inside the current state's range, even if rounding pushes it
        // slightly past either end.
        return Mathf.Clamp(progress, pctMin, pctMax);
    }

    /// <summary>
    /// Sets the state.
    /// </summary>
    /// <param name="state">State.</param>
    private void SetState(LevelLoader.State state) {
        // The state is stored before the switch, so that CalculateLoadingProgress below reads the
        // new state.
        m_state = state;
        switch (m_state) {
            // INITIAL
            case LevelLoader.State.INITIAL: {
                    m_progress = 0f;
                } break;

            // LOADING_ARENA
            case LevelLoader.State.LOADING_ARENA: {
                    m_progress = 0f;
                    // The arena is loaded with the wave count that applies after the shuffle in
                    // Load.
                    Arena.Instance.Load(LevelManager.Instance.currentLevel.arena, LevelManager.Instance.currentLevel.totalWaves);
                } break;

            // LOADING_PICKUPS
            case LevelLoader.State.LOADING_PICKUPS: {
                    m_progress = CalculateLoadingProgress(m_state, 0f);
                    // The three caching states share m_loadingIndex, so it must be reset to zero
                    // on entering each of them. Otherwise a state would start where the previous
                    // list stopped.
                    m_loadingIndex = 0;
                } break;

            // LOADING_PETS
            case LevelLoader.State.LOADING_PETS: {
                    m_progress = CalculateLoadingProgress(m_state, 0f);
                    m_loadingIndex = 0;
                } break;

            // LOADING_ENEMIES
            case LevelLoader.State.LOADING_ENEMIES: {
                    m_progress = CalculateLoadingProgress(m_state, 0f);
                    m_loadingIndex = 0;
                } break;

            // CLEANUP
            case LevelLoader.State.CLEANUP: {
                    m_progress = CalculateLoadingProgress(m_state, 0f);
                } break;

            // DONE
            case LevelLoader.State.DONE: {
                    // Progress is set to exactly 1 here, because the weighted formula is only used
                    // inside the caching and cleanup states.
                    m_progress = 1f;

                    // reports analytics
                    AnalyticsManager.Instance.Report("level-loading-ended", new Dictionary<string, string>() {
            	{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
            	{ "regionID", LevelManager.Instance.currentContainerID },
            	{ "levelID", LevelManager.Instance.currentLevel.id },
            	{ "loadingTime", (DateTime.Now - m_loadingStartTime).TotalSeconds.ToString() }
        	}, false);
                }
                break;
        }
    }

    // the state weight
    private readonly float[] STATE_WEIGHT = new float[(int)State.NUM] { 0f, 0.25f, 0.25f, 1f, 3f, 0.1f, 0f };

    //------------------------------------------------------------------//
    // MEMBERS															//
    //------------------------------------------------------------------//    
    // attributes
    private LevelLoader.State m_state;	// current loader state
    private float m_progress;			// loading progress

    /// <summary>
    /// This is the position in whichever ID list the current state is caching. Update increments it
    /// once per frame.
    /// </summary>
    private int m_loadingIndex;
    private List<string> m_pickupIDs;
    private List<string> m_petIDs;
    private List<string> m_enemyIDs;

    private DateTime m_loadingStartTime;
    private int m_lodingStartFrame;

    //------------------------------------------------------------------//
    // STATIC MEMBERS													//
    //------------------------------------------------------------------//  
    // instancing
    private static LevelLoader m_instance;  // gets the singleton instance	
    /// <summary>
    /// This is null until Awake runs. If more than one LevelLoader awakes, the last one to do so
    /// becomes the instance.
    /// </summary>
    public static LevelLoader Instance { get { return m_instance; } }
}

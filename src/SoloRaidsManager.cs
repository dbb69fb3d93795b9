using UnityEngine;

#region LIBRARIES

using System;
using System.Collections.Generic;
using System.Xml;

using GameSparks;

#endregion

public class SoloRaidsManager
{
    #region ENUMERATED TYPES

    private enum State
    {
        INITIAL,
        WAITING_FOR_DATA,
        IDLE,
        OFFLINE,
        ERROR
    }

    #endregion

    #region CONSTANT STATIC MEMBERS

    private const float ERROR_RETRY_DELAY = 30f;

    public const string XML_PATH = "XML/Levels/SoloRaids/SoloRaids.xml";

    #endregion

    #region INTERNAL MEMBERS

    //
    // Intermal timing.
    //

    private State m_state;      // The current internal state of the manager.      
    private float m_timer;      // The time since entering the current internal state.        

    //
    // Cycle state data.
    //

    private SoloRaidState.State m_cycleState;      // The current state of the active solo raid cycle.      
    private string              m_cycleID;         // The current cycle ID.           
    private int                 m_cycleDays;       // How many days in the current cycle.          
    private DateTime            m_intermissionDate;// The date that the cycle turns into intermission.             
    private DateTime            m_endDate;         // The date that the cycle entirely expires/rolls into the next cycle (intermission).             


    //
    // Content.
    //

    private SoloRaidTierProperties                         m_currentTier;  // The current tier the user is playing in solo raids.           
    private LevelProperties                                m_currentLevel; // The current level in the current tier the user has selected.           
    private List<SoloRaidTierProperties>                   m_tiers;        // All of the solo raid tiers loaded from the content XML.                    
    private Dictionary<string, SoloRaidTierProperties>     m_tiersByID;    // All of the tiers sorted by string ID.                    


    //
    // Current solo raid state.
    //
    
    private Team              m_team;                    // The current team the player has selected.                 
    private SoloRaidResult    m_previousCycleResults;    // (OPTIONAL) The previous cycle results.                       

    #endregion

    #region CONSTRUCTORS

    public SoloRaidsManager()
    {
    }

    #endregion

    #region INITIALIZATION

    // Init.
    public void Init()
    {
        // Create the team.
        m_team = new Team();

        // Load content.
        Load();

        // Blank out cycle info.
        m_cycleID               = string.Empty;         

        // Set to the next midnight for now, this will be updated once we have cycle data from server.
        m_intermissionDate      = OnlineTimeManager.Instance.NextMidnight();  
        m_endDate               = OnlineTimeManager.Instance.NextMidnight();  

        // Blank out old cycle data.
        m_previousCycleResults  = null;
        // Previous results arrive asynchronously and stay null until the callback runs. They also
        // stay null when there is no raid manager instance.
        if (GameSparksRaidManager.Instance != null)
        {
            GameSparksRaidManager.Instance.QuerySoloRaidPreviousResults(OnPreviousCycleResultsReceived);
        }

        // Start fetching server-side state.
        SetState(State.WAITING_FOR_DATA);
    }

    #endregion

    #region LEVEL STATE

    public void NewLevel(string tierID, string levelID, string path)
    {
    }

    public LevelProperties GetLevel(string tierID, string levelID)
    {
        // Validate parameters first.
        if (string.IsNullOrEmpty(tierID) || string.IsNullOrEmpty(levelID) || !m_tiersByID.ContainsKey(tierID) || m_tiersByID[tierID] == null || !m_tiersByID[tierID].levelsByID.ContainsKey(levelID))
        {
            return null;
        }

        return m_tiersByID[tierID].levelsByID[levelID];
    }

    #endregion

    #region TIER/LEVEL SET

    public void SetTier(string id)
    {
        // If the ID is either blank or not present in the tier dictionary, just set the current tier to null.
        if (string.IsNullOrEmpty(id) || !m_tiersByID.ContainsKey(id))
        {
            m_currentTier = null;
        }
        // Otherwise, grab the tier definition.
        else
        {
            m_currentTier = m_tiersByID[id];
        }
    }

    public void SetLevel(string id)
    {
        // Before setting the level, you must have already set the tier.
        if (m_currentTier == null)
        {
            m_currentLevel = null;
        }
        // If the ID is either blank or not present in the level dictionary, just set the current level to null.
        else if (string.IsNullOrEmpty(id) || !m_currentTier.levelsByID.ContainsKey(id))
        {
            m_currentLevel = null;
        }
        // Otherwise, grab the level definition.
        else
        {
            m_currentLevel = m_currentTier.levelsByID[id];
        }
    }

    #endregion

    #region SCORE CALCULATIONS

    // Commit the current team to the current tier's used slot list.
    public void CommitTeam()
    {
        // Always records exactly four slot IDs. m_currentTier must be set, and its ID must exist
        // in the profile's tier map, or this throws.
        for(int i = 0; i < 4; i++)
        {
            Profile.Instance.soloRaids.tiers[m_currentTier.id].usedSlotIDs.Add(m_team.GetSlotID(i));
        }
    }

    public int GetVictoryScore(int tierIndex, int levelIndex, bool finalLevel, int turnCount, float hitPointsLostNormalized)
    { 
        List<float> victoryScoreTierBaseList = Config.Instance.GetList<float>("SoloRaidsVictoryScoreTierBase");
        if(victoryScoreTierBaseList == null)
        {
            return 0;
        }
     
        // Tier indices beyond the configured list reuse its nearest entry, e.g. tierIndex 7 with 5
        // entries uses entry 4.
        float victoryScoreTierBase = victoryScoreTierBaseList[Mathf.Clamp(tierIndex, 0, victoryScoreTierBaseList.Count - 1)];

        // This grows linearly with level index, e.g. base 100, factor 0.1 and level 3 give 30.
        float victoryScoreLevelIndexValue = (victoryScoreTierBase * Config.Instance.GetValue<float>("SoloRaidsVictoryScoreLevelIndexFactor", 0f)) * (float)levelIndex;      

        List<float> victoryScoreTurnCountBonusList = Config.Instance.GetList<float>("SoloRaidsVictoryScoreTurnCountBonusFactor");
        if (victoryScoreTurnCountBonusList == null)
        {
            return 0;
        }
        // Fewer turns give a bigger bonus, and turnCount is kept at least 1 to avoid dividing by
        // zero. For example, dividend 50, 5 turns and factor 2 give 20.
        float victoryScoreTurnCountValue = (Config.Instance.GetValue<float>("SoloRaidsVictoryScoreTurnCountDividend", 0f) / Mathf.Max(1, turnCount)) * victoryScoreTurnCountBonusList[Mathf.Clamp(tierIndex, 0, victoryScoreTurnCountBonusList.Count - 1)];
                                        
        // Full health adds the whole tier base. Losing more than all hit points adds nothing
        // instead of going negative.
        float victoryScoreHealthBonusValue = victoryScoreTierBase * Mathf.Clamp01(1f - hitPointsLostNormalized);

        float victoryScoreFinalLevelBonusValue = 0f;
        if (finalLevel)
        {
            List<float> victoryScoreFinalLevelBonusList = Config.Instance.GetList<float>("SoloRaidsVictoryScoreFinalLevelBonusFactor");
            if (victoryScoreFinalLevelBonusList != null)
            {
                // A missing final-level list only drops this bonus, while a missing base or turn
                // list makes the whole score 0.
                victoryScoreFinalLevelBonusValue = victoryScoreFinalLevelBonusList[Mathf.Clamp(tierIndex, 0, victoryScoreFinalLevelBonusList.Count - 1)];
            }
        }

        // For example, 100 + 30 + 20 + 50 (half health lost) + 0 = 200. Floor truncates any
        // fraction.
        return Mathf.FloorToInt(victoryScoreTierBase + victoryScoreLevelIndexValue + victoryScoreTurnCountValue + victoryScoreHealthBonusValue + victoryScoreFinalLevelBonusValue);
    }

    public int GetDefeatScore(int tierIndex)
    {
        List<float> defeatScoreTierValueList = Config.Instance.GetList<float>("SoloRaidsDefeatScoreTierBase");
        if (defeatScoreTierValueList == null)
        {
            return 0;
        }

        // Defeat scores are the negated tier base, e.g. a base of 25 gives -25.
        return Mathf.FloorToInt(-1f * defeatScoreTierValueList[Mathf.Clamp(tierIndex, 0, defeatScoreTierValueList.Count - 1)]);
    }

    #endregion

    #region CONTENT XML LOADING

    private void Load()
    {
        XmlDocument xmlDocument;

        // Attempt to load and parse the XML doc first, throw an error and return if we fail.
        try
        {
            xmlDocument = Utils.GetXMLDocument(XML_PATH);
        }
        catch (Exception e)
        {
            Debug.LogWarning(string.Format("Failed to load solo raid level index XML file from '{0}' ({1})", XML_PATH, e.Message));
            // If loading fails, m_tiers and m_tiersByID are left unassigned, so lookups through
            // them will fail.
            return;
        }

        // This node is fetched but not used further.
        XmlNode xmlNode = xmlDocument.SelectSingleNode("SoloRaids");

        // Start with fresh tier and level lists.
        m_tiers = new List<SoloRaidTierProperties>();
        m_tiersByID = new Dictionary<string, SoloRaidTierProperties>();

        // Count the number of total levels in all tiers as well.
        int levelCount = 0;
        foreach (XmlNode tierXmlNode in xmlDocument.SelectNodes("SoloRaids/Tier"))
        {
            SoloRaidTierProperties tier = new SoloRaidTierProperties(tierXmlNode);

            // If there is already a tier with this ID, skip it to prevent crashes down the line since we can't add duplicate key entries in the dictionary.
            if (m_tiersByID.ContainsKey(tier.id))
            {
                continue;
            }

            // Set the index now that we know what it will be.
            tier.index = m_tiers.Count;

            // Add the tier now.
            m_tiers.Add(tier);
            m_tiersByID.Add(tier.id, tier);

            // Add levels to the level count.
            levelCount += tier.levels.Count;
        }
    }

    #endregion

    #region PUBLIC INTERFACE

    public bool ready
    {
        get
        {
            // OFFLINE counts as ready so that play can go on with locally loaded content and the
            // default dates.
            return m_state == State.IDLE || m_state == State.OFFLINE;
        }
    }

    public SoloRaidState.State cycleState
    {
        get
        {
            return m_cycleState;
        }
    }

    public string cycleID
    {
        get
        {
            return m_cycleID;
        }
    }

    public int maxTierIndex
    {
        get
        {
            // The cycle's day count limits the highest tier index, e.g. day 3 gives a maximum
            // index of 2. Before any server data it is 0 - 1 = -1.
            return m_cycleDays - 1;
        }
    }

    public DateTime intermissionDate
    {
        get
        {
            return m_intermissionDate;
        }
    }

    public DateTime endDate
    {
        get
        {
            return m_endDate;
        }
    }

    public SoloRaidTierProperties currentTier
    {
        get
        {
            return m_currentTier;
        }
    }

    public LevelProperties currentLevel
    {
        get
        {
            return m_currentLevel;
        }
    }

    public List<SoloRaidTierProperties> tiers
    {
        get
        {
            return m_tiers;
        }
    }

    public Dictionary<string, SoloRaidTierProperties> tiersByID
    {
        get
        {
            return m_tiersByID;
        }
    }

    public Team team
    {
        get
        {
            return m_team;
        }
    }

    public SoloRaidResult previousCycleResults
    {
        get
        {
            return m_previousCycleResults;
        }
    }

    #endregion

    #region RUNTIME

    // Update.
    public void Update()
    {
        // Keep track of how long we've been in the current internal state.
        m_timer += Time.unscaledDeltaTime;

        // The state determines the flow for updating/verifying Solo Raid info.
        switch (m_state)
        {
            // Do nothing.
            case State.INITIAL:
                break;

            // Wait for server data to come in.
            case State.WAITING_FOR_DATA:

                break;

            case State.IDLE:
                // Once the end date is in the past, we have to fetch new cycle data.
                if (m_endDate <= OnlineTimeManager.Instance.GetTime())
                {
                    SetState(State.WAITING_FOR_DATA);
                }
                break;

            // Do nothing.
            case State.OFFLINE:
                break;

            case State.ERROR:
                // Try to reconnect after a specific amount of time.
                if (m_timer >= ERROR_RETRY_DELAY)
                {
                    SetState(State.WAITING_FOR_DATA);
                }
                break;
        }
    }

    #endregion

    #region VERIFICATION

    public void VerifyProfile()
    {
        // Only verify if we're idle.
        if (m_state != State.IDLE)
        {
            return;
        }

        // The profile's raid ID is blank or doesn't match the cycle ID, reset the profile's solo raid info and save.
        if ((string.IsNullOrEmpty(Profile.Instance.soloRaids.id) || (m_cycleID != Profile.Instance.soloRaids.id && !string.IsNullOrEmpty(m_cycleID))) )
        {
            Profile.Instance.soloRaids.Reset(true);
            Profile.Instance.soloRaids.id = m_cycleID;
            Profile.Instance.Save();
        }
    }

    #endregion

    #region CALLBACKS

    private void OnCycleStatusReceived(bool success, SoloRaidState raidState, List<RewardTier> rewardTiers)
    {
        if (!success)
        {
            // ERROR is left only through Update, which re-enters WAITING_FOR_DATA once
            // ERROR_RETRY_DELAY seconds of unscaled time have passed.
            SetState(State.ERROR);
        }
        else
        {
            //
            // Store returned cycle data.
            //

            // Store times.
            m_intermissionDate = raidState.intermissionTime;
            m_endDate = raidState.endTime;

            // Store cycle data.
            m_cycleID    = raidState.cycle.ToString();
            m_cycleState = raidState.state;
            m_cycleDays  = raidState.day;

            //
            // Back to idle, verify profile after getting a response.
            //

            SetState(State.IDLE);
            // Called after SetState(IDLE) because VerifyProfile returns early in any state other
            // than IDLE.
            VerifyProfile();
        }
    }

    private void OnPreviousCycleResultsReceived(bool success, SoloRaidResult cycleResults)
    {
        m_previousCycleResults = cycleResults;
    }

    private void SetState(State state)
    {
        // Store the new state and reset the state timer.
        m_state = state;
        // Resetting the timer on every transition means the ERROR retry delay is always measured
        // from entering ERROR.
        m_timer = 0f;

        // The state determines the flow for updating/verifying Solo Raid info.
        switch (m_state)
        {
            // Do nothing.
            case State.INITIAL:
                break;

            // Wait for server data to come in.
            case State.WAITING_FOR_DATA:

                // Request cycle info.
                if (GameSparksRaidManager.Instance != null)
                {
                    GameSparksRaidManager.Instance.QuerySoloRaidCycleStatus(OnCycleStatusReceived);
                }
                else
                {
                    // With no raid manager instance the request can never be sent, so the manager
                    // drops straight to OFFLINE, which still counts as ready but never refetches.
                    SetState(State.OFFLINE);
                }

                break;

            // Do nothing.
            case State.IDLE:
                break;

            // Do nothing.
            case State.OFFLINE:
                break;
        }
    }

    #endregion
}

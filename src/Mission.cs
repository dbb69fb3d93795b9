/*
 * Models one mission as a state machine driven by two condition groups read from XML. The activate
 * group listens while the mission is PENDING, and the complete group listens while it is ACTIVE. A
 * mission with a prerequisite starts INITIAL and waits for StartListening; one without a
 * prerequisite starts PENDING. When a group reports a match, its callback deactivates that group
 * and advances the state through SetState. SetState switches which group listens and, by default,
 * writes the state and condition progress to Profile.Instance.missions. Reset and LoadProgress
 * work in the other direction, restoring the state and condition entries from that saved profile
 * entry.
 */
using System.Collections.Generic;
using System.Xml;

public class Mission {
    public enum State {
        INITIAL,
        PENDING,
        ACTIVE,
        COMPLETED,
        REWARD_CLAIMED,
        UNDEFINED
    }

    /// <summary>
    /// Defaults to INITIAL and is assigned only in SetState, so group activation and saving follow
    /// every change.
    /// </summary>
    private State m_state;

    private string              m_id;
    private string              m_rewardId;
    private string              m_titleStringId;
    private string              m_descriptionStringId;
    /// <summary>
    /// An empty value means the mission has no prerequisite. With no saved entry, Reset then starts
    /// the mission PENDING rather than INITIAL.
    /// </summary>
    private string              m_requiredCompletedMissionId;

    /// <summary>
    /// Either group is null when its XML element is missing, and every use of the groups checks for
    /// that.
    /// </summary>
    private GameConditionGroup  m_activateConditions;
    private GameConditionGroup  m_completeConditions;

    public string id {
        get { return m_id; }
    }

    public string rewardId {
        get { return m_rewardId; }
    }

    public string titleStringId {
        get { return m_titleStringId; }
    }

    public string descriptionStringId {
        get { return m_descriptionStringId; }
    }

    public State state {
        get {
            return m_state;
        }
    }

    /// <summary>
    /// Both completion values come from the complete group and are 0 without one, so a caller that
    /// divides current by required must guard against zero.
    /// </summary>
    public float GetRequiredCompletion() {
        if(m_completeConditions != null) {
            return m_completeConditions.GetRequiredCompletion();
        }
        return 0.0f;
    }

    public float GetCurrentCompletion() {
        if(m_completeConditions != null) {
            return m_completeConditions.GetCurrentCompletion();
        }
        return 0.0f;
    }

    public string requiredCompletedMissionId {
        get {
            return m_requiredCompletedMissionId;
        }
    }

    #region Constructor
    /// <summary>
    /// If the file cannot be read or has no root Mission element, the constructor returns with
    /// every field at its default: null ids, no groups, state INITIAL, and Reset never run.
    /// </summary>
    public Mission(string path) {
        XmlDocument doc;
        try {
            doc = Utils.GetXMLDocument(path);
        } catch (System.Exception) {
            return;
        }

        XmlNode xml = doc.SelectSingleNode("Mission");
        if(xml != null) {
            Load(xml);
        }
    }

    public Mission(XmlNode xml) {
        Load(xml);
    }
    #endregion

    #region Update
    /// <summary>
    /// Takes the state from the profile entry when one exists. Condition progress is copied only
    /// for missions that are not yet completed, because finished missions no longer listen. Without
    /// an entry, the state depends on whether a prerequisite is named. Either way SetState runs
    /// with save true, so a profile entry is written.
    /// </summary>
    public void Reset() {
        MissionEntry mission = Profile.Instance.missions.GetMission(m_id);
        if(mission != null) {
            if(mission.state != State.COMPLETED && mission.state != State.REWARD_CLAIMED) {
                if(m_activateConditions != null && mission.activateConditions != null && mission.activateConditions.Count > 0) {
                    m_activateConditions.SetEntries(mission.activateConditions);
                }
                if(m_completeConditions != null && mission.completeConditions != null && mission.completeConditions.Count > 0) {
                    m_completeConditions.SetEntries(mission.completeConditions);
                }
            }
            SetState(mission.state, true);
        } else {
            if(string.IsNullOrEmpty(m_requiredCompletedMissionId)) {
                SetState(State.PENDING, true);
            } else {
                SetState(State.INITIAL, true);
            }
        }
    }

    /// <summary>
    /// Only PENDING and ACTIVE do work. Conditions are ticked by dt, and a PENDING mission with no
    /// activate group moves to ACTIVE on its first tick.
    /// </summary>
    public void Update(float dt) {
        switch(m_state) {
            case State.PENDING: {
                if(m_activateConditions != null) {
                    m_activateConditions.Update(dt);
                } else {
                    SetState(State.ACTIVE);
                }
                break;
            }
            case State.ACTIVE: {
                if(m_completeConditions != null) {
                    m_completeConditions.Update(dt);
                }
                break;
            }
            case State.COMPLETED: {
                break;
            }
            case State.REWARD_CLAIMED: {
                break;
            }
        }
    }
    #endregion

    #region Interface
    /// <summary>
    /// Only moves INITIAL to PENDING. MissionsManager calls this when a prerequisite mission is
    /// done; in any other state the call does nothing.
    /// </summary>
    public void StartListening() {
        if(m_state == State.INITIAL) {
            SetState(State.PENDING);
        }
    }

    public void Activate() {
        if(m_state == State.PENDING) {
            SetState(State.ACTIVE);
        }
    }

    /// <summary>
    /// Runs from the complete group's callback. After SetState has saved this mission, it raises
    /// the completion event, reports analytics stamped with the online time as yyyyMMddHHmmss, and
    /// saves the whole profile.
    /// </summary>
    public void Complete() {
        SetState(State.COMPLETED);

        EventManager.RaiseOnMissionCompleted(this);

        AnalyticsManager.Instance.Report(
            "mission-completed",
            new Dictionary<string, string>() {
                { "timeStamp", OnlineTimeManager.Instance.GetTime().ToString("yyyyMMddHHmmss") },
                { "highestCampaignRegion", Profile.Instance.campaign.maxUnlockedRegion },
                { "highestCampaignLevel", Profile.Instance.campaign.maxUnlockedLevelInMaxUnlockedRegion },
                { "minutesSinceInstall", (OnlineTimeManager.Instance.GetTime() - Profile.Instance.meta.createdTimestamp ).TotalMinutes.ToString() }
            },
            false
        );

        Profile.Instance.Save();
    }

    public void ClaimRewards() {
        SetState(State.REWARD_CLAIMED);
    }

    /// <summary>
    /// The state is written first with null condition lists. Each group's entries are then written
    /// separately, but only when the group exists and returns entries.
    /// </summary>
    public void SaveProgress() {
        Profile.Instance.missions.SetMission(m_id, m_state, null, null);
        if(m_activateConditions != null) {
            List<ConditionEntry> activateConditions = m_activateConditions.GetEntries();
            if(activateConditions != null) {
                Profile.Instance.missions.SetMissionActivateConditions(m_id, activateConditions);
            }
        }
        // Like the activate group, m_completeConditions is null-checked here.
        if(m_completeConditions != null) {
            List<ConditionEntry> completeConditions = m_completeConditions.GetEntries();
            if(completeConditions != null) {
                Profile.Instance.missions.SetMissionCompleteConditions(m_id, completeConditions);
            }
        }
    }

    /// <summary>
    /// Unlike Reset, this copies saved progress whatever the state, and it applies the saved state
    /// with save false, so loading never writes back. When the states already match, SetState is
    /// skipped and no group changes whether it listens.
    /// </summary>
    public void LoadProgress() {
        MissionEntry entry = Profile.Instance.missions.GetMission(m_id);
        if(entry != null) {
            if(entry.activateConditions != null && entry.activateConditions.Count > 0 && m_activateConditions != null) {
                m_activateConditions.SetEntries(entry.activateConditions);
            }
            if(entry.completeConditions != null && entry.completeConditions.Count > 0 && m_completeConditions != null) {
                m_completeConditions.SetEntries(entry.completeConditions);
            }
            if(m_state != entry.state) {
                SetState(entry.state, false);
            }
        }
    }
    #endregion

    #region Helper Functions

    #region Load
    /// <summary>
    /// Missing attributes become empty strings. Reset runs last, so building a Mission needs
    /// Profile.Instance to be loaded already, and it writes this mission to the profile at once.
    /// </summary>
    private void Load(XmlNode xml) {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_rewardId = XMLHelper.GetAttributeString(xml, "rewardId", string.Empty);
        m_titleStringId = XMLHelper.GetAttributeString(xml, "titleStringId", string.Empty);
        m_descriptionStringId = XMLHelper.GetAttributeString(xml, "descriptionStringId", string.Empty);
        m_requiredCompletedMissionId = XMLHelper.GetAttributeString(xml, "requiredCompletedMissionId", string.Empty);
        
        XmlNode activateConditionsNode = xml.SelectSingleNode("Activate");
        if(activateConditionsNode != null) {
            m_activateConditions = new GameConditionGroup(activateConditionsNode, OnActivateConditionsMatched);
        } else {
            m_activateConditions = null;
        }
        XmlNode completeConditionsNode = xml.SelectSingleNode("Complete");
        if(completeConditionsNode != null) {
            m_completeConditions = new GameConditionGroup(completeConditionsNode, OnCompleteConditionsMatched);
        } else {
            m_completeConditions = null;
        }

        Reset();
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Deactivating the group first stops it from matching again while the state changes.
    /// </summary>
    private void OnActivateConditionsMatched() {
        if(m_activateConditions != null) {
            m_activateConditions.Deactivate();
        }
        Activate();
    }

    private void OnCompleteConditionsMatched() {
        if(m_completeConditions != null) {
            m_completeConditions.Deactivate();
        }
        Complete();
    }
    #endregion

    #region SetState
    /// <summary>
    /// INITIAL, COMPLETED and REWARD_CLAIMED silence both groups. PENDING starts only the activate
    /// group. ACTIVE swaps to the complete group and raises the activation event every time it is
    /// entered, including restores from Reset or LoadProgress.
    /// </summary>
    private void SetState(State state, bool save = true) {
        m_state = state;
        switch(m_state) {
            case State.INITIAL: {
                if(m_activateConditions != null) {
                    m_activateConditions.Deactivate();
                }
                if(m_completeConditions != null) {
                    m_completeConditions.Deactivate();
                }
                break;
            }
            case State.PENDING: {
                if(m_activateConditions != null) {
                    m_activateConditions.Activate();
                }
                break;
            }
            case State.ACTIVE: {
                if(m_activateConditions != null) {
                    m_activateConditions.Deactivate();
                }
                // ACTIVE starts the complete group listening when there is one.
                if(m_completeConditions != null) {
                    m_completeConditions.Activate();
                }
                
                EventManager.RaiseOnMissionActivated(this);
                break;
            }
            case State.COMPLETED: {
                if(m_activateConditions != null) {
                    m_activateConditions.Deactivate();
                }
                if(m_completeConditions != null) {
                    m_completeConditions.Deactivate();
                }
                break;
            }
            case State.REWARD_CLAIMED: {
                if(m_activateConditions != null) {
                    m_activateConditions.Deactivate();
                }
                if(m_completeConditions != null) {
                    m_completeConditions.Deactivate();
                }
                break;
            }
        }

        // Every caller except LoadProgress passes save true, so SaveProgress runs on each of those
        // transitions.
        if(save) {
            SaveProgress();
        }
    }
    #endregion

    /// <summary>
    /// Blank or unrecognised text falls back to INITIAL. The text passes through
    /// Utils.NormalizedString before matching. COMPLETED and REWARD_CLAIMED each accept two
    /// spellings, and UNDEFINED is never returned.
    /// </summary>
    public static State ParseState(string s) {
        if(string.IsNullOrEmpty(s)) {
            return State.INITIAL;
        }
        switch(Utils.NormalizedString(s)) {
            case "initial": { return State.INITIAL; }
            case "pending": { return State.PENDING; }
            case "active": { return State.ACTIVE; }
            case "complete":
            case "completed": { return State.COMPLETED; }
            case "claimed":
            case "rewardclaimed": { return State.REWARD_CLAIMED; }
        }
        return State.INITIAL;
    }
    #endregion
}

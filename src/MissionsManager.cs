/*
 * Owns the missions defined in the XML files listed by an index file, sorting them into four lists
 * by state and ticking the ones still in play each frame. When a mission completes, Update moves
 * it to the reward-pending list and starts any waiting mission that names it as a prerequisite.
 * SetClaimed later moves the mission to the completed list. Progress reaches the profile through
 * Mission.SaveProgress, called from UpdateProfile before each profile save, and a profile load
 * rebuilds everything through Init.
 */
using System.Collections.Generic;
using System.Xml;

public class MissionsManager : ManagerBase {
    private const string PATH = "XML/Missions/Missions.xml";

    /// <summary>
    /// Holds INITIAL missions that are still waiting on their prerequisite. UpdateProfile does not
    /// save this list.
    /// </summary>
    private List<Mission> m_pendingMissions;
    /// <summary>
    /// Holds PENDING and ACTIVE missions, which are the only ones Update ticks.
    /// </summary>
    private List<Mission> m_activeMissions;
    /// <summary>
    /// Holds COMPLETED missions whose reward is unclaimed; m_completedMissions holds the
    /// REWARD_CLAIMED ones.
    /// </summary>
    private List<Mission> m_rewardPendingMissions;
    private List<Mission> m_completedMissions;

    private static MissionsManager m_instance = null;
    public static MissionsManager Instance {
        get { return m_instance; }
    }

    #region MonoBehaviour Implementation
    /// <summary>
    /// Keeps the first instance; a later one leaves Instance pointing at the earlier one.
    /// </summary>
    public void Awake() {
        if(m_instance == null) {
            m_instance = this;
        }
    }

    /// <summary>
    /// Profile.Instance must already exist when this component is enabled, because it is
    /// dereferenced here.
    /// </summary>
    private void OnEnable() {
        EventManager.OnProfileLoaded += OnProfileLoaded;
        Profile.Instance.OnBeforeSaveProfile += OnProfileSaving;
    }

    private void OnDisable() {
        EventManager.OnProfileLoaded -= OnProfileLoaded;
        Profile.Instance.OnBeforeSaveProfile -= OnProfileSaving;
    }
    #endregion

    public override void Init() {
        XmlDocument doc;
        try {
            doc = Utils.GetXMLDocument(PATH);
        } catch(System.Exception e) {
            UnityEngine.Debug.LogWarningFormat("Failed to load missions definitions from '{0}' ({1})", PATH, e.Message);
            return;
        }

        m_activeMissions = new List<Mission>();
        m_completedMissions = new List<Mission>();
        m_pendingMissions = new List<Mission>();
        m_rewardPendingMissions = new List<Mission>();

        // Each child of the root Missions element names, through its path attribute, another file
        // of Mission elements.
        XmlNodeList pathNodes = doc.SelectSingleNode("Missions").ChildNodes;
        foreach(XmlNode pathNode in pathNodes) {
            string missionPath = XMLHelper.GetAttributeString(pathNode, "path", string.Empty);
            XmlDocument missionsDoc;
            try {
                missionsDoc = Utils.GetXMLDocument(missionPath);
            } catch(System.Exception) {
                // A file that cannot be read ends Init here. Later files are skipped, the
                // prerequisite pass below does not run, and this call does not set m_initialized.
                return;
            }
            XmlNodeList entries = missionsDoc.SelectNodes("Missions/Mission");
            foreach(XmlNode entry in entries) {
                Mission mission = new Mission(entry);
                mission.LoadProgress();

                switch(mission.state) {
                    case Mission.State.INITIAL: {
                        m_pendingMissions.Add(mission);
                        break;
                    }
                    case Mission.State.PENDING: {
                        m_activeMissions.Add(mission);
                        break;
                    }
                    case Mission.State.ACTIVE: {
                        m_activeMissions.Add(mission);
                        break;
                    }
                    case Mission.State.COMPLETED: {
                        m_rewardPendingMissions.Add(mission);
                        break;
                    }
                    case Mission.State.REWARD_CLAIMED: {
                        m_completedMissions.Add(mission);
                        break;
                    }
                }
            }
        }

        // Only reward-claimed missions release their dependents here. --i keeps the index on the
        // element that slid into the removed slot.
        foreach(Mission mission in m_completedMissions) {
            for(int i = 0; i < m_pendingMissions.Count; ++i) {
                if(m_pendingMissions[i].requiredCompletedMissionId == mission.id) {
                    m_pendingMissions[i].StartListening();
                    m_activeMissions.Add(m_pendingMissions[i]);
                    m_pendingMissions.RemoveAt(i);
                    --i;
                }
            }
        }

        m_initialized = true;
    }

    #region Reward Pending Missions
    public List<Mission> GetRewardPendingMissions() {
        return m_rewardPendingMissions;
    }

    public int GetRewardPendingMissionsCount() {
        if(m_rewardPendingMissions != null) {
            return m_rewardPendingMissions.Count;
        }
        return 0;
    }
    #endregion

    #region Accessors
    public List<Mission> activeMissions {
        get { return m_activeMissions; }
    }

    public List<Mission> rewardPendingMissions {
        get { return m_rewardPendingMissions; }
    }
    #endregion

    /// <summary>
    /// Ignores null and any mission that is not COMPLETED, so a repeated claim does nothing. The
    /// Contains checks keep both lists free of duplicates.
    /// </summary>
    public void SetClaimed(Mission mission) {
        if(mission != null) {
            if(mission.state == Mission.State.COMPLETED) {
                mission.ClaimRewards();
                if(m_rewardPendingMissions.Contains(mission)) {
                    m_rewardPendingMissions.Remove(mission);
                }
                if(!m_completedMissions.Contains(mission)) {
                    m_completedMissions.Add(mission);
                }
                UpdateProfile();
            }
        }
    }

    /// <summary>
    /// Unscaled time keeps conditions ticking when Time.timeScale changes. Dependents are appended
    /// to m_activeMissions before the finished mission is removed, so they are ticked later in the
    /// same pass. --i then revisits the slot that the removal shifted.
    /// </summary>
    private void Update() {
        if(m_initialized) {
            if(m_activeMissions != null) {
                for(int i = 0; i < m_activeMissions.Count; ++i) {
                    if(m_activeMissions[i].state == Mission.State.PENDING || m_activeMissions[i].state == Mission.State.ACTIVE) {
                        m_activeMissions[i].Update(UnityEngine.Time.unscaledDeltaTime);
                    } else if(m_activeMissions[i].state == Mission.State.COMPLETED) {
                        m_rewardPendingMissions.Add(m_activeMissions[i]);
                        m_activeMissions[i].SaveProgress();

                        for(int j = 0; j < m_pendingMissions.Count; ++j) {
                            if(m_pendingMissions[j].requiredCompletedMissionId == m_activeMissions[i].id) {
                                m_pendingMissions[j].StartListening();
                                m_activeMissions.Add(m_pendingMissions[j]);
                                m_pendingMissions.RemoveAt(j);
                                --j;
                            }
                        }

                        m_activeMissions.RemoveAt(i);
                        --i;
                        UpdateProfile();
                    }
                }
            }
        }
    }

    public void UpdateProfile() {
        if(m_activeMissions != null) {
            for(int i = 0; i < m_activeMissions.Count; ++i) {
                m_activeMissions[i].SaveProgress();
            }
        }

        if(m_rewardPendingMissions != null) {
            for(int i = 0; i < m_rewardPendingMissions.Count; ++i) {
                m_rewardPendingMissions[i].SaveProgress();
            }
        }

        if(m_completedMissions != null) {
            for(int i = 0; i < m_completedMissions.Count; ++i) {
                m_completedMissions[i].SaveProgress();
            }
        }
    }

    #region Events Callbacks
    /// <summary>
    /// Running Update first moves any newly completed missions out of the active list, so the lists
    /// saved next match the missions' states.
    /// </summary>
    private void OnProfileSaving() {
        Update();
        UpdateProfile();
    }

    /// <summary>
    /// Re-runs Init only after it has succeeded once. Init then builds fresh lists whose states
    /// come from the newly loaded profile.
    /// </summary>
    private void OnProfileLoaded() {
        if(!m_initialized) {
            return;
        }
        Init();
    }
    #endregion
}

/*
 * Runs gacha pulls as a singleton. Init loads machine definitions, callers pick a current machine
 * and mode, and Activate generates and consumes rewards through the rewards manager, records the
 * roster slots produced and saves the profile. An override reward ID replaces the machine's
 * rank-based choice for the next generated reward only. Results of the latest activation stay in
 * lastResults until the next call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class GachaManager : ManagerBase
{
    public enum Mode
    {
        SINGLE,
        MULTI
    }

    /// <summary>
    /// One pulled pet: the roster slot it landed in and whether it was already owned.
    /// </summary>
    public class RewardResult
    {
        public int rosterSlotID;
        public bool wasPreviouslyOwned;
    }

    private static GachaManager m_instance = null;
    public static GachaManager Instance     { get { return m_instance; } }
    
    private const string XML_PATH = "XML/Gacha.xml";
    
    private List<GachaMachineProperties> m_machines;
    private Dictionary<string, GachaMachineProperties> m_machinesByID;
    
    private Mode m_currentMode;
    private GachaMachineProperties m_currentMachine;
    
    private List<RewardResult> m_lastResults;
    
    #region Member Properties
    public GachaMachineProperties currentMachine    { get { return m_currentMachine; } set { m_currentMachine = value; } }
    public Mode currentMode         { get { return m_currentMode; } set { m_currentMode = value; } }
    public List<GachaMachineProperties> machines    { get { return m_machines; } }
    
    private string m_overrideRewardID;
    public string overrideRewardID  { get { return m_overrideRewardID; } set { m_overrideRewardID = value; } }
    
    public List<RewardResult> lastResults   { get { return m_lastResults; } }
    #endregion
    
    public void Awake()
    {
        if (m_instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        m_instance = this;
    }
    
    public override void Init()
    {
        XmlDocument xml;
        
        try { xml = Utils.GetXMLDocument(XML_PATH); }
        catch(System.Exception)
        {
            // A failed load leaves lastResults and both machine collections null and m_initialized
            // unset.
            return;
        }

        m_lastResults = new List<RewardResult>();

        m_machines = new List<GachaMachineProperties>();
        m_machinesByID = new Dictionary<string, GachaMachineProperties>();
        foreach(XmlNode node in xml.SelectNodes("Gacha/GachaMachine"))
        {
            GachaMachineProperties p = new GachaMachineProperties(node);
            m_machines.Add(p);
            // The list keeps document order, and the dictionary serves GetMachineProperties.
            m_machinesByID.Add(p.id, p);
        }

        m_initialized = true;
    }
    
    public List<RewardResult> Activate()
    {
        // Generate result
        List<KeyValuePair<int, bool> > petIds = new List<KeyValuePair<int, bool> >();
        // MULTI reads its count from the config value GachaMultipleActivationCount, which defaults
        // to 0, so a missing setting produces no pulls.
        int num = (m_currentMode == Mode.SINGLE) ?
            1 : Config.Instance.GetValue<int>("GachaMultipleActivationCount", 0);

        for (int i = 0; i < num; ++i)
        {
            GeneratedReward reward = RewardsManager.Instance.Generate(GetRewardID());
            // Clearing the override here limits it to the first pull. In a MULTI run of 10, pull
            // one uses the override and pulls two to ten use the machine's tier.
            m_overrideRewardID = string.Empty;
            RewardsManager.Instance.Consume(reward, petIds);
        }

        // The slot and previously-owned pairs that Consume collected across all pulls replace the
        // last results. The same list object is returned every time.
        m_lastResults.Clear();
        foreach (KeyValuePair<int, bool> petId in petIds)
        {
            RewardResult result = new RewardResult();

            result.rosterSlotID = petId.Key;
            result.wasPreviouslyOwned = petId.Value;

            m_lastResults.Add(result);
        }

        Profile.Instance.Save();

        return m_lastResults;
    }
    
    public GachaMachineProperties GetMachineProperties(string id)
    {
        if(string.IsNullOrEmpty(id) || m_machinesByID == null || !m_machinesByID.ContainsKey(id))
            return null;
        return m_machinesByID[id];
    }
    
    /// <summary>
    /// The override comes first, then the current machine's tier for the player's rank. An empty ID
    /// is returned when no machine is selected.
    /// </summary>
    public string GetRewardID()
    {
        if(!string.IsNullOrEmpty(m_overrideRewardID))
            return m_overrideRewardID;
        if(m_currentMachine == null)
            return string.Empty;
        return m_currentMachine.GetRewardID(Profile.Instance.player.rank);
    }
}

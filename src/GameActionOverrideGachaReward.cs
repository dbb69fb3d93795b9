/*
 * Prepares the gacha manager for a scripted pull by setting the machine, the mode and an override
 * reward ID. GachaManager uses that ID instead of the machine's tier choice.
 */
using UnityEngine;
using System.Xml;

public class GameActionOverrideGachaReward : GameActionBase
{
    private string m_rewardID;
    private string m_machineID;
    private bool m_multiGacha;
    private bool m_useStarterPetDefinition; // When true, use the pet definition to determine the tutorial gacha reward
    
    public GameActionOverrideGachaReward(XmlNode xml) : base(xml)
    {
        m_rewardID = XMLHelper.GetAttributeString(xml, "rewardID", string.Empty);
        m_machineID = XMLHelper.GetAttributeString(xml, "machineID", string.Empty);
        m_multiGacha = XMLHelper.GetAttributeBool(xml, "multiGacha", false);
        m_useStarterPetDefinition = XMLHelper.GetAttributeBool(xml, "useStarterPetDefinition", false);
    }
    
    public override bool Execute()
    {
        // An unknown machine ID sets the current machine to null, and an empty one leaves it
        // unchanged. The mode is always set, SINGLE by default.
        if(!string.IsNullOrEmpty(m_machineID))
            GachaManager.Instance.currentMachine = GachaManager.Instance.GetMachineProperties(m_machineID);
        GachaManager.Instance.currentMode = (m_multiGacha) ? GachaManager.Mode.MULTI : GachaManager.Mode.SINGLE;
               
        // With the starter-pet flag on, rewardID is used as a key into the starter pet's tutorial
        // reward map. If the key is absent, the raw ID is used, and an empty ID clears any
        // override.
        if (m_useStarterPetDefinition && StarterPetManager.Instance.GetProperties().tutorialRewards.ContainsKey(m_rewardID))
            GachaManager.Instance.overrideRewardID = StarterPetManager.Instance.GetProperties().tutorialRewards[m_rewardID];
        else
            GachaManager.Instance.overrideRewardID = m_rewardID;
        
        return false;
    }
}

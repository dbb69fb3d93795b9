/*
 * Describes one gacha machine read from XML: cost type, prices for single and multi pulls, a
 * free-activation interval, presentation resource names, a premium flag, a minimum player rank and
 * a list of rank-tiered reward IDs. The constructor parses everything once. GetRewardID later
 * picks a tier by scanning the list in document order, so tiers need ascending rank thresholds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class GachaMachineProperties
{
    public enum CostType
    {
        CREDITS,
        GACHA_TOKENS
    }
    
    private string m_id;
    private CostType m_activationCostType;
    private int m_activationCostSingle;
    private int m_activationCostMulti;
    private System.TimeSpan m_freeActivationInterval;
    private string m_titleStringID;
    private string m_descriptionStringID;
    private string m_selectionPrefab;
    private string m_banner;
    private string m_visual;
    private bool m_premium;
    private int m_minPlayerRank;
    
    /// <summary>
    /// One tier: a rank at or above minPlayerRank and below the next tier's threshold gets
    /// rewardID.
    /// </summary>
    private class RewardEntry
    {
        public int minPlayerRank;
        public string rewardID;
    }
    private List<RewardEntry> m_rewards;
    
    public string id                                { get { return m_id; } }
    public CostType activationCostType              { get { return m_activationCostType; } }
    public int activationCostSingle                 { get { return m_activationCostSingle ; } }
    public int activationCostMulti                  { get { return m_activationCostMulti ; } }
    public System.TimeSpan freeActivationInterval   { get { return m_freeActivationInterval; } }
    public string titleStringID                     { get { return m_titleStringID; } }
    public string descriptionStringID               { get { return m_descriptionStringID; } }
    public string selectionPrefab                   { get { return m_selectionPrefab; } }
    public string banner                            { get { return m_banner; } }
    public string visual                            { get { return m_visual; } }
    public bool premium                             { get { return m_premium; } }
    public int minPlayerRank                        { get { return m_minPlayerRank; } }
    
    public GachaMachineProperties(XmlNode xml)
    {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        // Parsing ignores case, so "credits" also works. A value that names no CostType makes
        // Enum.Parse throw.
        m_activationCostType = (CostType)System.Enum.Parse(typeof(CostType), XMLHelper.GetAttributeString(xml, "costType", "CREDITS"), true);
        m_activationCostSingle = XMLHelper.GetAttributeInt(xml, "costSingle", 1);
        m_activationCostMulti = XMLHelper.GetAttributeInt(xml, "costMulti", 10);
        // The attribute is in hours and may be fractional: 1.5 gives a 90-minute interval, and the
        // default gives a zero interval.
        m_freeActivationInterval = System.TimeSpan.FromHours(XMLHelper.GetAttributeFloat(xml, "freeActivationInterval", 0.0f));
        m_titleStringID = XMLHelper.GetAttributeString(xml, "title", string.Empty);
        m_descriptionStringID = XMLHelper.GetAttributeString(xml, "description", string.Empty);
        m_selectionPrefab = XMLHelper.GetAttributeString(xml, "selectionPrefab", string.Empty);
        m_banner = XMLHelper.GetAttributeString(xml, "banner", string.Empty);
        m_visual = XMLHelper.GetAttributeString(xml, "visual", string.Empty);
        m_premium = XMLHelper.GetAttributeBool(xml, "premium", false);
        m_minPlayerRank = XMLHelper.GetAttributeInt(xml, "minPlayerRank", 1);
        // With the default of 1, the stored value is 0.
        m_minPlayerRank--; //Zero index it b/c player ranks start at 1
        
        m_rewards = new List<RewardEntry>();
        foreach(XmlNode child in xml.SelectNodes("Rewards/Reward"))
        {
            RewardEntry e = new RewardEntry();
            // Reward thresholds are stored exactly as written, without the decrement applied to
            // the machine's own rank.
            e.minPlayerRank = XMLHelper.GetAttributeInt(child, "playerRank", 0);
            e.rewardID = XMLHelper.GetAttributeString(child, "rewardID", string.Empty);
            
            m_rewards.Add(e);
        }
    }
    
    /// <summary>
    /// Returns an empty string when there are no tiers and the only ID when there is one tier. With
    /// thresholds 0, 5 and 10, rank 3 gives the first ID and rank 7 the second. Rank 12 falls past
    /// the loop to the last ID, and so does a rank below the first threshold.
    /// </summary>
    public string GetRewardID(int rank)
    {
        if(m_rewards == null || m_rewards.Count <= 0)
            return string.Empty;
        if(m_rewards.Count == 1)
            return m_rewards[0].rewardID;
        
        for(int i = 0; i < m_rewards.Count - 1; ++i)
        {
            if(rank >= m_rewards[i].minPlayerRank && rank < m_rewards[i + 1].minPlayerRank)
                return m_rewards[i].rewardID;
        }
        
        return m_rewards[m_rewards.Count - 1].rewardID;
    }
}

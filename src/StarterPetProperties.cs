using UnityEngine;
using System.Xml;
using System.Collections.Generic;

// Container for starter pet properties
//------------------------------------------------------------------//
public class StarterPetProperties
{
    // Members
    private string m_id;                                            // Id of the starter pet
    private string m_leaderSkill;                                   // Leader skill of the starter pet
    private Dictionary<string, string> m_tutorialRewards;           // Dictionary with tutorial rewardid indexed by tutorial id

    // Constructor
    public StarterPetProperties(XmlNode xml) {
        m_id = xml.GetAttributeString("id", string.Empty);
        // The leader skill comes from the "model" attribute. It is empty when the attribute is
        // absent, and an empty value makes Reset assign one.
        m_leaderSkill = xml.GetAttributeString("model", string.Empty);

        // Read tutorial rewards
        m_tutorialRewards = new Dictionary<string, string>();
        foreach(XmlNode tutorialNode in xml.SelectNodes("TutorialReward")) {
            // Add throws on a second TutorialReward with the same id, which aborts construction of
            // this pet's definition.
            m_tutorialRewards.Add(
                tutorialNode.GetAttributeString("id", string.Empty),
                tutorialNode.GetAttributeString("rewardID", string.Empty)
            );
        }
    }

    // Accessors
    public string id { get { return m_id; } }
    public string leaderSkill { get { return m_leaderSkill; } }
    public Dictionary<string, string> tutorialRewards { get { return m_tutorialRewards; } }
}

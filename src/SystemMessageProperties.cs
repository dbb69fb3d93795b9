/*
 * Holds one system message read from an XML node: its id, start and end dates, an optional reward
 * and content per language. Missing dates fall back to DateTime.MinValue and DateTime.MaxValue, so
 * a message with no end date never passes its end date.
 */
using System;
using System.Xml;
using System.Collections.Generic;

public class SystemMessageProperties
{
    private string m_id;
    private DateTime m_startDate;
    private DateTime m_endDate;
    private RewardProperties m_reward;
    private Dictionary<string, SystemMessageContent> m_content;

    public SystemMessageProperties(XmlNode xml)
    {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_startDate = XMLHelper.GetAttributeDateTime(xml, "startDate", DateTime.MinValue);
        m_endDate = XMLHelper.GetAttributeDateTime(xml, "endDate", DateTime.MaxValue);

        XmlNode rewardNode = xml.SelectSingleNode("Reward");
        // m_reward stays null when the node has no Reward child.
        if(rewardNode != null)
        {
            m_reward = new RewardProperties(rewardNode);
        }

        m_content = new Dictionary<string, SystemMessageContent>();
        XmlNode contentRootNode = xml.SelectSingleNode("Content");
        if(contentRootNode != null)
        {
            foreach(XmlNode contentNode in contentRootNode.ChildNodes)
            {
                SystemMessageContent content = new SystemMessageContent(contentNode);

                // Content without a language, or repeating a language already stored, is dropped,
                // so the first entry for each language wins.
                if (!string.IsNullOrEmpty(content.languageID) && !m_content.ContainsKey(content.languageID))
                    m_content.Add(content.languageID, content);
            }
        }
    }

    public string id
    {
        get { return m_id; }
    }

    public DateTime startDate
    {
        get { return m_startDate; }
    }

    public DateTime endDate
    {
        get { return m_endDate; }
    }

    public RewardProperties reward
    {
        get { return m_reward; }
    }

    public Dictionary<string, SystemMessageContent> content
    {
        get { return m_content; }
    }
}

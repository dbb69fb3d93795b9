/*
 * When executed, adds a fixed credit amount from XML to the player's profile. A negative amount
 * subtracts credits, and a missing attribute adds 0.
 */
using UnityEngine;
using System.Xml;

public class GameActionAwardCredits : GameActionBase
{
    private int m_amount;
    
    public GameActionAwardCredits(XmlNode xml) : base(xml)
    {
        m_amount = XMLHelper.GetAttributeInt(xml, "amount", 0);
    }
    
    public override bool Execute()
    {
        Profile.Instance.player.credits += m_amount;
        
        return false;
    }
}

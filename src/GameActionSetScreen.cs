/*
 * Switches the menu to the screen named by the screen attribute. An absent attribute passes an
 * empty ID to the menu manager.
 */
using UnityEngine;
using System.Xml;

public class GameActionSetScreen : GameActionBase
{
    private string m_screenID;
    
    public GameActionSetScreen(XmlNode xml) : base(xml)
    {
        m_screenID = XMLHelper.GetAttributeString(xml, "screen", string.Empty);
    }
    
    public override bool Execute()
    {
        MenuManager.Instance.SetScreen(m_screenID);
        
        return false;
    }
}

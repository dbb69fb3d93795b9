/*
 * Sets the tutorial manager's input-blocking flag to the XML value, which defaults to true when
 * the attribute is absent.
 */
using UnityEngine;
using System.Xml;

public class GameActionBlockInput : GameActionBase
{
    private bool m_block;
    
    public GameActionBlockInput(XmlNode xml) : base(xml)
    {
        m_block = XMLHelper.GetAttributeBool(xml, "block", true);
    }
    
    public override bool Execute()
    {
        TutorialManager.Instance.blockInput = m_block;
        
        return false;
    }
}

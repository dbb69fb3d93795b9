/*
 * Sets Unity's global time scale to the XML value, 1.0 by default. A value of 0 pauses scaled time
 * and 0.5 halves it.
 */
using System.Xml;
using UnityEngine;

public class GameActionSetTimeScale : GameActionBase
{
    private float m_scale;
    
    public GameActionSetTimeScale(XmlNode xml) : base(xml)
    {
        m_scale = XMLHelper.GetAttributeFloat(xml, "scale", 1.0f);
    }
            
    public override bool Execute()
    {
        Time.timeScale = m_scale;
        
        return false;
    }
}

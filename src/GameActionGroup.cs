/*
 * Builds an ordered list of actions from an XML node's children through the factory and runs them
 * all in document order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class GameActionGroup
{
    private List<GameActionBase> m_actions;
    
    public GameActionGroup(XmlNode xml)
    {
        m_actions = new List<GameActionBase>();
        
        foreach(XmlNode child in xml.ChildNodes)
        {
            GameActionBase a = GamelActionFactory.Create(child);
            // A child with an unknown type yields null and is left out.
            if(a != null)
                m_actions.Add(a);
        }
    }
    
    public void Execute()
    {
        // Each action's return value is ignored.
        foreach(GameActionBase a in m_actions)
            a.Execute();
    }
}

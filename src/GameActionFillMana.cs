/*
 * Tells the current level to fill mana. It takes no XML settings.
 */
using UnityEngine;
using System.Xml;

public class GameActionFillMana : GameActionBase
{
    public GameActionFillMana(XmlNode xml) : base(xml) {}
    
    public override bool Execute()
    {
        Level.Instance.FillMana();
        
        return false;
    }
}

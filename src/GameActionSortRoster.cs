/*
 * Sorts the player's roster by a method parsed from the sorting attribute, always in descending
 * order. ProfileRoster decides how an empty or unknown value is parsed.
 */
using UnityEngine;
using System.Xml;

public class GameActionSortRoster : GameActionBase
{
    private ProfileRoster.SortingMethod m_sorting;
    
    public GameActionSortRoster(XmlNode xml) : base(xml)
    {
        m_sorting = ProfileRoster.ParseSortingMethod(XMLHelper.GetAttributeString(xml, "sorting", string.Empty));
    }
    
    public override bool Execute()
    {
        Profile.Instance.roster.Sort(m_sorting, ProfileRoster.SortingOrder.DESCENDING);
        
        return false;
    }
}

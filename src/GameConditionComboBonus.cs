/*
 * Matches once a pet attack reports a combo count of at least the count attribute. The special and
 * piercing flags are ignored.
 */
using UnityEngine;
using System.Xml;

public class GameConditionComboBonus : GameConditionEventListener
{    
    /// <summary>
    /// Defaults to -1, so without the attribute every combo count, including 0, passes the check
    /// and the first attack matches.
    /// </summary>
    private int m_count = -1;
    
    public GameConditionComboBonus(XmlNode xml) : base(xml)
    {
        m_count = XMLHelper.GetAttributeInt(xml, "count", -1);
    }
    
    public override string GetTypeString() { return "combobonus"; }
    
    protected override void RegisterListeners()
    {
        EventManager.OnPetAttacked += OnPetAttacked;
    }
    
    protected override void ReleaseListeners()
    {
        EventManager.OnPetAttacked -= OnPetAttacked;
    }
    
    private void OnPetAttacked(Pet pet, bool special, bool piercing, int comboCount)
    {
        if(comboCount >= m_count)
            m_matched = true;
    }
}

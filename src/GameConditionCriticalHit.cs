/*
 * Counts enemy hits whose critical-hit damage modifier is above 1.0 and sets the matched flag once
 * the count reaches the required attribute. The count is saved and restored as text in a
 * ConditionEntry, and progress is reported as current against required.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class GameConditionCriticalHit : GameConditionEventListener
{
    private int m_required;
    private int m_current;
    
    private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>
    {
        {"required", false}
    };
    
    public GameConditionCriticalHit(XmlNode xml) : base(xml)
    {
        VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
        m_required = XMLHelper.GetAttributeInt(xml, "required", 0);
        m_current = 0;
    }
    
    protected override void RegisterListeners()
    {
        EventManager.OnEnemyHit += OnEnemyHit;
    }
    
    protected override void ReleaseListeners()
    {
        EventManager.OnEnemyHit -= OnEnemyHit;
    }
    
    public override string GetTypeString() { return "criticalhit"; }
    
    /// <summary>
    /// Only defers to the base, so activating leaves the stored count untouched.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
    }
    
    private void OnEnemyHit(Enemy enemy, Character attacker,float damage, float elementalDamageModifier, float leaderSkillDamageModifier, float critiicalHitDamageModifier)
    {
        // A modifier of exactly 1.0 is not counted. With required 2, the second critical hit sets
        // the flag.
        if(critiicalHitDamageModifier > 1.0f)
        {
            m_current += 1;
            // The flag is set only here, so a count restored by SetEntry does not set it until
            // another critical hit arrives.
            if(m_current >= m_required)
                m_matched = true;
        }            
    }
    
    public override void SetEntry(ConditionEntry entry)
    {
        // Other entry types are ignored, and non-numeric text makes int.Parse throw.
        if(entry != null && entry.type == GetTypeString())
            m_current = int.Parse(entry.param, CultureInfo.InvariantCulture);
    }
    
    public override ConditionEntry GetEntry()
    {
        return new ConditionEntry(GetTypeString(), m_current.ToString());
    }
    
    public override float GetRequiredCompletion()
    {
        return m_required;
    }
    
    public override float GetCurrentCompletion()
    {
        return m_current;
    }
}

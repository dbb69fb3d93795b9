/*
 * Counts boss deaths reported by enemy-died events and matches once the count reaches the required
 * attribute. The count is saved and restored through ConditionEntry as decimal text, and progress
 * is reported as current against required.
 */
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

public class GameConditionBossDefeatedSum : GameConditionEventListener
{    
    private int m_required;
    private int m_current;
    
    public GameConditionBossDefeatedSum(XmlNode xml) : base(xml)
    {
        VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
        
        m_required = XMLHelper.GetAttributeInt(xml, "required", 0);
        m_current = 0;
    }
 
    public override string GetTypeString() { return "bossdefeatedsum"; }
    
    protected override void RegisterListeners()
    {
        EventManager.OnEnemyDied += OnEnemyDied;
    }
    
    protected override void ReleaseListeners()
    {
        EventManager.OnEnemyDied -= OnEnemyDied;
    }
    
    /// <summary>
    /// The match is computed on demand. With required 0 it matches before any boss dies; with
    /// required 3 it matches on the third boss.
    /// </summary>
    public override bool IsMatched()
    {
        // Matches when the count reaches or exceeds required.
        return m_current >= m_required;
    }
    
    private void OnEnemyDied(Enemy enemy)
    {
        // Deaths of non-boss enemies are ignored.
        if(enemy.isBoss)
		m_current += 1;
    }
    
    public override void SetEntry(ConditionEntry entry)
    {
        // Entries of another type are ignored, and a non-numeric parameter makes int.Parse throw.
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
    
    private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>
    {
        {"required", false}
    };
}

/*
 * Counts attacks started by player-side characters, optionally only of one attack type, and sets
 * the matched flag once the count reaches "required". Both attributes are optional; missing ones
 * give a requirement of 0 and no type filter. RegisterListeners and ReleaseListeners attach and
 * detach the attack handler. The count is saved and restored through a ConditionEntry.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class GameConditionUseAttackType : GameConditionEventListener
{
    private int m_required;
	
	private int m_current;
    
    /// <summary>
    /// NONE accepts attacks of every type.
    /// </summary>
    private Attack.Type m_attackType;
	
	//===============================================
	// Constants
	//===============================================
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>()
	{
		{ "required", false },
		{ "attack", false }
	};
	
	//===============================================
	// GC Constructor
	//===============================================
	
	public GameConditionUseAttackType(XmlNode xml) : base(xml)
	{
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		
		m_required = XMLHelper.GetAttributeInt(xml, "required", 0);
        
        string attackTypeString = XMLHelper.GetAttributeString(xml, "attack", string.Empty);
        
        // A missing or empty "attack" attribute leaves the filter at NONE.
        m_attackType = !string.IsNullOrEmpty(attackTypeString) ? Attack.ParseType(attackTypeString) : Attack.Type.NONE;
		
        m_current = 0;
	}
	
	//===============================================
	// Public Methods
	//===============================================
    
    protected override void RegisterListeners()
    {
        EventManager.OnAttackStarted += OnAttackStarted;
    }
    
    protected override void ReleaseListeners()
    {
        EventManager.OnAttackStarted -= OnAttackStarted;
    }
    
    public override string GetTypeString()
	{
		return "useattacktype";
	}

	public override void Activate() 
	{ 
		base.Activate();
    }
	
	//===============================================
	// Private Methods
	//===============================================
	
	private void OnAttackStarted(Attack attack, Character attacker)
	{
        // Filters by type first, then by side, so attacks by non-player characters never count.
        if (m_attackType == Attack.Type.NONE || m_attackType == attack.type)
        {
            if (attacker.side == Character.Side.PLAYER)
            {
                m_current++;
                
                // This handler never clears the flag. With a requirement of 0, it turns true on
                // the first counted attack.
                if (m_current >= m_required)
                {
                    m_matched = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Restoring the count does not set the matched flag here, even if the restored count already
    /// meets the requirement; the next counted attack sets it.
    /// </summary>
    public override void SetEntry(ConditionEntry entry)
    {
        if (entry != null && entry.type == GetTypeString())
        {
            m_current = int.Parse(entry.param, CultureInfo.InvariantCulture);
        }
        else
        {
        }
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

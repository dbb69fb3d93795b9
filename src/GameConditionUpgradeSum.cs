/*
 * Counts pet level increases while listeners are registered and is met once the count reaches the
 * "required" attribute. Unlike the other counters shown, it sets no matched flag and IsMatched
 * compares the counts directly. The count is saved and restored through a ConditionEntry whose
 * param is the number as text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class GameConditionUpgradeSum : GameConditionEventListener
{
	private int m_required;
	
	private int m_current;
	
	//===============================================
	// Constants
	//===============================================
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>()
	{
		{ "required", true }
	};
	
	//===============================================
	// GC Constructor
	//===============================================
	
	public GameConditionUpgradeSum(XmlNode xml) : base(xml)
	{
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		
		// If the attribute is absent the requirement is 0, and the condition is met from the
		// start.
		m_required = XMLHelper.GetAttributeInt(xml, "required", 0);
		
        m_current = 0;
	}
	
	//===============================================
	// Public Methods
	//===============================================
    
    public override string GetTypeString()
	{
		return "upgradesum";
	}
    
    protected override void RegisterListeners()
    {
        EventManager.OnPetLevelIncreased += OnPetLevelIncreased;
    }
    
    protected override void ReleaseListeners()
    {
        EventManager.OnPetLevelIncreased -= OnPetLevelIncreased;
    }
    
    public override bool IsMatched()
	{
		return m_current >= m_required;
	}
	
	//===============================================
	// Private Methods
	//===============================================
    
    private void OnPetLevelIncreased(string petId)
	{
		// Each level-up of any pet adds one; the pet id is ignored.
		m_current++;
	}
    
    /// <summary>
    /// The saved count is restored only from an entry of this type. int.Parse throws if the param
    /// is not an integer.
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
        // Saves the type and count as the pair that SetEntry reads back.
        return new ConditionEntry(GetTypeString(), m_current.ToString());
    }
    
    /// <summary>
    /// Progress figures for display, such as 3 of 5.
    /// </summary>
    public override float GetRequiredCompletion()
    {
        return m_required;
    }
    
    public override float GetCurrentCompletion()
    {
        return m_current;
    }
}

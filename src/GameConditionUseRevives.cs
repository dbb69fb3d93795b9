/*
 * Counts player revives in levels while listeners are registered and sets the matched flag once
 * the count reaches the optional "required" attribute, which defaults to 0. The count is saved and
 * restored through a ConditionEntry.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class GameConditionUseRevives : GameConditionEventListener
{
	private int m_required;
	
	private int m_current;
	
	//===============================================
	// Constants
	//===============================================
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>()
	{
		{ "required", false }
	};
	
	//===============================================
	// GC Constructor
	//===============================================
	
	public GameConditionUseRevives(XmlNode xml) : base(xml)
	{
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		
		m_required = XMLHelper.GetAttributeInt(xml, "required", 0);
		
        m_current = 0;
	}
	
	//===============================================
	// Public Methods
	//===============================================
    
    protected override void RegisterListeners()
    {
        EventManager.OnLevelPlayerRevived += OnLevelPlayerRevived;
    }
    
    protected override void ReleaseListeners()
    {
        EventManager.OnLevelPlayerRevived -= OnLevelPlayerRevived;
    }
    
    
    public override string GetTypeString()
	{
		return "userevives";
	}
	
	//===============================================
	// Private Methods
	//===============================================
	
	private void OnLevelPlayerRevived(Level level)
	{
		// Every revive counts, whatever the level.
		m_current++;
        
        if (m_current >= m_required)
        {
            m_matched = true;
        }
	}
    
    /// <summary>
    /// Restores only from an entry of this type. The flag is left alone until the next revive.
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

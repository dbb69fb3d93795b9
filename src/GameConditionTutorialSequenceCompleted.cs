/*
 * Condition met while the profile records the tutorial sequence named by the "id" attribute as
 * COMPLETE. It reads the profile on every IsMatched call instead of listening for events, so it
 * stores no progress of its own.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class GameConditionTutorialSequenceCompleted : GameConditionBase
{
    private string m_id;
	
	//===============================================
	// Constants
	//===============================================
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>()
	{
		{ "id", true }
	};
	
	//===============================================
	// GC Constructor
	//===============================================
	
	public GameConditionTutorialSequenceCompleted(XmlNode xml) : base(xml)
	{
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
    }
	
	//===============================================
	// Public Methods
	//===============================================
	
	public override string GetTypeString()
	{
		return "tutorialsequencecompleted";
	}
	
	public override bool IsMatched()
	{
		// Every status other than COMPLETE counts as unmet.
		if (Profile.Instance.tutorials.GetStatus(m_id) == ProfileTutorials.Status.COMPLETE)
			return true;
		
		return false;
	}
}

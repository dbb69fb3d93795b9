/*
 * Matches when a level ends while in scheduled-event mode and the current scheduled event level
 * has the configured id.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GameConditionSpecificEventCompleted : GameConditionEventListener
{
	/// <summary>
	/// Compared exactly, so an empty value is not a wildcard.
	/// </summary>
	private string m_id;	// Scheduled event level has to match this id to complete the condition
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"id", false}
	};
	
	public GameConditionSpecificEventCompleted(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
	}

	public override string GetTypeString() {
		return "specificeventcompleted";
	}
	
	protected override void RegisterListeners() {
		// Every level end is received here. The handler filters on the level manager's state, not
		// on the Level argument.
		EventManager.OnLevelEnded += OnLevelEnded;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnLevelEnded -= OnLevelEnded;
	}
	
	//------------------------------------------------------------------//
	// EVENTS															//
	//------------------------------------------------------------------//
	private void OnLevelEnded(Level level) {
		// Consider event completed only on SCHEDULED_EVENT mode
		if(LevelManager.Instance.mode == LevelManager.Mode.SCHEDULED_EVENT && LevelManager.Instance.scheduledEvents.currentLevel.id == m_id) {
			// The id comes from the scheduled events' current level, so that level must still be
			// set when the level-end event fires.
			m_matched = true;
		}
	}
}

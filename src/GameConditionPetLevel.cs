/*
 * Matches when a pet level-up event leaves that pet's roster slot at or above the level read from
 * the required "level" attribute.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GameConditionPetLevel : GameConditionEventListener
{
	private int m_level;
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"level", true}
	};
	
	public GameConditionPetLevel(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_level = XMLHelper.GetAttributeInt(xml, "level", 0);
	}

	public override string GetTypeString() {
		return "petlevel";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnPetLevelIncreased += OnPetLevelIncreased;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPetLevelIncreased -= OnPetLevelIncreased;
	}
	
	private void OnPetLevelIncreased(string petId) {
		ProfileRoster.Slot slot = Profile.Instance.roster.GetSlotForPetID(petId, 0);
		// Only the pet named by the event is checked, not the whole roster. With level 5 required,
		// a pet reaching level 5 matches.
		if(slot.level >= m_level) {
			m_matched = true;
		}
	}
}

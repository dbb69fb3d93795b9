using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Matches when a pet joins the roster and satisfies every configured filter; each filter left at
/// NONE or empty accepts anything.
/// </summary>
public class GameConditionRosterPetAdded : GameConditionEventListener
{
	private string m_id = null;							// Any pet
	private Pet.Rarity m_minRarity = Pet.Rarity.NONE;	// Any rarity
	private Character.ElementalType m_elemental = Character.ElementalType.NONE;	// Any elemental
	private RewardProperties.Source m_source = RewardProperties.Source.NONE;	// Any source
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"id", false},
		{"minRarity", false},
		{"elemental", false},
		{"source", false}
	};
	
	public GameConditionRosterPetAdded(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
		// Empty attributes go through the parse helpers, which decide the value used for "any".
		m_minRarity = Pet.ParseRarity(XMLHelper.GetAttributeString(xml, "minRarity", string.Empty));
		m_elemental = Character.ParseElementalType(XMLHelper.GetAttributeString(xml, "elemental", string.Empty));
		m_source = RewardProperties.ParseSource(XMLHelper.GetAttributeString(xml, "source", string.Empty));
	}

	public override string GetTypeString() {
		return "rosterpetadded";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnRosterPetAdded += OnRosterPetAdded;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnRosterPetAdded -= OnRosterPetAdded;
	}
	
	private void OnRosterPetAdded(string petId, int slotID, RewardProperties.Source source) {
		// Get pet properties
		PetProperties props = PetManager.Instance.GetProperties(petId);
		// Pets without properties are skipped, since rarity and element cannot be checked.
		if (props == null) {
			return;
		}
		
		// Is it the desired id? (if no id was specified, anything will do)
		if(string.IsNullOrEmpty(m_id) || petId == m_id) {
			// Is it the desired rarity?
			if(m_minRarity <= props.rarity) {
				// Is it the desired elemental type?
				if(m_elemental == Character.ElementalType.NONE || m_elemental == props.elementalType) {
					// Check source
					if(m_source == RewardProperties.Source.NONE || m_source == source) {
						m_matched = true;	// Yes! We passed the condition!
					}
				}
			}
		}
	}
}

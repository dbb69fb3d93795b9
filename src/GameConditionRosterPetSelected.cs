/*
 * Matches when the roster pet selected event carries the configured id, or any id when none is
 * set. Only the id attribute is read, and VerifyAttributes is not called here.
 */
using UnityEngine;
using System.Xml;

public class GameConditionRosterPetSelected : GameConditionEventListener
{
	private string m_id = string.Empty;
	
	public GameConditionRosterPetSelected(XmlNode xml) : base(xml) {
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
	}
	
	public override string GetTypeString() {
		return "rosterpetselected";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnRosterPetSelected += OnRosterPetSelected;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnRosterPetSelected -= OnRosterPetSelected;
	}
	
	private void OnRosterPetSelected(string id) {
		if(string.IsNullOrEmpty(m_id) || id == m_id) {
			m_matched = true;
		}
	}
}

/*
 * Matches when a popup button press names the configured popup and button. The popup is compared
 * by its name and the button by its id. An empty filter accepts any value.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GameConditionPopupButtonPressed : GameConditionEventListener
{
	private string m_popupID = string.Empty;	// Any popup
	private string m_buttonID = string.Empty; 	// Any button
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"popup", false},
		{"button", false}
	};
	
	public GameConditionPopupButtonPressed(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_popupID = XMLHelper.GetAttributeString(xml, "popup", string.Empty);
		m_buttonID = XMLHelper.GetAttributeString(xml, "button", string.Empty);
	}

	public override string GetTypeString() {
		return "popupbuttonpressed";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnPopupButtonPressed += OnPopupButtonPressed;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPopupButtonPressed -= OnPopupButtonPressed;
	}
	
	private void OnPopupButtonPressed(PopupBase popup, string buttonID) {
		// Both filters must pass. With a popup set and no button, any button on that popup
		// matches. With both empty, any press matches.
		if(m_popupID == popup.name || string.IsNullOrEmpty(m_popupID)) {
			if(buttonID == m_buttonID || string.IsNullOrEmpty(m_buttonID)) {
				m_matched = true;
			}
		}
	}
}

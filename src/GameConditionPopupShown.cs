/*
 * Matches when a popup whose name equals the configured id is shown, or any popup when the id is
 * empty.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GameConditionPopupShown : GameConditionEventListener
{
	private string m_popupId = string.Empty;	// Any popup
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"popup", false}
	};
	
	public GameConditionPopupShown(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_popupId = XMLHelper.GetAttributeString(xml, "popup", string.Empty);
	}

	public override string GetTypeString() {
		return "popupshown";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnPopupShown += OnPopupShown;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPopupShown -= OnPopupShown;
	}
	
	private void OnPopupShown(PopupBase popup) {
		// The empty check comes first, so with no filter the popup's name is never read.
		if(string.IsNullOrEmpty(m_popupId) || popup.name == m_popupId) {
			m_matched = true;
		}
	}
}

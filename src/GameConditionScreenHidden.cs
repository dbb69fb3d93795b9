using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Matches when a menu screen is hidden whose name equals the configured screen id. An empty id
/// accepts any screen.
/// </summary>
public class GameConditionScreenHidden : GameConditionEventListener
{
	private string m_screenID = string.Empty;	// Any screen
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"screen", false}
	};
	
	public GameConditionScreenHidden(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_screenID = XMLHelper.GetAttributeString(xml, "screen", string.Empty);
	}

	public override string GetTypeString() {
		return "screenhidden";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnMenuScreenHidden += OnMenuScreenHidden;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnMenuScreenHidden -= OnMenuScreenHidden;
	}
	
	private void OnMenuScreenHidden(MenuScreen screen) {
		// Screens are compared by their name, so the XML value must be spelled exactly as that
		// name.
		if(string.IsNullOrEmpty(m_screenID) || screen.name == m_screenID) {
			m_matched = true;
		}
	}
}

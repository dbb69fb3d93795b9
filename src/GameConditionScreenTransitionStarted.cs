using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Matches when a menu screen transition starts for a screen whose name equals the configured id.
/// An empty id accepts any screen.
/// </summary>
public class GameConditionScreenTransitionStarted : GameConditionEventListener
{	
	private string m_screenID = string.Empty;	// Any screen
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"screen", false}
	};
	
	public GameConditionScreenTransitionStarted(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_screenID = XMLHelper.GetAttributeString(xml, "screen", string.Empty);
	}

	public override string GetTypeString() {
		return "screentransitionstarted";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnMenuScreenTransitionStarted += OnMenuScreenTransitionStarted;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnMenuScreenTransitionStarted -= OnMenuScreenTransitionStarted;
	}
	
	private void OnMenuScreenTransitionStarted(MenuScreen screen) {
		// The empty check comes first, so with no filter the screen's name is not compared at all.
		if(string.IsNullOrEmpty(m_screenID) || screen.name == m_screenID) {
			m_matched = true;
		}
	}
}

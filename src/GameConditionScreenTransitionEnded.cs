using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Matches when a menu screen transition ends on a screen whose name equals the configured id. An
/// empty id accepts any screen.
/// </summary>
public class GameConditionScreenTransitionEnded : GameConditionEventListener
{
	private string m_screenID = string.Empty;	// Any screen
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"screen", false}
	};
	
	public GameConditionScreenTransitionEnded(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_screenID = XMLHelper.GetAttributeString(xml, "screen", string.Empty);
	}

	public override string GetTypeString() {
		return "screentransitionended";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnMenuScreenTransitionEnded += OnMenuScreenTransitionEnded;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnMenuScreenTransitionEnded -= OnMenuScreenTransitionEnded;
	}
	
	private void OnMenuScreenTransitionEnded(MenuScreen screen) {
		// The empty check comes first, so with no filter the screen's name is not compared at all.
		if(string.IsNullOrEmpty(m_screenID) || screen.name == m_screenID) {
			m_matched = true;
		}
	}
}

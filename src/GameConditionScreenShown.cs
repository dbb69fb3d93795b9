using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Matches when the named screen is shown, either by event or by polling the current screen while
/// no popup is open.
/// </summary>
public class GameConditionScreenShown : GameConditionEventListener
{
	private string m_screenID = string.Empty;	// Any screen
	private bool m_pollingOnly = false; // If true the condition will be main in polling mode (as in true if the screen is open and no popup is open). Otherwise, will wait for the event.
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"screen", false},
		{"pollingOnly", false}
	};
	
	public GameConditionScreenShown(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_screenID = XMLHelper.GetAttributeString(xml, "screen", string.Empty);
		m_pollingOnly = XMLHelper.GetAttributeBool(xml, "pollingOnly", false);
	}

	public override string GetTypeString() {
		return "screenshown";
	}
	
	protected override void RegisterListeners() {
		// In polling-only mode no event is subscribed, so only the IsMatched check can pass.
		if(!m_pollingOnly) {
			EventManager.OnMenuScreenShown += OnMenuScreenShown;	
		}
	}
	
	protected override void ReleaseListeners() {	
		if(!m_pollingOnly) {
			EventManager.OnMenuScreenShown -= OnMenuScreenShown;
		}
	}
	
	private void OnMenuScreenShown(MenuScreen screen) {
		if(string.IsNullOrEmpty(m_screenID) || screen.name == m_screenID) {
			m_matched = true;
		}
	}

	public override bool IsMatched()
	{
		// The polling check is always evaluated, even without pollingOnly; with an empty id it
		// compares the current screen name to an empty string.
		return m_matched || ((MenuManager.Instance.currentScreenName == m_screenID) && !PopupManager.Instance.showing);
	}
}

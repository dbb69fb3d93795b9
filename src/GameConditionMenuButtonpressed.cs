/*
 * Becomes matched when a menu button is pressed, optionally restricted to one screen and one
 * button id. It subscribes to EventManager.OnMenuButtonPressed and compares the screen's name and
 * the pressed button's id with the two attributes.
 */
using System.Collections.Generic;
using System.Xml;

public class GameConditionMenuButtonPressed : GameConditionEventListener {

	static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{ "screen", false },
		{ "button", false },
	};

	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private string m_screenID = string.Empty;
	/// <summary>
	/// Empty accepts any button.
	/// </summary>
	private string m_buttonID = string.Empty;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionMenuButtonPressed( XmlNode xml ) : base( xml ) {

		// Verify XML attributes
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);

		// Initialize
		m_screenID = XMLHelper.GetAttributeString( xml, "screen", string.Empty );
		m_buttonID = XMLHelper.GetAttributeString( xml, "button", string.Empty );
	} // GameConditionMenuButtonPressed

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "menubuttonpressed";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		// Each += must be balanced by the -= in ReleaseListeners, or presses keep reaching this
		// handler.
		EventManager.OnMenuButtonPressed += OnMenuButtonPressed;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnMenuButtonPressed -= OnMenuButtonPressed;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnMenuButtonPressed( MenuScreen screen, string buttonID ) {
		// The screen is identified by its name, and an empty m_screenID accepts every screen.
		if (m_screenID == screen.name || string.IsNullOrEmpty( m_screenID )) {
			// Example: an empty screen with button "play" matches a "play" press on any screen,
			// and with both empty any press matches.
			if (buttonID == m_buttonID || string.IsNullOrEmpty( m_buttonID )) {
				// Never reset to false here, so the first fitting press keeps the condition
				// matched.
				m_matched = true;
			}
		}
	} // OnMenuButtonPressed
} // GameConditionMenuButtonPressed

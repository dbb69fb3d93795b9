/*
 * Becomes matched when a turn starts for the configured side, which defaults to the player side.
 * It subscribes to EventManager.OnLevelTurnStarted and uses only the side from the event, ignoring
 * the level and the pet-attack flag.
 */
using System.Xml;

public class GameConditionLevelTurnStarted : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private Character.Side m_side;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionLevelTurnStarted( XmlNode xml ) : base( xml ) {
		// Parsed by Character.ParseSide, with "player" used when the attribute is missing.
		m_side = Character.ParseSide(XMLHelper.GetAttributeString(xml, "side", "player"));
	} // GameConditionLevelTurnStarted

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "levelturnstarted";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		// Pairs with ReleaseListeners; a duplicate += would run the handler twice per turn start.
		EventManager.OnLevelTurnStarted += OnLevelTurnStarted;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnLevelTurnStarted( Level level, Character.Side side, bool willPetAttack ) {
		// Other sides are ignored, and nothing here sets m_matched back to false.
		if (m_side == side) {
			m_matched = true;
		}
	} // OnLevelTurnStarted
} // GameConditionLevelTurnStarted

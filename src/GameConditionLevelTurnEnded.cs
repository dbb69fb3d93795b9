/*
 * Becomes matched when a turn ends for the configured side, which defaults to the player side. It
 * subscribes to EventManager.OnLevelTurnEnded and ignores which level the event came from.
 */
using System.Xml;

public class GameConditionLevelTurnEnded : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private Character.Side m_side;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionLevelTurnEnded( XmlNode xml ) : base( xml ) {
		// The attribute text goes through Character.ParseSide, and an absent attribute parses
		// "player".
		m_side = Character.ParseSide(XMLHelper.GetAttributeString(xml, "side", "player"));
	} // GameConditionLevelTurnEnded

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "levelturnended";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		EventManager.OnLevelTurnEnded += OnLevelTurnEnded;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		// Removes the handler that RegisterListeners added, so later turn ends no longer reach it.
		EventManager.OnLevelTurnEnded -= OnLevelTurnEnded;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnLevelTurnEnded( Level level, Character.Side side ) {
		// Turns of any other side are ignored, and once set, m_matched is never cleared here.
		if (m_side == side) {
			m_matched = true;
		}
	} // OnLevelTurnEnded
} // GameConditionLevelTurnEnded

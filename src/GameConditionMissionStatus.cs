/*
 * Checks, each time IsMatched is called, whether a mission in the player profile is in the
 * configured state. It registers no listeners and reads the mission id and state once in the
 * constructor.
 */
using System.Collections.Generic;
using System.Xml;

public class GameConditionMissionStatus : GameConditionBase {

	static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{ "missionID", true },
		{ "status", true },
	};

	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private string m_missionID = string.Empty;
	/// <summary>
	/// Replaced by the constructor's parse in every case.
	/// </summary>
	private Mission.State m_status = Mission.State.REWARD_CLAIMED;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionMissionStatus( XmlNode xml ) : base( xml ) {

		// Verify XML attributes
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);

		// initialize
		m_missionID = XMLHelper.GetAttributeString( xml, "missionID", string.Empty );
		// A missing status attribute passes an empty string to Mission.ParseState.
		m_status = Mission.ParseState( XMLHelper.GetAttributeString( xml, "status", string.Empty ) );
	} // GameConditionMissionStatus

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "missionstatus";
	} // GetTypeString

	//------------------------------------------------------------------------
	public override bool IsMatched() {
		MissionEntry entry = Profile.Instance.missions.GetMission( m_missionID );
		// If GetMission returns null the result is false, so an unknown mission id never matches.
		return entry != null && entry.state == m_status;
	} // IsMatched

} // GameConditionMissionStatus

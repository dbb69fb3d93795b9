/*
 * Checks, whenever IsMatched is called, whether a campaign level's status in the player profile
 * equals the configured one. It registers no listeners; the three attributes are passed to
 * VerifyAttributes and read once in the constructor.
 */
using System.Collections.Generic;
using System.Xml;

public class GameConditionLevelStatus : GameConditionBase {

	static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{ "regionID", true },
		{ "levelID", true },
		{ "status", true },
	};

	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private string m_regionID = string.Empty;
	private string m_levelID = string.Empty;
	/// <summary>
	/// Overwritten by the constructor's switch in every case.
	/// </summary>
	private ProfileCampaign.Status m_status = ProfileCampaign.Status.UNLOCKED;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionLevelStatus( XmlNode xml ) : base( xml ) {

		// Verify XML attributes
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);

		// initialize
		m_regionID = XMLHelper.GetAttributeString( xml, "regionID", string.Empty );
		m_levelID = XMLHelper.GetAttributeString( xml, "levelID", string.Empty );
		// Values other than the two completed spellings, after Utils.NormalizedString, fall to the
		// default and give UNLOCKED.
		switch ( Utils.NormalizedString( XMLHelper.GetAttributeString( xml, "status", "unlocked" ) ) ) {
		default:
		case "unlocked": {
				m_status = ProfileCampaign.Status.UNLOCKED;
			} break;
		case "completed":
		case "complete": {
				m_status = ProfileCampaign.Status.COMPLETED;
			} break;
		}
	} // GameConditionLevelStatus

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "levelstatus";
	} // GetTypeString

	//------------------------------------------------------------------------
	public override bool IsMatched() {
		// Always asks the campaign profile, whatever mode is running, and reads it afresh on every
		// call.
		return (Profile.Instance.campaign.GetLevelStatus(m_regionID, m_levelID) == m_status);
	} // IsMatched

} // GameConditionLevelStatus

/*
 * Polls whether the player has gone a configured number of sessions without buying, optionally
 * only for paying or only for non-paying players. The constructor reads the session threshold and
 * a mode from XML. IsMatched compares the profile's session counter with the session of the last
 * purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class GameConditionNoRecentPurchases : GameConditionBase
{
	private enum Mode {
		ALL_USERS,
		PAYING_USER,
		NON_PAYING_USER
	};
	
	private int m_sessions = 0;
	private Mode m_mode = Mode.ALL_USERS;
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"sessions", false},
		{"mode", false}
	};

	public GameConditionNoRecentPurchases(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_sessions = XMLHelper.GetAttributeInt(xml, "sessions", 1);
		m_mode = Mode.ALL_USERS;
		// The mode attribute defaults to "paying", so leaving it out restricts the check to paying
		// users. Any value not in the lists below selects ALL_USERS.
		switch (Utils.NormalizedString(XMLHelper.GetAttributeString(xml, "mode", "paying"))) {
			case "paying":
			case "onlypaying":
			case "payinguser":
			case "onlypayinguser":
				m_mode = Mode.PAYING_USER;
				break;
			case "nonpaying":
			case "onlynonpaying":
			case "nonpayinguser":
			case "onlynonpayinguser":
				m_mode = Mode.NON_PAYING_USER;
				break;
			default:
				m_mode = Mode.ALL_USERS;
				break;
		}
	}
	
	public override string GetTypeString() {
		return "norecentpurchases";
	}
	
	public override bool IsMatched() {
		if( m_mode == Mode.PAYING_USER && !Profile.Instance.meta.isPayingUser ) {
			return false;
		}
	
		if( m_mode == Mode.NON_PAYING_USER && Profile.Instance.meta.isPayingUser ) {
			return false;
		}
	
		// A negative last-purchase session number counts as never having bought, so the total
		// session count is compared instead. Example: 7 sessions, last purchase in session 4 and a
		// threshold of 3 gives 7 - 4 = 3, which matches.
		if( Profile.Instance.meta.lastPurchaseSessionNumber < 0 ) {
			return Profile.Instance.meta.sessions >= m_sessions;
		}
		return Profile.Instance.meta.sessions - Profile.Instance.meta.lastPurchaseSessionNumber >= m_sessions;
	}
}

/*
 * Polls whether the player's rank lies within an inclusive range read from XML.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GameConditionPlayerRank : GameConditionBase
{
	private int m_rankMin = 0;
	private int m_rankMax = int.MaxValue;

	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"rank", false},
		{"min", false},
		{"max", false}
	};

	public GameConditionPlayerRank(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_rankMin = XMLHelper.GetAttributeInt(xml, "rank", 0);
		m_rankMax = XMLHelper.GetAttributeInt(xml, "max", int.MaxValue);
		
		// When the "min" attribute is present it overrides "rank". For example, rank 3 with min 5
		// gives a lower bound of 5. Without "max", the upper bound stays int.MaxValue.
		m_rankMin = (xml != null && xml.Attributes["min"] != null) ? 
					XMLHelper.GetAttributeInt(xml, "min", 0) : m_rankMin; //give precedence to "min" attribute
	}
	
	public override string GetTypeString() {
		return "playerrank";
	}
	
	public override bool IsMatched() {
		if(Profile.Instance.player.rank >= m_rankMin && Profile.Instance.player.rank <= m_rankMax) {
			return true;
		}
		return false;
	}
}

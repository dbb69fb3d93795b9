using UnityEngine;
using System.Xml;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="currency" min="0" max="100" value="0" currency="gold" />
//	<cond type="currency" min="0" max="100" value="0" currency="credits" />
//	<cond type="currency" min="0" max="100" value="0" currency="stamina" />
//
// Notes:
//	Currency in ['gold', 'credits', 'stamina']
//----------------------------------------------------------------------------

public class GameConditionCurrency : GameConditionBase {
	private enum Currency {
		GOLD,
		CREDITS,
		STAMINA
	};

	// Internal
	private int m_minValue;
	private int m_maxValue = int.MaxValue;

	private Currency m_currency;

	// Expected attributes
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "min", false },
		{ "max", false },
		{ "value", false },
		{ "currency", false }
	};

	//------------------------------------------------------------------------
	// PUBLIC METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionCurrency(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);

		// "value" is read first as the lower bound, so the older attribute still works when "min"
		// is absent.
		m_minValue = XMLHelper.GetAttributeInt(_xml, "value", 0);
		m_maxValue = XMLHelper.GetAttributeInt(_xml, "max", int.MaxValue);

		// An explicit "min" overrides "value"; with neither present the lower bound stays 0.
		if (_xml != null && _xml.Attributes["min"] != null) {
			m_minValue = XMLHelper.GetAttributeInt(_xml, "min", 0);
		}
		// Parsing ignores case, so "Gold" and "GOLD" both work; any other name makes Enum.Parse
		// throw here.
		m_currency = (Currency)System.Enum.Parse(typeof(Currency), XMLHelper.GetAttributeString(_xml, "currency", "gold"), true);
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "currency";
	}

	/// <summary>
	/// Check if condition is fulfilled.
	/// </summary>
	/// <returns>Whether the condition is fulfulled or not.</returns>
	public override bool IsMatched() {
		// Check condition
		switch (m_currency) {
			case Currency.GOLD: {
					// Both bounds are inclusive: with min="0" max="100", a balance of exactly 100
					// still matches.
					if (Profile.Instance.player.gold >= m_minValue && Profile.Instance.player.gold <= m_maxValue) {
						return true;
					} 
				}
				break;

			case Currency.CREDITS: {
					if (Profile.Instance.player.credits >= m_minValue && Profile.Instance.player.credits <= m_maxValue) {
						return true;
					} 
				}
				break;

			case Currency.STAMINA: {
					if (Profile.Instance.stamina.currentStamina >= m_minValue && Profile.Instance.stamina.currentStamina <= m_maxValue) {
						return true;
					}
				}
				break;
		}
		// Reached when the balance is out of range.
		return false;
	}
}

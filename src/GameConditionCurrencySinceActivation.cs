using UnityEngine;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="currencysinceactivation" required="10" currency="gold" / >
//	<cond type="currencysinceactivation" required="10" currency="credits" / >
//	<cond type="currencysinceactivation" required="10" currency="xp" / >
//	<cond type="currencysinceactivation" required="10" currency="stamina" / >
//
// Notes:
//	Currency in ['gold', 'credits', 'xp', 'stamina']
//----------------------------------------------------------------------------

public class GameConditionCurrencySinceActivation : GameConditionBase {
	private int m_required;
	private int m_current;
	private int m_profileCurrent;
	private string m_currency;

	// Expected attributes
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "required", false },
		{ "currency", false }
	};

	//------------------------------------------------------------------------
	// PUBLIC METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionCurrencySinceActivation(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);
		m_required = XMLHelper.GetAttributeInt(_xml, "required", 0);
		// Lower-cased so the string switches below match "Gold" or "GOLD"; an unknown currency
		// matches no case and leaves the baseline at 0.
		m_currency = XMLHelper.GetAttributeString(_xml, "currency", "gold").ToLower();
		m_current = 0;

		// Store current value for this currency in the profile
		switch (m_currency) {
			case "gold": m_profileCurrent = Profile.Instance.player.gold; break;
			case "credits": m_profileCurrent = Profile.Instance.player.credits; break;
			case "xp": m_profileCurrent = Profile.Instance.player.xp; break;
			case "stamina": m_profileCurrent = Profile.Instance.stamina.currentStamina; break;
		}
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "currencysinceactivation";
	}

	/// <summary>
	/// The condition has been activated.
	/// </summary>
	public override void Activate() {
		// Call parent
		base.Activate();

		// Store current value for this currency in the profile
		switch (m_currency) {
			// Re-baselines on activation, so only currency gained after this point counts toward
			// the requirement.
			case "gold": m_profileCurrent = Profile.Instance.player.gold; break;
			case "credits": m_profileCurrent = Profile.Instance.player.credits; break;
			case "xp": m_profileCurrent = Profile.Instance.player.xp; break;
			case "stamina": m_profileCurrent = Profile.Instance.stamina.currentStamina; break;
		}
	}

	/// <summary>
	/// Check if condition is fulfilled.
	/// </summary>
	/// <returns>Whether the condition is fulfulled or not.</returns>
	public override bool IsMatched() {
		// Stays 0 for an unknown currency, so progress never moves in that case.
		int currentValueDiff = 0;
		switch (m_currency) {
			case "gold": {
					currentValueDiff = Profile.Instance.player.gold - m_profileCurrent;
					// The baseline moves forward on every check, so each gain is counted once and
					// spending is never deducted later.
					m_profileCurrent = Profile.Instance.player.gold;
				}
				break;

			case "credits": {
					currentValueDiff = Profile.Instance.player.credits - m_profileCurrent;
					m_profileCurrent = Profile.Instance.player.credits;
				}
				break;

			case "xp": {
					currentValueDiff = Profile.Instance.player.xp - m_profileCurrent;
					m_profileCurrent = Profile.Instance.player.xp;
				}
				break;

			case "stamina": {
					currentValueDiff = Profile.Instance.stamina.currentStamina - m_profileCurrent;
					m_profileCurrent = Profile.Instance.stamina.currentStamina;
				}
				break;
		}

		// only count earned amounts, discount spent ones
		if(currentValueDiff > 0) {
			m_current += currentValueDiff;
		}

		// Check condition
		if (m_current >= m_required) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets condition entry.
	/// </summary>
	/// <param name="entry">Condition entry to set.</param>
	public override void SetEntry(ConditionEntry entry) {
		if (entry != null && entry.type == GetTypeString()) {
			// Restores only the accumulated earnings; the baseline is not saved and comes from
			// Activate or the constructor.
			m_current = int.Parse(entry.param, CultureInfo.InvariantCulture);
		} else {
			// Oh-oh!
		}
	}

	/// <summary>
	/// Gets condition entry parameters.
	/// </summary>
	/// <returns>The condition entry parameters.</returns>
	public override ConditionEntry GetEntry() {
		// Generate and return generic condition entry
		return new ConditionEntry(GetTypeString(), m_current.ToString());
	}

	/// <summary>
	/// Necessary amount of progress for the condition to be considered matched.
	/// </summary>
	/// <returns>Amount of progress required complete this condition.</returns>
	public override float GetRequiredCompletion() {
		return m_required;
	}

	/// <summary>
	/// Current progress for the condition.
	/// </summary>
	/// <returns>Progress for the condition.</returns>
	public override float GetCurrentCompletion() {
		return m_current;
	}
}

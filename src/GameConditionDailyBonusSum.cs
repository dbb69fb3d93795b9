using UnityEngine;
using System.Xml;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="dailybonussum" required="10" / >
//----------------------------------------------------------------------------

public class GameConditionDailyBonusSum : GameConditionBase {
	private int m_required;

	// Expected attributes
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "required", false },
	};

	//------------------------------------------------------------------------
	// PUBLIC METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionDailyBonusSum(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);
		m_required = XMLHelper.GetAttributeInt(_xml, "required", 0);
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "dailybonussum";
	}

	/// <summary>
	/// Check if condition is fulfilled.
	/// </summary>
	/// <returns>Whether the condition is fulfulled or not.</returns>
	public override bool IsMatched() {
		// Reads the profile live and keeps no state of its own, so nothing here is saved or
		// restored.
		return Profile.Instance.bonuses.totalDays >= m_required;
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
		// May exceed the required amount; any clamping for progress display is left to the caller.
		return Profile.Instance.bonuses.totalDays;
	}
}

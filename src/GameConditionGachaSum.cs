using UnityEngine;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="gachasum" required="2" />
//	<cond type="gachasum" required="2" gachaId="my_gacha" onlyPaid="true" />
//----------------------------------------------------------------------------

public class GameConditionGachaSum : GameConditionEventListener {
	private int m_required;
	private int m_current;
	private string m_gachaId;
	private bool m_onlyPaid;

	// Expected attributes
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "required", false },
		{ "gachaId", false },
		{ "onlyPaid", false }
	};

	//------------------------------------------------------------------------
	// PUBLIC METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionGachaSum(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);

		m_required = XMLHelper.GetAttributeInt(_xml, "required", 0);
		// An empty id means any gacha machine counts.
		m_gachaId = XMLHelper.GetAttributeString(_xml, "gachaId", string.Empty);
		m_onlyPaid = XMLHelper.GetAttributeBool(_xml, "onlyPaid", false);
		m_current = 0;
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "gachasum";
	}

	/// <summary>
	/// Register the specific event listeners
	/// </summary>
	protected override void RegisterListeners() {
		EventManager.OnGachaUsed += OnGachaUsed;
	}

	/// <summary>
	/// Release the specific event listeners
	/// </summary>
	protected override void ReleaseListeners() {
		EventManager.OnGachaUsed -= OnGachaUsed;
	}

	/// <summary>
	/// Check if condition is fulfilled.
	/// </summary>
	/// <returns>Whether the condition is fulfulled or not.</returns>
	public override bool IsMatched() {
		// Uses >= so multi-pull overshoot still matches, unlike the equality-based sums.
		return (m_current >= m_required);
	}

	//------------------------------------------------------------------------
	// PRIVATE METHODS														  
	//------------------------------------------------------------------------
	/// <summary>
	/// Called when a gacha machine has been used (paid or free)
	/// </summary>
	/// <param name="id">The gacha machine id that has been used.</param>
	/// <param name="count">Number of uses.</param>
	/// <param name="freeActivation">True if it was a free gacha machine activation (freebie).</param>
	private void OnGachaUsed(string id, int count, bool freeActivation) {
		if (id == m_gachaId || string.IsNullOrEmpty(m_gachaId)) {
			// Free pulls are skipped only when onlyPaid is set.
			if (!freeActivation || !m_onlyPaid) {
				// Adds the pull count, so a 10-pull adds 10 in one event.
				m_current += count;
			}
		}
	}

	/// <summary>
	/// Sets condition entry.
	/// </summary>
	/// <param name="entry">Condition entry to set.</param>
	public override void SetEntry(ConditionEntry entry) {
		if (entry != null && entry.type == GetTypeString()) {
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

#region GameConditionProgress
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
	#endregion
}

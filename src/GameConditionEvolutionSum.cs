using UnityEngine;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="evolutionsum" required="5" / >
//----------------------------------------------------------------------------

public class GameConditionEvolutionSum : GameConditionEventListener {
	private int m_required;
	private int m_current;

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
	public GameConditionEvolutionSum(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);
		m_required = XMLHelper.GetAttributeInt(_xml, "required", 0);
		m_current = 0;
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "evolutionsum";
	}

	/// <summary>
	/// Register the specific event listeners
	/// </summary>
	protected override void RegisterListeners() {
		EventManager.OnPetEvolved += OnPetEvolved;
	}

	/// <summary>
	/// Release the specific event listeners
	/// </summary>
	protected override void ReleaseListeners() {
		EventManager.OnPetEvolved -= OnPetEvolved;
	}

	/// <summary>
	/// Check if condition is fulfilled.
	/// </summary>
	/// <returns>Whether the condition is fulfulled or not.</returns>
	public override bool IsMatched() {
		// This replaces the base latch with a stateful check. Any count at or above the
		// requirement matches; required 0 always matches.
		return m_current >= m_required || m_required == 0;
	}

	/// <summary>
	/// Called when a pet has evolved.
	/// </summary>
	/// <param name="previousPetId">The previous pet.</param>
	/// <param name="currentPetId">The new pet.</param>
	private void OnPetEvolved(string previousPetId, string currentPetId) {
		// Every evolution counts, whichever pet evolved.
		m_current++;
	}

	/// <summary>
	/// Sets condition entry.
	/// </summary>
	/// <param name="entry">Condition entry to set.</param>
	public override void SetEntry(ConditionEntry entry) {
		if (entry != null && entry.type == GetTypeString()) {
			// A restored count at or above the requirement counts as matched.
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

using UnityEngine;
using System.Xml;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="evolutiontier" tier="1" / >
//----------------------------------------------------------------------------

public class GameConditionEvolutionTier : GameConditionEventListener {
	private int m_tier;

	// Expected attributes
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "tier", false },
	};

	//------------------------------------------------------------------------
	// PUBLIC METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionEvolutionTier(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);
		// The tier is cast straight to Pet.Rarity, so the XML number must follow that
		// enum's order.
		m_tier = XMLHelper.GetAttributeInt(_xml, "tier", 0);
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "evolutiontier";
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
	/// Called when a pet has evolved.
	/// </summary>
	/// <param name="previousPetId">The previous pet.</param>
	/// <param name="currentPetId">The new pet.</param>
	private void OnPetEvolved(string previousPetId, string currentPetId) {
		// check if it's the tier we're looking for
		if (PetManager.Instance.GetProperties(currentPetId).rarity == (Pet.Rarity)m_tier) {
			// Uses the one-shot latch: reported once per matching evolution.
			m_matched = true;
		}
	}
}

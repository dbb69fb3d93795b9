using UnityEngine;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="evolutionmaterialcrafted" required="1" elemental="fire" size="1" />
//----------------------------------------------------------------------------

public class GameConditionEvolutionMaterialCrafted : GameConditionEventListener {
	private int m_required;
	private int m_current;
	private EvolutionMaterial.ElementalType m_elemental;
	private EvolutionMaterial.Size m_size;

	// Expected attributes
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "required", true },
		{ "elemental", false },
		{ "size", false },
	};

	//------------------------------------------------------------------------
	// PUBLIC METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionEvolutionMaterialCrafted(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);
		// Defaults to 0 when absent, which matches on the first counted craft.
		m_required = XMLHelper.GetAttributeInt(_xml, "required", 0);

		string elementalString = XMLHelper.GetAttributeString(_xml, "elemental", string.Empty);
		// A missing elemental becomes NONE, which acts as a wildcard in the handler.
		m_elemental = string.IsNullOrEmpty(elementalString) ?
			EvolutionMaterial.ElementalType.NONE : EvolutionMaterial.ParseElementalType(elementalString);

		string sizeString = XMLHelper.GetAttributeString(_xml, "size", string.Empty);
		// A missing size becomes NONE, which likewise matches any size.
		m_size = string.IsNullOrEmpty(sizeString) ?
			EvolutionMaterial.Size.NONE : EvolutionMaterial.ParseSize(sizeString);

		// Initialize counter
		m_current = 0;
	}

#region GameConditionEvent
	/// <summary>
	/// Register the specific event listeners
	/// </summary>
	protected override void RegisterListeners() {
		EventManager.OnEvolutionMaterialCrafted += OnEvolutionMaterialCrafted;
	}

	/// <summary>
	/// Release the specific event listeners
	/// </summary>
	protected override void ReleaseListeners() {
		EventManager.OnEvolutionMaterialCrafted -= OnEvolutionMaterialCrafted;
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "evolutionmaterialcrafted";
	}

	/// <summary>
	/// A new Evolution Material has been crafted.
	/// </summary>
	/// <param name="id">Evolution material id.</param>
	private void OnEvolutionMaterialCrafted(string id) {
		// Check type
		EvolutionMaterialProperties properties = EvolutionMaterialManager.Instance.GetProperties(id);
		// Unknown material ids are ignored and never counted.
		if (properties != null) {
			// Matches either an exact element or the NONE wildcard; the size check below works the
			// same way.
			if (m_elemental == properties.elementalType || m_elemental == EvolutionMaterial.ElementalType.NONE) {
				if (m_size == properties.size || m_size == EvolutionMaterial.Size.NONE) {
					m_current++;

					// Uses >= so overshooting still sets the latch; once past the requirement,
					// every further matching craft sets it again.
					if (m_current >= m_required) {
						m_matched = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets condition entry.
	/// </summary>
	/// <param name="entry">Condition entry to set.</param>
	public override void SetEntry(ConditionEntry entry) {
		if (entry != null && entry.type == GetTypeString()) {
			// Restores the count only; the latch from the base class is not saved.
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
#endregion

#region IProgressableCondition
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

using UnityEngine;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="evolutionmaterialgained" required="1" elemental="fire" size="1" />
//----------------------------------------------------------------------------

public class GameConditionEvolutionMaterialGained : GameConditionEventListener {
	private int m_required;
	private int m_current;
	private EvolutionMaterial.ElementalType m_elemental;
	private EvolutionMaterial.Size m_size;

	// Expected attributes
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "required", false },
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
	public GameConditionEvolutionMaterialGained(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);
		// Defaults to 0, so the first matching gain satisfies the condition.
		m_required = XMLHelper.GetAttributeInt(_xml, "required", 0);

		string elementalString = XMLHelper.GetAttributeString(_xml, "elemental", string.Empty);
		// An empty elemental becomes NONE, which the handler treats as any element.
		m_elemental = !string.IsNullOrEmpty(elementalString) ? EvolutionMaterial.ParseElementalType(elementalString)
			: EvolutionMaterial.ElementalType.NONE;

		string sizeString = XMLHelper.GetAttributeString(_xml, "size", string.Empty);
		// An empty size becomes NONE, which the handler treats as any size.
		m_size = !string.IsNullOrEmpty(sizeString) ? EvolutionMaterial.ParseSize(sizeString)
			: EvolutionMaterial.Size.NONE;

		// Initialize counter
		m_current = 0;
	}

#region GameConditionEvent
	/// <summary>
	/// Register the specific event listeners
	/// </summary>
	protected override void RegisterListeners() {
		EventManager.OnEvolutionMaterialGained += OnEvolutionMaterialGained;
	}

	/// <summary>
	/// Release the specific event listeners
	/// </summary>
	protected override void ReleaseListeners() {
		EventManager.OnEvolutionMaterialGained -= OnEvolutionMaterialGained;
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "evolutionmaterialgained";
	}

	/// <summary>
	/// A new Evolution Material has been gained.
	/// </summary>
	/// <param name="id">Evolution material id.</param>
	private void OnEvolutionMaterialGained(string id) {
		// Check type
		EvolutionMaterialProperties properties = EvolutionMaterialManager.Instance.GetProperties(id);
		// Ids without properties are skipped.
		if (properties != null) {
			if (m_elemental == properties.elementalType || m_elemental == EvolutionMaterial.ElementalType.NONE) {
				if (m_size == properties.size || m_size == EvolutionMaterial.Size.NONE) {
					m_current++;

					// The latch is set on every matching gain at or past the requirement; the base
					// IsMatched clears it after each read.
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
			// Only the counter survives save and load.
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

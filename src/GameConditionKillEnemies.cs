/*
 * Counts enemy deaths, optionally only those of one elemental type, and marks the condition
 * matched once the count reaches the required number. It subscribes to EventManager.OnEnemyDied,
 * and its count can be saved and restored through a ConditionEntry and read back as completion
 * values.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public class GameConditionKillEnemies : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private int  m_required;
	private int  m_current;
	/// <summary>
	/// NONE means there is no elemental filter, so every enemy death counts.
	/// </summary>
	private Character.ElementalType m_elemental;

	static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{ "required", false },
		{ "elemental", false },
	};

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionKillEnemies( XmlNode xml ) : base( xml ) {
		// Verify XML attributes
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);

		// Initialize
		m_required = XMLHelper.GetAttributeInt( xml, "required", 0 );
		string elementalStr = XMLHelper.GetAttributeString( xml, "elemental", string.Empty );
		// An absent or empty attribute gives NONE; any other text goes through
		// Character.ParseElementalType.
		m_elemental = (!string.IsNullOrEmpty( elementalStr )) ? Character.ParseElementalType( elementalStr ) : Character.ElementalType.NONE;
		m_current = 0;
	} // GameConditionKillEnemies

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		// Each += adds another handler, so registering twice without a release would count every
		// death twice.
		EventManager.OnEnemyDied += OnEnemyDied;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnEnemyDied -= OnEnemyDied;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "killenemies";
	} // GetTypeString

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnEnemyDied( Enemy enemy ) {
		// Example: with required 3 and no elemental set, the third death of any enemy sets
		// m_matched; with required 0, the first death matches because 1 >= 0.
		if (m_elemental == Character.ElementalType.NONE || m_elemental == enemy.elementalType) {
			m_current++;
			if ( m_current >= m_required ) {
				// Only ever set to true here; later deaths keep counting but do not clear it.
				m_matched = true;
			} // if
		} // if
	} // OnEnemyDied

	// for temporary mission progress save & load
	public override void SetEntry( ConditionEntry entry ) {
		if ( entry != null && entry.type == this.GetTypeString() ) {
			// Throws if param is not an invariant integer. A restored count at or above the
			// required one does not set m_matched until the next counted death.
			m_current = int.Parse( entry.param, CultureInfo.InvariantCulture );
		} else {
			// Invalid entry
		} // else
	} // SetEntry

	public override ConditionEntry GetEntry() {
		// The type string tags the entry, so SetEntry accepts it back only for this condition
		// type.
		return new ConditionEntry( this.GetTypeString(), m_current.ToString() );
	} // GetEntry

	public override float GetRequiredCompletion() {
		return m_required;
	} // GetRequiredCompletion

	public override float GetCurrentCompletion() {
		return m_current;
	} // GetCurrentCompletion
} // GameConditionKillEnemies

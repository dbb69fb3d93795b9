/*
 * Counts enemy deaths where the enemy is a mini-boss and marks the condition matched when the
 * count reaches the required number. It listens to EventManager.OnEnemyDied. The running count can
 * be saved and restored as a ConditionEntry and read back as completion values.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public class GameConditionMiniBossDefeatedSum : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private int  m_required;
	/// <summary>
	/// Number of mini-boss deaths counted so far; SetEntry can overwrite it.
	/// </summary>
	private int  m_current;

	static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{ "required", false },
	};

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionMiniBossDefeatedSum( XmlNode xml ) : base( xml ) {

		// Verify XML attributes
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);

		// Initialize
		m_required = XMLHelper.GetAttributeInt( xml, "required", 0 );
		m_current = 0;
	} // GameConditionMiniBossDefeatedSum

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "minibossdefeatedsum";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		EventManager.OnEnemyDied += OnEnemyDied;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnEnemyDied -= OnEnemyDied;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnEnemyDied( Enemy enemy ) {
		// Deaths of other enemies are ignored.
		if ( enemy.isMiniBoss ) {
			m_current++;
			// Example: required 2 matches on the second mini-boss death, and required 0 matches on
			// the first because 1 >= 0.
			if ( m_current >= m_required ) {
				m_matched = true;
			} // if
		} // if
	} // OnEnemyDied

	// for temporary mission progress save & load
	public override void SetEntry( ConditionEntry entry ) {
		if ( entry != null && entry.type == this.GetTypeString() ) {
			// Throws on a param that is not an invariant integer. Restoring the count does not set
			// m_matched by itself; that waits for the next mini-boss death.
			m_current = int.Parse( entry.param, CultureInfo.InvariantCulture );
		} else {
			// Invalid entry
		} // else
	} // SetEntry

	public override ConditionEntry GetEntry() {
		// Tagged with the type string, so SetEntry accepts it back only for this condition type.
		return new ConditionEntry( this.GetTypeString(), m_current.ToString() );
	} // GetEntry

	public override float GetRequiredCompletion() {
		// Together with GetCurrentCompletion this gives a progress pair, such as 1 of 3.
		return m_required;
	} // GetRequiredCompletion

	public override float GetCurrentCompletion() {
		return m_current;
	} // GetCurrentCompletion
} // GameConditionMiniBossDefeatedSum

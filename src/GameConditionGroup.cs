/*
 * Tracks a set of child conditions built from an XML node and fires a callback once they are
 * satisfied, optionally after a delay. The constructor reads the delay and the AND/OR mode, asks
 * GameConditionFactory for one condition per child node, then enters INITIAL. Activate starts the
 * children; each Update in ACTIVE ticks them and tests IsMatched, then moves either to DELAY or
 * straight to DONE, where the callback is invoked. Pause and Resume move between the running and
 * paused states, and Deactivate or Reset return to INITIAL, resetting every child. GetEntries and
 * SetEntries carry child progress in and out in list order.
 */
using System.Collections.Generic;
using System.Xml;

public class GameConditionGroup
{
	//------------------------------------------------------------------------
	// CALLBACKS                                                              
	//------------------------------------------------------------------------
	public delegate void Callback();

	//------------------------------------------------------------------------
	// INTERNAL TYPES                                                         
	//------------------------------------------------------------------------
	private enum Mode
	{
		AND,
		OR
	};


	private enum State
	{
		INITIAL,
		ACTIVE,
		ACTIVE_PAUSED,
		DELAY,
		DELAY_PAUSED,
		DONE
	};

	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private State m_state;
	/// <summary>
	/// Seconds spent in DELAY. It is zeroed on entering INITIAL or DELAY, so resuming from
	/// DELAY_PAUSED restarts the countdown from zero.
	/// </summary>
	private float m_timer;
	private Mode m_mode;
	/// <summary>
	/// Seconds to wait between the match and DONE; zero or less skips DELAY entirely.
	/// </summary>
	private	float m_delay;
	private List<GameConditionBase> m_conditions;
	/// <summary>
	/// Invoked from SetState each time DONE is entered; may be null.
	/// </summary>
	private Callback m_callback;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionGroup(XmlNode xml, Callback callback) {
		m_callback = callback;
		// Delay Attribute
		m_delay = XMLHelper.GetAttributeFloat(xml, "delay", 0.0f);

		// Mode Attribute
		string mode = XMLHelper.GetAttributeString( xml, "mode", "and" ).ToLower();
		// Any value other than "or", after lowercasing, falls to the default branch and gives AND,
		// so "OR" works but an unknown word becomes AND.
		switch ( mode ) {
		default:
		case "and": {
				m_mode = Mode.AND;
			} break;
		case "or": {
				m_mode = Mode.OR;
			} break;
		}

		// Conditions
		m_conditions = new List<GameConditionBase>();
		// Every child node is offered to the factory and nodes it returns null for are skipped, so
		// m_conditions keeps the XML order of the accepted children.
		foreach (XmlNode node in xml.ChildNodes) {
			GameConditionBase cond = GameConditionFactory.Create(node);
			if ( cond != null ) {
				m_conditions.Add( cond );
			}
		} // foreach

		// This must come after the list is built, because entering INITIAL resets every child
		// condition.
		Reset();
	} // GameConditionGroup

	//------------------------------------------------------------------------
	public void Reset() {
		SetState( State.INITIAL );
	} // Reset

	//------------------------------------------------------------------------
	public void Update(float dt) {
		// Only ACTIVE and DELAY do work; INITIAL, the paused states and DONE ignore the frame.
		switch (m_state) {
			default:
			case State.INITIAL: {
				} break;
			case State.ACTIVE: {
					// Children are ticked before the match test, so progress gained this frame
					// counts at once.
					for ( int i = 0; i < m_conditions.Count; i++ ) {
						m_conditions[i].Update(dt);
					} // for

					// With an empty list, AND matches at once and OR never does, so an empty AND
					// group finishes on its first active Update.
					if (IsMatched()) {
						if ( m_delay > 0.0f ) {
							SetState( State.DELAY );
						} else {
							SetState( State.DONE );
						} // else
					} // if
				} break;
			case State.ACTIVE_PAUSED: {
				} break;
			case State.DELAY: {
					// Example: with a delay of 1.5 and dt of 0.5, the third DELAY update reaches
					// 1.5 and enters DONE.
					m_timer += dt;
					if (m_timer >= m_delay) {
						SetState( State.DONE );
					} // if
				} break;
			case State.DELAY_PAUSED: {
				} break;
			case State.DONE: {
				} break;
		} // switch
	} // Update

	//------------------------------------------------------------------------
	public void Activate() {
		// Ignored in any other state, so a DONE group needs Reset or Deactivate before it can run
		// again.
		if ( m_state == State.INITIAL ) {
			SetState( State.ACTIVE );
		}
	} // Activate

	//------------------------------------------------------------------------
	public void Deactivate() {
		// Unlike Activate this has no guard: from any state, DONE included, it zeroes the timer
		// and resets all children.
		SetState( State.INITIAL );
	} // Deactivate

	//------------------------------------------------------------------------
	public void Pause() {
		if ( m_state == State.ACTIVE ) {
			SetState( State.ACTIVE_PAUSED );
		} else if ( m_state == State.DELAY ) {
			SetState( State.DELAY_PAUSED );
		} // else if
	} // Pause

	//------------------------------------------------------------------------
	public void Resume() {
		if ( m_state == State.ACTIVE_PAUSED ) {
			SetState( State.ACTIVE );
		} else if ( m_state == State.DELAY_PAUSED ) {
			SetState( State.DELAY );
		} // else if
	} // Resume

	//------------------------------------------------------------------------
	public bool IsMatched() {
		// Short-circuits: OR stops at the first matched child and AND stops at the first unmatched
		// one.
		if ( m_mode == Mode.OR ) {
			for ( int i = 0; i < m_conditions.Count; i++ ) {
				if ( m_conditions[i].IsMatched() ) {
					return true;
				} // if
			} // for
			return false;
		} else {
			for ( int i = 0; i < m_conditions.Count; i++ ) {
				if ( m_conditions[i].IsMatched() == false ) {
					return false;
				} // if
			} // for
			return true;
		} // else
	} // IsMatched

	//------------------------------------------------------------------------
	public List<ConditionEntry> GetEntries() {
		// Capacity is set to the count because there is one entry per condition, in list order.
		List<ConditionEntry> ret = new List<ConditionEntry>( m_conditions.Count );
		foreach ( var cond in m_conditions ) {
			ret.Add( cond.GetEntry() );
		} // foreach
		return ret;
	} // GetEntries

	//------------------------------------------------------------------------
	public void SetEntries( List<ConditionEntry> entries ) {
		// Entries are applied by position, so the list needs at least as many items as there are
		// conditions, in GetEntries order; a shorter list throws.
		for ( int i = 0; i < m_conditions.Count; i++ ) {
			m_conditions[i].SetEntry( entries[i] );
		} // for
	} // SetEntries

	//------------------------------------------------------------------------
	// Local private methods                                                  
	//------------------------------------------------------------------------
	private void SetState( State state ) {
		// Change state
		m_state = state;

		// Entering each state has side effects on the children, so re-entering the current state
		// runs them again.
		switch ( m_state ) {
		default:
		case State.INITIAL: {
				m_timer = 0.0f;

				// Reset internal conditions
				for ( int i = 0; i < m_conditions.Count; i++ ) {
					m_conditions[i].Reset();
				} // for
			} break;
		case State.ACTIVE: {
				// Activate conditions
				for ( int i = 0; i < m_conditions.Count; i++ ) {
					m_conditions[i].Activate();
				} // for
			} break;
		case State.ACTIVE_PAUSED: {
				// Deactivate conditions
				for ( int i = 0; i < m_conditions.Count; i++ ) {
					// Pausing deactivates the children, and Resume calls Activate on them again
					// through the ACTIVE branch.
					m_conditions[i].Deactivate();
				} // for
			} break;
		case State.DELAY: {
				// Restarting the timer here is why a pause during the delay begins the wait again
				// after Resume.
				m_timer = 0.0f;

				// Deactivate conditions
				for ( int i = 0; i < m_conditions.Count; i++ ) {
					m_conditions[i].Deactivate();
				} // for
			} break;
		case State.DELAY_PAUSED: {
				// Deactivate conditions
				for ( int i = 0; i < m_conditions.Count; i++ ) {
					m_conditions[i].Deactivate();
				} // for
			} break;
		case State.DONE: {
				// Deactivate conditions
				for ( int i = 0; i < m_conditions.Count; i++ ) {
					m_conditions[i].Deactivate();
				} // for

				// The callback runs inside SetState, so it fires during whichever Update call
				// completed the group.
				if ( m_callback != null ) {
					m_callback();
				} // if
			} break;
		} // switch
	} // SetState

	// for temporary mission progress save & load
	public float GetRequiredCompletion() {
		if ( m_conditions != null && m_conditions.Count > 0 ) {
			// Only the first condition is consulted: a group with several conditions reports that
			// one's progress, and an empty group reports 0.
			return m_conditions[0].GetRequiredCompletion();
		} // if
		return 0.0f;
	} // GetRequiredCompletion

	public float GetCurrentCompletion() {
		// Follows the same first-condition rule as GetRequiredCompletion, so the two values
		// describe one condition.
		if ( m_conditions != null && m_conditions.Count > 0 ) {
			return m_conditions[0].GetCurrentCompletion();
		} // if
		return 0.0f;
	} // GetCurrentCompletion

} // GameConditionGroup

using UnityEngine;
using System.Xml;

//----------------------------------------------------------------------------
// Abstract class of a GameCondition that relies on event listeners
// It registers these listener to the event bus when the condition is ACTIVE 
// And unregisters them when the condition reverts to INITIAL
//----------------------------------------------------------------------------

public class GameConditionEventListener : GameConditionBase {

	protected bool m_matched;
	/// <summary>
	/// The flag stops handlers from stacking when the state is set to ACTIVE more than once.
	/// </summary>
	protected bool m_listenersRegistered;	// Avoid double registration/release

	//------------------------------------------------------------------------
	// PUBLIC METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionEventListener(XmlNode _xml) : base(_xml) {
	}

	/// <summary>
	/// Check if condition is fulfilled.
	/// </summary>
	/// <returns>Whether the condition is fulfulled or not.</returns>
	public override bool IsMatched() {
		// One-shot latch: a match is reported once, then cleared, so repeated polling returns
		// false until the next event.
		bool ret = m_matched;
		m_matched = false;
		return ret;
	}

	//------------------------------------------------------------------------
	// PRIVATE METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Register the specific event listeners
	/// </summary>
	protected virtual void RegisterListeners() {

	}

	/// <summary>
	/// Release the specific event listeners
	/// </summary>
	protected virtual void ReleaseListeners() {

	}


	/// <summary>
	/// Set the current state
	/// </summary>
	protected override void SetState(GameConditionBase.State state) {
		// This replaces the base SetState without calling it; states other than INITIAL and ACTIVE
		// only store the value.
		m_state = state;
		switch (m_state) {
			case State.INITIAL:
				// no listeners
				if (m_listenersRegistered) {
					ReleaseListeners();
				}
				m_listenersRegistered = false;
				break;

			case State.ACTIVE:
				// Register listeners, but do not reset the matched state
				if (m_listenersRegistered) {
					ReleaseListeners();
				}
				RegisterListeners();
				m_listenersRegistered = true;
				break;
		}
	}
}

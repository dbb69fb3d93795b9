using UnityEngine;
using System.Xml;

//----------------------------------------------------------------------------
// XML usage: 
// <cond type="gachamachineactivated" />
//----------------------------------------------------------------------------

public class GameConditionGachaMachineActivated : GameConditionEventListener {
	//------------------------------------------------------------------------
	// PUBLIC METHODS
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionGachaMachineActivated(XmlNode _xml) : base(_xml) {

	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "gachamachineactivated";
	}

	/// <summary>
	/// Register the specific event listeners
	/// </summary>
	protected override void RegisterListeners() {
		EventManager.OnGachaMachineActivated += OnGachaMachineActivated;
	}

	/// <summary>
	/// Release the specific event listeners
	/// </summary>
	protected override void ReleaseListeners() {
		EventManager.OnGachaMachineActivated -= OnGachaMachineActivated;
	}

	//------------------------------------------------------------------------
	// PRIVATE METHODS
	//------------------------------------------------------------------------

	private void OnGachaMachineActivated() {
		// One-shot latch, cleared by the base IsMatched after it is reported once.
		m_matched = true;
	}
}

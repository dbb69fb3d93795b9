using UnityEngine;
using System.Xml;


public class GameConditionGachaCapsuleLaunched : GameConditionEventListener
{
	// Constructor
	//------------------------------------------------------------------------------
	public GameConditionGachaCapsuleLaunched(XmlNode xml) : base(xml)
	{
		// Nothing else to do
	}
	
	// GameConditionEventListener implementation
	//------------------------------------------------------------------------------

	public override string GetTypeString() {
		return "gachacapsulelaunched";
	}
	
	protected override void RegisterListeners() {
		// Must be undone in ReleaseListeners, otherwise the event keeps this condition alive and
		// keeps setting it.
		EventManager.OnGachaMachineActivated += OnGachaCapsuleLaunched;
	}
	
	protected override void ReleaseListeners() {
		EventManager.OnGachaMachineActivated -= OnGachaCapsuleLaunched;
	}
	
	// Callbacks
	//------------------------------------------------------------------------------
	private void OnGachaCapsuleLaunched() {
		// We don't need to check anything else from the event, since we are assuming
		// it only fires when we launch a capsule or activate a gacha machine
		m_matched = true;
	}
}

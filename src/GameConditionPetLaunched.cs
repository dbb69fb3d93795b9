/*
 * Sets the match flag whenever a pet-launched event arrives between RegisterListeners and
 * ReleaseListeners. The launched pet itself is not inspected.
 */
using UnityEngine;
using System.Xml;

public class GameConditionPetLaunched : GameConditionEventListener
{
	public GameConditionPetLaunched(XmlNode xml) : base(xml) {	}

	public override string GetTypeString() {
		return "petlaunched";
	}
	
	protected override void RegisterListeners() {
		// The same handler must be removed in ReleaseListeners, or the static event keeps calling
		// this instance.
		EventManager.OnPetLaunched += OnPetLaunched;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPetLaunched -= OnPetLaunched;
	}
	
	//------------------------------------------------------------------//
	// GENERAL															//
	//------------------------------------------------------------------//
	private void OnPetLaunched(Pet pet) {
		m_matched = true;
	}
}

/*
 * Sets the match flag when the pet reward spotlight shown event fires while subscribed. The
 * spotlight argument is ignored, so any showing matches.
 */
using UnityEngine;
using System.Xml;

public class GameConditionPetRewardSpotlightShown : GameConditionEventListener {

	public GameConditionPetRewardSpotlightShown(XmlNode xml) : base(xml) {	}

	public override string GetTypeString() {
		return "petrewardspotlightshown";
	}
	
	protected override void RegisterListeners() {
		// Must be paired with the removal below using the same handler, or the static event keeps
		// the instance referenced.
		EventManager.OnPetRewardSpotlightShown += OnPetRewardSpotlightShown;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPetRewardSpotlightShown -= OnPetRewardSpotlightShown;
	}
	
	//------------------------------------------------------------------//
	// GENERAL															//
	//------------------------------------------------------------------//
	private void OnPetRewardSpotlightShown(MenuPetRewardSpotlight spotlight) {
		m_matched = true;
	}
}

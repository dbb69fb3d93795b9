/*
 * Sets the match flag when the pet reward spotlight hidden event fires while subscribed. The
 * spotlight argument is ignored, so any hiding matches.
 */
using UnityEngine;
using System.Xml;

public class GameConditionPetRewardSpotlightHidden : GameConditionEventListener {

	public GameConditionPetRewardSpotlightHidden(XmlNode xml) : base(xml) {	}

	public override string GetTypeString() {
		return "petrewardspotlighthidden";
	}
	
	protected override void RegisterListeners() {
		// Must be paired with the removal below using the same handler, or the static event keeps
		// the instance referenced.
		EventManager.OnPetRewardSpotlightHidden += OnPetRewardSpotlightHidden;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPetRewardSpotlightHidden -= OnPetRewardSpotlightHidden;
	}
	
	//------------------------------------------------------------------//
	// GENERAL															//
	//------------------------------------------------------------------//
	private void OnPetRewardSpotlightHidden(MenuPetRewardSpotlight spotlight) {
		m_matched = true;
	}
}

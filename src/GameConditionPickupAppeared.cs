/*
 * Sets the match flag as soon as any pickup appears while subscribed, whatever the pickup.
 */
using UnityEngine;
using System.Xml;

public class GameConditionPickupAppeared : GameConditionEventListener
{
	public GameConditionPickupAppeared(XmlNode xml) : base(xml) {	}

	public override string GetTypeString() {
		return "pickupappeared";
	}
	
	protected override void RegisterListeners() {
		// Subscribed and removed with the same method group, so ReleaseListeners detaches exactly
		// this handler.
		EventManager.OnPickupAppeared += OnPickupAppeared;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPickupAppeared -= OnPickupAppeared;
	}
	
	//------------------------------------------------------------------//
	// GENERAL															//
	//------------------------------------------------------------------//
	private void OnPickupAppeared(Pickup pickup) {
		m_matched = true;
	}
}

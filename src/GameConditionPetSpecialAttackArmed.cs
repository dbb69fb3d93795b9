/*
 * Sets the match flag when any pet's special attack becomes armed while listeners are registered.
 * The pet passed with the event is ignored.
 */
using UnityEngine;
using System.Xml;

public class GameConditionPetSpecialAttackArmed : GameConditionEventListener
{
	public GameConditionPetSpecialAttackArmed(XmlNode xml) : base(xml) {	}

	public override string GetTypeString() {
		return "petspecialattackarmed";
	}
	
	protected override void RegisterListeners() {
		// Subscribed and removed with the same method group, so ReleaseListeners detaches exactly
		// this handler.
		EventManager.OnPetSpecialAttackArmed += OnPetSpecialAttackArmed;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPetSpecialAttackArmed -= OnPetSpecialAttackArmed;
	}
	
	//------------------------------------------------------------------//
	// GENERAL															//
	//------------------------------------------------------------------//
	private void OnPetSpecialAttackArmed(Pet pet) {
		m_matched = true;
	}
}

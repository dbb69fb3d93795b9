/*
 * Holds a damage buff that multiplies damage by its configured factor for its configured duration.
 * On activation it also plays a visual effect attached to the pet, which Buff.Deactivate later
 * stops.
 */
using UnityEngine;

public class DamageBuff : Buff
{
	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	private DamageBuffProperties m_properties;

	public DamageBuff(DamageBuffProperties properties) {
		m_properties = properties;
	}

	public override void Activate(Pet pet) {
		// Runs first so that m_pet is set before the effect is created.
		base.Activate(pet);
		// Placed at the pet's attack locator and parented to the pet's transform; stored so
		// Deactivate can stop it.
		m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.activeVisualEffect, pet.attackLocator.position, pet.transform.rotation, Vector3.one, pet.transform);
	}

	public override int duration {
		get {
			return m_properties.duration;
		}
	}

	/// <summary>
	/// A factor of 1.5 yields 1.5 where the base returns the neutral 1.
	/// </summary>
	public override float GetDamageModifier() {
		return m_properties.factor;
	}
}

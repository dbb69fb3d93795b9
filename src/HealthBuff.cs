/*
 * Holds a one-shot heal that, on activation, restores a fraction of the level's initial hit
 * points; its duration is fixed at 0, so done is true at once.
 */
using UnityEngine;

public class HealthBuff : Buff
{
	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	private HealthBuffProperties m_properties;

	public HealthBuff(HealthBuffProperties properties) {
		m_properties = properties;
	}

	public override void Activate(Pet pet) {
		base.Activate(pet);
		// The amount acts as a fraction: with 100 initial hit points and amount 0.25, Heal
		// receives 25.
		Level.Instance.Heal(Level.Instance.initialHitPoints * m_properties.amount);
	}

	public override int duration {
		get {
			return 0;
		}
	}
}

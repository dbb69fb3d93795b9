/*
 * Holds a one-shot buff that refills part of the pet's special-attack counter on activation, with
 * duration 0, so done is true at once.
 */
using UnityEngine;

public class ManaBuff : Buff
{
	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	private ManaBuffProperties m_properties;

	public ManaBuff(ManaBuffProperties properties) {
		m_properties = properties;
	}

	public override void Activate(Pet pet) {
		base.Activate(pet);

		// Converts the fraction to whole points, at least 1: total 10 with amount 0.04 gives 0.4,
		// rounded to 0, raised to 1.
		int amount = Mathf.Max(1, Mathf.RoundToInt(pet.specialAttackTotal * m_properties.amount));
		// Caps the counter at the total: counter 9 plus 1 gives 10.
		pet.specialAttackCounter = Mathf.Min(pet.specialAttackTotal, pet.specialAttackCounter + amount);
	}

	public override int duration {
		get {
			return 0;
		}
	}
}

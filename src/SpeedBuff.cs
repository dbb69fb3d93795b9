/*
 * Holds a speed buff that calls BoostSpeed on the pet with its amount at activation, and reports
 * the same amount through GetSpeedBoost for its configured duration.
 */
using UnityEngine;

public class SpeedBuff : Buff
{
	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	private SpeedBuffProperties m_properties;

	public SpeedBuff(SpeedBuffProperties properties) {
		m_properties = properties;
	}

	public override void Activate(Pet pet) {
		base.Activate(pet);
		pet.BoostSpeed(m_properties.amount);
	}

	public override int duration {
		get {
			return m_properties.duration;
		}
	}

	/// <summary>
	/// Reports the same amount that was passed to BoostSpeed, where the base Buff returns 0.
	/// </summary>
	public override float GetSpeedBoost() {
		return m_properties.amount;
	}
}

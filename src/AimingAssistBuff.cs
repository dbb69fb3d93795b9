/*
 * Holds an aiming-assist buff whose duration and bounce count both come from the
 * AimingAssistBuffProperties it wraps; it adds no visual effect or activation step.
 */
using UnityEngine;

public class AimingAssistBuff : Buff
{
	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	AimingAssistBuffProperties m_properties;
	public AimingAssistBuff(AimingAssistBuffProperties properties) {
		m_properties = properties;
	}

	public override int duration {
		get {
			return m_properties.duration;
		}
	}

	/// <summary>
	/// Returns the configured bounce count, where the base Buff returns 0.
	/// </summary>
	public override int GetAimAssistBounces() {
		return m_properties.bounces;
	}
}

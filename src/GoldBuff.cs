using UnityEngine;

public class GoldBuff : Buff
{
	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	private GoldBuffProperties m_properties;

	public GoldBuff(GoldBuffProperties properties) {
		m_properties = properties;
	}

	public override void Activate(Pet pet) {
		base.Activate(pet);
		// The amount goes straight into the player's gold, scaled by the level's gold multiplier.
		Level.Instance.AddGold(m_properties.amount);
	}

	/// <summary>
	/// The gold is given at once, so the buff is done as soon as it is applied.
	/// </summary>
	public override int duration {
		get {
			return 0;
		}
	}
}

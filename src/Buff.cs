/*
 * Base for pet buffs: Activate records the pet, NextTurn counts turns, and done compares that
 * count with each subclass's duration. Deactivate stops and releases any visual effect a subclass
 * stored. The modifier getters return neutral values (1, 0, 0) that subclasses override, and
 * ParseType maps XML type text to the enum.
 */
using UnityEngine;

public abstract class Buff
{	
	public enum Type {
		HEALTH,
		GOLD,
		MANA,
		SPEED,
		DAMAGE,
		AIMING_ASSIST
	}

	protected Buff.Type m_type;
	protected int m_turnCounter;
	protected Pet m_pet;

	/// <summary>
	/// Set by subclasses that play an effect on Activate, so that Deactivate can stop it.
	/// </summary>
	protected VisualEffect m_activeVisualEffect;

	public abstract int duration { get; }

	protected Buff() {
	}

	public virtual void Activate(Pet pet) {
		m_pet = pet;
	}

	public virtual void Deactivate() {
		if(m_activeVisualEffect != null) {
			m_activeVisualEffect.Stop();
			m_activeVisualEffect = null;
		}
	}

	/// <summary>
	/// Each call moves the buff one turn closer to done.
	/// </summary>
	public virtual void NextTurn() {
		m_turnCounter++;
	}

	public virtual Buff.Type type {
		get { return m_type; }
	}

	public virtual int turnCounter {
		get { return m_turnCounter; }
	}

	/// <summary>
	/// With duration 3, done turns true after the third NextTurn; with duration 0 it is true right
	/// after activation, before any turn passes.
	/// </summary>
	public virtual bool done {
		get { return m_turnCounter >= duration; }
	}

	public virtual float GetDamageModifier() {
		return 1;
	}

	public virtual float GetSpeedBoost() {
		return 0;
	}

	public virtual int GetAimAssistBounces() {
		return 0;
	}

	/// <summary>
	/// Null, empty or unrecognised text all yield HEALTH, so a missing or misspelled type attribute
	/// silently becomes a health buff.
	/// </summary>
	public static Type ParseType(string s) {
		if(string.IsNullOrEmpty(s)) {
			return Type.HEALTH;
		}

		switch(Utils.NormalizedString(s)) {
			case "heal": return Type.HEALTH;
			case "healing": return Type.HEALTH;
			case "health": return Type.HEALTH;

			case "gold": return Type.GOLD;

			case "mana": return Type.MANA;

			case "speed": return Type.SPEED;
			case "speedboost": return Type.SPEED;

			case "damage": return Type.DAMAGE;
			case "damageboost": return Type.DAMAGE;

			case "aim": return Type.AIMING_ASSIST;
			case "aiming": return Type.AIMING_ASSIST;
			case "aimassist": return Type.AIMING_ASSIST;
			case "aimingassist": return Type.AIMING_ASSIST;
		}

		return Type.HEALTH;
	}
}

/*
 * Abstract base component for anything that fights, with static helpers that turn XML strings into
 * sides and elements and look up elemental damage multipliers. Subclasses supply identity, side,
 * element, hit points, damage, and the transforms and visuals other systems use. CameraManager,
 * for example, divides damage by initialHitPoints to scale impact shake.
 */
using UnityEngine;

/// <summary>
/// SelectionBase makes a click in the Scene view select this object instead of a child renderer.
/// </summary>
[SelectionBase]
public abstract class Character : MonoBehaviour
{
	public abstract string id
	{
		get;
	}

	//-----------------------------------------------------------------------------------------------------------------
	// Side
	//-----------------------------------------------------------------------------------------------------------------

	public enum Side
	{
		PLAYER,
		ENEMY
	}

	//---------------------------------------------------------------------------------------------------------------------

	public static Side ParseSide(string s)
	{
		// Null, empty and unrecognised names all default to ENEMY, so only an explicit player
		// value makes a player-side character.
		if (string.IsNullOrEmpty(s))
		{
			return Side.ENEMY;
		}

		switch (Utils.NormalizedString(s))
		{
		case "player":
			return Side.PLAYER;

		case "enemy":
			return Side.ENEMY;

		default:
			return Side.ENEMY;
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract Side side
	{
		get;
	}

	//-----------------------------------------------------------------------------------------------------------------
	// Elements
	//-----------------------------------------------------------------------------------------------------------------

	public enum ElementalType
	{
		/// <summary>
		/// NONE sits at -1 so the real elements run 0 to 4 and NUM equals their count, 5.
		/// </summary>
		NONE = -1,
		WATER = 0,
		FIRE,
		NATURE,
		LIGHT,
		DARK,
		NUM
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract ElementalType elementalType
	{
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public static ElementalType ParseElementalType(string s)
	{
		// Null, empty or unknown names give NONE, which gets no elemental bonus or penalty.
		if (string.IsNullOrEmpty(s))
		{
			return ElementalType.NONE;
		}

		switch (Utils.NormalizedString(s))
		{
		case "water":
			return ElementalType.WATER;

		case "fire":
			return ElementalType.FIRE;

		case "nature":
			return ElementalType.NATURE;

		case "light":
			return ElementalType.LIGHT;

		case "dark":
			return ElementalType.DARK;

		default:
			return ElementalType.NONE;
		}
	}

	//-----------------------------------------------------------------------------------------------------------------

	public static float GetElementalDamageModifier(Character.ElementalType attacker, Character.ElementalType target)
	{
		// While the elemental-damage progress gate is closed, every pairing is neutral.
		if (!ProgressGateManager.Instance.IsOpen("elemental-damage"))
		{
			return 1f;
		}

		// Water, fire and nature form a cycle in which water beats fire, fire beats nature and
		// nature beats water; each is strong against one and weak against the other. Light and
		// dark are only strong against each other, never weak. The multipliers come from Config,
		// so their values are not fixed here.
		switch (attacker)
		{
		// Water
		case Character.ElementalType.WATER:
			if (target == Character.ElementalType.FIRE)
			{
				return Config.Instance.GetValue<float>("ElementalDamageModifierStrong");
			}
			else if (target == Character.ElementalType.NATURE)
			{
				return Config.Instance.GetValue<float>("ElementalDamageModifierWeak");
			}

			break;

		// Fire
		case Character.ElementalType.FIRE:
			if (target == Character.ElementalType.NATURE)
			{
				return Config.Instance.GetValue<float>("ElementalDamageModifierStrong");
			}
			else if (target == Character.ElementalType.WATER)
			{
				return Config.Instance.GetValue<float>("ElementalDamageModifierWeak");
			}

			break;

		// Nature
		case Character.ElementalType.NATURE:
			if (target == Character.ElementalType.WATER)
			{
				return Config.Instance.GetValue<float>("ElementalDamageModifierStrong");
			}
			else if (target == Character.ElementalType.FIRE)
			{
				return Config.Instance.GetValue<float>("ElementalDamageModifierWeak");
			}

			break;

		// Light
		case Character.ElementalType.LIGHT:
			if (target == Character.ElementalType.DARK)
			{
				return Config.Instance.GetValue<float>("ElementalDamageModifierStrong");
			}

			break;

		// Dark
		case Character.ElementalType.DARK:
			if (target == Character.ElementalType.LIGHT)
			{
				return Config.Instance.GetValue<float>("ElementalDamageModifierStrong");
			}

			break;
		}

		// Any other pairing is neutral, including the same element, NONE on either side, and light
		// or dark against the three-element cycle.
		return 1f;
	}

	//-----------------------------------------------------------------------------------------------------------------
	// Behaviors
	//-----------------------------------------------------------------------------------------------------------------

	public abstract float damage
	{
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract float initialHitPoints
	{
		// Used as the denominator of damage fractions, for example by CameraManager's impact
		// shake.
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract float currentHitPoints
	{
		get;
		set;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract float Hit(Character attacker, float damage, Vector3 impactVelocity = default(Vector3));

	//---------------------------------------------------------------------------------------------------------------------

	public abstract Vector3 direction
	{
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract Vector3 center
	{
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract GameObject visual
	{
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract Transform attackLocator
	{
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract Transform directionLocator
	{
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public abstract GAFAnimationHandler animationHandler
	{
		get;
	}

	//---------------------------------------------------------------------------------------------------------------------
}

/*
 * Shows a floating number above one enemy that totals the damage it takes between a pet launch and
 * the next turn boundary. It also plays in-world effects for elemental and critical hits. A parent
 * calls Init once, then Activate with an enemy, and Deactivate when done. Global game events
 * change the state through SetState, and LateUpdate animates and repositions the label each frame
 * according to that state. Event handlers are attached only while the object is active, and
 * entering DISABLED deactivates it, so a disabled counter ignores all events until Activate
 * re-enables it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class HUDEnemyDamageCounter : MonoBehaviour
{
	private const float ANIMATION_SCALE = 2f;

	private const float ANIMATION_DURATION = 0.5f;

	private const float FADING_OUT_DURATION = 1f;

	private const float OSF_COOLDOWN_DURATION = 1f;

	public const string PREFAB_PATH = "Prefabs/UI/HUD/HUDEnemyDamageCounter";

	/// <summary>
	/// Current step of the display cycle. It is changed only through SetState, which also resets
	/// m_timer.
	/// </summary>
	private HUDEnemyDamageCounter.State m_state;

	/// <summary>
	/// Seconds of unscaled time spent in the current state. It drives the pulse in ANIMATING and
	/// the fade in FADING_OUT.
	/// </summary>
	private float m_timer;

	/// <summary>
	/// Time.time when an elemental or critical effect last played; no effect plays for hits within
	/// 1 second of it. Activate resets it to 0.
	/// </summary>
	private float m_osfTimestamp;

	private Enemy m_enemy;

	private UILabel m_label;

	/// <summary>
	/// Running total of damage since the last pet launch. Hits keep adding to it until
	/// OnPetLaunched clears it.
	/// </summary>
	private float m_damage;

	private Camera m_uiCamera;

	private Camera m_gameCamera;

	/// <summary>
	/// Local scale of the UI camera's parent, captured in Init. UpdatePosition divides by it to
	/// turn UI world coordinates into local ones.
	/// </summary>
	private Vector3 m_uiCameraScale;

	/// <summary>
	/// Shift in UI local units that places the number 70 units above the enemy's health bar
	/// locator.
	/// </summary>
	private static readonly Vector3 OFFSET = new Vector3(0f, 70f, 0f);

	/// <summary>
	/// Effect ids looked up by the attacker's elemental type when the elemental modifier is above
	/// 1. An elemental type missing from this table makes the indexer throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<Character.ElementalType, string> OSF_ELEMENTAL_DAMAGE_ID = new Dictionary<Character.ElementalType, string>
	{
		{
			Character.ElementalType.FIRE,
			"osf-damage-fire"
		},
		{
			Character.ElementalType.WATER,
			"osf-damage-water"
		},
		{
			Character.ElementalType.NATURE,
			"osf-damage-nature"
		},
		{
			Character.ElementalType.LIGHT,
			"osf-damage-light"
		},
		{
			Character.ElementalType.DARK,
			"osf-damage-dark"
		}
	};

	/// <summary>
	/// Counterpart table used when the elemental modifier is below 1, with the same keys and the
	/// same lookup rule.
	/// </summary>
	private static readonly Dictionary<Character.ElementalType, string> OSF_ELEMENTAL_RESIST_ID = new Dictionary<Character.ElementalType, string>
	{
		{
			Character.ElementalType.FIRE,
			"osf-weak-fire"
		},
		{
			Character.ElementalType.WATER,
			"osf-weak-water"
		},
		{
			Character.ElementalType.NATURE,
			"osf-weak-nature"
		},
		{
			Character.ElementalType.LIGHT,
			"osf-weak-light"
		},
		{
			Character.ElementalType.DARK,
			"osf-weak-dark"
		}
	};

	public Enemy enemy
	{
		get
		{
			return this.m_enemy;
		}
		set
		{
			this.m_enemy = value;
		}
	}

	public void Awake()
	{
		// Runs on instantiation, before Init, so m_label exists when Init calls SetState.
		Utils.BindComponent(ref this.m_label, "Label", base.transform);
	}

	public void Init()
	{
		this.m_uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		// Requires the NGUI-layer camera to have a parent transform. Its scale is read once here
		// and never refreshed.
		this.m_uiCameraScale = this.m_uiCamera.transform.parent.localScale;
		// Hides and deactivates the object, which detaches the event handlers through OnDisable.
		this.SetState(HUDEnemyDamageCounter.State.DISABLED);
	}

	public void OnEnable()
	{
		// Subscriptions follow the object's active state, so only counters that Activate has
		// enabled react to game events.
		EventManager.OnLevelEnded += new EventManager.LevelEndedEventHandler(this.OnLevelEnded);
		EventManager.OnLevelTurnStarted += new EventManager.LevelTurnStartedEventHandler(this.OnLevelTurnStarted);
		EventManager.OnLevelTurnEnded += new EventManager.LevelTurnEndedEventHandler(this.OnLevelTurnEnded);
		EventManager.OnPetLaunched += new EventManager.PetLaunchedEventHandler(this.OnPetLaunched);
		EventManager.OnEnemyHit += new EventManager.EnemyHitEventHandler(this.OnEnemyHit);
		EventManager.OnEnemyDied += new EventManager.EnemyDiedEventHandler(this.OnEnemyDied);
		EventManager.OnBossDeathAnimationFinished += new EventManager.BossDeathAnimationFinishedEventHandler(this.OnBossDeathAnimationFinished);
	}

	public void OnDisable()
	{
		EventManager.OnLevelEnded -= new EventManager.LevelEndedEventHandler(this.OnLevelEnded);
		EventManager.OnLevelTurnStarted -= new EventManager.LevelTurnStartedEventHandler(this.OnLevelTurnStarted);
		EventManager.OnLevelTurnEnded -= new EventManager.LevelTurnEndedEventHandler(this.OnLevelTurnEnded);
		EventManager.OnPetLaunched -= new EventManager.PetLaunchedEventHandler(this.OnPetLaunched);
		EventManager.OnEnemyHit -= new EventManager.EnemyHitEventHandler(this.OnEnemyHit);
		EventManager.OnEnemyDied -= new EventManager.EnemyDiedEventHandler(this.OnEnemyDied);
		EventManager.OnBossDeathAnimationFinished -= new EventManager.BossDeathAnimationFinishedEventHandler(this.OnBossDeathAnimationFinished);
	}

	public void Activate(Enemy enemy)
	{
		this.m_enemy = enemy;
		// The game camera is read here rather than in Init, so it is whichever camera is main when
		// the enemy is activated.
		this.m_gameCamera = Camera.main;
		this.m_osfTimestamp = 0f;
		// State is set before SetActive(true), so OnEnable subscribes with the counter already
		// HIDDEN.
		this.SetState(HUDEnemyDamageCounter.State.HIDDEN);
		base.gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		this.SetState(HUDEnemyDamageCounter.State.DISABLED);
	}

	public void LateUpdate()
	{
		switch (this.m_state)
		{
		case HUDEnemyDamageCounter.State.DISABLED:
			break;
		// LISTENING and HIDDEN give up the enemy once it is destroyed or deactivated.
		case HUDEnemyDamageCounter.State.LISTENING:
			if (this.m_enemy == null || !this.m_enemy.gameObject.activeSelf)
			{
				this.SetState(HUDEnemyDamageCounter.State.DISABLED);
			}
			break;
		case HUDEnemyDamageCounter.State.ANIMATING:
			this.UpdatePosition();
			// Scale pulses from 1 toward 2 and back within 0.5 s of unscaled time. The timer is
			// advanced after use, so the first frame of a pulse is evaluated at 0.
			base.transform.localScale = Vector3.one * Pulse.Apply(1f, 2f, this.m_timer, 0.5f, PulseType.BLIP_EARLY, PulseMode.CLAMP);
			this.m_timer += Time.unscaledDeltaTime;
			if (this.m_timer >= 0.5f)
			{
				this.SetState(HUDEnemyDamageCounter.State.SHOWING);
			}
			break;
		// SHOWING has no timeout. It lasts until a turn event, a boss death or a finished boss
		// death animation starts the fade.
		case HUDEnemyDamageCounter.State.SHOWING:
			this.UpdatePosition();
			break;
		case HUDEnemyDamageCounter.State.FADING_OUT:
			this.UpdatePosition();
			// Alpha eases from 1 to 0 over 1 second of unscaled time, after which the counter
			// becomes HIDDEN.
			this.m_label.alpha = Easing.Apply(1f, 0f, this.m_timer, 1f, EasingType.IN_CUBIC);
			this.m_timer += Time.unscaledDeltaTime;
			if (this.m_timer >= 1f)
			{
				this.SetState(HUDEnemyDamageCounter.State.HIDDEN);
			}
			break;
		case HUDEnemyDamageCounter.State.HIDDEN:
			if (this.m_enemy == null || !this.m_enemy.gameObject.activeSelf)
			{
				this.SetState(HUDEnemyDamageCounter.State.DISABLED);
			}
			break;
		}
	}

	private void OnLevelEnded(Level level)
	{
		this.SetState(HUDEnemyDamageCounter.State.DISABLED);
	}

	private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack)
	{
		// Only a visible number fades; LISTENING and HIDDEN counters are left alone.
		if (this.m_state == HUDEnemyDamageCounter.State.SHOWING || this.m_state == HUDEnemyDamageCounter.State.ANIMATING)
		{
			this.SetState(HUDEnemyDamageCounter.State.FADING_OUT);
		}
	}

	private void OnLevelTurnEnded(Level level, Character.Side side)
	{
		if (this.m_state == HUDEnemyDamageCounter.State.SHOWING || this.m_state == HUDEnemyDamageCounter.State.ANIMATING)
		{
			this.SetState(HUDEnemyDamageCounter.State.FADING_OUT);
		}
	}

	private void OnPetLaunched(Pet pet)
	{
		// Each launch starts a new total and waits, hidden, for hits.
		this.m_damage = 0f;
		this.SetState(HUDEnemyDamageCounter.State.LISTENING);
	}

	private void OnEnemyHit(Enemy enemy, Character attacker, float damage, float elementalDamageModifier, float leaderSkillDamageModifier, float critiicalHitDamageModifier)
	{
		// Hits are counted in every state except DISABLED and FADING_OUT. Hits that arrive while
		// HIDDEN therefore add to the previous total until the next launch.
		if (enemy == this.m_enemy && this.m_state != HUDEnemyDamageCounter.State.DISABLED && this.m_state != HUDEnemyDamageCounter.State.FADING_OUT)
		{
			this.m_damage += damage;
			// Shows the rounded total with a floor of 1. For example, 0.4 damage rounds to 0 and
			// is shown as 1, and 12.6 is shown as 13.
			this.m_label.text = Mathf.Max(1, Mathf.RoundToInt(this.m_damage)).ToString();
			// Re-entering ANIMATING resets the timer, so every hit restarts the pulse.
			this.SetState(HUDEnemyDamageCounter.State.ANIMATING);
		}
		// Effects need all of the following: a hit on this enemy, a non-null attacker, damage
		// above 0, more than 1 second since the last effect, and at least one of the elemental or
		// critical modifiers differing from 1.
		if (enemy != this.m_enemy || attacker == null || !base.gameObject.activeSelf || Time.time - this.m_osfTimestamp <= 1f || damage <= 0f || (Mathf.Approximately(elementalDamageModifier, 1f) && Mathf.Approximately(critiicalHitDamageModifier, 1f)))
		{
			return;
		}
		this.m_osfTimestamp = Time.time;
		// Takes the horizontal position from the enemy body and the height and depth from its turn
		// counter locator.
		Vector3 position = new Vector3(enemy.transform.position.x, enemy.turnCounterLocator.position.y, enemy.turnCounterLocator.position.z);
		// Elemental and critical effects are independent. A hit with elemental modifier 1.5 and
		// critical modifier 2 plays both the elemental damage effect and the critical one.
		if (elementalDamageModifier > 1f)
		{
			OSFManager.Instance.PlayInWorldPosition(HUDEnemyDamageCounter.OSF_ELEMENTAL_DAMAGE_ID[attacker.elementalType], base.transform.parent, position, 0f, null, 0f, null, true);
		}
		else if (elementalDamageModifier < 1f)
		{
			OSFManager.Instance.PlayInWorldPosition(HUDEnemyDamageCounter.OSF_ELEMENTAL_RESIST_ID[attacker.elementalType], base.transform.parent, position, 0f, null, 0f, null, true);
		}
		if (critiicalHitDamageModifier > 1f)
		{
			OSFManager.Instance.PlayInWorldPosition("osf-critical-hit", base.transform.parent, position, 0f, null, 0f, null, true);
		}
	}

	private void OnEnemyDied(Enemy enemy)
	{
		// Any boss's death fades a visible counter, not only the counter tracking that boss.
		if (enemy.isBoss && (this.m_state == HUDEnemyDamageCounter.State.ANIMATING || this.m_state == HUDEnemyDamageCounter.State.SHOWING))
		{
			this.SetState(HUDEnemyDamageCounter.State.FADING_OUT);
		}
	}

	private void OnBossDeathAnimationFinished(Enemy boss)
	{
		// Fades every visible counter, whichever boss finished its animation.
		if (this.m_state == HUDEnemyDamageCounter.State.ANIMATING || this.m_state == HUDEnemyDamageCounter.State.SHOWING)
		{
			this.SetState(HUDEnemyDamageCounter.State.FADING_OUT);
		}
	}

	private void UpdatePosition()
	{
		if (this.m_enemy == null || this.m_gameCamera == null || this.m_uiCamera == null)
		{
			return;
		}
		// Projects the health bar locator to screen space with the game camera, then back into UI
		// world space. It then divides x and y by the UI root scale to get local units; z is not
		// divided.
		Vector3 vector = this.m_gameCamera.WorldToScreenPoint(this.m_enemy.healthBarLocator.position);
		vector = this.m_uiCamera.ScreenToWorldPoint(vector);
		vector.x /= this.m_uiCameraScale.x;
		vector.y /= this.m_uiCameraScale.y;
		base.transform.localPosition = vector + HUDEnemyDamageCounter.OFFSET;
	}

	private void SetState(HUDEnemyDamageCounter.State state)
	{
		this.m_state = state;
		// Every transition restarts the timer, including a transition into the state already held.
		this.m_timer = 0f;
		switch (this.m_state)
		{
		case HUDEnemyDamageCounter.State.DISABLED:
			// Drops the enemy reference and deactivates the object, which unsubscribes through
			// OnDisable. Activate must run again before the counter is reused.
			this.m_enemy = null;
			this.m_label.alpha = 0f;
			base.gameObject.SetActive(false);
			break;
		case HUDEnemyDamageCounter.State.LISTENING:
			this.m_label.alpha = 0f;
			base.transform.localScale = Vector3.one;
			break;
		case HUDEnemyDamageCounter.State.ANIMATING:
			// Position is snapped on entry, so the first visible frame is not drawn at a stale
			// spot.
			this.UpdatePosition();
			this.m_label.alpha = 1f;
			base.transform.localScale = Vector3.one;
			break;
		case HUDEnemyDamageCounter.State.SHOWING:
			this.UpdatePosition();
			this.m_label.alpha = 1f;
			base.transform.localScale = Vector3.one;
			break;
		case HUDEnemyDamageCounter.State.FADING_OUT:
			this.m_label.alpha = 1f;
			// Scale is reset to 1 so that a pulse cut short does not leave the label enlarged.
			base.transform.localScale = Vector3.one;
			break;
		case HUDEnemyDamageCounter.State.HIDDEN:
			this.m_label.alpha = 0f;
			base.transform.localScale = Vector3.one;
			break;
		}
	}

	private enum State
	{
		DISABLED,
		LISTENING,
		ANIMATING,
		SHOWING,
		FADING_OUT,
		HIDDEN
	}
}

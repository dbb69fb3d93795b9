using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// One of the player's pets in battle. Activate makes it wait for the player's aim, Launch sends it
/// flying; it bounces off the arena's borders and off enemies the way AimingArrow predicts (its
/// Mover casts the same circle on the same layers), hits the enemies it bounces off, passes through
/// allies (ally assist: mana) and pickups (collected), loses speed by its drag and stops, which ends
/// the player's flight for Level. A full special attack, armed from the HUD portrait, flies with
/// the launch and executes on the enemies hit. Init must run once before Setup and Reset.
/// </summary>
public class Pet : Character
{
	//==============================================================================
	//	Types
	//==============================================================================
	/// <summary>
	/// Indices 0 to 6 are the seven star levels; NONE means any rarity where a minimum is asked.
	/// </summary>
	public enum Rarity
	{
		NONE = -1,
		COMMON = 0,
		UNCOMMON,
		RARE,
		SUPER,
		EPIC,
		LEGENDARY,
		MYTHIC
	}

	public enum Category
	{
		DEFAULT,
		XP
	}

	private enum State
	{
		IDLE,
		WAITING_FOR_INPUT,
		FLYING,
		PUSHED,
		CORRECTING,
		WAVE_TRANSITION_DELAY,
		WAVE_TRANSITION,
		VICTORY
	}

	//==============================================================================
	//	Constants
	//==============================================================================
	/// <summary>
	/// A flying or pushed pet whose speed drops below this (units per second) stops.
	/// </summary>
	private const float STOP_SPEED = 0.5f;
	/// <summary>
	/// Mana given to the flying pet for each ally it passes through, once per ally and launch.
	/// </summary>
	private const int ALLY_ASSIST_MANA = 1;
	private const float CORRECTING_DURATION = 0.25f;
	/// <summary>
	/// Rings tried around an overlapping pet when looking for a free spot, half a radius apart.
	/// </summary>
	private const int CORRECTING_SEARCH_RINGS = 24;

	//==============================================================================
	//	Members
	//==============================================================================
	private State m_state = State.IDLE;
	private float m_timer;

	private PetProperties m_properties;
	private int m_level;
	private LeaderSkill m_activeLeaderSkill;
	private float m_criticalHitChance;
	private bool m_introBonus;

	private float m_initialHitPoints;
	private float m_currentHitPoints;
	private float m_damage;
	private float m_speed;

	private Attack m_specialAttack;
	private bool m_specialAttackActive;
	private int m_specialAttackCounter;
	private int m_specialAttackTotal;
	private int m_specialAttackExecutions;
	private VisualEffect m_specialFlyingVisualEffect;

	private GameObject m_visual;
	private CircleCollider2D m_collider;
	private Rigidbody2D m_rigidbody;
	private Mover m_mover;
	private GAFAnimationHandler m_animation;
	private TrailRenderer m_trailRenderer;
	private Transform m_attackLocator;
	private Transform m_directionLocator;
	private Transform m_healthBarLocator;

	private Vector3 m_direction = Vector3.up;
	private List<Buff> m_buffs = new List<Buff>();

	// Per launch
	private int m_comboCount;
	private int m_allyAssistCount;
	private HashSet<Pet> m_assistingAllies = new HashSet<Pet>();
	private HashSet<Enemy> m_predictedKills = new HashSet<Enemy>();

	// Position animations (correcting and wave transition)
	private Vector3 m_animationStartPosition;
	private Vector3 m_animationEndPosition;
	private float m_animationDelay;

	private int m_petLayer;
	private int m_enemyLayer;
	private int m_borderLayer;
	private int m_pickupLayer;
	private int m_bounceLayerMask;

	private Collider2D[] m_overlaps = new Collider2D[16];
	private RaycastHit2D[] m_predictionHits = new RaycastHit2D[16];

	//==============================================================================
	//	Mono
	//==============================================================================
	public void Awake()
	{
		m_petLayer = LayerMask.NameToLayer("Pet");
		m_enemyLayer = LayerMask.NameToLayer("Enemy");
		m_borderLayer = LayerMask.NameToLayer("Border");
		m_pickupLayer = LayerMask.NameToLayer("Pickup");
		// Bounces are what AimingArrow draws: borders and enemies. Allies and pickups are passed
		// through.
		m_bounceLayerMask = (1 << m_borderLayer) | (1 << m_enemyLayer);

		m_mover = new Mover();
		m_mover.bounceLayerMask = m_bounceLayerMask;
		m_mover.pierceLayerMask = (1 << m_petLayer) | (1 << m_pickupLayer);
		m_mover.onBounceCallback = OnMoverBounce;
		m_mover.onPierceCallback = OnMoverPierce;
	}

	public void Update()
	{
		m_timer += Time.deltaTime;

		switch(m_state)
		{
			case State.FLYING:
				PredictKill();
				m_mover.Move();
				// A bounce or pierce callback may have ended the flight.
				if(m_state == State.FLYING)
				{
					ApplyDrag();
					if(m_mover.velocity.magnitude < STOP_SPEED)
					{
						Stop();
					}
					else
					{
						m_direction = m_mover.velocity.normalized;
						m_directionLocator.rotation = Quaternion.LookRotation(Vector3.forward, m_direction);
					}
				}
				UpdateVisualDepth();
			break;

			case State.PUSHED:
				m_mover.Move();
				ApplyDrag();
				if(m_mover.velocity.magnitude < STOP_SPEED)
				{
					m_mover.velocity = Vector3.zero;
					SetState(State.IDLE);
					// A pet pushed onto another one moves off it at once.
					CorrectPosition();
				}
				UpdateVisualDepth();
			break;

			case State.CORRECTING:
				transform.position = Easing.Apply(m_animationStartPosition, m_animationEndPosition, m_timer, CORRECTING_DURATION, EasingType.OUT_QUADRATIC);
				if(m_timer >= CORRECTING_DURATION)
				{
					transform.position = m_animationEndPosition;
					SetState(State.IDLE);
				}
				UpdateVisualDepth();
			break;

			case State.WAVE_TRANSITION_DELAY:
				if(m_timer >= m_animationDelay)
				{
					SetState(State.WAVE_TRANSITION);
				}
			break;

			case State.WAVE_TRANSITION:
				transform.position = Easing.Apply(m_animationStartPosition, m_animationEndPosition, m_timer, Level.WAVE_TRANSITION_DURATION, EasingType.IN_OUT_QUADRATIC);
				if(m_timer >= Level.WAVE_TRANSITION_DURATION)
				{
					transform.position = m_animationEndPosition;
					SetState(State.IDLE);
				}
				UpdateVisualDepth();
			break;
		}
	}

	//==============================================================================
	//	Set up (PetManager)
	//==============================================================================
	/// <summary>
	/// Builds the pet once: its model, collider, locators, animation, trail and special attack.
	/// </summary>
	public void Init(PetProperties properties)
	{
		m_properties = properties;
		gameObject.name = properties.id;

		try
		{
			m_visual = Object.Instantiate(Utils.GetResource(properties.resources.model)) as GameObject;
			m_visual.transform.parent = transform;
			m_visual.transform.localPosition = Vector3.zero;
			m_visual.transform.localScale = Vector3.one * properties.resources.scale;
		}
		catch
		{
		}

		// The model's root carries the CircleCollider2D that every cast, bounce and overlap uses.
		m_visual.layer = m_petLayer;
		m_collider = m_visual.GetComponent<CircleCollider2D>();
		if(m_collider == null)
		{
			m_collider = m_visual.AddComponent<CircleCollider2D>();
		}

		// Kinematic with no gravity or drag, because the Mover sets the position itself.
		m_rigidbody = gameObject.AddComponent<Rigidbody2D>();
		m_rigidbody.isKinematic = true;
		m_rigidbody.gravityScale = 0f;
		m_rigidbody.drag = 0f;
		m_rigidbody.angularDrag = 0f;
		m_mover.collider = m_collider;
		m_mover.rigidbody = m_rigidbody;

		// Locators the model may define; missing ones are generated from the collider.
		m_attackLocator = Utils.FindTransform(m_visual.transform, "AttackLocator", false);
		if(m_attackLocator == null)
		{
			m_attackLocator = new GameObject("AttackLocator").transform;
			m_attackLocator.parent = m_visual.transform;
			m_attackLocator.localPosition = m_collider.offset;
		}
		m_directionLocator = Utils.FindTransform(m_visual.transform, "DirectionLocator", false);
		if(m_directionLocator == null)
		{
			m_directionLocator = new GameObject("DirectionLocator").transform;
			m_directionLocator.parent = transform;
			m_directionLocator.position = m_attackLocator.position;
		}
		m_healthBarLocator = Utils.FindTransform(m_visual.transform, "HealthBarLocator", false);
		if(m_healthBarLocator == null)
		{
			// On top of the circle.
			m_healthBarLocator = new GameObject("HealthBarLocator").transform;
			m_healthBarLocator.parent = m_visual.transform;
			m_healthBarLocator.localPosition = new Vector3(m_collider.offset.x, m_collider.offset.y + m_collider.radius, 0f);
		}

		// Sequences used: idle, wake_up, move, pain, victory.
		m_animation = gameObject.AddComponent<GAFAnimationHandler>();
		m_animation.Init(m_visual.transform, OnAnimationSequenceOver, null);

		if(!string.IsNullOrEmpty(properties.resources.trail))
		{
			GameObject trail = Object.Instantiate(Utils.GetResource(properties.resources.trail)) as GameObject;
			trail.transform.parent = transform;
			trail.transform.localPosition = Vector3.zero;
		}
		m_trailRenderer = GetComponentInChildren<TrailRenderer>(true);

		if(properties.specialAttack != null)
		{
			m_specialAttack = AttackFactory.GetAttack(properties.specialAttack);
			if(m_specialAttack != null)
			{
				m_specialAttack.Init(this, properties.specialAttack);
			}
		}

		VisualEffectManager.Instance.Cache(properties.resources.wakeUpVisualEffect, 1);
		VisualEffectManager.Instance.Cache(properties.resources.painVisualEffect, 1);
		VisualEffectManager.Instance.Cache(properties.resources.bounceVisualEffect, 1);
		VisualEffectManager.Instance.Cache(properties.resources.specialFlyingVisualEffect, 1);
	}

	/// <summary>
	/// The roster slot's values for this battle; Reset applies them.
	/// </summary>
	public void Setup(int level, LeaderSkill leaderSkill, float criticalHitChance, bool introBonus)
	{
		m_level = Mathf.Clamp(level, 0, m_properties.levels.Length - 1);
		m_activeLeaderSkill = leaderSkill;
		m_criticalHitChance = criticalHitChance;
		m_introBonus = introBonus;
	}

	/// <summary>
	/// Back to the start of a battle: stats from the level, leader skill and intro bonus, an empty
	/// special attack counter, no buffs, standing still.
	/// </summary>
	public void Reset()
	{
		PetLevelProperties levelProperties = m_properties.levels[m_level];
		float introHitPointsFactor = m_introBonus ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor", 1f) : 1f;
		float introDamageFactor = m_introBonus ? Config.Instance.GetValue<float>("PetIntroBonusDamageFactor", 1f) : 1f;

		// For example 100 hit points, a 1.2 leader boost and a 1.5 intro bonus give 180.
		m_initialHitPoints = levelProperties.hitPoints * (m_activeLeaderSkill != null ? m_activeLeaderSkill.GetHitPointsModifier() : 1f) * introHitPointsFactor;
		m_currentHitPoints = m_initialHitPoints;
		// The leader skill's attack boost is applied per enemy, in Enemy.Hit.
		m_damage = levelProperties.damage * introDamageFactor;
		m_speed = levelProperties.speed;

		m_specialAttackTotal = Mathf.Max(1, levelProperties.mana);
		m_specialAttackCounter = 0;
		m_specialAttackActive = false;
		if(m_specialAttack != null)
		{
			m_specialAttack.Abort();
			m_specialAttack.Reset();
		}
		VisualEffectManager.Instance.Clear(ref m_specialFlyingVisualEffect);

		foreach(Buff buff in m_buffs)
		{
			buff.Deactivate();
		}
		m_buffs.Clear();

		m_mover.velocity = Vector3.zero;
		m_mover.timeScale = 1f;
		m_direction = Vector3.up;
		transform.rotation = Quaternion.identity;
		m_visual.SetActive(true);
		SetState(State.IDLE);
		UpdateVisualDepth();
	}

	//==============================================================================
	//	Turns (Level)
	//==============================================================================
	/// <summary>
	/// The pet's turn starts: its timed buffs count the turn, and it waits for the player's aim.
	/// </summary>
	public void Activate()
	{
		for(int i = m_buffs.Count - 1; i >= 0; i--)
		{
			m_buffs[i].NextTurn();
			if(m_buffs[i].done)
			{
				m_buffs[i].Deactivate();
				m_buffs.RemoveAt(i);
			}
		}

		m_mover.velocity = Vector3.zero;
		SetState(State.WAITING_FOR_INPUT);
		EventManager.RaiseOnPetActivated(this);
	}

	/// <summary>
	/// One more turn of mana; a full counter stays full.
	/// </summary>
	public void NextTurn()
	{
		specialAttackCounter = m_specialAttackCounter + 1;
	}

	/// <summary>
	/// Launch speed for an aim of power 0 to 1: the level's speed, raised by speed buffs and by the
	/// armed special attack's speed factor. AimingArrow draws the path for this speed.
	/// </summary>
	public float GetLaunchSpeed(float power)
	{
		float speedBoost = 0f;
		foreach(Buff buff in m_buffs)
		{
			speedBoost += buff.GetSpeedBoost();
		}
		return m_speed * Mathf.Clamp01(power) * (1f + speedBoost) * (m_specialAttackActive ? m_specialAttack.speed : 1f);
	}

	public void Launch(Vector3 direction, float power)
	{
		if(m_state != State.WAITING_FOR_INPUT)
		{
			return;
		}

		direction.z = 0f;
		m_direction = direction.normalized;
		m_comboCount = 0;
		m_allyAssistCount = 0;
		m_assistingAllies.Clear();
		m_predictedKills.Clear();
		m_mover.velocity = m_direction * GetLaunchSpeed(power);
		m_directionLocator.rotation = Quaternion.LookRotation(Vector3.forward, m_direction);

		if(m_specialAttackActive)
		{
			// The launch spends the full counter.
			m_specialAttackCounter = 0;
			m_specialAttack.OnLaunch();
			m_specialFlyingVisualEffect = VisualEffectManager.Instance.Play(m_properties.resources.specialFlyingVisualEffect, transform.position, transform.rotation, Vector3.one, transform);
		}

		if(m_trailRenderer != null)
		{
			m_trailRenderer.enabled = true;
		}

		SetState(State.FLYING);
		EventManager.RaiseOnPetLaunched(this);
	}

	/// <summary>
	/// Arms the special attack for the next launch, when it is this pet's turn to aim and the
	/// counter is full.
	/// </summary>
	public void ArmSpecialAttack()
	{
		if(m_state != State.WAITING_FOR_INPUT || m_specialAttackActive || m_specialAttack == null || m_specialAttackCounter < m_specialAttackTotal || !ProgressGateManager.Instance.IsOpen("special-attack"))
		{
			return;
		}

		m_specialAttackActive = true;
		m_specialAttackExecutions = 0;
		m_specialAttack.Reset();
		m_specialAttack.Activate();
		m_specialAttack.Arm();
		EventManager.RaiseOnPetSpecialAttackArmed(this);
	}

	/// <summary>
	/// Adds the leader skill's mana for this turn; false when it gives none.
	/// </summary>
	public bool ApplyLeaderSkillManaBonus(int turnCount)
	{
		int mana = m_activeLeaderSkill != null ? m_activeLeaderSkill.GetManaBonus(turnCount) : 0;
		if(mana <= 0)
		{
			return false;
		}
		specialAttackCounter = m_specialAttackCounter + mana;
		return true;
	}

	/// <summary>
	/// Heals the team by the leader skill's share of this pet's hit points for this turn; false when
	/// it gives none.
	/// </summary>
	public bool ApplyLeaderSkillHeal(int turnCount)
	{
		float bonus = m_activeLeaderSkill != null ? m_activeLeaderSkill.GetHealingBonus(turnCount) : 0f;
		if(bonus <= 0f)
		{
			return false;
		}
		EventManager.RaiseOnPetHealed(this, m_initialHitPoints * bonus);
		return true;
	}

	/// <summary>
	/// Multiplier for one hit: the configured critical multiplier with the slot's critical chance,
	/// else 1.
	/// </summary>
	public float GetCriticalHitDamageModifier()
	{
		return UnityEngine.Random.value < m_criticalHitChance ? Config.Instance.GetValue<float>("CriticalHitDamageMultiplier", 1f) : 1f;
	}

	public override float Hit(Character attacker, float damage, Vector3 impactVelocity = default(Vector3))
	{
		if(damage <= 0f)
		{
			return 0f;
		}

		float elementalDamageModifier = attacker != null ? GetElementalDamageModifier(attacker.elementalType, elementalType) : 1f;
		float leaderSkillDamageModifier = m_activeLeaderSkill != null ? m_activeLeaderSkill.GetDefenseModifier(attacker) : 1f;
		damage *= elementalDamageModifier * leaderSkillDamageModifier;
		m_currentHitPoints = Mathf.Max(m_currentHitPoints - damage, 0f);

		if(m_state == State.IDLE || m_state == State.WAITING_FOR_INPUT)
		{
			PlayAnimation("pain");
		}
		VisualEffectManager.Instance.Play(m_properties.resources.painVisualEffect, center);
		Fabric.EventManager.Instance.PostEvent(m_properties.resources.painSoundEffect, Fabric.EventAction.PlaySound, gameObject);

		// Level takes the damage off the team's shared hit points.
		EventManager.RaiseOnPetHit(this, attacker, damage, elementalDamageModifier, leaderSkillDamageModifier);
		return damage;
	}

	/// <summary>
	/// A push from a shockwave or an area attack: a standing pet slides (bouncing off borders and
	/// enemies, slowed by its drag); a flying one gets the velocity added.
	/// </summary>
	public void Push(Vector3 velocity)
	{
		velocity.z = 0f;
		if(m_state == State.FLYING)
		{
			m_mover.velocity = m_mover.velocity + velocity;
		}
		else if((m_state == State.IDLE || m_state == State.PUSHED) && velocity.magnitude >= STOP_SPEED)
		{
			m_mover.velocity = (m_state == State.PUSHED ? m_mover.velocity : Vector3.zero) + velocity;
			SetState(State.PUSHED);
		}
	}

	/// <summary>
	/// Speed buffs and pickups speed up a flying pet at once, by the given share of its speed.
	/// </summary>
	public void BoostSpeed(float amount)
	{
		if(m_state == State.FLYING)
		{
			m_mover.velocity = m_mover.velocity * (1f + amount);
		}
	}

	/// <summary>
	/// Applies a buff; one that lasts turns is kept until Activate finds it done.
	/// </summary>
	public void AddBuff(Buff buff)
	{
		if(buff == null)
		{
			return;
		}
		buff.Activate(this);
		if(buff.done)
		{
			buff.Deactivate();
		}
		else
		{
			m_buffs.Add(buff);
		}
	}

	/// <summary>
	/// Moves a standing pet that overlaps another character or a border to the nearest free spot.
	/// Returns true when it is moving (Level waits for correcting to turn false).
	/// </summary>
	public bool CorrectPosition()
	{
		if(m_state == State.CORRECTING || m_state == State.PUSHED)
		{
			return true;
		}
		if(m_state != State.IDLE)
		{
			return false;
		}

		Vector3 freeCenter;
		if(!FindFreeCenter(out freeCenter))
		{
			return false;
		}
		m_animationStartPosition = transform.position;
		m_animationEndPosition = transform.position + (freeCenter - center);
		SetState(State.CORRECTING);
		return true;
	}

	/// <summary>
	/// Walks to this pet's place in the next wave (its level position, or the default lane spot),
	/// after the given delay, while the arena scrolls.
	/// </summary>
	public void AnimateWaveTransition(WavePetProperties properties, float delay)
	{
		m_mover.velocity = Vector3.zero;
		m_animationStartPosition = transform.position;
		if(properties != null)
		{
			m_animationEndPosition = Arena.Instance.NormalizedToWorld(properties.pos);
		}
		else
		{
			m_animationEndPosition = Arena.Instance.GetPetInitialPosition(Array.IndexOf(Level.Instance.pets, this), Level.Instance.pets.Length);
		}
		m_animationDelay = delay;
		SetState(State.WAVE_TRANSITION_DELAY);
	}

	public void Victory()
	{
		EndSpecialAttack(false);
		m_mover.velocity = Vector3.zero;
		SetState(State.VICTORY);
	}

	//==============================================================================
	//	Parsing
	//==============================================================================
	/// <summary>
	/// Null, empty and unknown names give NONE.
	/// </summary>
	public static Rarity ParseRarity(string s)
	{
		if(string.IsNullOrEmpty(s))
		{
			return Rarity.NONE;
		}

		switch(Utils.NormalizedString(s))
		{
			case "common":		return Rarity.COMMON;
			case "uncommon":	return Rarity.UNCOMMON;
			case "rare":		return Rarity.RARE;
			case "super":		return Rarity.SUPER;
			case "epic":		return Rarity.EPIC;
			case "legendary":	return Rarity.LEGENDARY;
			case "mythic":		return Rarity.MYTHIC;
			default:			return Rarity.NONE;
		}
	}

	/// <summary>
	/// Null, empty and unknown names give DEFAULT.
	/// </summary>
	public static Category ParseCategory(string s)
	{
		if(string.IsNullOrEmpty(s))
		{
			return Category.DEFAULT;
		}

		switch(Utils.NormalizedString(s))
		{
			case "xp":			return Category.XP;
			default:			return Category.DEFAULT;
		}
	}

	//==============================================================================
	//	Properties
	//==============================================================================
	public override string id { get { return m_properties.id; } }
	public override Side side { get { return Side.PLAYER; } }
	public override ElementalType elementalType { get { return m_properties.elementalType; } }

	/// <summary>
	/// The level's damage (with the intro bonus) times the damage buffs.
	/// </summary>
	public override float damage
	{
		get
		{
			float modifier = 1f;
			foreach(Buff buff in m_buffs)
			{
				modifier *= buff.GetDamageModifier();
			}
			return m_damage * modifier;
		}
	}

	public override float initialHitPoints { get { return m_initialHitPoints; } }
	public override float currentHitPoints { get { return m_currentHitPoints; } set { m_currentHitPoints = value; } }
	public override Vector3 direction { get { return m_direction; } }
	public override Vector3 center { get { return m_mover.center; } }
	public override GameObject visual { get { return m_visual; } }
	public override Transform attackLocator { get { return m_attackLocator == null ? m_visual.transform : m_attackLocator; } }
	public override Transform directionLocator { get { return m_directionLocator == null ? m_visual.transform : m_directionLocator; } }
	public override GAFAnimationHandler animationHandler { get { return m_animation; } }
	public Transform healthBarLocator { get { return m_healthBarLocator == null ? m_visual.transform : m_healthBarLocator; } }

	public PetProperties properties { get { return m_properties; } }
	public LeaderSkill activeLeaderSkill { get { return m_activeLeaderSkill; } }

	/// <summary>
	/// Mana toward the special attack, kept between 0 and specialAttackTotal.
	/// </summary>
	public int specialAttackCounter
	{
		get { return m_specialAttackCounter; }
		set { m_specialAttackCounter = Mathf.Clamp(value, 0, m_specialAttackTotal); }
	}

	public int specialAttackTotal { get { return m_specialAttackTotal; } }
	public bool specialAttackActive { get { return m_specialAttackActive; } }

	public bool waitingForInput { get { return m_state == State.WAITING_FOR_INPUT; } }
	public bool flying { get { return m_state == State.FLYING; } }
	public bool correcting { get { return m_state == State.CORRECTING || m_state == State.PUSHED; } }
	public bool animating { get { return m_state == State.WAVE_TRANSITION_DELAY || m_state == State.WAVE_TRANSITION; } }

	/// <summary>
	/// Extra bounces AimingArrow draws, from aiming assist buffs.
	/// </summary>
	public int aimingAssistBounces
	{
		get
		{
			int bounces = 0;
			foreach(Buff buff in m_buffs)
			{
				bounces += buff.GetAimAssistBounces();
			}
			return bounces;
		}
	}

	public float colliderRadius { get { return m_mover.radius; } }
	public int bounceLayerMask { get { return m_bounceLayerMask; } }
	public Mover mover { get { return m_mover; } }
	public TrailRenderer trailRenderer { get { return m_trailRenderer; } }
	public Dictionary<CameraManager.Event, CameraParams> cameraParams { get { return m_properties.cameraParams; } }
	public Dictionary<SlowMotionManager.Event, SlowMotionParams> slowMotion { get { return m_properties.slowMotion; } }

	//==============================================================================
	//	Flight
	//==============================================================================
	private void OnMoverBounce(RaycastHit2D hitInfo, Vector3 previousVelocity)
	{
		if(m_state != State.FLYING)
		{
			return;
		}

		VisualEffectManager.Instance.Play(m_properties.resources.bounceVisualEffect, hitInfo.point);
		Fabric.EventManager.Instance.PostEvent(m_properties.resources.bounceSoundEffect, Fabric.EventAction.PlaySound, gameObject);

		if(hitInfo.collider.gameObject.layer != m_enemyLayer)
		{
			return;
		}

		bool special = m_specialAttackActive;
		Enemy enemy = hitInfo.collider.GetComponentInParent<Enemy>();
		// An enemy already at 0 hit points still blocks the way until Level removes it.
		if(enemy != null && enemy.currentHitPoints > 0f)
		{
			m_comboCount++;
			enemy.Hit(this, damage * (special ? m_specialAttack.bounceDamageFactor : 1f), previousVelocity);
			if(special)
			{
				m_specialAttack.Execute(enemy, hitInfo.point);
				m_specialAttackExecutions++;
				if(m_properties.specialAttack.limit > 0 && m_specialAttackExecutions >= m_properties.specialAttack.limit)
				{
					EndSpecialAttack(true);
				}
			}
			EventManager.RaiseOnPetAttacked(this, special, false, m_comboCount);
		}

		// Hitting an enemy costs a share of the speed: 0.1 leaves 90%.
		float penalty = special ? m_specialAttack.hittingEnemyVelocityPenalty : Config.Instance.GetValue("PetHittingEnemyVelocityPenalty", 0.0f);
		m_mover.velocity = m_mover.velocity * (1f - Mathf.Clamp01(penalty));
	}

	private void OnMoverPierce(RaycastHit2D hitInfo)
	{
		if(m_state != State.FLYING)
		{
			return;
		}

		int layer = hitInfo.collider.gameObject.layer;
		if(layer == m_petLayer)
		{
			// Ally assist: each ally passed through once per launch gives mana.
			Pet ally = hitInfo.collider.GetComponentInParent<Pet>();
			if(ally != null && ally != this && !m_assistingAllies.Contains(ally))
			{
				m_assistingAllies.Add(ally);
				m_allyAssistCount++;
				int before = m_specialAttackCounter;
				specialAttackCounter = m_specialAttackCounter + ALLY_ASSIST_MANA;
				EventManager.RaiseOnPetAllyAssist(this, ally, m_allyAssistCount, m_specialAttackCounter - before);
			}
		}
		else if(layer == m_pickupLayer)
		{
			Pickup pickup = hitInfo.collider.GetComponentInParent<Pickup>();
			if(pickup != null)
			{
				pickup.Collect(this);
			}
		}
	}

	/// <summary>
	/// Looks ahead SlowMotionManager's prediction time along the flight; when the next bounce is an
	/// enemy this hit will kill, tells the camera and slow motion before it happens (once per enemy
	/// and launch).
	/// </summary>
	private void PredictKill()
	{
		if(SlowMotionManager.Instance == null)
		{
			return;
		}
		float distance = m_mover.velocity.magnitude * m_mover.timeScale * SlowMotionManager.Instance.collisionPredictionTime;
		if(distance <= 0f)
		{
			return;
		}

		int numHits = Physics2D.CircleCastNonAlloc(center, colliderRadius, m_mover.velocity.normalized, m_predictionHits, distance, m_bounceLayerMask);
		for(int i = 0; i < numHits; ++i)
		{
			RaycastHit2D hit = m_predictionHits[i];
			if(hit.collider == null || hit.collider == m_collider || hit.fraction <= 0)
			{
				continue;
			}
			Enemy enemy = hit.collider.gameObject.layer == m_enemyLayer ? hit.collider.GetComponentInParent<Enemy>() : null;
			if(enemy != null && enemy.currentHitPoints > 0f && !m_predictedKills.Contains(enemy))
			{
				float expected = damage * GetElementalDamageModifier(elementalType, enemy.elementalType) * (m_activeLeaderSkill != null ? m_activeLeaderSkill.GetAttackModifier(enemy) : 1f);
				if(m_specialAttackActive)
				{
					expected *= m_specialAttack.bounceDamageFactor + m_properties.specialAttack.damage;
				}
				float hitPoints = enemy.isBoss ? Level.Instance.bossesCurrentHitPoints : enemy.currentHitPoints;
				if(expected >= hitPoints)
				{
					m_predictedKills.Add(enemy);
					EventManager.RaiseOnPetAttackedPredicted(this, m_specialAttackActive, m_comboCount + 1);
				}
			}
			// Only the first bounce ahead counts.
			break;
		}
	}

	/// <summary>
	/// Linear drag as a rigidbody applies it: each frame the speed is divided by 1 + drag × dt.
	/// </summary>
	private void ApplyDrag()
	{
		m_mover.velocity = m_mover.velocity / (1f + m_properties.drag * Time.deltaTime * m_mover.timeScale);
	}

	private void Stop()
	{
		m_mover.velocity = Vector3.zero;
		EndSpecialAttack(false);
		SetState(State.IDLE);
		EventManager.RaiseOnPetStopped(this);
	}

	/// <summary>
	/// Ends an armed special attack; coasting tells the HUD the pet flies on without it.
	/// </summary>
	private void EndSpecialAttack(bool coasting)
	{
		if(!m_specialAttackActive)
		{
			return;
		}
		m_specialAttackActive = false;
		m_specialAttack.Stop();
		VisualEffectManager.Instance.Clear(ref m_specialFlyingVisualEffect);
		if(coasting)
		{
			EventManager.RaiseOnPetCoasting(this);
		}
	}

	//==============================================================================
	//	Positions
	//==============================================================================
	/// <summary>
	/// False when the pet's circle is already free; otherwise the nearest free centre found on rings
	/// around it, inside the arena.
	/// </summary>
	private bool FindFreeCenter(out Vector3 freeCenter)
	{
		freeCenter = center;
		float radius = colliderRadius;
		if(IsFree(freeCenter, radius))
		{
			return false;
		}

		Rect bounds = Arena.Instance.bounds;
		for(int ring = 1; ring <= CORRECTING_SEARCH_RINGS; ring++)
		{
			float distance = ring * radius * 0.5f;
			int steps = 8 * ring;
			for(int step = 0; step < steps; step++)
			{
				float angle = step * 2f * Mathf.PI / steps;
				Vector3 candidate = center + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * distance;
				candidate.x = Mathf.Clamp(candidate.x, bounds.xMin + radius, bounds.xMax - radius);
				candidate.y = Mathf.Clamp(candidate.y, bounds.yMin + radius, bounds.yMax - radius);
				if(IsFree(candidate, radius))
				{
					freeCenter = candidate;
					return true;
				}
			}
		}
		return false;
	}

	private bool IsFree(Vector3 position, float radius)
	{
		int count = Physics2D.OverlapCircleNonAlloc(position, radius, m_overlaps, (1 << m_petLayer) | (1 << m_enemyLayer) | (1 << m_borderLayer));
		for(int i = 0; i < count; i++)
		{
			if(m_overlaps[i] != m_collider)
			{
				return false;
			}
		}
		return true;
	}

	//==============================================================================
	//	Visuals
	//==============================================================================
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0f;

		switch(m_state)
		{
			case State.IDLE:
				if(m_trailRenderer != null)
				{
					m_trailRenderer.enabled = false;
				}
				m_animation.Play("idle", true);
			break;

			case State.WAITING_FOR_INPUT:
				if(!PlayAnimation("wake_up"))
				{
					m_animation.Play("idle", true);
				}
				VisualEffectManager.Instance.Play(m_properties.resources.wakeUpVisualEffect, center);
				Fabric.EventManager.Instance.PostEvent(m_properties.resources.wakeUpSoundEffect, Fabric.EventAction.PlaySound, gameObject);
			break;

			case State.FLYING:
			case State.WAVE_TRANSITION:
				PlayAnimation("move");
			break;

			case State.VICTORY:
				if(!PlayAnimation("victory"))
				{
					m_animation.Play("idle", true);
				}
			break;
		}
	}

	/// <summary>
	/// Plays a sequence the model has; false when it has none of that name.
	/// </summary>
	private bool PlayAnimation(string id)
	{
		if(!m_animation.HasSequence(id))
		{
			return false;
		}
		m_animation.Play(id);
		return true;
	}

	private void OnAnimationSequenceOver(GAFAnimationHandler handler, string id)
	{
		// One-shot sequences fall back to idle while the pet stands.
		if((id == "wake_up" || id == "pain") && (m_state == State.IDLE || m_state == State.WAITING_FOR_INPUT))
		{
			m_animation.Play("idle", true);
		}
	}

	private void UpdateVisualDepth()
	{
		if(Arena.Instance != null)
		{
			m_animation.UpdateVisualDepth(Arena.Instance.GetSortingLayerOrder(m_collider.bounds.min));
		}
	}
}

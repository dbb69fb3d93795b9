using UnityEngine;
using System.Collections.Generic;
using System.Xml;


// Class defining the different settings for slow motion
public class SlowMotionParams
{
	SlowMotionManager.Event m_event;
	SlowMotionManager.Mode m_mode;
	float m_slowingDownDuration;
	float m_slowMotionDuration;
	float m_speedingUpDuration;
	float m_slowMotionTimeScale;
	int m_count;
	float m_predictionTime;

	public SlowMotionParams(XmlNode xml)
	{
		// An unrecognised or missing event name parses to BOUNCE_ATTACK, so such a node competes
		// with the real bounce attack entry for the same key.
		m_event = SlowMotionManager.ParseEvent(xml.GetAttributeString("event", string.Empty));
		m_mode = SlowMotionManager.ParseMode(xml.GetAttributeString("mode", "pet"));
		m_slowingDownDuration = xml.GetAttributeFloat("slowingDownDuration", 0.0f);
		m_slowMotionDuration = xml.GetAttributeFloat("slowMotionDuration", 0.0f);
		m_speedingUpDuration = xml.GetAttributeFloat("speedingUpDuration", 0.0f);
		m_slowMotionTimeScale = xml.GetAttributeFloat("slowMotionTimeScale", 0.0f);
		m_count = xml.GetAttributeInt("count", 0);
		m_predictionTime = xml.GetAttributeFloat("predictionTime", 0.0f);
	}

	public SlowMotionManager.Event eventType { get { return m_event; } }
	public SlowMotionManager.Mode mode { get { return m_mode; } }
	/// <summary>
	/// The Update loop times every phase with Time.unscaledDeltaTime, so global time scale changes
	/// do not stretch any phase.
	/// </summary>
	public float slowingDownDuration { get { return m_slowingDownDuration; } }	// Timed in unscaled time
	public float slowMotionDuration { get { return m_slowMotionDuration; } }		// Timed in scaled time
	public float speedingUpDuration { get { return m_speedingUpDuration; } }		// Timed in unscaled time
	public float slowMotionTimeScale { get { return m_slowMotionTimeScale; } }	// Time scale during slowMotionDuration
	public int count { get { return m_count; } }
	public float predictionTime { get { return m_predictionTime; } }
}


// Manager that handles the different slow motion triggered by events
public class SlowMotionManager : ManagerBase 
{
	// Events that trigger slow motion
	public enum Event
	{	
		BOUNCE_ATTACK,
		BOUNCE_ATTACK_PREDICTED,	// Triggered BEFORE enemy dies
		SPECIAL_ATTACK,
		SPECIAL_ATTACK_PREDICTED,	// Triggered BEFORE enemy dies
		CRITICAL_HIT,
		PICKUP_COLLECTED,
		ALLY_ASSIST_1,
		ALLY_ASSIST_2,
		ALLY_ASSIST_3,
		BOSS_DEATH
	}

	public enum Mode 
	{
		PET,
		GLOBAL
	}

	// State machine
	enum State
	{
		INITIAL = 0,	// Before initialization
		IDLE,			// Initialized but not in-game
		READY,			// Ready to start slow-motion
		SLOWING_DOWN,	// Transition before slow motion
		SLOW_MOTION,	// In slow motion
		SPEEDING_UP		// Transition after slow motion
	}
	State m_state = State.INITIAL;
	float m_timer = 0.0f;
	bool m_paused = false;

	Dictionary<Event, SlowMotionParams> m_params = new Dictionary<Event, SlowMotionParams>();
	SlowMotionParams m_currentParams = null;
	Pet m_pet = null;

	private const float DEFAULT_COLLISION_PREDICTION_TIME = 0.1f;

	// Singleton
	private static SlowMotionManager m_instance = null;
	public static SlowMotionManager Instance 
	{ 
		get 
		{
			return m_instance;
		} 
	}
	
	
	#region monobehaviour

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Called when instantiated (before Start).
	/// </summary>
	public void Awake() 
	{
		// A second manager destroys its own GameObject, so Instance always refers to the first one
		// created.
		if(m_instance != null)
		{
			Component.Destroy(gameObject);
			return;
		}

		// Singletonize
		m_instance = this;		
	}
	
	//------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
	/// <summary>
	/// Called after all Awake calls are done.
	/// Use this function instead of Awake or Start when there are inter-dependencies in the initialization step.
	/// </summary>
	public override void Init() 
	{
        // Load rules
		Load();

		m_initialized = true;
	}
	
	private const string DEFAULT_PATH = "XML/SlowMotion.xml";

	[ContextMenu("Reload XML")]
	public void Load(string path = DEFAULT_PATH)
	{
		XmlDocument xmlDoc = null;
		try {
			xmlDoc = Utils.GetXMLDocument(path);
		} catch (System.Exception) {
			// Nothing to do
			return;
		}

		// Load definitions
		m_params = new Dictionary<Event, SlowMotionParams>();
		XmlNodeList rulesXml = xmlDoc.SelectNodes("SlowMotion/Params");
		foreach(XmlNode ruleXml in rulesXml) {
			SlowMotionParams rule = new SlowMotionParams(ruleXml);
			// Add throws on a second Params node with the same event, which stops loading the rest
			// of the file.
			m_params.Add(rule.eventType, rule);
		}
	}

	//------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    public void OnEnable()
    {
        // Subscribe to events
		EventManager.OnGamePaused += OnGamePaused;
		EventManager.OnGameResumed += OnGameResumed;
        EventManager.OnLevelStarted += OnLevelStarted;
        EventManager.OnLevelEnded += OnLevelEnded;
        EventManager.OnPetActivated += OnPetActivated;
        EventManager.OnPetAllyAssist += OnPetAllyAssist;
        EventManager.OnPetAttacked += OnPetAttacked;
		EventManager.OnPetAttackedPredicted += OnPetAttackedPredicted;
        EventManager.OnPickupCollected += OnPickupCollected;
        EventManager.OnEnemyDied += OnEnemyDied;
        EventManager.OnEnemyHit += OnEnemyHit;
    }    
    
	//------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    public void OnDisable()
    {
        // Unsubscribe from events
        EventManager.OnGamePaused -= OnGamePaused;
		EventManager.OnGameResumed -= OnGameResumed;
        EventManager.OnLevelStarted -= OnLevelStarted;
        EventManager.OnLevelEnded -= OnLevelEnded;
        EventManager.OnPetActivated -= OnPetActivated;
        EventManager.OnPetAllyAssist -= OnPetAllyAssist;
        EventManager.OnPetAttacked -= OnPetAttacked;
        EventManager.OnPetAttackedPredicted -= OnPetAttackedPredicted;
        EventManager.OnPickupCollected -= OnPickupCollected;
        EventManager.OnEnemyDied -= OnEnemyDied;
        EventManager.OnEnemyHit -= OnEnemyHit;
    }

	//------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
	/// <summary>
	/// Class Update method.
	/// </summary>
	public void Update()
	{
		// While paused the timer does not advance, so the current phase resumes where it stopped
		// instead of jumping ahead.
		if(m_paused)
			return;
		m_timer += Time.unscaledDeltaTime;
		
		// State machine
		switch(m_state) 
		{
			case State.INITIAL: {
				SetState(State.IDLE);
			} break;

			case State.IDLE: {
				// Nothing to do here
			} break;

			case State.READY: {
				// Nothing to do here
			} break;

			case State.SLOWING_DOWN: {
				// Eases from normal speed down to the target scale; with slowingDownDuration 0 the
				// first frame already reaches SLOW_MOTION.
				SetTimeScale(Easing.Apply(1.0f, m_currentParams.slowMotionTimeScale, m_timer, m_currentParams.slowingDownDuration, EasingType.OUT_QUADRATIC));
				if(m_timer >= m_currentParams.slowingDownDuration) {
					SetState(State.SLOW_MOTION);
				}
			} break;

			case State.SLOW_MOTION: {
				SetTimeScale(m_currentParams.slowMotionTimeScale);
				if(m_timer >= m_currentParams.slowMotionDuration) {
					SetState(State.SPEEDING_UP);
				}
			} break;

			case State.SPEEDING_UP: {
				// Mirror of the slowing-down curve: from the slow scale back to 1 over
				// speedingUpDuration, then READY restores exactly 1.
				SetTimeScale(Easing.Apply(m_currentParams.slowMotionTimeScale, 1.0f, m_timer, m_currentParams.speedingUpDuration, EasingType.IN_QUADRATIC));
				if(m_timer >= m_currentParams.speedingUpDuration) {
					SetState(State.READY);
				}
			} break;
		}
	}

	public float collisionPredictionTime
	{
		get
		{
			if (m_pet == null)
				return 0.0f;

			// Special attacks read SPECIAL_ATTACK_PREDICTED and every other attack reads
			// BOUNCE_ATTACK_PREDICTED; only XML params are used here, never per-pet overrides.
			if (m_pet.specialAttackActive && 
				m_params.ContainsKey(Event.SPECIAL_ATTACK_PREDICTED) && 
				m_params[Event.SPECIAL_ATTACK_PREDICTED] != null)
				return m_params[Event.SPECIAL_ATTACK_PREDICTED].predictionTime;
			else if (!m_pet.specialAttackActive && 
				m_params.ContainsKey(Event.BOUNCE_ATTACK_PREDICTED) && 
				m_params[Event.BOUNCE_ATTACK_PREDICTED] != null)
				return m_params[Event.BOUNCE_ATTACK_PREDICTED].predictionTime;

			return DEFAULT_COLLISION_PREDICTION_TIME;

		}
	}
	
	#endregion
	

	#region Event Callbacks

	private void OnGamePaused()
	{
		m_paused = true;
	}
	
	private void OnGameResumed()
	{
		m_paused = false;
	}
	
	private void OnLevelStarted(Level level)
	{
		m_paused = false;
		// Starting a level also clears a pause left over from the previous level, otherwise Update
		// would stay frozen.
		SetState(State.READY);
	}
	
	private void OnLevelEnded(Level level)
	{
		m_paused = false;
		SetState(State.IDLE);
	}

	private void OnPetActivated(Pet pet)
	{
		m_pet = pet;
	}

	private void OnPetAttacked(Pet pet, bool special, bool piercing, int comboCount) 
	{

		// Listen only to events relative to current pet while not already playing SlowMotion
		if(m_state != State.READY || pet != m_pet || piercing)
			return;

        // Check SpecialAttack count
        if(special) 
		{

            // Either during special attack or with a lot of other pets in line, only trigger SlowMotion for the last "count" pets
			if(m_pet.slowMotion != null && m_pet.slowMotion.ContainsKey(Event.SPECIAL_ATTACK) && m_pet.slowMotion[Event.SPECIAL_ATTACK] != null) {
				if(comboCount <= m_pet.slowMotion[Event.SPECIAL_ATTACK].count
					|| m_pet.slowMotion[Event.SPECIAL_ATTACK].count <= 0) {
					m_currentParams = m_pet.slowMotion[Event.SPECIAL_ATTACK];
					SetState(State.SLOWING_DOWN);
				}
			} else if(m_params.ContainsKey(Event.SPECIAL_ATTACK) && m_params[Event.SPECIAL_ATTACK] != null) {
				if(comboCount <= m_params[Event.SPECIAL_ATTACK].count
					|| m_params[Event.SPECIAL_ATTACK].count <= 0) {
					m_currentParams = m_params[Event.SPECIAL_ATTACK];
					SetState(State.SLOWING_DOWN);
				}
			}
		} else {
			
			// Either during special attack or with a lot of other pets in line, only trigger SlowMotion for the last "count" pets
			if(m_pet.slowMotion != null && m_pet.slowMotion.ContainsKey(Event.BOUNCE_ATTACK) && m_pet.slowMotion[Event.BOUNCE_ATTACK] != null) {
				if(comboCount <= m_pet.slowMotion[Event.BOUNCE_ATTACK].count
					|| m_pet.slowMotion[Event.BOUNCE_ATTACK].count <= 0) {
					m_currentParams = m_pet.slowMotion[Event.BOUNCE_ATTACK];
					SetState(State.SLOWING_DOWN);
				}
			} else if(m_params.ContainsKey(Event.BOUNCE_ATTACK) && m_params[Event.BOUNCE_ATTACK] != null) {
				if(comboCount <= m_params[Event.BOUNCE_ATTACK].count
					|| m_params[Event.BOUNCE_ATTACK].count <= 0) {
					m_currentParams = m_params[Event.BOUNCE_ATTACK];
					SetState(State.SLOWING_DOWN);
				}
			}
		}
	}

	private void OnPetAttackedPredicted(Pet pet, bool special, int comboCount)
	{
		
		// Listen only to events relative to current pet while not already playing SlowMotion
		if(m_state != State.READY || pet != m_pet)
			return;
		// Check SpecialAttack count
		if(special) {

            // Either during special attack or with a lot of other pets in line, only trigger SlowMotion for the last "count" pets
            if(m_pet.slowMotion != null && m_pet.slowMotion.ContainsKey(Event.SPECIAL_ATTACK_PREDICTED) && m_pet.slowMotion[Event.SPECIAL_ATTACK_PREDICTED] != null) {
				if(comboCount <= m_pet.slowMotion[Event.SPECIAL_ATTACK_PREDICTED].count
					|| m_pet.slowMotion[Event.SPECIAL_ATTACK_PREDICTED].count <= 0) {
					m_currentParams = m_pet.slowMotion[Event.SPECIAL_ATTACK_PREDICTED];
					SetState(State.SLOWING_DOWN);
				}
            } else if(m_params.ContainsKey(Event.SPECIAL_ATTACK_PREDICTED) && m_params[Event.SPECIAL_ATTACK_PREDICTED] != null) {
                if(comboCount <= m_params[Event.SPECIAL_ATTACK_PREDICTED].count
                    || m_params[Event.SPECIAL_ATTACK_PREDICTED].count <= 0) {
                    m_currentParams = m_params[Event.SPECIAL_ATTACK_PREDICTED];
					SetState(State.SLOWING_DOWN);
                }
            }
        } else {
			
			// Either during special attack or with a lot of other pets in line, only trigger SlowMotion for the last "count" pets
            if(m_pet.slowMotion != null && m_pet.slowMotion.ContainsKey(Event.BOUNCE_ATTACK_PREDICTED) && m_pet.slowMotion[Event.BOUNCE_ATTACK_PREDICTED] != null) {
				if(comboCount <= m_pet.slowMotion[Event.BOUNCE_ATTACK_PREDICTED].count
					|| m_pet.slowMotion[Event.BOUNCE_ATTACK_PREDICTED].count <= 0) {
					m_currentParams = m_pet.slowMotion[Event.BOUNCE_ATTACK_PREDICTED];
					SetState(State.SLOWING_DOWN);
				}
            } else if(m_params.ContainsKey(Event.BOUNCE_ATTACK_PREDICTED) && m_params[Event.BOUNCE_ATTACK_PREDICTED] != null) {
				if(comboCount <= m_params[Event.BOUNCE_ATTACK_PREDICTED].count
					|| m_params[Event.BOUNCE_ATTACK_PREDICTED].count <= 0) {
					m_currentParams = m_params[Event.BOUNCE_ATTACK_PREDICTED];
					SetState(State.SLOWING_DOWN);
				}
			}
		}
	}

	private void OnPetAllyAssist(Pet pet, Pet ally, int count, int mana) 
	{

		// Listen only to events relative to current pet while not already playing SlowMotion
		if(m_state != State.READY || pet != m_pet)
			return;

        // Assist counts other than 1, 2 or 3 never trigger slow motion.
        if(count == 1 && m_params.ContainsKey(Event.ALLY_ASSIST_1) && m_params[Event.ALLY_ASSIST_1] != null) {
			m_currentParams = m_params[Event.ALLY_ASSIST_1];
			SetState(State.SLOWING_DOWN);
        } else if(count == 2 && m_params.ContainsKey(Event.ALLY_ASSIST_2) && m_params[Event.ALLY_ASSIST_2] != null) {
			m_currentParams = m_params[Event.ALLY_ASSIST_2];
			SetState(State.SLOWING_DOWN);
        } else if(count == 3 && m_params.ContainsKey(Event.ALLY_ASSIST_3) && m_params[Event.ALLY_ASSIST_3] != null) {
			m_currentParams = m_params[Event.ALLY_ASSIST_3];
			SetState(State.SLOWING_DOWN);
        }
	}


	private void OnPickupCollected(Pickup pickup, Pet pet) 
	{
		
		// Listen only to events relative to current pet while not already playing SlowMotion
		if(m_state != State.READY || pet != m_pet)
			return;
		
		// Params carried by the pickup take precedence over the PICKUP_COLLECTED default.
		if(pickup != null && pickup.slowMotionParams != null) {
			m_currentParams = pickup.slowMotionParams;
			SetState(State.SLOWING_DOWN);
		} else if(m_params.ContainsKey(Event.PICKUP_COLLECTED) && m_params[Event.PICKUP_COLLECTED] != null) {
			m_currentParams = m_params[Event.PICKUP_COLLECTED];
			SetState(State.SLOWING_DOWN);
		}
	}
	
	private void OnEnemyDied(Enemy enemy) 
	{
		
		// Only on valid state, if a boss just died and if boss death sequence is enabled
		if(m_state != State.READY || !enemy.isBoss || !m_params.ContainsKey(Event.BOSS_DEATH) || m_params[Event.BOSS_DEATH] == null)
			return;
		
		m_currentParams = m_params[Event.BOSS_DEATH];
		SetState(State.SLOWING_DOWN);
	}

	private void OnEnemyHit(Enemy enemy, Character attacker, float damage, float elementalDamageModifier, float leaderSkillDamageModifier, float critiicalHitDamageModifier) 
	{

		// Only on valid state, if the attacker is on the player's side, if the hit is critical and if critical hit sequence is enabled
		if(m_state != State.READY || attacker.side != Character.Side.PLAYER || critiicalHitDamageModifier <= 1f || !m_params.ContainsKey(Event.CRITICAL_HIT) || m_params[Event.CRITICAL_HIT] == null)
			return;

		m_currentParams = m_params[Event.CRITICAL_HIT];
		SetState(State.SLOWING_DOWN);
	}

	#endregion


	#region public

	private void SetTimeScale(float timeScale)
	{
		// With no params selected yet there is no mode to choose the target, so nothing is
		// changed.
		if (m_currentParams == null)
			return;
		// GLOBAL changes Time.timeScale for the whole game; PET changes only the active pet's
		// mover.
		if (m_currentParams.mode == Mode.GLOBAL) 
		{
			Time.timeScale = timeScale;
		} 
		else if (m_pet != null) 
		{
			m_pet.mover.timeScale = timeScale;
		}
	}

    public static Event ParseEvent(string s)
    {
        switch(s.NormalizedString()) 
		{
			case "bounceattack":	return Event.BOUNCE_ATTACK;	
			case "bounceattackpredicted":	return Event.BOUNCE_ATTACK_PREDICTED;	
			case "specialattack":	return Event.SPECIAL_ATTACK;	
			case "specialattackpredicted":	return Event.SPECIAL_ATTACK_PREDICTED;	
			case "criticalhit":		return Event.CRITICAL_HIT;	
			case "pickupcollected":	return Event.PICKUP_COLLECTED;	
			case "allyassist1":		return Event.ALLY_ASSIST_1;  
            case "allyassist2":     return Event.ALLY_ASSIST_2;  
			case "allyassist3":		return Event.ALLY_ASSIST_3;		
			case "bossdeath":		return Event.BOSS_DEATH;		
		}
		
		// Unknown names fall back to BOUNCE_ATTACK rather than failing.
		return Event.BOUNCE_ATTACK;
    }

	public static Mode ParseMode(string s)
	{
		switch(s.NormalizedString()) 
		{
			case "pet":		return Mode.PET;	
			case "global":	return Mode.GLOBAL;
		}
		
		// Unknown or missing modes fall back to PET, matching the constructor default.
		return Mode.PET;
	}

	#endregion


	#region private

	private void SetState(State state)
	{
		m_state = state;
		// Every phase is timed from its own entry because the timer restarts on each transition.
		m_timer = 0.0f;
		switch(m_state) 
		{
			case State.INITIAL: {
				// Clearing the pet makes later pet events fail the pet check until OnPetActivated
				// runs again.
				m_pet = null;
			} break;
			
			case State.IDLE: {
				m_pet = null;
			} break;

			case State.READY: {
				// Restores speed through the last params' mode, so a GLOBAL effect resets
				// Time.timeScale and a PET effect resets only the pet.
				SetTimeScale(1.0f);
			} break;
			
			case State.SLOWING_DOWN: {
			} break;
			
			case State.SLOW_MOTION: {
				SetTimeScale(m_currentParams.slowMotionTimeScale);
			} break;
			
			case State.SPEEDING_UP: {
			} break;
		}
	}

	#endregion
}

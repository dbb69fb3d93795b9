using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-pet mana meter. Events from EventManager choose the state and LateUpdate animates it. Init
/// must run once, then Activate, before any event or frame reaches it.
/// </summary>
public class HUDPetManaCounter : MonoBehaviour
{

	public const string PREFAB_PATH = "Prefabs/UI/HUD/HUDPetManaCounter";	// where to find the prefab associated to the class
	
	private const float MANA_FILL_SMOOTHING_DURATION = 0.25f;	// Duration of the mana meter smooth animation
	private const float MANA_FULL_ANIMATION_SCALE = 1.5f;		// Size boost applied to the mana icon when the counter is full
	private const float SHOCKWAVE_EFFECT_DURATION = 1f;			// Duration of the full counter shockwave effect
	
	private const string MANA_READY_SOUND_ID = "Sound/SFX/Game/General/ManaReady";
	
	// State-machine
	private enum State
	{
		/// <summary>
		/// STATE_DURATION is indexed by the integer value of this enum, so a new state must go in
		/// at the same position in that table. Otherwise durations shift, or the lookup runs past
		/// the end of the array.
		/// </summary>
		IDLE,						// Standard state, waiting for the mana counter to be filled
		FULL_ANIMATION,				// Plays a full counter animation, the counter is fully filled and full sprites are shown
		FULL_IDLE,					// The mana counter is full, full sprites are shown but no specific animations are played
		
		CURRENT_TURN_DELAY,			// Delay when the turn starts before playing the mana ready animation & highlight
		CURRENT_TURN_ANIMATION,		// Plays an animation and highlight when the pet can be activated in the current turn
		CURRENT_TURN_IDLE,			// The mana counter is full, full sprites are shown and the ready animation & highlight are played
		
		ATTACK_ARMING,				// Pet special attack launched, playing arming effect
		ATTACK_ARMED,				// Pet special attack ready, displaying attack icon					
	}
	private State m_state;

	/// <summary>
	/// Seconds spent in the current state, measured in unscaled time so pausing through
	/// Time.timeScale does not freeze the meter. Only SetState resets it.
	/// </summary>
	private float m_timer;
	
	// Data members
	private Pet m_pet;										// Reference to the pet reference character
	private GameObject m_container;						    // The HUD portrait content container
	private UISprite m_elementalIcon;						// Elemental logo on the left
	private UISprite m_manaFill;							// SMP Mana counter base fill
	private UISprite m_manaFull;							// SMP Mana counter full sprite
	private GameObject m_glowEffect;						// SMP Mana counter highlight effect during the active turn
	private UITweener[] m_glowTweeners;						// List of UI tweeners to play the glow effect
	private UISprite m_shockwaveEffect;						// SMP Mana counter full effect
	private UISprite m_attackIcon;							// PSPA sprite activation icon
	private float m_shockwaveTimer;							// Timer dedicated to shockwave effect
	private Transform m_locator;							// Where the counter will be positioned in world space, reference provided by HUDManager
	
	// Numerical smoothing variables
	private float m_manaFillSmoothing;
	/// <summary>
	/// SmoothDamp velocities. They must survive between frames, and Activate zeroes them so one
	/// pet's motion does not carry over to the next.
	/// </summary>
	private float m_manaFullAlphaSmoothing;
	
	
	// Different sprites to assign at runtime
	private static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES = new Dictionary<Character.ElementalType, string>
	{
		{ Character.ElementalType.WATER,        "HUD_Pet_Elemental_Water" },
		{ Character.ElementalType.FIRE,         "HUD_Pet_Elemental_Fire" },
		{ Character.ElementalType.NATURE,       "HUD_Pet_Elemental_Nature" },
		{ Character.ElementalType.LIGHT,        "HUD_Pet_Elemental_Light" },
		{ Character.ElementalType.DARK,         "HUD_Pet_Elemental_Dark" },
	};
	
	/// <summary>
	/// Indexing throws KeyNotFoundException for an elemental type missing from these tables.
	/// </summary>
	private static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_FULL_SPRITES = new Dictionary<Character.ElementalType, string>
	{
		{ Character.ElementalType.WATER,        "HUD_Pet_Mana_Full_Water" },
		{ Character.ElementalType.FIRE,         "HUD_Pet_Mana_Full_Fire" },
		{ Character.ElementalType.NATURE,       "HUD_Pet_Mana_Full_Nature" },
		{ Character.ElementalType.LIGHT,        "HUD_Pet_Mana_Full_Light" },
		{ Character.ElementalType.DARK,         "HUD_Pet_Mana_Full_Dark" },
	};
	
	/// <summary>
	/// Used only when the special attack has no hudImage. Every element/attack-type pair that can
	/// occur must be listed here, or Activate throws.
	/// </summary>
	private static readonly Dictionary<Character.ElementalType, Dictionary<Attack.Type, string>> ELEMENTAL_ATTACK_ICONS = new Dictionary<Character.ElementalType, Dictionary<Attack.Type, string>>
	{
		{ Character.ElementalType.WATER,  new Dictionary<Attack.Type, string>
			{
				{ Attack.Type.AREA_OF_EFFECT,	"HUD_Pet_Mana_Attack_AOE_Water" },
				{ Attack.Type.BEAM,				"HUD_Pet_Mana_Attack_Beam_Water" },
				{ Attack.Type.PIERCE,			"HUD_Pet_Mana_Attack_Pierce_Water" },
				{ Attack.Type.PROJECTILE,		"HUD_Pet_Mana_Attack_Projectile_Water" },
				{ Attack.Type.DASH,				"HUD_Pet_Mana_Attack_Dash_Water" },
				{ Attack.Type.HEALTH_DRAIN, 	"HUD_Pet_Mana_Attack_Health_Drain_Water" }
			}
		},
		{ Character.ElementalType.FIRE,   new Dictionary<Attack.Type, string>
			{
				{ Attack.Type.AREA_OF_EFFECT,	"HUD_Pet_Mana_Attack_AOE_Fire" },
				{ Attack.Type.BEAM,				"HUD_Pet_Mana_Attack_Beam_Fire" },
				{ Attack.Type.PIERCE,			"HUD_Pet_Mana_Attack_Pierce_Fire" },
				{ Attack.Type.PROJECTILE,		"HUD_Pet_Mana_Attack_Projectile_Fire" },
				{ Attack.Type.DASH,				"HUD_Pet_Mana_Attack_Dash_Fire" },
				{ Attack.Type.HEALTH_DRAIN, 	"HUD_Pet_Mana_Attack_Health_Drain_Fire" }
			}
		},
		{ Character.ElementalType.NATURE, new Dictionary<Attack.Type, string>
			{
				{ Attack.Type.AREA_OF_EFFECT,	"HUD_Pet_Mana_Attack_AOE_Nature" },
				{ Attack.Type.BEAM,				"HUD_Pet_Mana_Attack_Beam_Nature" },
				{ Attack.Type.PIERCE,			"HUD_Pet_Mana_Attack_Pierce_Nature" },
				{ Attack.Type.PROJECTILE,		"HUD_Pet_Mana_Attack_Projectile_Nature" },
				{ Attack.Type.DASH,				"HUD_Pet_Mana_Attack_Dash_Nature" },
				{ Attack.Type.HEALTH_DRAIN, 	"HUD_Pet_Mana_Attack_Health_Drain_Nature" }
			}
		},
		{ Character.ElementalType.LIGHT,  new Dictionary<Attack.Type, string>
			{
				{ Attack.Type.AREA_OF_EFFECT,	"HUD_Pet_Mana_Attack_AOE_Light" },
				{ Attack.Type.BEAM,				"HUD_Pet_Mana_Attack_Beam_Light" },
				{ Attack.Type.PIERCE,			"HUD_Pet_Mana_Attack_Pierce_Light" },
				{ Attack.Type.PROJECTILE,		"HUD_Pet_Mana_Attack_Projectile_Light" },
				{ Attack.Type.DASH,				"HUD_Pet_Mana_Attack_Dash_Light" },
				{ Attack.Type.HEALTH_DRAIN,		"HUD_Pet_Mana_Attack_Health_Drain_Light" }
			}
		},
		{ Character.ElementalType.DARK,   new Dictionary<Attack.Type, string>
			{
				{ Attack.Type.AREA_OF_EFFECT,	"HUD_Pet_Mana_Attack_AOE_Dark" },
				{ Attack.Type.BEAM,				"HUD_Pet_Mana_Attack_Beam_Dark" },
				{ Attack.Type.PIERCE,			"HUD_Pet_Mana_Attack_Pierce_Dark" },
				{ Attack.Type.PROJECTILE,		"HUD_Pet_Mana_Attack_Projectile_Dark" },
				{ Attack.Type.DASH,				"HUD_Pet_Mana_Attack_Dash_Dark" },
				{ Attack.Type.HEALTH_DRAIN, 	"HUD_Pet_Mana_Attack_Health_Drain_Dark" }
			}
		}
	};
	
	// State duration lookup table
	private static readonly float[] STATE_DURATION = new float[]
	{
		0f,			// IDLE
		0.35f,		// FULL_ANIMATION
		0f,			// FULL_IDLE
		0.5f,		// CURRENT_TURN_DELAY
		0.35f,		// CURRENT_TURN_ANIMATION
		0f,			// CURRENT_TURN_IDLE
		0.75f,		// ATTACK_ARMING
		0f,			// ATTACK_ARMED
	};

	/// <summary>
	/// LateUpdate copies this transform's position every frame. When it is null, the counter keeps
	/// its own position.
	/// </summary>
	public Transform locator {set {m_locator = value;}}

	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	public void Awake() {
	}

	/// <summary>
	/// Called by HUDManager to initialize portrait components
	/// </summary>
	public void Init() {
		// Grab all required components
		Utils.BindGameObject(ref m_container, "Content", transform);
		// Activate, SetState and LateUpdate use these fields without null checks, so every bound
		// child must exist in the prefab.
		Utils.BindComponent<UISprite>(ref m_elementalIcon, "Elemental", transform);
		Utils.BindComponent<UISprite>(ref m_manaFill, "ManaFill", transform);
		Utils.BindComponent<UISprite>(ref m_manaFull, "ManaFull", transform);
		Utils.BindGameObject(ref m_glowEffect, "Glow", transform);
		Utils.BindComponent<UISprite>(ref m_shockwaveEffect, "Shockwave", transform);
		Utils.BindComponent<UISprite>(ref m_attackIcon, "AttackIcon", transform);
		
		// Cache UI tweeners
		m_glowTweeners = m_glowEffect.GetComponentsInChildren<UITweener>(true);
	}
	
	/// <summary>
	/// Subscribe to events.
	/// </summary>
	public void OnEnable() {
		// Subscribe to level turn-related events
		EventManager.OnLevelTurnEnded +=  new EventManager.LevelTurnEndedEventHandler(OnLevelTurnEnded);
		// Handlers run only while the object is enabled. A counter hidden by Deactivate misses
		// turn events until Activate resets it to IDLE.
		EventManager.OnPetActivated +=  new EventManager.PetActivatedEventHandler(OnPetActivated);
		EventManager.OnPetLaunched += new EventManager.PetLaunchedEventHandler(OnPetLaunched);
		EventManager.OnPetSpecialAttackArmed += new EventManager.PetSpecialAttackArmedEventHandler(OnPetSpecialAttackArmed);
	}

	/// <summary>
	/// Unsubscribe from events.
	/// </summary>
	public void OnDisable() {
		// Unsubscribe from level turn-related events
		EventManager.OnLevelTurnEnded -= OnLevelTurnEnded;
		// A new delegate wrapping the same target and method compares equal, so this removes the
		// one added in OnEnable.
		EventManager.OnPetActivated -=  new EventManager.PetActivatedEventHandler(OnPetActivated);
		EventManager.OnPetLaunched -= new EventManager.PetLaunchedEventHandler(OnPetLaunched);
		EventManager.OnPetSpecialAttackArmed -= new EventManager.PetSpecialAttackArmedEventHandler(OnPetSpecialAttackArmed);
	}
	/// <summary>
	/// Make this counter pet-dependent
	/// </summary>
	/// <param name="pet">Pet character this counter is associated with.</param>
	public void Activate(Pet pet) {
		// Save pet reference
		m_pet = pet;
		
		// Setup UI components
		m_elementalIcon.spriteName = ELEMENTAL_SPRITES[m_pet.elementalType];
		// Resizes the widget to the new sprite's native size, so element sprites of different
		// sizes are not stretched.
		m_elementalIcon.MakePixelPerfect();
		// A non-empty hudImage overrides the per-element table. Null or empty falls back to the
		// table lookup.
		if (string.IsNullOrEmpty(m_pet.properties.specialAttack.hudImage)) {
			m_attackIcon.spriteName = ELEMENTAL_ATTACK_ICONS[m_pet.elementalType][m_pet.properties.specialAttack.type];
		} else {
			m_attackIcon.spriteName = m_pet.properties.specialAttack.hudImage;
		}
		m_attackIcon.MakePixelPerfect();
		m_manaFull.spriteName = ELEMENTAL_FULL_SPRITES[m_pet.elementalType];
		m_manaFull.MakePixelPerfect();
		
		// Initialize mana counter
		m_manaFill.fillAmount = 0f;
		// The meter starts empty, and IDLE then eases it up to the pet's current charge.
		m_manaFillSmoothing = 0f;
		m_manaFullAlphaSmoothing = 0f;
		m_manaFull.alpha = 0f;
		m_attackIcon.alpha = 0f;
		
		// Initialize the counter state
		SetState(State.IDLE);
		
		// Show portrait
		gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Resets and hides the portrait.
	/// </summary>
	public void Deactivate() {
		// Hide porrait
		gameObject.SetActive(false);
	}

	/// <summary>
	/// LateUpdate runs after every Update, so the locator has already moved this frame when its
	/// position is copied. The early return covers the time before Activate.
	/// </summary>
	public void LateUpdate() {
		// If no pet reference, ignore
		if (m_pet == null) return;

		// If a locator has been provided, set the counter location in world space
		if (m_locator != null) {
			transform.position = m_locator.position;
		}

		// Play the shockwave effect, since it doesn't require outside triggers, update it on each frame
		UpdateShockwaveEffect();
		
		// Timer count to manage delayed/timed transitions
		m_timer += Time.unscaledDeltaTime;
		
		// Update the counter depending on its current state
		switch (m_state) {
			// Eases toward counter/total over about 0.25 s; 3 of 5 targets 0.6. A total of 0 makes
			// the target Infinity, or NaN when the counter is also 0.
			case State.IDLE: 			// Standard state waiting for the SMP amount to be completed
				// Update counter normally...
				m_manaFill.fillAmount = Mathf.SmoothDamp(
					m_manaFill.fillAmount,
					(float)m_pet.specialAttackCounter / m_pet.specialAttackTotal,
					ref m_manaFillSmoothing,
					MANA_FILL_SMOOTHING_DURATION, 
					Mathf.Infinity,
					Time.unscaledDeltaTime);

				// ...until it is finished, schedule for the full animation to be played
				if (m_pet != null && Mathf.Abs(m_manaFill.fillAmount - 1f) < 0.01f) {
					// SmoothDamp only approaches its target, so anything within 0.01 of 1 counts
					// as full (0.995 does). Entering FULL_ANIMATION snaps the fill to exactly 1.
					SetState(State.FULL_ANIMATION);
				}
				break;
				
			// The scale pulses 1 → 1.5 → 1 over 0.35 s. The full sprite and attack icon fade in
			// over the first 0.175 s, while the shockwave runs on its own timer.
			case State.FULL_ANIMATION:	// The SMP counter is full so a special animation is played
				// The shockwave is already handled in the pre-update section, handle the pulsing animation here
				m_container.transform.localScale = Vector3.one * (
							Pulse.Apply(1f,
										MANA_FULL_ANIMATION_SCALE,
										m_timer,
										STATE_DURATION[(int)m_state],
										PulseType.BLIP_EARLY,
										PulseMode.CLAMP,
										1f));
				
				// The full icon is meant to appear after the shockwave starts
				m_manaFull.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state] / 2f, EasingType.OUT_CUBIC, 1f);
				m_attackIcon.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state] / 2f, EasingType.OUT_CUBIC, 1f);

				// When the animation's done, move to the "full" idle state
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					// The frame that crosses the duration may overshoot it, and SetState discards
					// the leftover time.
					SetState(State.FULL_IDLE);
				}
				break;
				
			// Only events leave this state. The fill is not updated here, so it keeps whatever
			// value it had on entry.
			case State.FULL_IDLE:		// The SMP counter is full but no animations are playing
				break;
				
			case State.CURRENT_TURN_DELAY:	// A small delay before playing the ready animation & highlight
				// Update counter and wait until it is finished...
				m_manaFill.fillAmount = Mathf.SmoothDamp(
					m_manaFill.fillAmount,
					(float)m_pet.specialAttackCounter / m_pet.specialAttackTotal,
					ref m_manaFillSmoothing,
					MANA_FILL_SMOOTHING_DURATION, 
					Mathf.Infinity,
					Time.unscaledDeltaTime);
				
				// Once the fill is near full it snaps to 1. The full sprite then fades in through
				// SmoothDamp's default Time.deltaTime, which is scaled, unlike the unscaled fill.
				if (m_pet != null && Mathf.Abs(m_manaFill.fillAmount - 1f) < 0.01f) {
					m_manaFill.fillAmount = 1f;
					m_manaFull.alpha = Mathf.SmoothDamp(
						m_manaFull.alpha,
						1f,
						ref m_manaFullAlphaSmoothing,
						MANA_FILL_SMOOTHING_DURATION);
					m_attackIcon.alpha = m_manaFull.alpha;
				}
				
				// When the delay is passed, schedule for the current turn animation to be played
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					// Leaves after 0.5 s whether or not the fill has reached full.
					SetState(State.CURRENT_TURN_ANIMATION);
				}
				break;

			// Same 0.35 s pulse as FULL_ANIMATION. SetState already turned the glow on.
			case State.CURRENT_TURN_ANIMATION:	// Play an animation indicating the pet is ready to be activated
				m_container.transform.localScale = Vector3.one * (
							Pulse.Apply(1f,
										MANA_FULL_ANIMATION_SCALE,
										m_timer,
										STATE_DURATION[(int)m_state],
										PulseType.BLIP_EARLY,
										PulseMode.CLAMP,
										1f));
				
				// When the animation's done, move to the normal full counter state
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.CURRENT_TURN_IDLE);
				}
				break;
				
			// Held until the next OnPetActivated call.
			case State.CURRENT_TURN_IDLE:		// The SMP counter is full and the ready highlight is played
				break;

			case State.ATTACK_ARMING:		// Pet Special Power is being armed
				// Fill, full sprite and attack icon all drain from 1 to 0 over 0.75 s, starting
				// from 1 whatever their values were on entry.
				m_attackIcon.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);
				m_manaFull.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);
				m_manaFill.fillAmount = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);

				// When the animation's done, move to the armed turn state
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.ATTACK_ARMED);
				}
				break;
				
			// Follows the charge again but never moves to FULL_ANIMATION. Only OnPetActivated
			// returns this state to IDLE.
			case State.ATTACK_ARMED:		// Pet Special Power is ready to be activated
				// Update counter normally...
				m_manaFill.fillAmount = Mathf.SmoothDamp(
					m_manaFill.fillAmount,
					(float)m_pet.specialAttackCounter / m_pet.specialAttackTotal,
					ref m_manaFillSmoothing,
					MANA_FILL_SMOOTHING_DURATION, 
					Mathf.Infinity,
					Time.unscaledDeltaTime);
				break;
		}
	}
	
	/// <summary>
	/// Update the shockwave animation on an always-on basis
	/// </summary>
	private void UpdateShockwaveEffect() {
		// Only update if the shockwave is active
		if (m_shockwaveEffect.gameObject.activeSelf) {
			// In-game-time-dependent counter
			m_shockwaveTimer += Time.unscaledDeltaTime;
			
			// Apply effect
			m_shockwaveEffect.alpha = Easing.Apply(1f, 0f, m_shockwaveTimer, SHOCKWAVE_EFFECT_DURATION, EasingType.OUT_CUBIC, 1f);
			// Scale grows from 1 to 2 while alpha falls to 0 over 1 s. This outlasts the 0.35 s
			// FULL_ANIMATION, which is why it is ticked outside the state switch.
			m_shockwaveEffect.transform.localScale = Vector3.one * (
						Easing.Apply(1f,
						2f,
						m_shockwaveTimer,
						SHOCKWAVE_EFFECT_DURATION,
						EasingType.OUT_CUBIC,
						1f));
			
			// Hide it when is over
			if (m_shockwaveTimer >= SHOCKWAVE_EFFECT_DURATION) {
				// Once inactive, the timer stops. FULL_ANIMATION zeroes it and reactivates the
				// effect.
				m_shockwaveEffect.gameObject.SetActive(false);
			}
		}
	}
	
	//------------------------------------------------------------------------//
	// EVENT HANDLING														  //
	//------------------------------------------------------------------------//
	private void OnLevelTurnEnded(Level level, Character.Side side) {
	}

	/// <summary>
	/// One of the pets is being activated, or a new turn is starting.
	/// </summary>
	/// <param name="pet">Pet.</param>
	private void OnPetActivated(Pet pet) {
		// If this is the pet associated to the counter and it's full, schedule for the current turn in-active animation to be played
		if (m_pet == pet && m_pet != null && m_pet.specialAttackCounter >= m_pet.specialAttackTotal) {
			// Branch order matters. This pet counts only when full; otherwise it falls through
			// like any other pet. Any counter in a current-turn state drops to FULL_IDLE, and an
			// armed counter returns to IDLE on the next activation.
			SetState(State.CURRENT_TURN_DELAY);
		} else if (m_state == State.CURRENT_TURN_ANIMATION || m_state == State.CURRENT_TURN_DELAY || m_state == State.CURRENT_TURN_IDLE) {
			// Otherwise if not active pets
			SetState(State.FULL_IDLE);
		} else if (m_state == State.ATTACK_ARMED) {
			// A Special Power was armed, when finishing the turn, reset the counter state
			SetState(State.IDLE);
		}
	}
	
	/// <summary>
	/// Pet is executing just before launching
	/// </summary>
	/// <param name="pet">Pet.</param>
	private void OnPetLaunched(Pet pet) {
		// If this is the counter owner pet and it is not armed, schedule for the counter to restart
		if (m_pet == pet && m_state != State.ATTACK_ARMING && m_state != State.ATTACK_ARMED) {
			// Armed states are left alone so the drain and the armed display continue. A full pet
			// goes to FULL_IDLE without replaying the full animation.
			SetState(m_pet.specialAttackCounter >= m_pet.specialAttackTotal ? State.FULL_IDLE : State.IDLE);
		}
	}
	
	/// <summary>
	/// Pet has been armed with a Special Power, the counter is reset
	/// </summary>
	/// <param name="pet">Pet.</param>
	private void OnPetSpecialAttackArmed(Pet pet) {
		if (m_pet == pet) {
			// Restarts from a full meter even when already mid-arming.
			SetState(State.ATTACK_ARMING);
		}
	}
	
	//------------------------------------------------------------------------//
	// PRIVATE METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Change state - handle setting default values on state changes
	/// </summary>
	/// <param name="state">New state to be set.</param>
	private void SetState(State state) {
		// State timer must be always reset
		m_state = state;
		// Each case below writes the alpha, scale and effect values its per-frame code assumes.
		m_timer = 0f;
		
		// Counters in intermediate state to make sure that switching to a full state stops playing the numerical intermediate animation
		switch (m_state) {
			// When the counter is not full, full animation variables to be set
			case State.IDLE:
				m_manaFull.alpha = 0f;
				m_attackIcon.alpha = 0f;
				m_elementalIcon.alpha = 1f;
				m_container.transform.localScale = Vector3.one;
				m_glowEffect.SetActive(false);
				for (int iIndex = 0; iIndex < m_glowTweeners.Length; iIndex++) {
					// Rewinds the glow tweens so the next PlayForward starts from the beginning.
					m_glowTweeners[iIndex].ResetToBeginning();
				}
				m_shockwaveEffect.gameObject.SetActive(false);
				break;
			
			// When the full animation is played
			case State.FULL_ANIMATION:
				// SMP fill
				m_manaFull.alpha = 0f;
				// Covers the last 1% SmoothDamp might never close.
				m_manaFill.fillAmount = 1f;
				
				// Scale
				m_container.transform.localScale = Vector3.one;
				
				// Effects
				m_glowEffect.SetActive(false);
				m_shockwaveEffect.transform.localScale = Vector3.one;
				m_shockwaveEffect.alpha = 1f;
				m_shockwaveTimer = 0f;
				// Reset before enabling so the first frame does not show the last run's scale and
				// alpha.
				m_shockwaveEffect.gameObject.SetActive(true);
				break;
			
			// When the SMP icon is shown and the counter is full
			case State.FULL_IDLE:
				// SMP fill
				m_manaFull.alpha = 1f;
				m_attackIcon.alpha = 1f;
				// Scale
				m_container.transform.localScale = Vector3.one;
				
				// Effects
				m_glowEffect.SetActive(false);
				for (int iIndex = 0; iIndex < m_glowTweeners.Length; iIndex++) {
					m_glowTweeners[iIndex].ResetToBeginning();
				}
				break;
				
			// If the pet will not be activated yet, hide the glow
			case State.CURRENT_TURN_DELAY:
				// Alpha values are not touched here, so the full sprite fades in from its current
				// value during the delay.
				m_glowEffect.gameObject.SetActive(false);
				break;
				
			// If the pet will be activated, display the full counter animation
			case State.CURRENT_TURN_ANIMATION:
				m_manaFull.alpha = 1f;
				
				m_container.transform.localScale = Vector3.one;
				
				// Effects
				m_glowEffect.SetActive(true);
				for (int iIndex = 0; iIndex < m_glowTweeners.Length; iIndex++) {
					// Started here only. IDLE, FULL_IDLE and ATTACK_ARMING rewind these tweens
					// when the glow is turned off.
					m_glowTweeners[iIndex].PlayForward();
				}
				break;
			
			// The pet was activated or the counter is full but the pet is not active
			case State.CURRENT_TURN_IDLE:
				m_container.transform.localScale = Vector3.one;	
				// Shows the attack icon only if the charge is still full at the moment of entry.
				m_attackIcon.alpha = m_pet.specialAttackCounter >= m_pet.specialAttackTotal ? 1f : 0f;
				break;
				
			case State.ATTACK_ARMING:
				// Effects
				m_glowEffect.SetActive(false);
				for (int iIndex = 0; iIndex < m_glowTweeners.Length; iIndex++) {
					m_glowTweeners[iIndex].ResetToBeginning();
				}
				break;
				
			case State.ATTACK_ARMED:
				// A frame of timer overshoot can leave the drained values slightly off, so they
				// are forced to 0 here.
				m_attackIcon.alpha = 0f;
				m_manaFull.alpha = 0f;
				m_glowEffect.SetActive(false);
				break;
		}
	}
}

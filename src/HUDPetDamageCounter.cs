/*
 * Shows a floating total of the damage one pet takes during the opponent's turn, kept above the
 * pet's health-bar locator. Its position is projected each frame from the game camera to the UI
 * camera. HUDPetElement creates it, calls Init, then Activate with a pet. From then on
 * EventManager events drive a state machine: an enemy turn start resets the total and starts
 * LISTENING, each hit on the pet adds to the total and restarts a scale pulse, and the next player
 * turn start or any turn end fades the label out. Entering DISABLED clears the pet and deactivates
 * the object, which unsubscribes the handlers through OnDisable. Hits with an elemental modifier
 * other than 1 also play a weakness or resistance effect, at most once per second.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUDPetDamageCounter : MonoBehaviour
{
	// Shared
	private const float ANIMATION_SCALE    = 2.0f;
	private const float ANIMATION_DURATION = 0.5f;
	private const float FADING_OUT_DURATION = 1.0f;
	private const float OSF_COOLDOWN_DURATION = 1.0f;
	/// <summary>
	/// Applied in local space after the counter is placed at the projected point, lifting it 70
	/// units above the locator.
	/// </summary>
	private static readonly Vector3 OFFSET = new Vector3 ( 0.0f, 70.0f, 0.0f );
	/// <summary>
	/// Keyed by the attacker's elemental type; an attacker type missing from this table or the
	/// resist table makes the indexer throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<Character.ElementalType, string> OSF_ELEMENTAL_DAMAGE_ID = new Dictionary<Character.ElementalType, string>()
	{
		{ Character.ElementalType.FIRE,   "osf-damage-fire" },
		{ Character.ElementalType.WATER,  "osf-damage-water" },
		{ Character.ElementalType.NATURE, "osf-damage-nature" },
		{ Character.ElementalType.LIGHT,  "osf-damage-light" },
		{ Character.ElementalType.DARK,   "osf-damage-dark" },
	};
	private static readonly Dictionary<Character.ElementalType, string> OSF_ELEMENTAL_RESIST_ID = new Dictionary<Character.ElementalType, string>()
	{
		{ Character.ElementalType.FIRE,   "osf-resist-fire" },
		{ Character.ElementalType.WATER,  "osf-resist-water" },
		{ Character.ElementalType.NATURE, "osf-resist-nature" },
		{ Character.ElementalType.LIGHT,  "osf-resist-light" },
		{ Character.ElementalType.DARK,   "osf-resist-dark" },
	};

	public const string PREFAB_PATH = "Prefabs/UI/HUD/HUDPetDamageCounter";

	private enum State
	{
		DISABLED,
		LISTENING,
		ANIMATING,
		SHOWING,
		FADING_OUT,
		HIDDEN
	}

	private State m_state;
	private float m_timer;
	/// <summary>
	/// Measured in scaled Time.time, unlike the animations, which run on unscaled delta.
	/// </summary>
	private float m_osfTimestamp;

	private Pet m_pet;
	private UILabel m_label;
	/// <summary>
	/// Running total since the last enemy turn start; the label shows this total, not the last hit.
	/// </summary>
	private float m_damage;
	
	private Camera m_uiCamera;
	private Camera m_gameCamera;
	
	//-------------------------------------------------------------------------
	
	public void Awake()
	{
		Utils.BindComponent ( ref m_label, "Label", transform );
	}
		
	public void Init()
	{
		// The UI camera is looked up once here, while the game camera is taken from Camera.main on
		// each Activate.
		m_uiCamera = NGUITools.FindCameraForLayer ( LayerMask.NameToLayer("NGUI") );
		
		SetState ( State.DISABLED );
	}

	public void OnEnable()
	{
		EventManager.OnLevelEnded += OnLevelEnded;
		EventManager.OnLevelTurnStarted += OnLevelTurnStarted;
		EventManager.OnLevelTurnEnded += OnLevelTurnEnded;
		EventManager.OnPetHit += OnPetHit;
	}

	public void OnDisable()
	{
		EventManager.OnLevelEnded -= OnLevelEnded;
		EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;
		EventManager.OnLevelTurnEnded -= OnLevelTurnEnded;
		EventManager.OnPetHit -= OnPetHit;
	}
		
	public void Activate(Pet pet)
	{
		m_pet = pet;
		m_gameCamera = Camera.main;
		
		SetState ( State.HIDDEN );
		
		// Activating after SetState(HIDDEN) fires OnEnable, which subscribes the event handlers.
		gameObject.SetActive(true);
	}
	
	public void Deactivate()
	{
		SetState ( State.DISABLED );
	}
		
	public void LateUpdate()
	{
		switch ( m_state )
		{
		case State.DISABLED:
			break;
			
		case State.LISTENING:
			// A destroyed or deactivated pet shuts the counter down, which also stops event
			// handling.
			if ( m_pet == null || m_pet.gameObject.activeSelf == false )
			{
				SetState ( State.DISABLED );
			}
			break;
			
		case State.ANIMATING:
			UpdatePosition();
			
			// The scale is read before the timer advances, so the first frame samples the pulse at
			// time 0.
			transform.localScale = Vector3.one * Pulse.Apply ( 1.0f, ANIMATION_SCALE, m_timer, ANIMATION_DURATION, PulseType.BLIP_EARLY, PulseMode.CLAMP );
			m_timer += Time.unscaledDeltaTime;
			if ( m_timer >= ANIMATION_DURATION )
			{
				SetState ( State.SHOWING );
			}
			break;
		
		case State.SHOWING:
			UpdatePosition();
			break;
			
		case State.FADING_OUT:
			UpdatePosition();
			
			// Alpha falls from 1 to 0 over 1 second, after which the counter drops to HIDDEN.
			m_label.alpha = Easing.Apply ( 1.0f, 0.0f, m_timer, FADING_OUT_DURATION, EasingType.IN_CUBIC );
			m_timer += Time.unscaledDeltaTime;
			if ( m_timer >= FADING_OUT_DURATION )
			{
				SetState ( State.HIDDEN );
			}
			break;
			
		case State.HIDDEN:
			if ( m_pet == null || m_pet.gameObject.activeSelf == false )
			{
				SetState ( State.DISABLED );
			}
			break;
		}
	}

	public Pet pet
	{
		get { return m_pet; }
		set { m_pet = value; }
	}

	//-------------------------------------------------------------------------

	private void OnLevelEnded(Level level)
	{
		SetState(State.DISABLED);
	}
	
	private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack)
	{
		if (side == Character.Side.PLAYER)
		{
			// Only a counter that is visible fades; HIDDEN and LISTENING stay as they are.
			if (m_state == State.SHOWING || m_state == State.ANIMATING)
				SetState(State.FADING_OUT);
		}
		else
		{
			// Any enemy turn start clears the total, so each enemy turn counts from zero.
			m_damage = 0.0f;
			SetState(State.LISTENING);
		}
	}

	private void OnLevelTurnEnded(Level level, Character.Side side)
	{
		if (m_state == State.SHOWING || m_state == State.ANIMATING)
			SetState(State.FADING_OUT);
	}
	
	private void OnPetHit(Pet pet,
	                      Character attacker,
	                      float damage,
	                      float elementalDamageModifier,
	                      float leaderSkillDamageModifier )
	{
		// Hits are ignored while DISABLED or FADING_OUT, but they are accepted in HIDDEN and
		// LISTENING.
		if ( pet == m_pet &&
		     m_state != State.DISABLED &&
		     m_state != State.FADING_OUT )
		{
			m_damage += damage;
			// Rounds to the nearest integer with a floor of 1: a total of 0.3 shows "1", and 12.6
			// shows "13".
			m_label.text = Mathf.Max ( 1, Mathf.RoundToInt ( m_damage ) ).ToString();
			
			// Each hit re-enters ANIMATING with the timer at 0, restarting the pulse.
			SetState(State.ANIMATING);
		}

		// The effect needs a known attacker, positive damage, an elemental modifier not
		// approximately 1, and more than one second since the last effect.
		if ( pet == m_pet &&
		     attacker != null &&
		     gameObject.activeSelf == true &&
		     Time.time - m_osfTimestamp > OSF_COOLDOWN_DURATION &&
		     damage > 0 &&
		     Mathf.Approximately ( elementalDamageModifier, 1.0f ) == false )
		{
			m_osfTimestamp = Time.time;

			Vector3 position = pet.transform.position;

			// A modifier above 1 plays the element's damage effect and one below 1 plays its
			// resist effect, both at the pet's world position under the counter's grandparent
			// transform.
			if ( elementalDamageModifier > 1.0f )
			{
				OSFManager.Instance.PlayInWorldPosition ( OSF_ELEMENTAL_DAMAGE_ID [ attacker.elementalType ],
				                                          transform.parent.parent,
				                                          position,
				                                          0.0f,
				                                          null,
				                                          0.0f,
				                                          null,
				                                          true );
			}
			else if ( elementalDamageModifier < 1.0f )
			{
				OSFManager.Instance.PlayInWorldPosition ( OSF_ELEMENTAL_RESIST_ID [ attacker.elementalType ],
				                                          transform.parent.parent,
				                                          position,
				                                          0.0f,
				                                          null,
				                                          0.0f,
				                                          null,
				                                          true );
			}
		}
	}

	private void UpdatePosition()
	{
		// Does nothing until a pet and both cameras are set, for example before Activate.
		if ( m_pet == null || m_gameCamera == null || m_uiCamera == null )
		{
			return;
		}
		
		// Get the world position of the pet
		Vector3 position = m_gameCamera.WorldToScreenPoint( m_pet.healthBarLocator.position );
		// Converts the screen point into UI-camera world space; z is then zeroed so the label
		// stays on the UI plane.
		position = m_uiCamera.ScreenToWorldPoint ( position );
		position.z = 0.0f;
		

		// Set this unit's position to where pet is world position + offset
		transform.position = position;
		transform.localPosition += OFFSET;    
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;
		
		switch (m_state)
		{
		case State.DISABLED:
			// Clearing the pet means later hits never match until Activate assigns one again.
			m_pet = null;
			m_label.alpha = 0.0f;
			gameObject.SetActive(false);
			break;
		
		case State.LISTENING:
			m_label.alpha = 0.0f;
			transform.localScale = Vector3.one;
			break;
			
		case State.ANIMATING:
			// ANIMATING and SHOWING reposition immediately so the label never shows a frame at a
			// stale position.
			UpdatePosition();
			m_label.alpha = 1.0f;
			transform.localScale = Vector3.one;
			break;
			
		case State.SHOWING:
			UpdatePosition();
			m_label.alpha = 1.0f;
			transform.localScale = Vector3.one;
			break;
			
		case State.FADING_OUT:
			m_label.alpha = 1.0f;
			transform.localScale = Vector3.one;
			break;
			
		case State.HIDDEN:
			m_label.alpha = 0.0f;
			transform.localScale = Vector3.one;
			break;
		}
	}
}

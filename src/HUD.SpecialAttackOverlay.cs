/*
 * Fades an overlay panel in around a pet's special attack and out afterwards, driven entirely by
 * events. Arming starts a 1.75 s fade-in. Coasting, a boss's death, or a turn ending while fully
 * shown start a 0.75 s fade-out. A new turn hides it at once unless it is already fading out.
 * SetState resets the timer and sets the starting alpha; Update advances the out-cubic ease on
 * unscaled time and moves to the next state when the duration is reached.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUDSpecialAttackOverlay : MonoBehaviour
{
	private const float APPEARING_DURATION = 1.75f;
	private const float DISAPPEARING_DURATION = 0.75f;

	protected enum State
	{
		HIDDEN,
		APPEARING,
		SHOWING,
		DISAPPEARING
	}

	private State m_state = State.HIDDEN;
	private float m_timer = 0.0f;
	
	private UIPanel m_overlay;
	private UITexture[] m_textures;

	/// <summary>
	/// Maps each of five elemental types to an opaque, dark tint.
	/// </summary>
	private static readonly Dictionary<Character.ElementalType, Color32> ELEMENTAL_COLORS = new Dictionary<Character.ElementalType, Color32>
	{
		{ Character.ElementalType.WATER, new Color32(5, 25, 60, 255) },
		{ Character.ElementalType.FIRE, new Color32(90, 15, 0, 255) },
		{ Character.ElementalType.NATURE, new Color32(5, 45, 20, 255) },
		{ Character.ElementalType.LIGHT, new Color32(55, 30, 0, 255) },
		{ Character.ElementalType.DARK, new Color32(20, 5, 40, 255) },
	};

	// UNITY INTERFACE

	public void Awake()
	{
		Utils.BindComponent<UIPanel>(ref m_overlay, "Overlay", transform);
		m_textures = m_overlay.gameObject.GetComponentsInChildren<UITexture>();
	}

	public void Start() { }

	public void OnEnable()
	{
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnPetSpecialAttackArmed += OnPetSpecialAttackArmed;
		EventManager.OnPetCoasting += OnPetCoasting;
		EventManager.OnLevelTurnEnded += OnLevelTurnEnded;
		EventManager.OnLevelTurnStarted += OnLevelTurnStarted;
		EventManager.OnEnemyDied += OnEnemyDied;
	}

	public void OnDisable()
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnPetSpecialAttackArmed -= OnPetSpecialAttackArmed;
		EventManager.OnPetCoasting -= OnPetCoasting;
		EventManager.OnLevelTurnEnded -= OnLevelTurnEnded;
		EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;
		EventManager.OnEnemyDied -= OnEnemyDied;
	}

	public void Update()
	{
		m_timer += Time.unscaledDeltaTime;
		switch (m_state)
		{
		case State.HIDDEN:
			break;
		case State.APPEARING:
			m_overlay.alpha = Easing.Apply(0.0f, 1.0f, m_timer, APPEARING_DURATION, EasingType.OUT_CUBIC);

			if (m_timer >= APPEARING_DURATION)
			{
				SetState(State.SHOWING);
			}
			break;
		case State.SHOWING:
			break;
		case State.DISAPPEARING:
			m_overlay.alpha = Easing.Apply(1.0f, 0.0f, m_timer, DISAPPEARING_DURATION, EasingType.OUT_CUBIC);

			if (m_timer >= DISAPPEARING_DURATION)
			{
				SetState(State.HIDDEN);
			}
			break;
		}
	}

	// EVENT HANDLERS

	private void OnLevelStarted(Level level)
	{
		SetState(State.HIDDEN);
	}

	private void OnPetSpecialAttackArmed(Pet pet)
	{
		SetState(State.APPEARING);
	}

	private void OnPetCoasting(Pet pet)
	{
		SetState(State.DISAPPEARING);
	}

	private void OnLevelTurnStarted(Level level, Character.Side side, bool willPetAttack)
	{
		// Hides instantly at turn start, but leaves a fade-out running so it can finish.
		if (m_state != State.DISAPPEARING)
		{
			SetState(State.HIDDEN);
		}
	}

	private void OnLevelTurnEnded(Level level, Character.Side side)
	{
		// Only a fully shown overlay fades out at turn end; one still appearing keeps appearing.
		if (m_state == State.SHOWING)
		{
			SetState(State.DISAPPEARING);
		}
	}

	private void OnEnemyDied(Enemy enemy)
	{
		// Only a boss's death fades the overlay out; ordinary enemy deaths leave it alone.
		if (enemy.isBoss)
		{
			SetState(State.DISAPPEARING);
		}
	}

	// PROTECTED

	protected void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
		case State.HIDDEN:
			// Only HIDDEN deactivates the panel and only APPEARING reactivates it. Entering
			// DISAPPEARING from HIDDEN therefore leaves the panel inactive, and after 0.75 s it
			// returns to HIDDEN.
			m_overlay.gameObject.SetActive(false);
			m_overlay.alpha = 0.0f;
			break;
		case State.APPEARING:
			m_overlay.gameObject.SetActive(true);
			m_overlay.alpha = 0.0f;
			break;
		case State.SHOWING:
			m_overlay.alpha = 1.0f;
			break;
		case State.DISAPPEARING:
			m_overlay.alpha = 1.0f;
			break;
		}
	}
}

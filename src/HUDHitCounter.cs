/*
 * Shows a combo counter that counts enemy hits during the player's turn. It slides in from the
 * side once a second hit lands, and slides out when any turn ends or a boss dies. EventManager
 * handlers update the hit count and the state. Update drives a five-state slide machine on
 * unscaled time, and while entering or showing it also advances a separate grow-and-shrink punch
 * animation on the label. SetState and SetPunchAnimationState each reset their own timer and snap
 * position, scale or text to the new state's starting value, so every transition restarts its
 * animation from zero. Hits are only counted while the "combo-bonus" progress gate is open.
 */
using UnityEngine;

public class HUDHitCounter : MonoBehaviour
{
	// OSF
	private const string OSF_SOUND_EFFECT_ID = "combo-complete";

	private enum State
	{
		HIDDEN,
		ENTERING,
		SHOWING,
		EXITING_DELAY,
		EXITING
	}
	
	/// <summary>
	/// Indexed by (int)State, so the entries must stay in enum order; HIDDEN and SHOWING are zero
	/// because those states never end on a timer.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[]
	{
		0.0f, // HIDDEN
		0.5f, // ENTERING
		0.0f, // SHOWING
		0.5f, // EXITING_DELAY
		0.5f, // EXITING
	};

	private State m_state;
	/// <summary>
	/// Added to the container's resting position while hidden; ENTERING eases from this offset to
	/// zero and EXITING eases back to it.
	/// </summary>
	private readonly Vector3 HIDDEN_OFFSET = new Vector3(544.0f, 0.0f, 0.0f);
	private readonly Vector3 OSF_OFFSET = new Vector3(500.0f, -80.0f, 0.0f);

	private float m_timer;

	private enum PunchAnimationState
	{
		IDLE,
		GROWING,
		SHRINKING
	}

	private const float PUNCH_ANIMATION_SCALE_MIN = 1.0f;
	private const float PUNCH_ANIMATION_SCALE_MAX = 1.2f;

	/// <summary>
	/// Indexed by (int)PunchAnimationState; a full punch from GROWING through SHRINKING lasts 0.15
	/// + 0.75 = 0.9 seconds.
	/// </summary>
	private static readonly float[] PUNCH_ANIMATION_STATE_DURATION = new float[]
	{
		0.0f, // IDLE
		0.15f, // GROWING
		0.75f, // SHRINKING
	};

	private PunchAnimationState m_punchAnimationState;
	private float m_punchAnimationTimer;

	private Transform m_animationContainer;

	private int m_hitCount;
	private UILabel m_label;
	private Vector3 m_initialPosition;
	/// <summary>
	/// Set when a turn ends or a boss dies; SHOWING polls it so a turn end that arrives while the
	/// counter is still ENTERING still leads to an exit.
	/// </summary>
	private bool m_turnOver;

	//-------------------------------------------------------------------------
	
	public void Awake()
	{
		m_label = Utils.FindGameObject(transform, "CounterLabel").GetComponent<UILabel>();
		Utils.BindTransform(ref m_animationContainer, "AnimationContainer", transform);

		// Captured in Awake, before Start moves the container to the hidden offset, so this is the
		// visible resting position.
		m_initialPosition = m_animationContainer.localPosition;
	}

	public void Start()
	{
		SetState(State.HIDDEN);
	}

	public void OnEnable()
	{
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelTurnStarted += OnLevelTurnStarted;
		EventManager.OnLevelTurnEnded += OnLevelTurnEnded;
		EventManager.OnEnemyHit += OnEnemyHit;
		EventManager.OnEnemyDied += OnEnemyDied;
	}

	public void OnDisable()
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;
		EventManager.OnLevelTurnEnded -= OnLevelTurnEnded;
		EventManager.OnEnemyHit -= OnEnemyHit;
		EventManager.OnEnemyDied -= OnEnemyDied;
	}

	public void Update()
	{
		// Unscaled delta keeps the slide and punch moving even when Time.timeScale is slowed or
		// zero.
		m_timer += Time.unscaledDeltaTime;

		switch ( m_state )
		{
		case State.HIDDEN:
			break;

		case State.ENTERING:
			UpdatePunchAnimation();

			// Eases from HIDDEN_OFFSET down to zero over 0.5 seconds, then snaps exactly to zero
			// in SetState(SHOWING).
			m_animationContainer.localPosition = m_initialPosition + Easing.Apply ( HIDDEN_OFFSET, Vector3.zero, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC );
			
			if ( m_timer >= STATE_DURATION[(int)m_state] )
			{
				SetState ( State.SHOWING );
			}
			break;

		case State.SHOWING:
			UpdatePunchAnimation();

			// Catches a turn end or boss death received during ENTERING, because the handlers only
			// jump to EXITING_DELAY from SHOWING.
			if ( m_turnOver )
			{
				SetState ( State.EXITING_DELAY );
			}
			break;
		
		case State.EXITING_DELAY:
			// Holds the counter in place for 0.5 seconds before sliding out; the punch is not
			// advanced here, so the label keeps whatever scale it had.
			if ( m_timer >= STATE_DURATION [ (int)m_state ] )
			{
				SetState ( State.EXITING );
			}
			break;

		case State.EXITING:
			m_animationContainer.localPosition = m_initialPosition + Easing.Apply ( Vector3.zero, HIDDEN_OFFSET, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC );
			
			if ( m_timer >= STATE_DURATION[(int)m_state] )
			{
				SetState ( State.HIDDEN );
			}
			break;
		}
	}
	
	//-------------------------------------------------------------------------
	
	private void OnLevelStarted(Level level)
	{
		// Level start clears the count but leaves m_turnOver as it was.
		m_hitCount = 0;
		SetState(State.HIDDEN);
	}
	
	private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack)
	{
		// Only the player's turn resets the combo; the enemy turn start leaves the count and state
		// untouched.
		if (side == Character.Side.PLAYER)
		{
			m_hitCount = 0;
			m_turnOver = false;
			SetState(State.HIDDEN);
			// IDLE writes the reset count, 0, to the label and restores scale 1.0.
			SetPunchAnimationState(PunchAnimationState.IDLE);
		}
	}
	
	private void OnLevelTurnEnded(Level level, Character.Side side)
	{
		// Applies to either side's turn end.
		m_turnOver = true;
		if (m_state == State.SHOWING)
		{
			SetState(State.EXITING_DELAY);
		}
	}

	private void OnEnemyDied(Enemy enemy)
	{
		if(enemy.isBoss)
		{
			m_turnOver = true;
			if (m_state == State.SHOWING)
			{
				SetState(State.EXITING_DELAY);
			}
		}
	}

	private void OnEnemyHit(Enemy enemy, Character attacker, float damage, float elementalDamageModifier, float leaderSkillDamageModifier, float critiicalHitDamageModifier)
	{
		if ( ProgressGateManager.Instance.IsOpen ( "combo-bonus" ) )
		{
			m_hitCount ++;
			switch ( m_state )
			{
			case State.HIDDEN:
				// The counter appears only on exactly the second hit. If it is hidden with a
				// higher count, for example after exiting mid-turn, it stays hidden until the next
				// player turn resets the count.
				if(m_hitCount == 2)
				{
					// GROWING shows the count minus one, so on the second hit the label reads 1
					// for 0.15 seconds and becomes 2 when SHRINKING starts.
					SetPunchAnimationState(PunchAnimationState.GROWING);
					SetState(State.ENTERING);									
				}
				break;
			default:
				// Every later hit restarts the punch from GROWING, including during EXITING_DELAY
				// and EXITING, where the punch is not advanced.
				SetPunchAnimationState(PunchAnimationState.GROWING);
				break;
			}
		}

	}

	//-------------------------------------------------------------------------

	private void UpdatePunchAnimation()
	{
		m_punchAnimationTimer += Time.unscaledDeltaTime;
		
		switch ( m_punchAnimationState )
		{
		case PunchAnimationState.IDLE:
			break;
		
		case PunchAnimationState.GROWING:
			m_label.transform.localScale = Vector3.one * Easing.Apply ( PUNCH_ANIMATION_SCALE_MIN, PUNCH_ANIMATION_SCALE_MAX, m_punchAnimationTimer, PUNCH_ANIMATION_STATE_DURATION[(int)m_punchAnimationState], EasingType.OUT_CUBIC );

			if ( m_punchAnimationTimer >= PUNCH_ANIMATION_STATE_DURATION[(int)m_punchAnimationState] )
			{
				SetPunchAnimationState ( PunchAnimationState.SHRINKING );
			}
			break;

		case PunchAnimationState.SHRINKING:
			m_label.transform.localScale = (Vector3.one) * Easing.Apply ( PUNCH_ANIMATION_SCALE_MAX, PUNCH_ANIMATION_SCALE_MIN, m_punchAnimationTimer, PUNCH_ANIMATION_STATE_DURATION[(int)m_punchAnimationState], EasingType.IN_CUBIC );

			if ( m_punchAnimationTimer >= PUNCH_ANIMATION_STATE_DURATION[(int)m_punchAnimationState] )
			{
				SetPunchAnimationState ( PunchAnimationState.IDLE );
			}
			break;
		}
	}

	private void SetPunchAnimationState(PunchAnimationState state)
	{
		m_punchAnimationState = state;
		m_punchAnimationTimer = 0.0f;
		
		switch (m_punchAnimationState)
		{
		case PunchAnimationState.IDLE:
			m_label.transform.localScale = (Vector3.one) * PUNCH_ANIMATION_SCALE_MIN;
			m_label.text = string.Format ( "{0}", m_hitCount );
			break;

		case PunchAnimationState.GROWING:
			m_label.transform.localScale = (Vector3.one) * PUNCH_ANIMATION_SCALE_MIN;
			m_label.text = string.Format ( "{0}", m_hitCount - 1 );
			break;

		case PunchAnimationState.SHRINKING:
			m_label.transform.localScale = (Vector3.one) * PUNCH_ANIMATION_SCALE_MAX;
			m_label.text = string.Format ( "{0}", m_hitCount );
			break;
		}
	}

	private void PlayOSF ()
	{
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;
		
		switch (m_state)
		{
		case State.HIDDEN:
			// HIDDEN and ENTERING both snap to the hidden offset, so the slide-in always starts
			// fully off position.
			m_animationContainer.localPosition = m_initialPosition + HIDDEN_OFFSET;
			break;
		
		case State.ENTERING:
			m_animationContainer.localPosition = m_initialPosition + HIDDEN_OFFSET;
			break;
		
		case State.SHOWING:
			m_animationContainer.localPosition = m_initialPosition + Vector3.zero;
			break;
		
		case State.EXITING_DELAY:
			PlayOSF();
			break;
		
		case State.EXITING:
			break;
		}
	}
}

/*
 * Shows a remaining-turns number above an enemy using only two labels and a state machine. Attack
 * progress is kept as a fill fraction, counter over total clamped to 0..1, and UpdateVisuals turns
 * that fraction into a rounded-up count, picking the normal label or the signal label. The call
 * order is Awake, Init, then Activate into HIDDEN. Enemy turns enter LISTENING, and a counter
 * change plays a delay, an animation, a showing period and a fade. Player turns always jump to
 * AIMING.
 */
using UnityEngine;

public class HUDEnemyTurnCounterSimple : MonoBehaviour {
	private enum State {
		DISABLED,
		LISTENING,
		ANIMATION_DELAY,
		ANIMATING,
		SHOWING,
		FADING_OUT,
		HIDDEN,
		AIMING,
	};

	// Constants
	private const float ALPHA_SMOOTHING_DURATION = 0.1f;
	/// <summary>
	/// Durations in seconds, compared against m_timer, which advances with unscaled time and so
	/// ignores Time.timeScale.
	/// </summary>
	private const float ANIMATION_DELAY_DURATION = 0.75f;
	private const float ANIMATION_DURATION = 0f;
	private const float SHOW_DURATION = 1.5f;
	private const float FADING_OUT_DURATION = 1.5f;
	public const string PREFAB_PATH = "Prefabs/UI/HUD/HUDEnemyTurnCounterSimple";
	private static readonly Vector3 OFFSET = new Vector3(0f, 0f, 0f);

	// Internal logic
	private State m_state;
	private float m_timer = 0;
	private Enemy m_enemy;
	private UIPanel m_panel;

	// Visuals
	private UILabel m_labelNormal;
	private UILabel m_labelSignal;

	// Positioning
	private Camera m_gameCamera;
	private Camera m_uiCamera;
	private Vector3 m_uiCameraScale;

	// Aux
	private float m_fillValue;
	private int m_listeningValue;
	private float m_animationStartValue;
	private float m_animationEndValue;
	private float m_alphaSmoothing;

	//------------------------------------------------------------------------//
	// MONOBEHAVIOURS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Component binding.
	/// </summary>
	public void Awake() {
		m_panel = GetComponent<UIPanel>();
		m_panel.depth = GetComponentInParent<UIPanel>().depth + 10;

		Utils.BindComponent<UILabel>(ref m_labelNormal, "LabelNormal", transform);
		Utils.BindComponent<UILabel>(ref m_labelSignal, "LabelSignal", transform);
	}

	/// <summary>
	/// Must follow Awake and precede Activate; entering DISABLED deactivates the object until
	/// Activate.
	/// </summary>
	public void Init() {
		// Cache camera
		m_uiCamera = NGUITools.FindCameraForLayer( LayerMask.NameToLayer("NGUI") );
		m_uiCameraScale = m_uiCamera.transform.parent.localScale;

		// Force update
		SetState(State.DISABLED);
	}

	/// <summary>
	/// Component enabled.
	/// </summary>
	public void OnEnable() {
		// Suscribe to events
		EventManager.OnEnemyDied += OnEnemyDied;
		EventManager.OnLevelEnded += OnLevelEnded;
		EventManager.OnLevelTurnStarted += OnLevelTurnStarted;
		EventManager.OnPetLaunched += OnPetLaunched;
	}

	/// <summary>
	/// Component disabled.
	/// </summary>
	public void OnDisable() {
		// Unsuscribe from events
		EventManager.OnEnemyDied -= OnEnemyDied;
		EventManager.OnLevelEnded -= OnLevelEnded;
		EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;
		EventManager.OnPetLaunched -= OnPetLaunched;
	}

	/// <summary>
	/// Called in Update loop, after all calcnulations are finished.
	/// </summary>
	public void LateUpdate() {
		
		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// DISABLED, HIDDEN and AIMING have no exit here; they change only through SetState from
		// Activate, Deactivate or the event callbacks.
		switch (m_state) {
			case State.DISABLED: {
			} break;

			case State.LISTENING: {
				// Wait until player launch changes the value
				if (m_listeningValue != m_enemy.primaryAttackCounter) {
					SetState(State.ANIMATION_DELAY);
				}
			} break;

			case State.ANIMATION_DELAY: {
				UpdatePosition();
				// The label keeps the old fraction during the delay, since m_fillValue changes
				// only in ANIMATING.
				UpdateVisuals();
				if (m_timer >= ANIMATION_DELAY_DURATION) {
					SetState(State.ANIMATING);
				}
			} break;

			case State.ANIMATING: {
				UpdatePosition();
				m_fillValue = Easing.Apply(m_animationStartValue, m_animationEndValue, m_timer, ANIMATION_DURATION, EasingType.OUT_QUADRATIC);
				UpdateVisuals();

				if (m_timer >= ANIMATION_DURATION) {
					SetState(State.SHOWING);
				}
			} break;

			case State.SHOWING: {
				UpdatePosition();
				m_timer += Time.unscaledDeltaTime;
				if (m_timer >= SHOW_DURATION) {
					SetState(State.FADING_OUT);
				}
			} break;

			case State.FADING_OUT: {
				UpdatePosition();
				m_panel.alpha = Easing.Apply(1f, 0f, m_timer, FADING_OUT_DURATION, EasingType.IN_CUBIC);
				m_timer += Time.unscaledDeltaTime;
				if (m_timer >= FADING_OUT_DURATION) {
					SetState(State.HIDDEN);
				}
			} break;

			case State.HIDDEN: {
			} break;

			case State.AIMING: {
				// While the launcher aims, the labels and position update every frame and the
				// panel fades in; otherwise it fades out without moving.
				if(Launcher.Instance.aiming) {
					UpdateVisuals();
					UpdatePosition();
					m_panel.alpha = Mathf.SmoothDamp(m_panel.alpha, 1f, ref m_alphaSmoothing, ALPHA_SMOOTHING_DURATION, Mathf.Infinity, Time.unscaledDeltaTime);
				} else {
					m_panel.alpha = Mathf.SmoothDamp(m_panel.alpha, 0f, ref m_alphaSmoothing, ALPHA_SMOOTHING_DURATION, Mathf.Infinity, Time.unscaledDeltaTime);
				}
			} break;

		}
	}

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	public void Activate(Enemy enemy) {
		// Store enemy
		m_enemy = enemy;

		// Cache some stuff
		m_gameCamera = Camera.main;

		// Intitialize some visual stuff based on enemy
		m_fillValue = Mathf.Clamp01((float)m_enemy.primaryAttackCounter / (float)m_enemy.primaryAttackTotal);
		// For example, total 4 and counter 1 give a fill of 0.25 and labels reading "3".
		m_labelNormal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
		m_labelSignal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();

		// Set initial state
		SetState(State.HIDDEN);

		// Enable
		gameObject.SetActive(true);
	}

	public void Deactivate() {
		SetState(State.DISABLED);
	}

	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//
	private void OnEnemyDied(Enemy enemy) {
		if(enemy == m_enemy) {
			SetState(State.DISABLED);
		}
	}

	private void OnLevelEnded(Level level) {
		// Disable
		SetState(State.DISABLED);
	}

	private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack) {
		if (m_state == State.DISABLED || m_enemy == null) return;
		
		if (side == Character.Side.PLAYER) {
			// A player turn always switches to AIMING, even while the change animation runs, and
			// AIMING recomputes the fill from the enemy.
			SetState(State.AIMING);
		} else {
			SetState(State.LISTENING);
		}
	}

	void OnPetLaunched(Pet pet) {
	}

	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	private void UpdatePosition() {
		if (m_enemy == null || m_gameCamera == null || m_uiCamera == null) return;

		// Apply enemy position
		Vector3 newPos = m_gameCamera.WorldToScreenPoint(m_enemy.turnCounterLocator.position);
		newPos = m_uiCamera.ScreenToWorldPoint(newPos);
		// Correct UI scale
		newPos.x /= m_uiCameraScale.x;
		newPos.y /= m_uiCameraScale.y;
		transform.localPosition = newPos + OFFSET;
	}

	private void UpdateVisuals() {
		// Update labels' value
		int ballsLeft = Mathf.CeilToInt(m_enemy.primaryAttackTotal * (1 - m_fillValue));
		m_labelNormal.text = ballsLeft.ToString();
		m_labelSignal.text = ballsLeft.ToString();

		// Show/hide label depending on balls left
		m_labelNormal.gameObject.SetActive(ballsLeft > 1);
		// The normal label shows for 2 or more and the signal label for exactly 1; at 0 both label
		// objects are deactivated.
		m_labelSignal.gameObject.SetActive(ballsLeft == 1);
	}

	/// <summary>
	/// Change state.
	/// </summary>
	/// <param name="state">The new state.</param>
	private void SetState(State state) {
		// Every transition zeroes m_timer; these cases only prepare values, and per-frame work
		// stays in LateUpdate.
		m_state = state;
		m_timer = 0f;
		switch (m_state) {
			case State.DISABLED: {
				m_panel.alpha = 0f;
				gameObject.SetActive(false);	// Hide it
			} break;

			case State.LISTENING: {
				m_listeningValue = m_enemy.primaryAttackCounter;
			} break;

			case State.ANIMATION_DELAY: {
				UpdatePosition();
				m_animationStartValue = m_fillValue;
				// The start is the fraction already displayed and the end is the enemy's current
				// fraction, so ANIMATING eases between the two.
				m_animationEndValue = Mathf.Clamp01((float)m_enemy.primaryAttackCounter / (float)m_enemy.primaryAttackTotal);
				m_panel.alpha = 1f;
			} break;

			case State.ANIMATING: {
				// do nothing
			} break;

			case State.SHOWING: {
				m_panel.alpha = 1f;
				// Max keeps the text at least "1": total 3 and counter 3 give "1" rather than "0".
				m_labelNormal.text = Mathf.Max(1, m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
				m_labelSignal.text = Mathf.Max(1, m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
			} break;

			case State.FADING_OUT: {
				m_panel.alpha = 1f;
			} break;
			
			case State.HIDDEN:{
				m_panel.alpha = 0f;
				// Initial filling
				m_fillValue = Mathf.Clamp01((float)m_enemy.primaryAttackCounter / (float)m_enemy.primaryAttackTotal);
			} break;

			case State.AIMING:{
				// Zeroing the SmoothDamp velocity makes each AIMING fade-in start from rest; the
				// panel starts transparent and the fill is recomputed from the enemy.
				m_alphaSmoothing = 0f;
				m_panel.alpha = 0f;
				m_fillValue = Mathf.Clamp01((float)m_enemy.primaryAttackCounter / (float)m_enemy.primaryAttackTotal);
				UpdateVisuals();
			} break;
		}
	}
}

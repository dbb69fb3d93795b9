/*
 * Shows, above an enemy, how many turns remain before its primary attack, using a timed state
 * machine. Awake binds the child widgets, Init caches the UI camera and hides the object, and
 * Activate attaches an enemy and re-enables the object, which lets OnEnable subscribe to level
 * events. When an enemy turn starts, the counter listens for a change of primaryAttackCounter and
 * then plays fill, number-pulse and fade states in LateUpdate. Each state is entered through
 * SetState, which resets the shared timer and prepares the widgets. On the player's turn the
 * counter settles in AIMING and is visible only while the launcher is aiming.
 */
using UnityEngine;

public class HUDEnemyTurnCounter : MonoBehaviour {
	private enum State{
		DISABLED,
		LISTENING,
		ANIMATION_DELAY,
		FILL_APPEARING,
		FILL_ANIMATING,
		FILL_ANIMATING_DELAY,
		VALUE_UPDATING,
		VALUE_UPDATING_DELAY,
		FILL_DISAPPEARING,
		FILL_DISAPPEARING_DELAY,
		FADING_OUT,
		HIDDEN,
		AIMING,
	};

	// Constants
	private const float ALPHA_SMOOTHING_DURATION = 0.1f;
    private const float VALUE_UPDATING_ANIMATION_SCALE = 1.5f;
	public const string PREFAB_PATH = "Prefabs/UI/HUD/HUDEnemyTurnCounter";
	private static readonly Vector3 OFFSET = new Vector3(45f, -20f, 0f);
	/// <summary>
	/// Indexed by (int)State, so the entries must stay in the enum's order and count; a zero entry
	/// marks a state that never leaves on a timer.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[]{
		0f,			// DISABLED, 
		0f,			// LISTENING, 
		0.15f,		// ANIMATION_DELAY, 
		0.25f,		// FILL_APPEARING, 
		0.25f,		// FILL_ANIMATING, 
		0.25f,		// FILL_ANIMATING_DELAY, 
		0.5f,		// VALUE_UPDATING, 
		0.25f,		// VALUE_UPDATING_DELAY, 
		0.25f,		// FILL_DISAPPEARING, 
		0.5f,		// FILL_DISAPPEARING_DELAY, 
		0.25f,		// FADING_OUT, 
		0f,			// HIDDEN,
		0f,			// AIMING,
	};

	// Internal logic
	private State m_state;
	/// <summary>
	/// Seconds since the last SetState; reset to zero on every state change and compared against
	/// STATE_DURATION.
	/// </summary>
	private float m_timer = 0;
	private Enemy m_enemy;
	private UIPanel m_panel;

	// Visuals
	private UISprite m_background;
	private UISprite m_fillNormal;
	private UISprite m_fillSignal;
	private UILabel m_labelNormal;
	private UILabel m_labelSignal;
	private UISprite m_attackIcon;

	// Positioning
	private Camera m_gameCamera;
	private Camera m_uiCamera;
	private Vector3 m_uiCameraScale;
	
	// Aux
	private int m_listeningValue;
	/// <summary>
	/// Velocity that Mathf.SmoothDamp carries between frames for the panel alpha in AIMING.
	/// </summary>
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

		Utils.BindComponent<UISprite>(ref m_background, "Background", transform);
		Utils.BindComponent<UISprite>(ref m_fillNormal, "FillNormal", transform);
		Utils.BindComponent<UISprite>(ref m_fillSignal, "FillSignal", transform);
		Utils.BindComponent<UILabel>(ref m_labelNormal, "LabelNormal", transform);
		Utils.BindComponent<UILabel>(ref m_labelSignal, "LabelSignal", transform);
		Utils.BindComponent<UISprite>(ref m_attackIcon, "AttackIcon", transform);
	}

	/// <summary>
	/// Must run after Awake and before Activate: it finds the camera for the "NGUI" layer and
	/// stores its parent's scale for UpdatePosition. Entering DISABLED deactivates the object, so
	/// OnDisable removes any event handlers until Activate.
	/// </summary>
	public void Init() {
		// Cache camera
		m_uiCamera = NGUITools.FindCameraForLayer( LayerMask.NameToLayer("NGUI") );
		m_uiCameraScale = m_uiCamera.transform.parent.localScale;

		// Do a forced update to put it in the right position
		SetState(State.DISABLED);
	}

	/// <summary>
	/// Component enabled.
	/// </summary>
	public void OnEnable() {
		// Suscribe to events
		EventManager.OnEnemyDied += OnEnemyDied;
		// Subscriptions follow the object's active state; SetState(DISABLED) deactivates the
		// object and OnDisable removes each handler added here, so a disabled counter gets no turn
		// events.
		EventManager.OnEnemyExited += OnEnemyExited;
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
		EventManager.OnEnemyExited -= OnEnemyExited;
		EventManager.OnLevelEnded -= OnLevelEnded;
		EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;
		EventManager.OnPetLaunched -= OnPetLaunched;
	}

	/// <summary>
	/// Called in Update loop, after all calculations are finished.
	/// </summary>
	public void LateUpdate() {
		// Update timer
		m_timer += Time.deltaTime;

		// Each state does its per-frame work and, once m_timer reaches its STATE_DURATION entry,
		// calls SetState for the next; DISABLED, LISTENING, HIDDEN and AIMING have no timed exit.
		switch (m_state) {
			case State.DISABLED: {
			} break;

			// Leaves only when primaryAttackCounter differs from the value captured on entry.
			case State.LISTENING: {
				// Wait until level starts player turn
				if (m_listeningValue != m_enemy.primaryAttackCounter) {
					SetState(State.ANIMATION_DELAY);
				}
			} break;

			case State.ANIMATION_DELAY: {
				UpdatePosition();
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FILL_APPEARING);
				}
			} break;

			case State.FILL_APPEARING: {
				m_background.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				m_fillNormal.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				// The signal fill fades in only when the counter has reached the total; otherwise
				// it keeps the zero alpha set on entering ANIMATION_DELAY.
				if (m_enemy.primaryAttackCounter >= m_enemy.primaryAttackTotal) {
					m_fillSignal.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				}
				UpdatePosition();
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FILL_ANIMATING);
				}
			} break;

			case State.FILL_ANIMATING: {
				UpdatePosition();
				m_fillNormal.fillAmount = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);
				m_fillSignal.fillAmount = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);	// Signal fill is always at 100% (individually controlled)
				// Both branches give total − counter + 1; with total 3 and counter 2 the label
				// reads "2" while filling, until VALUE_UPDATING sets it to "1".
				if (m_enemy.primaryAttackCounter == m_enemy.primaryAttackTotal) {
					m_labelNormal.text = 1.ToString();
					m_labelSignal.text = 1.ToString();
				} else {
					m_labelNormal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter + 1).ToString();	// +1 to compensate small numbers are shown at the end
					m_labelSignal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter + 1).ToString();	// +1 to compensate small numbers are shown at the end
				}
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FILL_ANIMATING_DELAY);
				}
			} break;

			case State.FILL_ANIMATING_DELAY:{
				UpdatePosition();
				m_timer += Time.unscaledDeltaTime;
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.VALUE_UPDATING);
				}
			} break;

			case State.VALUE_UPDATING:{
				UpdatePosition();
				// A SINE pulse in CLAMP mode scales the labels and icon between 1 and
				// VALUE_UPDATING_ANIMATION_SCALE; entering VALUE_UPDATING_DELAY resets all three
				// scales to one.
				m_labelNormal.transform.localScale = Vector3.one * Pulse.Apply(1f, VALUE_UPDATING_ANIMATION_SCALE, m_timer, STATE_DURATION[(int)m_state], PulseType.SINE, PulseMode.CLAMP);
				m_labelSignal.transform.localScale = Vector3.one * Pulse.Apply(1f, VALUE_UPDATING_ANIMATION_SCALE, m_timer, STATE_DURATION[(int)m_state], PulseType.SINE, PulseMode.CLAMP);
                m_attackIcon.transform.localScale = Vector3.one * Pulse.Apply(1f, VALUE_UPDATING_ANIMATION_SCALE, m_timer, STATE_DURATION[(int)m_state], PulseType.SINE, PulseMode.CLAMP);
				m_timer += Time.unscaledDeltaTime;
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.VALUE_UPDATING_DELAY);
				}
			} break;

			case State.VALUE_UPDATING_DELAY:{
				UpdatePosition();
				m_timer += Time.unscaledDeltaTime;
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FILL_DISAPPEARING);
				}
			} break;

			case State.FILL_DISAPPEARING:{
				m_background.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				m_fillNormal.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				// The threshold here is total − 1: counter 2 of total 3 qualifies, while
				// FILL_APPEARING required counter 3.
				if (m_enemy.primaryAttackCounter >= m_enemy.primaryAttackTotal - 1) {
					m_fillSignal.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				}
				UpdatePosition();
				m_timer += Time.unscaledDeltaTime;
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FILL_DISAPPEARING_DELAY);
				}
			} break;

			case State.FILL_DISAPPEARING_DELAY:{
				UpdatePosition();
				m_timer += Time.unscaledDeltaTime;
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FADING_OUT);
				}
			} break;

			case State.FADING_OUT:{
				UpdatePosition();
				m_panel.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				// The next state depends on whose side is current. PLAYER goes to AIMING because
				// OnLevelTurnStarted ignores the player turn while the sequence runs; any other
				// side goes to HIDDEN.
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					if (Level.Instance.currentSide == Character.Side.PLAYER) {
						SetState(State.AIMING);
					} else {
						SetState(State.HIDDEN);
					}
				}
			} break;

			case State.HIDDEN: {
			} break;

			case State.AIMING:{
				// While the launcher aims, the panel tracks the enemy and eases toward full alpha
				// over about ALPHA_SMOOTHING_DURATION of unscaled time; otherwise it eases out
				// without moving.
				if(Launcher.Instance.aiming) {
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

		// Initalize some visual elements based on enemy
		m_labelNormal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
		// Activate caches Camera.main for UpdatePosition, seeds the labels with total − counter
		// and enters HIDDEN before activating the object, so OnEnable subscribes only after the
		// counter is configured.
		m_labelSignal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
		m_labelNormal.alpha = (m_enemy.primaryAttackCounter == m_enemy.primaryAttackTotal) ? 0f : 1f;

		// Set initial state
		SetState(State.HIDDEN);

		// Enable
		gameObject.SetActive(true);
	}

	public void Deactivate() {
		SetState(State.DISABLED);
	}

	/// <summary>
	/// Property.
	/// </summary>
	public Enemy enemy {
		get { return m_enemy; }
		set { m_enemy = value; }
	}

	/// <summary>
	/// Has the counter been animated (or it's animating)?
	/// </summary>
	private bool animating {
		// True for every state from ANIMATION_DELAY to FADING_OUT; OnLevelTurnStarted uses it so
		// that a player turn does not cut the sequence short.
		get {
			return m_state == State.ANIMATION_DELAY
				|| m_state == State.FILL_APPEARING
				|| m_state == State.FILL_ANIMATING
				|| m_state == State.FILL_ANIMATING_DELAY
				|| m_state == State.VALUE_UPDATING
				|| m_state == State.VALUE_UPDATING_DELAY
				|| m_state == State.FILL_DISAPPEARING
				|| m_state == State.FILL_DISAPPEARING_DELAY
				|| m_state == State.FADING_OUT;
		}
	}

	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//
	private void OnEnemyDied(Enemy enemy) {
		if(enemy == m_enemy) {
			SetState(State.DISABLED);
		}
	}

	private void OnEnemyExited(Enemy enemy, bool isBoss) {
		if(m_enemy.isBoss) {
			SetState(State.DISABLED);
		}
	}

	private void OnLevelEnded(Level level) {
		// Disable
		SetState(State.DISABLED);
	}

	private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack) {
		if (m_state == State.DISABLED || m_enemy == null) return;
		
		// A player turn switches to AIMING unless the sequence is running, in which case
		// FADING_OUT routes there itself. Any other side restarts LISTENING, even in the middle of
		// the animation.
		if (side == Character.Side.PLAYER) {
			// Only if state is not animating
			if (!animating) {
				SetState(State.AIMING);
			}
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
		// Skipped until Init and Activate have cached both cameras and an enemy.
		if (m_enemy == null || m_gameCamera == null || m_uiCamera == null) return;

		// Apply enemy position
		Vector3 newPos = m_gameCamera.WorldToScreenPoint(m_enemy.turnCounterLocator.position);
		// The locator's world position goes to screen pixels through the game camera and back to
		// world space through the UI camera. Its x and y are then divided by the UI camera
		// parent's scale, and OFFSET shifts the counter beside the locator.
		newPos = m_uiCamera.ScreenToWorldPoint(newPos);
		// Correct UI scale
		newPos.x /= m_uiCameraScale.x;
		newPos.y /= m_uiCameraScale.y;
		transform.localPosition = newPos + OFFSET;
	}

	/// <summary>
	/// Change state.
	/// </summary>
	/// <param name="state">The new state.</param>
	private void SetState(State state) {
		// Every transition resets m_timer, so each duration counts from state entry; these cases
		// only prepare widgets, and per-frame work stays in LateUpdate.
		m_state = state;
		m_timer = 0f;
		switch (m_state) {
			case State.DISABLED: {
				m_panel.alpha = 0f;
				m_background.alpha = 0f;
				m_fillNormal.alpha = 0f;
				m_fillSignal.alpha = 0f;
				m_attackIcon.alpha = 0f;
				m_labelNormal.transform.localScale = Vector3.one;
				m_labelSignal.transform.localScale = Vector3.one;
				// Deactivating also triggers OnDisable, which unsubscribes the event handlers.
				gameObject.SetActive(false);	// Hide it
			} break;

			case State.LISTENING: {
				m_listeningValue = m_enemy.primaryAttackCounter;
			} break;

			case State.ANIMATION_DELAY: {
				UpdatePosition();
				m_background.alpha = 0f;
				m_fillNormal.alpha = 0f;
				m_fillSignal.alpha = 0f;
				m_attackIcon.alpha = 0f;
				m_fillNormal.fillAmount = 0f;
				m_fillSignal.fillAmount = 0f;
				// The labels start one above the remaining count for the fill animation, and the
				// normal label is hidden when the counter has reached the total.
				m_labelNormal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter + 1).ToString();	// +1 to compensate small numbers are shown at the end
				m_labelSignal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter + 1).ToString();	// +1 to compensate small numbers are shown at the end
				m_labelNormal.alpha = m_enemy.primaryAttackCounter == m_enemy.primaryAttackTotal ? 0f : 1f;
				m_panel.alpha = 1f;
			} break;

			case State.FILL_APPEARING: {
				// Do nothing
			} break;

			case State.FILL_ANIMATING: {
				// Do nothing
			} break;

			case State.FILL_ANIMATING_DELAY: {
				m_fillNormal.fillAmount = 1f;
				m_fillSignal.fillAmount = 1f;
			} break;

			case State.VALUE_UPDATING: {
				m_labelNormal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
				m_labelSignal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
				// At counter equal to total the number would read 0, so both labels are hidden and
				// the attack icon is shown instead.
				if(m_enemy.primaryAttackCounter == m_enemy.primaryAttackTotal) {
					m_attackIcon.alpha = 1f;
					m_labelNormal.alpha = 0f;
					m_labelSignal.alpha = 0f;
				}
			} break;

			case State.VALUE_UPDATING_DELAY: {
				m_labelNormal.transform.localScale = Vector3.one;
				m_labelSignal.transform.localScale = Vector3.one;
				m_attackIcon.transform.localScale = Vector3.one;
			} break;

			case State.FILL_DISAPPEARING: {
				// Do nothing
			} break;

			// The fill widgets clear at once; only the panel alpha fades in FADING_OUT.
			case State.FADING_OUT: {
				m_background.alpha = 0f;
				m_fillNormal.alpha = 0f;
				m_fillSignal.alpha = 0f;
				m_panel.alpha = 1f;
			} break;

			case State.HIDDEN:{
				m_panel.alpha = 0f;
				m_background.alpha = 0f;
				m_fillNormal.alpha = 0f;
				m_fillSignal.alpha = 0f;
				m_fillNormal.fillAmount = 0f;
				m_fillSignal.fillAmount = 0f;
			} break;

			case State.AIMING:{
				UpdatePosition();
				m_background.alpha = 0f;
				m_fillNormal.alpha = 0f;
				m_fillSignal.alpha = 0f;
				m_attackIcon.alpha = 0f;
				m_fillNormal.fillAmount = 0f;
				m_fillSignal.fillAmount = 0f;
				m_labelNormal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
				m_labelSignal.text = (m_enemy.primaryAttackTotal - m_enemy.primaryAttackCounter).ToString();
				// Exactly one label is visible: the signal label when at most one step remains
				// (counter ≥ total − 1), the normal label otherwise. For example, total 4 and
				// counter 3 show the signal label reading "1".
				m_labelNormal.alpha = m_enemy.primaryAttackCounter >= m_enemy.primaryAttackTotal - 1 ? 0f : 1f;
				m_labelSignal.alpha = m_enemy.primaryAttackCounter >= m_enemy.primaryAttackTotal - 1 ? 1f : 0f;
				// The panel starts transparent; the AIMING case in LateUpdate fades it in while
				// the launcher aims.
				m_panel.alpha = 0f;
			} break;
		}
	}
}

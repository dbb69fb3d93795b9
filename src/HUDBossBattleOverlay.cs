/*
 * Plays a timed boss-battle overlay when a level with boss waves starts. OnLevelStarted picks
 * DELAY or HIDDEN. SetState zeroes the shared timer and applies each state's entry changes. Update
 * then moves on through APPEARING, SHOWING and DISAPPEARING, raising the panel alpha while
 * appearing and lowering it while disappearing. The gameObject is switched on when APPEARING
 * begins and off when HIDDEN begins.
 */
using UnityEngine;

public class HUDBossBattleOverlay : MonoBehaviour {
	// Composite states and durations
	protected enum State {
		HIDDEN = 0,
		DELAY,
		APPEARING,
		SHOWING,
		DISAPPEARING
	};
	/// <summary>
	/// Indexed by (int)State, so the entries must stay in the enum's order. With these values a
	/// boss level takes 0.25 + 0.5 + 1.5 + 0.5 = 2.75 seconds from start to hidden.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] { 
		0f,		// HIDDEN
		0.25f,	// DELAY
		0.5f,	// APPEARING
		1.5f,	// SHOWING
		0.5f	// DISAPPEARING
	};
	
	// Internal
	private State m_state;
	private float m_timer;
	
	// Components
	private UIPanel m_overlay;
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														//
	//------------------------------------------------------------------------//
	// Use this for initialization
	public void Awake() {
		// Get components
		Utils.BindComponent(ref m_overlay, "Overlay", transform);
		
		// Hide all
		m_overlay.alpha = 0f;
	}
	
	// Use this for initialization
	public void Start() {}
	
	public void OnEnable() {
		EventManager.OnLevelStarted	+= OnLevelStarted;
	}
	
	public void OnDisable() {
		EventManager.OnLevelStarted	-= OnLevelStarted;
	}
	
	public void Update() {
		// This uses scaled delta time, so the sequence slows or stops with Time.timeScale. HIDDEN
		// has no case below, so nothing changes there.
		m_timer += Time.deltaTime;
		
		switch(m_state) {			
			case State.DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.APPEARING);
				}
			} break;
			
			case State.APPEARING: {
				m_overlay.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.SHOWING);
				}
			} break;
			
			case State.SHOWING: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DISAPPEARING);
				}
			} break;
			
			case State.DISAPPEARING: {
				m_overlay.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.HIDDEN);
				}
			} break;
		}
	}
	
	//------------------------------------------------------------------------//
	// CALLBACKS															//
	//------------------------------------------------------------------------//
	/// <summary>
	/// A new level has started.
	/// </summary>
	/// <param name="level">The level that just started.</param>
	private void OnLevelStarted(Level level) {
		// A level without boss waves forces HIDDEN, which also cuts off an overlay still playing
		// from the previous start.
		if(level.totalBossWaves > 0) {
			SetState(State.DELAY);
		} else {
			SetState(State.HIDDEN);
		}
	}
	
	//------------------------------------------------------------------------//
	// OTHER METHODS														//
	//------------------------------------------------------------------------//
	protected void SetState(State _state) {
		// Store new state
		m_state = _state;
		m_timer = 0f;
		
		// Do something based on state
		switch(m_state) {
			case State.HIDDEN: {
				// Hide overlay
				m_overlay.gameObject.SetActive(false);
				m_overlay.alpha = 0f;
			} break;
			
			case State.DELAY: {
			} break;
			
			case State.APPEARING: {
				m_overlay.gameObject.SetActive(true);
				m_overlay.alpha = 0f;
			} break;
			
			case State.SHOWING: {
				m_overlay.alpha = 1f;
			} break;
			
			case State.DISAPPEARING: {
				m_overlay.alpha = 1f;
			} break;
		}
	}
}

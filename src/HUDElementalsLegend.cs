/*
 * Fades in an elemental-damage legend once the player has been aiming for a while during their own
 * turn. A PLAYER turn start enters AIMING, while level start, level end and a pet launch drop back
 * to HIDDEN. In AIMING, LateUpdate counts unscaled aiming time only while the launcher is aiming
 * and the "elemental-damage" progress gate is open. It smooth-damps the alpha toward 1 once that
 * time reaches DEALY_DURATION, and toward 0 otherwise.
 */
using UnityEngine;

public class HUDElementalsLegend : MonoBehaviour {
	// Constants
	private const float ALPHA_SMOOTHING_DURATION = 0.1f;
	private const float DEALY_DURATION = 0.75f;
	
	// Internal
	enum State {
		HIDDEN,
		AIMING
	}
	
	// Attributes
	private State m_state;
	private float m_timer;
	
	// Components
	// Components
	private UITexture m_legend;

	// Attributes
	private float m_alphaSmoothing;
	/// <summary>
	/// Unscaled seconds of unbroken aiming. Any frame without aiming, or with the gate closed,
	/// resets it to 0, so the 0.75 s delay starts again.
	/// </summary>
	private float m_aimingTimer;
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	public void Awake() {
		// Get components
		Utils.BindComponent(ref m_legend, "ElementalLegendImage", transform);
	}
	
	/// <summary>
	/// Public entry that lets callers force the hidden state.
	/// </summary>
	public void Init() {
		SetState(State.HIDDEN);
	}
	
	public void OnEnable() {
		EventManager.OnLevelStarted			+= OnLevelStarted;
		EventManager.OnLevelEnded			+= OnLevelEnded;
		EventManager.OnLevelTurnStarted		+= OnLevelTurnStarted;
		EventManager.OnPetLaunched			+= OnPetLaunched;
	}
	
	public void OnDisable() {
		EventManager.OnLevelStarted			-= OnLevelStarted;
		EventManager.OnLevelEnded			-= OnLevelEnded;
		EventManager.OnLevelTurnStarted		-= OnLevelTurnStarted;
		EventManager.OnPetLaunched			-= OnPetLaunched;
	}
	
	// Update is called once per frame
	public void LateUpdate() {
		// Update timer
		m_timer += Time.unscaledDeltaTime;
		
		switch(m_state) {
			case State.AIMING: {
				// Check if we should display legend
				if(Launcher.Instance.aiming && ProgressGateManager.Instance.IsOpen("elemental-damage")) {
					m_aimingTimer += Time.unscaledDeltaTime;
				} else {
					m_aimingTimer = 0f;
				}
				
				if(m_aimingTimer >= DEALY_DURATION) {
					// SmoothDamp runs with 0.1 s smoothing on unscaled time, so the fade still
					// moves when the time scale is zero. m_alphaSmoothing carries the velocity
					// between frames.
					m_legend.alpha = Mathf.SmoothDamp(m_legend.alpha, 1f, ref m_alphaSmoothing, ALPHA_SMOOTHING_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);
				} else {
					m_legend.alpha = Mathf.SmoothDamp(m_legend.alpha, 0f, ref m_alphaSmoothing, ALPHA_SMOOTHING_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);
				}
			} break;
		}
	}
	
	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//
	
	/// <summary>
	/// A new level has started.
	/// </summary>
	/// <param name="level">The level that just started.</param>
	private void OnLevelStarted(Level level) {
		// Hide legend
		SetState(State.HIDDEN);
	}
	
	private void OnLevelEnded(Level level) {
		// Hide legend
		SetState(State.HIDDEN);
	}
	
	private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack) {
		// Only the PLAYER side's turns start the aiming state.
		if(side == Character.Side.PLAYER) {
			SetState(State.AIMING);
		}
	}
	
	private void OnPetLaunched(Pet pet) {
		if(m_state == State.AIMING) {
			SetState(State.HIDDEN);			
		}
	}
	
	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//
	private void SetState(State state) {
		// Store new state
		m_state = state;
		m_timer = 0f;
		
		switch(m_state) {
			case State.HIDDEN: {
				m_legend.alpha = 0f;
			} break;
			
			case State.AIMING: {
				// Zeroing the timer, velocity and alpha makes every player turn begin with an
				// invisible legend and a fresh delay.
				m_aimingTimer = 0f;
				m_alphaSmoothing = 0f;
				m_legend.alpha = 0f;
			} break;
		}
	}
}

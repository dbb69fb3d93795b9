using UnityEngine;

public class DailyRewardFreeGachaScreen : MenuScreen {
	//------------------------------------------------------------------------//
	// ENUMS																  //
	//------------------------------------------------------------------------//
	private enum State {
		INITIAL,
		FADING_IN,
		FADING_IN_DELAY,
		THICK_RAYS_APPEARING,
		THICK_RAYS_APPEARING_DELAY,
		FRAME_APPEARING,
		FRAME_APPEARING_DELAY,
		CAPSULE_APPEARING,
		CAPSULE_APPEARING_DELAY,
		IDLE,
		FADING_OUT,
		DONE
	};

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// Animation constants
	protected const float FRAME_APPEAR_ANIMATION_SCALE = 1.05f;
	protected const float CAPSULE_APPEAR_ANIMATION_SCALE = 1.3f;
	/// <summary>
	/// Thick rays start near zero instead of exactly zero, so their scale never collapses to a
	/// degenerate zero transform.
	/// </summary>
	private const float THICK_RAY_APPEAR_ANIMATION_SCALE = 0.001f;
	private const float THIN_RAY_APPEAR_ANIMATION_SCALE = 1.2f;

	private static readonly Color32 GACHA_GLOW_COLOR_STANDARD = new Color32(213, 255, 255, 255);
	private static readonly Color32 GACHA_GLOW_COLOR_PREMIUM = new Color32(255, 167, 6, 255);

	// Sound FX constants
	private const string BUTTON_APPEAR_SOUND_EFFECT = "Sound/Menus/ButtonAppear";

	// Timing constants for each state
	//                              INITIAL FADING FADE_D THICK THICK_D FRAME FRAME_D CAPSULE CAPSULE_D IDLE FADING_OUT DONE
	private static readonly float[] STATE_DURATION = {		 0, 0.15f,		0,   0.5f,    0.25f, 0.25f,    0.05f,   0.25f,     0.15f,      0, 0.25f,       0}; 

	// State management
	private State m_state;
	private float m_timer;

	// UI references
	private GameObject m_frame;
	private UITexture[] m_thickRays;
	private UITexture[] m_thinRays;
	private UILabel m_captionLabel;
	private UIButton m_continueButton;
	private GameObject m_capsuleContainer;

	private UITexture m_gachaIconStandard;
	private UITexture m_gachaIconPremium;
	private UITexture m_gachaGlow;

	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Called once.
	/// </summary>
	protected override void OnInit() {
		// Get components
		Utils.BindGameObject(ref m_frame, "Frame", transform);
		Utils.BindComponent<UIButton>(ref m_continueButton, "ContinueButton", transform);
		Utils.BindGameObject(ref m_capsuleContainer, "CapsuleContainer", transform);

		Utils.BindComponent<UITexture>(ref m_gachaIconStandard, "GachaIconStandard", transform);
		Utils.BindComponent<UITexture>(ref m_gachaIconPremium, "GachaIconPremium", transform);
		Utils.BindComponent<UITexture>(ref m_gachaGlow, "GachaGlow", transform);

		Utils.BindComponent<UILabel>(ref m_captionLabel, "CaptionLabel", transform);

		GameObject raysThickContainer = Utils.FindGameObject(transform, "RaysThick", false);
		m_thickRays = raysThickContainer.GetComponentsInChildren<UITexture>();
		// The thin rays are looked up under "RaysThin" while reusing the thick container variable.
		raysThickContainer = Utils.FindGameObject(transform, "RaysThin", false);
		m_thinRays = raysThickContainer.GetComponentsInChildren<UITexture>();
	}

	/// <summary>
	/// A new screen has been shown.
	/// </summary>
	/// <param name="_params">
	/// If not <c>null</c>, first param is expected to be the gacha machine key.
	/// </param>
	protected override void OnShow(string[] _params) {
		// Hide top bar
		TopBar.Instance.Hide();

		// We should receive at least the gacha machine we want to use for this reward
		if(_params != null && _params.Length > 0) {
			if(!string.IsNullOrEmpty(_params[0])) {
				// A key that is present replaces the current machine; with no key, or an empty
				// one, whatever machine was already selected is used.
				GachaManager.Instance.currentMachine = GachaManager.Instance.GetMachineProperties(_params[0]);
			}
		}

		// Always single roll
		GachaManager.Instance.currentMode = GachaManager.Mode.SINGLE;

		// Tweak UI based on whether it's a standard or premium gacha ball
		if(GachaManager.Instance.currentMachine != null && GachaManager.Instance.currentMachine.premium) {
			// Show corresponding gacha ball
			m_gachaIconStandard.gameObject.SetActive(false);
			m_gachaIconPremium.gameObject.SetActive(true);
			m_gachaGlow.color = GACHA_GLOW_COLOR_PREMIUM;

			// Set corresponding caption
			m_captionLabel.text = StringManager.Instance.GetString("DAILY_REWARD_FREE_GACHA_PREMIUM_CAPTION");
		} else {
			// Show corresponding gacha ball
			m_gachaIconStandard.gameObject.SetActive(true);
			m_gachaIconPremium.gameObject.SetActive(false);
			m_gachaGlow.color = GACHA_GLOW_COLOR_STANDARD;

			// Set corresponding caption
			m_captionLabel.text = StringManager.Instance.GetString("DAILY_REWARD_FREE_GACHA_STANDARD_CAPTION");
		}

		// Tracking
		AnalyticsManager.Instance.Report("daily-reward-free-gacha-screen-shown", "day", Profile.Instance.bonuses.daysInRow.ToString());

		// Start state machine
		SetState(State.INITIAL);
	}
	
	/// <summary>
	/// The screen has been closed.
	/// </summary>
	protected override void OnHide() {
	}

	/// <summary>
	/// A button has been pressed.
	/// </summary>
	/// <param name="_name">The name of the object that has been clicked.</param>
	protected override void OnButtonClicked(string _name) {
		switch(_name) {
			
			case "ContinueButton":{
				// Taps are ignored until the intro sequence has reached IDLE, which also stops a
				// second tap from restarting the fade out once FADING_OUT has begun.
				if(m_state == State.IDLE) {
					SetState(State.FADING_OUT);
				}
			} break;
		}
	}

	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Update this screen every frame.
	/// </summary>
	public void Update() {
		// Update can run before OnInit has bound the UI references, and the states below would use
		// them.
		if(!m_initialized) {
			return;
		}

		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// Do different logic based on current state
		switch(m_state) {
			case State.INITIAL: {
				// Immediately go to next state
				SetState(State.FADING_IN);
			} break;

			case State.FADING_IN: {
				// Wait until fading has finished
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.FADING_IN_DELAY);
				}
			} break;

			case State.FADING_IN_DELAY: {
				// Wait until delay is over
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.THICK_RAYS_APPEARING);
				}
			} break;

			case State.THICK_RAYS_APPEARING: {
				// Animate thick rays
				for(int i = 0; i < m_thickRays.Length; i++) {
					// OUT_BACK overshoots past 1 before settling, so the rays briefly grow larger
					// than their final size; the delay state then snaps them to exactly 1.
					m_thickRays[i].transform.localScale = Vector3.one * Easing.Apply(THICK_RAY_APPEAR_ANIMATION_SCALE, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_BACK, 2f);
				}

				// Wait until scaling has finished
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.THICK_RAYS_APPEARING_DELAY);
				}
			} break;

			case State.THICK_RAYS_APPEARING_DELAY: {
				// Wait until delay is over
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.FRAME_APPEARING);
				}
			} break;

			case State.FRAME_APPEARING: {
				// Animate frame
				m_frame.transform.localScale = Vector3.one * Pulse.Apply(1f, FRAME_APPEAR_ANIMATION_SCALE, m_timer, STATE_DURATION[(int)m_state], PulseType.BLIP_EARLY, PulseMode.CLAMP, 1f);

				// Animate thin rays
				for(int i = 0; i < m_thinRays.Length; i++) {
					// Thin rays shrink from 1.2 down to 1, running alongside the frame animation
					// over the same 0.25s.
					m_thinRays[i].transform.localScale = Vector3.one * Easing.Apply(THIN_RAY_APPEAR_ANIMATION_SCALE, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1f);
				}

				// Wait until scaling has finished
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.FRAME_APPEARING_DELAY);
				}
			} break;

			case State.FRAME_APPEARING_DELAY: {
				// Wait until delay is over
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.CAPSULE_APPEARING);
				}
			} break;

			case State.CAPSULE_APPEARING: {
				// Animate capsule
				m_capsuleContainer.transform.localScale = Vector3.one * Pulse.Apply(1f, CAPSULE_APPEAR_ANIMATION_SCALE, m_timer, STATE_DURATION[(int)m_state], PulseType.BLIP_EARLY, PulseMode.CLAMP, 1f);

				// Wait until scaling has finished
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.CAPSULE_APPEARING_DELAY);
				}
			} break;

			case State.CAPSULE_APPEARING_DELAY: {
				// Wait until delay is over
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.IDLE);
				}
			} break;

			case State.IDLE: {
				// Wait until player clicks continue button
			} break;

			case State.FADING_OUT: {
				// Wait until fading has finished
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Go to next state
					SetState(State.DONE);
				}
			} break;

			case State.DONE: {
				// Nothing to do
			} break;
		}
	}

	/// <summary>
	/// Set a new state.
	/// </summary>
	/// <param name="_state">New state.</param>
	private void SetState(State _state) {
		// Change the state and reset timer
		m_state = _state;
		// Every state measures its duration from zero here, so re-entering a state restarts its
		// animation and its wait.
		m_timer = 0f;

		// Initialize new state
		switch(m_state) {
			// Everything revealed later by the sequence starts hidden, so showing the screen again
			// replays the full intro from a clean state.
			case State.INITIAL: {
				// Hide continue button
				m_continueButton.gameObject.SetActive(false);

				// Hide frame
				m_frame.SetActive(false);

				// Hide all rays
				for(int i = 0; i < m_thickRays.Length; i++) {
					m_thickRays[i].gameObject.SetActive(false);
				}
				for(int i = 0; i < m_thinRays.Length; i++) {
					m_thinRays[i].gameObject.SetActive(false);
				}
			} break;

			case State.FADING_IN: {
				// Start fading in
				MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
			} break;

			case State.FADING_IN_DELAY: {
				// Nothing to do
			} break;

			case State.THICK_RAYS_APPEARING: {
				// Scale rays to zero so they're invisible
				for(int i = 0; i < m_thickRays.Length; i++) {
					m_thickRays[i].transform.localScale = Vector3.one * THICK_RAY_APPEAR_ANIMATION_SCALE;
					m_thickRays[i].gameObject.SetActive(true);
				}
			} break;

			case State.THICK_RAYS_APPEARING_DELAY: {
				// Scale rays to their final size
				for(int i = 0; i < m_thickRays.Length; i++) {
					// The easing is sampled only on frames before the timer passes the duration,
					// so the last sampled scale may fall short of 1; this sets the exact final
					// size.
					m_thickRays[i].transform.localScale = Vector3.one;
				}
			} break;

			case State.FRAME_APPEARING: {
				// Scale thin rays to their initial size and show them
				for(int i = 0; i < m_thinRays.Length; i++) {
					m_thinRays[i].transform.localScale = Vector3.one * THIN_RAY_APPEAR_ANIMATION_SCALE;
					m_thinRays[i].gameObject.SetActive(true);
				}

				// Scale frame to one so it's visible
				m_frame.transform.localScale = Vector3.one;
				m_frame.SetActive(true);
			} break;

			case State.FRAME_APPEARING_DELAY: {
				// Scale frame to one 
				m_frame.transform.localScale = Vector3.one;
			} break;

			case State.CAPSULE_APPEARING: {
				// Nothing to do
			} break;

			case State.CAPSULE_APPEARING_DELAY: {
				// Scale capsule to one 
				m_capsuleContainer.transform.localScale = Vector3.one;
			} break;

			case State.IDLE: {
				// Show continue button
				m_continueButton.gameObject.SetActive(true);
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);
			} break;

			case State.FADING_OUT: {
				// Start fading out
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", Fabric.EventAction.PlaySound, gameObject);
				// Like the fade in, the fade out lasts exactly as long as FADING_OUT, so the
				// screen switch in DONE happens after the fade completes.
				MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state]);
			} break;

			case State.DONE: {
				// Switch to gacha screen
				MenuManager.Instance.SetScreen("GachaScreen", "daily");
			} break;
		}
	}
}

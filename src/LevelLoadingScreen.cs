using UnityEngine;

/// <summary>
/// Shows a loading tip and animation while the level loads, then starts play and opens the HUD.
/// </summary>
public class LevelLoadingScreen : MenuScreen {
	private const string ANIMATION_PREFAB_PATH = "Prefabs/UI/General/LevelLoadingAnimation";
	
	private enum State {
		NONE = 0,
		INITIAL,
		LOADING,
		DELAY,
		FADING_OUT,
		DONE
	}
		
	/// <summary>
	/// Indexed by (int)State, so entries must follow the enum order.
	/// </summary>
	static readonly float[] STATE_DURATION = 
						 {0f,  // None
						  0.1f,  // Initial
						  0f,  // Loading
						  1.5f, // Delay
						  0.0f, // FadingOut
						  0.0f}; // Done

	


	State m_state;
	float m_timer;

	UILabel m_loadingTipLabel;
	GameObject m_animation;

	
	protected override void OnInit() {
		// Fill components
		Utils.BindComponent<UILabel>(ref m_loadingTipLabel, "LoadingTipLabel", transform);

		// Spawn animation prefab
		m_animation = Instantiate(Utils.GetResource(ANIMATION_PREFAB_PATH) as GameObject) as GameObject;
		// Parented under the screen at unit scale and origin, so it sits at the screen's centre.
		m_animation.transform.parent = transform;
		m_animation.transform.localScale = Vector3.one;
		m_animation.transform.localPosition = Vector3.zero;
	}

	public void OnEnable() {

	}

	public void OnDisable() {

	}

	/// <summary>
	/// Before OnShow the state is NONE, which has no case, so nothing happens.
	/// </summary>
	public void Update() {
		// Hardcoded update in state mode
		m_timer += Time.unscaledDeltaTime;
			
		// Do different things depending on current state
		switch(m_state) {
			case State.INITIAL: {
				// Go to next state after the delay
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.LOADING);
				}
			} break;
		
			case State.LOADING: {
				// Wait for loader to be done
				if (LevelLoader.Instance.done) {
					SetState(State.DELAY);
				}
			} break;

			case State.DELAY: {
				// Go to next state after the delay
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FADING_OUT);
				}
			} break;

			case State.FADING_OUT: {
				// Wait for fader to be done
				if (!MenuFader.Instance.animating) {
					SetState(State.DONE);
				}
			} break;

			case State.DONE: {
			} break;
		};
	}
	
	protected override void OnShow(string[] param) {
		// Hide top bar, region map
		TopBar.Instance.Hide();
		RegionMap.Instance.Hide();
		
		// Hide single cretaure room - we may be coming from gameplay
		SingleCreatureRoom.Instance.Hide();

		// Disable missions notifications
		MissionCompleteNotification.Instance.allow = false;

		// Pick a loading tip
		m_loadingTipLabel.text = LoadingTipsManager.Instance.GetLoadingTip();

		SetState(State.INITIAL);
	}
	
	protected override void OnHide() {
		// nothing to do
	}
	
	protected override void OnButtonClicked(string name) {
		// nothing to do
	}
			
	private void SetState(State state) {
		// Change to new state
		m_state = state;
		m_timer = 0.0f;
		
		// Do different things depending on current state
		switch(m_state) {
			case State.INITIAL: {
				// nothing to do
			} break;

			case State.LOADING: {
				// Hide menu fader so the animation is visible
				MenuFader.Instance.Hide();
					
				// Start level-loader
				LevelLoader.Instance.Load();
			} break;

			case State.DELAY: {
				// Nothing to do
			} break;
		
			case State.FADING_OUT: {
				// Start fading out animation
				if (STATE_DURATION[(int)m_state] > 0f) {
					MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state], null);
				}
			} break;

			// The level begins before the HUD is opened with "reset".
			case State.DONE: {
				// Start gameplay
				Level.Instance.Begin();

				// Open hud
				m_menuManager.SetScreen("HUD", "reset", true);
			} break;
		}
	}
}

using UnityEngine;

/// <summary>
/// One capsule in a multi-pull result: it shakes, pops open and reveals the pet portrait.
/// </summary>
public class MultiGachaResultsElement : MonoBehaviour {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	// Callbacks
	public delegate void ClickCallback(int slotID);

	// Internal states
	private enum State {
		IDLE,
		CAPSULE_SHAKING,
		PORTRAIT_APPEARING,
		DONE
	};

	private const float SHAKE_INTENSITY = 10f;
	private const float APPEARING_MAX_SIZE = 1.5f;

	private const float SHOCKWAVE_EFFECT_DURATION = 0.5f;
	private const float SHOCKWAVE_EFFECT_SCALE_MIN = 2.75f;
	private const float SHOCKWAVE_EFFECT_SCALE_MAX = 13f;

	/// <summary>
	/// Indexed by (int)State, so the order must match the enum; zero-length states never time out
	/// by themselves.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[]{
		0f, //IDLE,
		SHOCKWAVE_EFFECT_DURATION,//CAPSULE_SHAKING,
		SHOCKWAVE_EFFECT_DURATION,//PORTRAIT_APPEARING,
		0f	//DONE
	};

	//------------------------------------------------------------------//
	// CONFIG															//
	//------------------------------------------------------------------//
	private const string PREFAB_PATH = "Prefabs/UI/General/MultiGachaResultsElement";

	//------------------------------------------------------------------//
	// STATIC METHODS													//
	//------------------------------------------------------------------//
	public static MultiGachaResultsElement Create(Transform parent, ClickCallback clickCallback) {
		// Instantiate object
		GameObject go = Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		// Get script and initialize
		MultiGachaResultsElement newObject = go.AddComponent<MultiGachaResultsElement>();
		newObject.Init(clickCallback);

		// Done!
		return newObject;
	}

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// Internal state
	private State m_state;
	private float m_timer;

	// Data
	private int m_slotID;

	// Externals
	private UITexture m_capsuleCurrent;
	private UITexture m_capsuleStandard;
	private UITexture m_capsulePremium;
	private MenuRosterPetPortrait m_portrait;
	private UITexture m_shockwaveEffect;
	private ClickCallback m_clickCallback;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	public void Update() {
		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// Apply effects based on state
		switch(m_state) {
			case State.IDLE: break;

			case State.CAPSULE_SHAKING: {
				// Apply shaking vibration
				m_capsuleCurrent.transform.localPosition = (Vector3)Random.insideUnitCircle * SHAKE_INTENSITY;

				// Go to next state when timeout reached
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.PORTRAIT_APPEARING);
				}
			} break;

			case State.PORTRAIT_APPEARING: {
				// Simulate a pop in
				m_portrait.transform.localScale = Vector3.one * Pulse.Apply(1f, APPEARING_MAX_SIZE, m_timer, STATE_DURATION[(int)m_state], PulseType.BLIP_EARLY);

				// Animate shockwave alpha and scale
				m_shockwaveEffect.alpha = Easing.Apply(1f, 0f, m_timer, SHOCKWAVE_EFFECT_DURATION, EasingType.OUT_QUADRATIC);
				// The shockwave grows from 2.75 to 13 while fading from 1 to 0 over 0.5 s.
				m_shockwaveEffect.transform.localScale = Vector3.one * Easing.Apply(SHOCKWAVE_EFFECT_SCALE_MIN, SHOCKWAVE_EFFECT_SCALE_MAX, m_timer, SHOCKWAVE_EFFECT_DURATION, EasingType.OUT_CUBIC);

				// Go to next state when timeout reached
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DONE);
				}
			} break;

			case State.DONE: break;
		}
	}

	//------------------------------------------------------------------//
	// METHODS															//
	//------------------------------------------------------------------//
	public void Show(int slotID, bool premium) {
		// Save params.
		m_slotID = slotID;
		// Setting the slot refreshes the portrait, which may activate it; SetState(IDLE) below
		// hides it again.
		m_portrait.slotID = slotID;

		// Show the appropriate capsule
		if(premium) {
			m_capsulePremium.gameObject.SetActive(true);
			m_capsuleStandard.gameObject.SetActive(false);
			// m_capsuleCurrent must be set before SetState, which positions and shows it.
			m_capsuleCurrent = m_capsulePremium;
		} else {
			m_capsulePremium.gameObject.SetActive(false);
			m_capsuleStandard.gameObject.SetActive(true);
			m_capsuleCurrent = m_capsuleStandard;
		}

		// Go to initial state
		SetState(State.IDLE);
	}

	public void Animate() {
		// Go!
		SetState(State.CAPSULE_SHAKING);
	}

	public void SkipAnimation() {
		// Do it!
		SetState(State.DONE);
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	private void Init(ClickCallback clickCallback) {
		// Store params.
		m_clickCallback = clickCallback;

		// Load components
		Utils.BindComponent(ref m_capsuleStandard, "CapsuleStandard", transform);
		Utils.BindComponent(ref m_capsulePremium, "CapsulePremium", transform);
		Utils.BindComponent(ref m_shockwaveEffect, "ShockwaveEffect", transform);

		m_portrait = MenuRosterPetPortrait.Create(transform, MenuRosterPetPortrait.SelectionMode.NORMAL, MenuRosterPetPortrait.DisplayElement.EVOLVE_INDICATOR);
		m_portrait.clickCallback = OnPortraitClicked;
		// Null drag callback makes the portrait non-draggable, leaving only click.
		m_portrait.dragDropCallback = null;

		// Initialize the "show states" of some elements
		m_capsulePremium.gameObject.SetActive(false);
		m_capsuleStandard.gameObject.SetActive(true);
		m_capsuleCurrent = m_capsuleStandard;

		// Show initial state
		SetState(State.IDLE);
	}

	private void OnPortraitClicked(MenuRosterPetPortrait portrait) {
		if(m_clickCallback != null) {
			m_clickCallback(m_slotID);
		}
	}

	/// <summary>
	/// Each state change restarts the timer, so durations count from entry.
	/// </summary>
	private void SetState(State state) {
		// Store state
		m_state = state;
		m_timer = 0f;

		// Update elements
		switch(m_state) {
			case State.IDLE: {
				// Hide portrait, make capsule visible and set to it's original position
				m_capsuleCurrent.transform.localPosition = Vector3.zero;
				m_portrait.gameObject.SetActive(false);
				m_capsuleCurrent.gameObject.SetActive(true);
				m_shockwaveEffect.transform.localScale = Vector3.one * SHOCKWAVE_EFFECT_SCALE_MIN;
				m_shockwaveEffect.gameObject.SetActive(true);
				m_shockwaveEffect.alpha = 1f;
			} break;

			case State.CAPSULE_SHAKING: {
				// Nothing to do here (already handled in the Update method)
			} break;

			case State.PORTRAIT_APPEARING: {
				// Capsule is open, make portrait visible and set to it's original size
				m_portrait.transform.localScale = Vector3.one;
				m_portrait.gameObject.SetActive(true);
				m_capsuleCurrent.gameObject.SetActive(false);
			} break;

			// DONE covers skipping too: it forces final scale and visibility from any state.
			case State.DONE: {
				// Show the rest of elements if hidden, make sure everything is in its design place
				m_portrait.transform.localScale = Vector3.one;
				m_portrait.gameObject.SetActive(true);
				m_capsuleCurrent.gameObject.SetActive(false);
				m_shockwaveEffect.gameObject.SetActive(false);
			} break;
		}
	}
}

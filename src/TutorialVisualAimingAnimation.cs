/*
 * Loops a demonstration of a tap-and-swipe gesture. After a single initial delay, a finger sprite
 * appears and switches to a pressed sprite, with an expanding, fading highlight and a tap sound.
 * The finger then slides along a vertical line, eases back, fades out and the loop restarts.
 * Update advances a per-state timer and calls SetState when that state's entry in STATE_DURATION
 * has elapsed; SetState zeroes the timer and decides which sprites are visible and where. The
 * highlight runs on its own timer alongside the states.
 */
using UnityEngine;

// Component to simulate the player's aiming
public class TutorialVisualAimingAnimation : MonoBehaviour {
	private const string TAP_SOUND_EFFECT = "Sound/Menus/TutorialFingerTap";
	private const float HIGHLIGHT_ANIMATION_START_SCALE = 0.01f;
	private const float HIGHLIGHT_ANIMATION_END_SCALE = 1.5f;
	private const float HIGHLIGHT_ANIMATION_DURATION = 0.75f;

	/// <summary>
	/// Indexed by (int)State, so there must be exactly one entry per enum value, in enum order.
	/// After the 0.75 s initial delay, one loop lasts 0.5+0.25+1+0.25+0.25+0.5+0.5 = 3.25 s.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] { 0.75f, 0.5f, 0.25f, 1f, 0.25f, 0.25f, 0.5f, 0.5f };

	private enum State {
		INITIAL_DELAY,

		FINGER_DESCENDING,
		TAP_HIGHLIGHT,
		FINGER_SWIPING,
		FINGER_ASCENDING,
		FINGER_ASCENDING_DELAY,
		FADING_OUT,
		FADING_OUT_DELAY
	}

	/// <summary>
	/// Both public fields are read only in Awake to build the path, so changing them later does not
	/// move the animation.
	/// </summary>
	public float m_distance = 400f;
	public bool m_flip;
	private State m_state;

	private float m_timer;
	private float m_highlightTimer;

	private UISprite m_fingerUp;
	private UISprite m_fingerDown;
	private UISprite m_highlight;

	private Vector3 m_swipeAnimationStartPosition;
	private Vector3 m_swipeAnimationEndPosition;
	private Vector3 m_ascendingAnimationStartPosition;
	private Vector3 m_ascendingAnimationEndPosition;

	public void Awake() {
		// Cache local references
		Utils.BindComponent(ref m_fingerDown, "FingerDown", transform);
		Utils.BindComponent(ref m_fingerUp, "FingerUp", transform);
		Utils.BindComponent(ref m_highlight, "Highlight", transform);

		// Unflipped, the swipe runs from the origin downward; flipped, it starts below and ends at
		// the origin. With m_distance 400: unflipped goes 0 to -400, flipped goes -400 to 0.
		if(!m_flip) {
			m_swipeAnimationStartPosition = Vector3.zero;
			m_swipeAnimationEndPosition = m_swipeAnimationStartPosition + new Vector3(0, -m_distance, 0);
		} else {
			m_swipeAnimationEndPosition = Vector3.zero;
			m_swipeAnimationStartPosition = m_swipeAnimationEndPosition + new Vector3(0, -m_distance, 0);
		}
		m_ascendingAnimationStartPosition = m_swipeAnimationEndPosition;
		// The finger moves 30 units back against the swipe direction: unflipped -400 to -370,
		// flipped 0 to -30.
		m_ascendingAnimationEndPosition = m_ascendingAnimationStartPosition + new Vector3(0, -30f * (m_flip ? 1 : -1), 0);

		// Go to initial state
		SetState(State.INITIAL_DELAY);
	}

	/// <summary>
	/// Uses unscaled time so the demo keeps playing while Time.timeScale is zero. When a state
	/// ends, SetState zeroes the timer, so that frame's overshoot is dropped rather than carried
	/// into the next state.
	/// </summary>
	public void Update() {		
		// Update state's timer
		m_timer += Time.unscaledDeltaTime;

		// Animate highlight
		UpdateHighlightAnimation();

		// State-based actions
		switch(m_state) {
			case State.INITIAL_DELAY: {
				// Check duration
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FINGER_DESCENDING);
				}
				break;
			}

			case State.FINGER_DESCENDING: {
				// Check duration
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.TAP_HIGHLIGHT);
				}
				break;
			}

			case State.TAP_HIGHLIGHT: {
				// Check duration
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FINGER_SWIPING);
				}
				break;
			}

			case State.FINGER_SWIPING: {
				// Animate finger
				m_fingerDown.transform.localPosition = Easing.Apply(m_swipeAnimationStartPosition, m_swipeAnimationEndPosition, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);

				// Check duration	
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FINGER_ASCENDING);
				}
				break;
			}

			case State.FINGER_ASCENDING: {
				// Animate finger
				m_fingerUp.transform.localPosition = new Vector3(
					m_ascendingAnimationStartPosition.x,
					Pulse.Apply(m_ascendingAnimationStartPosition.y, m_ascendingAnimationEndPosition.y, m_timer, STATE_DURATION[(int)m_state], PulseType.SINE, PulseMode.CLAMP),
					0
				);

				// Check duration
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FINGER_ASCENDING_DELAY);
				}
				break;
			}

			case State.FINGER_ASCENDING_DELAY: {
				// Check duration
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FADING_OUT);
				}
				break;
			}

			case State.FADING_OUT: {
				// Animate finger
				m_fingerUp.alpha = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);

				// Check duration
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FADING_OUT_DELAY);
				}
				break;
			}

			case State.FADING_OUT_DELAY: {
				// Check duration
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Loops back past INITIAL_DELAY, which runs only once, from Awake.
					SetState(State.FINGER_DESCENDING);
				}
				break;
			}
		}
	}

	private void UpdateHighlightAnimation() {
		// The highlight is active only from TAP_HIGHLIGHT until its own 0.75 s animation ends,
		// whatever state the finger has reached by then.
		if(!m_highlight.gameObject.activeSelf) return;

		// Animate hihglihgt
		m_highlight.transform.localScale = Vector3.one * Easing.Apply(HIGHLIGHT_ANIMATION_START_SCALE, HIGHLIGHT_ANIMATION_END_SCALE, m_highlightTimer, HIGHLIGHT_ANIMATION_DURATION, EasingType.OUT_QUADRATIC);
		m_highlight.alpha = Easing.Apply(1, 0, m_highlightTimer, HIGHLIGHT_ANIMATION_DURATION, EasingType.OUT_QUADRATIC);

		// Increment hihglight animation timer
		m_highlightTimer += Time.unscaledDeltaTime;

		// Hide highlight when animation completes
		if(m_highlightTimer >= HIGHLIGHT_ANIMATION_DURATION) {
			m_highlight.gameObject.SetActive(false);
		}
	}

	private void SetState(State state) {
		// Update state
		m_state = state;

		// Reset state timer
		m_timer = 0f;

		// Init new state (if needed)
		switch (m_state) {
			case State.INITIAL_DELAY: {
				// The finger sprites and the highlight all start at the swipe start point, so the
				// highlight appears where the tap happens.
				m_fingerUp.transform.localPosition = m_swipeAnimationStartPosition;
				m_fingerDown.transform.localPosition = m_swipeAnimationStartPosition;
				m_highlight.transform.localPosition = m_swipeAnimationStartPosition;
				m_fingerUp.alpha = 1;
				m_fingerUp.gameObject.SetActive(false);
				m_fingerDown.gameObject.SetActive(false);
				m_highlight.gameObject.SetActive(false);
				break;
			}

			case State.FINGER_DESCENDING: {
				m_fingerUp.transform.localPosition = m_swipeAnimationStartPosition;
				m_fingerDown.transform.localPosition = m_swipeAnimationStartPosition;
				m_highlight.transform.localPosition = m_swipeAnimationStartPosition;
				m_fingerUp.alpha = 1;
				m_fingerUp.gameObject.SetActive(true);
				m_fingerDown.gameObject.SetActive(false);
				m_highlight.gameObject.SetActive(false);
				break;
			}

			case State.TAP_HIGHLIGHT: {
				// Swaps the raised finger for the pressed one. Resetting m_highlightTimer restarts
				// the burst on every loop.
				m_fingerUp.gameObject.SetActive(false);
				m_fingerDown.gameObject.SetActive(true);
				m_highlight.gameObject.SetActive(true);
				m_highlightTimer = 0f;
				Fabric.EventManager.Instance.PostEvent(TAP_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);
				break;
			}

			case State.FINGER_SWIPING: {
				m_fingerUp.gameObject.SetActive(false);
				m_fingerDown.gameObject.SetActive(true);
				break;
			}

			case State.FINGER_ASCENDING: {
				// Both sprites are snapped to the swipe end, so the ascent starts exactly where
				// the swipe should stop, whatever position the last eased frame reached.
				m_fingerUp.transform.localPosition = m_swipeAnimationEndPosition;
				m_fingerDown.transform.localPosition = m_swipeAnimationEndPosition;
				m_fingerUp.gameObject.SetActive(true);
				m_fingerDown.gameObject.SetActive(false);
				break;
			}

			case State.FINGER_ASCENDING_DELAY: {
				break;
			}

			case State.FADING_OUT: {
				break;
			}

			case State.FADING_OUT_DELAY: {
				// Forces the finger fully transparent in case the fade's last frame did not land
				// on 0. FINGER_DESCENDING sets alpha back to 1.
				m_fingerUp.alpha = 0;
				break;
			}
		}
	}
}

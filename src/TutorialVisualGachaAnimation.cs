/// <summary>
/// Plays a looping tutorial hint in which a finger sprite taps a point, swipes along a circular arc
/// and lifts off. Awake binds three child sprites and precomputes the arc's end points. Update then
/// advances a timed state machine whose durations come from STATE_DURATION, while a ring highlight
/// expands and fades on its own timer after each tap. SetState resets the state timer and chooses
/// which sprites are visible in the state being entered.
/// </summary>
public class TutorialVisualGachaAnimation : UnityEngine.MonoBehaviour {
	private const string TAP_SOUND_EFFECT = "Sound/Menus/TutorialFingerTap";
	private const float HIGHLIGHT_ANIMATION_START_SCALE = 0.01f;
	private const float HIGHLIGHT_ANIMATION_END_SCALE = 1.5f;
	private const float HIGHLIGHT_ANIMATION_DURATION = 0.75f;

	/// <summary>
	/// Radius and angles, in degrees, describe the swipe arc around this object's origin. Update
	/// reads them live, while the arc end points are fixed in Awake.
	/// </summary>
	public float m_radius = 400f;
	public float m_startAngle = 0f;
	public float m_endAngle = 90f;
	public float m_duration = 1f;

	/// <summary>
	/// The negative x mirrors the whole hint horizontally, and it is reapplied whenever the cycle
	/// restarts.
	/// </summary>
	private static readonly UnityEngine.Vector3 DEFAULT_SCALE = new UnityEngine.Vector3( -1.0f, 1.0f, 1.0f );

	private State m_state;
	private float m_timer;
	private float m_highlightTimer;

	private UISprite m_fingerUp;
	private UISprite m_fingerDown;
	private UISprite m_highlight;

	private UnityEngine.Vector3 m_swipeAnimationStartPosition;
	private UnityEngine.Vector3 m_swipeAnimationEndPosition;

	private UnityEngine.Vector3 m_ascendingAnimationStartPosition;
	private UnityEngine.Vector3 m_ascendingAnimationEndPosition;

	public void Awake() {
		Utils.BindComponent( ref m_fingerDown, "FingerDown", transform );
		Utils.BindComponent( ref m_fingerUp, "FingerUp", transform );
		Utils.BindComponent( ref m_highlight, "Highlight", transform );

		// Polar to local position: with the defaults, radius 400 at 0 degrees gives (400, 0, 0),
		// and 90 degrees gives (about 0, 400, 0).
		m_swipeAnimationStartPosition = new UnityEngine.Vector3( m_radius * UnityEngine.Mathf.Cos( m_startAngle * UnityEngine.Mathf.Deg2Rad ), m_radius * UnityEngine.Mathf.Sin( m_startAngle * UnityEngine.Mathf.Deg2Rad ), 0.0f );
		m_swipeAnimationEndPosition = new UnityEngine.Vector3( m_radius * UnityEngine.Mathf.Cos( m_endAngle * UnityEngine.Mathf.Deg2Rad ), m_radius * UnityEngine.Mathf.Sin( m_endAngle * UnityEngine.Mathf.Deg2Rad ), 0.0f );

		m_ascendingAnimationStartPosition = m_swipeAnimationEndPosition;
		// The lift-off rises 30 units straight up from where the swipe ends.
		m_ascendingAnimationEndPosition = m_ascendingAnimationStartPosition + new UnityEngine.Vector3( 0.0f, 30.0f, 0.0f );

		SetState( State.INITIAL_DELAY );
	}

	public void Update() {
		// Unscaled time keeps the hint moving while Time.timeScale is 0.
		m_timer += UnityEngine.Time.unscaledDeltaTime;

		// The highlight runs beside the state machine, so its 0.75 s fade outlasts the 0.25 s
		// TAP_HIGHLIGHT state and carries on into the swipe.
		UpdateHighlightAnimation();

		switch( m_state ) {
		case State.INITIAL_DELAY:
			// STATE_DURATION is indexed by the enum's integer value, so the table and enum must
			// stay in the same order.
			if( m_timer >= STATE_DURATION[ (int)m_state ] ) {
				SetState( State.FINGER_DESCENDING );
			}
			break;
		case State.FINGER_DESCENDING:
			if( m_timer >= STATE_DURATION[ (int)m_state ] ) {
				SetState( State.TAP_HIGHLIGHT );
			}
			break;
		case State.TAP_HIGHLIGHT:
			if( m_timer >= STATE_DURATION[ (int)m_state ] ) {
				SetState( State.FINGER_SWIPING );
			}
			break;
		case State.FINGER_SWIPING:
			// The swipe ends on m_duration rather than on its table entry, and its eased angle is
			// turned into a point on the arc.
			float angle = Easing.ApplyAngle( m_startAngle, m_endAngle, m_timer, m_duration, EasingType.IN_QUADRATIC );

			m_fingerDown.transform.localPosition = new UnityEngine.Vector3(
				m_radius * UnityEngine.Mathf.Cos( angle * UnityEngine.Mathf.Deg2Rad ), 
				m_radius * UnityEngine.Mathf.Sin( angle * UnityEngine.Mathf.Deg2Rad ),
				0.0f
			);

			if( m_timer >= m_duration ) {
				SetState( State.FINGER_ASCENDING );
			}
			break;
		case State.FINGER_ASCENDING:
			// Only y is pulsed between the arc end and 30 units above it, over this state's 0.25
			// s.
			m_fingerUp.transform.localPosition = new UnityEngine.Vector3(
				m_ascendingAnimationStartPosition.x,				 
				Pulse.Apply( m_ascendingAnimationStartPosition.y, m_ascendingAnimationEndPosition.y, m_timer, STATE_DURATION[ (int)m_state ], PulseType.SINE, PulseMode.CLAMP ),
				0.0f
			);

			if( m_timer >= STATE_DURATION[ (int)m_state ] ) {
				SetState( State.FINGER_ASCENDING_DELAY );
			}
			break;
		case State.FINGER_ASCENDING_DELAY:
			if( m_timer >= STATE_DURATION[ (int)m_state ] ) {
				SetState( State.FADING_OUT );
			}
			break;
		case State.FADING_OUT:
			m_fingerUp.alpha = Easing.Apply( 1f, 0f, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_QUADRATIC );
			if( m_timer >= STATE_DURATION[ (int)m_state ] ) {
				SetState( State.FADING_OUT_DELAY );
			}	
			break;
		case State.FADING_OUT_DELAY:
			// The loop returns to FINGER_DESCENDING, so INITIAL_DELAY plays only once. With
			// default values one cycle takes 0.5+0.25+1+0.25+0.25+0.5+0.5 = 3.25 s.
			if( m_timer >= STATE_DURATION[ (int)m_state ] ) {
				SetState( State.FINGER_DESCENDING );
			}
			break;
		}
	}

	private void UpdateHighlightAnimation() {
		// The highlight animates only while active; TAP_HIGHLIGHT turns it on and zeroes its
		// timer.
		if( !m_highlight.gameObject.activeSelf ) {
			return;
		}

		m_highlight.transform.localScale = UnityEngine.Vector3.one * Easing.Apply( HIGHLIGHT_ANIMATION_START_SCALE, HIGHLIGHT_ANIMATION_END_SCALE, m_highlightTimer, HIGHLIGHT_ANIMATION_DURATION, EasingType.OUT_QUADRATIC );
		m_highlight.alpha = Easing.Apply( 1f, 0f, m_highlightTimer, HIGHLIGHT_ANIMATION_DURATION, EasingType.OUT_QUADRATIC );

		// The timer advances after the scale and alpha are applied, so the first frame draws the
		// start scale of 0.01.
		m_highlightTimer += UnityEngine.Time.unscaledDeltaTime;

		if( m_highlightTimer >= HIGHLIGHT_ANIMATION_DURATION ) {
			m_highlight.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Zeroing m_timer here lets every state measure its own elapsed time from entry.
	/// </summary>
	private void SetState( State state ) {
		m_state = state;
		m_timer = 0f;

		switch( state ) {
		case State.INITIAL_DELAY:
			// INITIAL_DELAY and FINGER_DESCENDING move all three sprites back to the arc start, so
			// each cycle begins from the same spot.
			m_fingerUp.transform.localPosition = m_swipeAnimationStartPosition;
			m_fingerDown.transform.localPosition = m_swipeAnimationStartPosition;
			m_highlight.transform.localPosition = m_swipeAnimationStartPosition;

			m_fingerUp.alpha = 1f;
			m_fingerUp.gameObject.SetActive( false );
			m_fingerDown.gameObject.SetActive( false );
			m_highlight.gameObject.SetActive( false );
			transform.localScale = DEFAULT_SCALE;
			break;
		case State.FINGER_DESCENDING:
			m_fingerUp.transform.localPosition = m_swipeAnimationStartPosition;
			m_fingerDown.transform.localPosition = m_swipeAnimationStartPosition;
			m_highlight.transform.localPosition = m_swipeAnimationStartPosition;

			m_fingerUp.alpha = 1f;
			m_fingerUp.gameObject.SetActive( true );
			m_fingerDown.gameObject.SetActive( false );
			m_highlight.gameObject.SetActive( false );
			transform.localScale = DEFAULT_SCALE;
			break;
		case State.TAP_HIGHLIGHT:
			m_fingerUp.gameObject.SetActive( false );
			m_fingerDown.gameObject.SetActive( true );
			m_highlight.gameObject.SetActive( true );

			m_highlightTimer = 0f;

			Fabric.EventManager.Instance.PostEvent( TAP_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject );
			break;
		case State.FINGER_SWIPING:
			m_fingerUp.gameObject.SetActive( false );
			m_fingerDown.gameObject.SetActive( true );
			break;
		case State.FINGER_ASCENDING:
			// Both fingers jump to the arc end, so the lifting finger starts where the swiping one
			// stopped.
			m_fingerUp.transform.localPosition = m_swipeAnimationEndPosition;
			m_fingerDown.transform.localPosition = m_swipeAnimationEndPosition;

			m_fingerUp.gameObject.SetActive( true );
			m_fingerDown.gameObject.SetActive( false );
			break;
		case State.FINGER_ASCENDING_DELAY:
			break;
		case State.FADING_OUT:
			break;
		case State.FADING_OUT_DELAY:
			// Alpha is set to 0 here so the finger is fully hidden during the pause, whatever the
			// last fading frame left. FINGER_DESCENDING restores it to 1.
			m_fingerUp.alpha = 0f;
			break;
		}
	}

	/// <summary>
	/// One entry per State value, in enum order.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[]{ 
		0.75f,  // INITIAL_DELAY
		0.5f,   // FINGER_DESCENDING
		0.25f,  // TAP_HIGHLIGHT
		1f,     // FINGER_SWIPING
		0.25f,  // FINGER_ASCENDING
		0.25f,  // FINGER_ASCENDING_DELAY
		0.5f,   // FADING_OUT
		0.5f    // FADING_OUT_DELAY
	};

	private enum State {
		INITIAL_DELAY,
		FINGER_DESCENDING,
		TAP_HIGHLIGHT,
		FINGER_SWIPING,
		FINGER_ASCENDING,
		FINGER_ASCENDING_DELAY,
		FADING_OUT,
		FADING_OUT_DELAY
	};
}

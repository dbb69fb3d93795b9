/*
 * Drives a menu pet pedestal: a column moves vertically according to a normalized height, and a
 * platform bounces briefly when a move ends. Animate tweens the height with quadratic easing,
 * plays an up or down sound and a dust effect, then runs a short pulse on the platform before
 * returning to idle. Init must run before the height setter or Update is used, because it binds
 * the transforms they touch.
 */
using UnityEngine;

public class MenuPetPlatform : MonoBehaviour {
	#region Constants
	/// <summary>
	/// Column local Y positions. A height of 0 maps to -528, 1 to -247 and 0.5 to -387.5.
	/// </summary>
	private const float HEIGHT_RAISED = -247f;
	private const float HEIGHT_LOWERED = -528f;

	/// <summary>
	/// The stop bounce offsets the platform by up to 10 units over 0.25 seconds.
	/// </summary>
	private const float STOPPING_DURATION = 0.25f;
	private const float STOPPING_OFFSET = 10f;

	private const string MOVING_UP_SOUND = "Sound/Menus/PlatformUp";
	private const string MOVING_DOWN_SOUND = "Sound/Menus/PlatformDown";
	#endregion

	#region Non-Public Attributes
	private State m_state = State.IDLE;
	private float m_timer;

	private float m_height;
	private MenuPetAnimation m_petAnimation;
	private float m_movementDuration;
	private float m_movementStartHeight;
	private float m_movementEndHeight;
	private Transform m_columnTransform;
	private Transform m_platformTransform;
	private Vector3 m_platformInitialPosition;
	#endregion

	#region Mono
	public void Init() {
		Utils.BindTransform(ref m_columnTransform, "Column", transform);
		Utils.BindTransform(ref m_platformTransform, "Platform", transform);
		Utils.BindComponent<MenuPetAnimation>(ref m_petAnimation, "PetAnimation", transform);
		// Saved as the fixed base for the stop bounce, so the offset never accumulates.
		m_platformInitialPosition = m_platformTransform.localPosition;
		// Starts the column fully lowered.
		height = 0f;
	}

	public void Update() {
		m_timer += Time.unscaledDeltaTime;
		switch(this.m_state) {
			case State.IDLE: {
				//Do nothing
			} break;

			case State.ANIMATING_MOVING: {
				height = Easing.Apply(m_movementStartHeight, m_movementEndHeight, m_timer, m_movementDuration, EasingType.IN_OUT_QUADRATIC, 1f);
				if(m_timer >= m_movementDuration) {
					SetState(State.ANIMATING_STOPPING);
				}
			} break;

			case State.ANIMATING_STOPPING: {
				m_platformTransform.localPosition = m_platformInitialPosition + new Vector3(0f, Pulse.Apply(0f, STOPPING_OFFSET, m_timer, STOPPING_DURATION, PulseType.BLIP_EARLY, PulseMode.CLAMP, 1f), 0f);
				if(m_timer >= STOPPING_DURATION) {
					SetState(State.IDLE);
				}
			} break;
		}
	}
	#endregion

	#region Public Methods
	public void Animate(float targetHeight, float duration) {
		// A target within 0.001 of the current height does nothing: no sound is played and the
		// state is unchanged. The target is not clamped here, but the height setter clamps every
		// eased value.
		if(Mathf.Abs(targetHeight - m_height) <= 0.001f) return;
		m_movementStartHeight = m_height;
		m_movementEndHeight = targetHeight;
		m_movementDuration = duration;
		Fabric.EventManager.Instance.PostEvent(targetHeight > m_height ? MOVING_UP_SOUND : MOVING_DOWN_SOUND, Fabric.EventAction.PlaySound, gameObject);
		SetState(State.ANIMATING_MOVING);
	}
    #endregion

    #region Getter / Setters
    public float height {
        get { return m_height; }
        set {
            // Values outside 0..1 are clamped before being mapped between the lowered and raised
            // positions.
            m_height = Mathf.Clamp01(value);
            var p = m_columnTransform.transform.localPosition;
            p.y = Mathf.Lerp(HEIGHT_LOWERED, HEIGHT_RAISED, m_height);
            m_columnTransform.transform.localPosition = p;
        }
    }

	public bool animating { get { return m_state != State.IDLE; } }

	public MenuPetAnimation petAnimation { get { return m_petAnimation; } }
	#endregion

	#region Non-Public Methods
	private void SetState(State state) {
		this.m_state = state;
		m_timer = 0f;
		switch(this.m_state) {
			case State.IDLE: {

			} break;

			case State.ANIMATING_MOVING: {
				// The dust effect plays every time a move starts.
				OSFManager.Instance.Play("osf-platform-dust", transform);
			} break;

			case State.ANIMATING_STOPPING: {

			} break;
		}
	}
	#endregion
	#region Non-Public Classes
	private enum State {
		IDLE,
		ANIMATING_MOVING,
		ANIMATING_STOPPING
	}
	#endregion
}

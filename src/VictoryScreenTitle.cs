/*
 * Shows the victory title. Load builds the title animation under a container, and Show then plays
 * a voice sound, starts the animation's "start" clip and scales the title label from near zero up
 * to full size. Show does nothing outside the LOADED state, so Load has to come first. Unload
 * destroys the animation and hides everything.
 */
using UnityEngine;

public class VictoryScreenTitle : MonoBehaviour {

	private const float TITLE_APPEAR_ANIMATION_SCALE = 0.001f;
	private const string ANIMATION_PREFAB_PATH = "Prefabs/UI/Victory/UI_Victory";
	private const string APPEAR_SOUND_EVENT_ID = "Sound/VO/Victory";

	private enum State {
		INITIAL,
		LOADED,
		ENTERING,
		IDLE
	};

	/// <summary>
	/// Indexed by (int)State; only ENTERING is timed.
	/// </summary>
	private static readonly float[] STATE_DURATION = {
		0f,		// INITIAL
		0f,		// LOADED
		0.5f,	// ENTERING
		0f		// IDLE
	};

	private State m_state;
	private float m_timer;

	// UI elements
	private UILabel 			m_titleLabel;
	private GameObject			m_animationContainer;
	private GAFAnimationHandler m_animation;

	public void Init() {
		Utils.BindGameObject(ref m_animationContainer,	"TitleAnimationContainer",	this.transform);
		Utils.BindComponent(ref m_titleLabel,			"TitleLabel",				this.transform);

		SetState(State.INITIAL);
	}

	/// <summary>
	/// Calls Unload first, so loading again replaces any earlier animation instead of adding a
	/// second one. The sorting order is applied only when it is positive, so the default of -1
	/// leaves the prefab's own depth.
	/// </summary>
	public void Load(int sortingOrder = -1) {
		Unload();

		GameObject newObj = GameObject.Instantiate(Utils.GetResource(ANIMATION_PREFAB_PATH, true) as GameObject);
		newObj.transform.parent = m_animationContainer.transform;
		newObj.transform.localPosition = Vector3.zero;
		newObj.transform.localScale = Vector3.one;
		newObj.transform.localRotation = Quaternion.identity;

		m_animation = newObj.AddComponent<GAFAnimationHandler>();
		m_animation.Init(m_animation.transform, OnAnimationOver);

		if (sortingOrder > 0) {
			m_animation.UpdateVisualDepth(sortingOrder);
		}

		// LOADED keeps the container hidden, and the object stays inactive from Unload, until Show
		// runs.
		SetState(State.LOADED);
	}
	public void Unload() {
		if(m_animation != null) {
			GameObject.Destroy(m_animation.gameObject);
			m_animation = null;
		}

		// INITIAL deactivates the object, so Update stops until Show enters ENTERING.
		SetState(State.INITIAL);
	}

	void Update() {
		m_timer += Time.unscaledDeltaTime;
		switch (m_state) {
			case State.INITIAL: {} break;
			case State.LOADED: {} break;
			case State.ENTERING: {
				m_titleLabel.transform.localScale = Vector3.one * Easing.Apply(
					TITLE_APPEAR_ANIMATION_SCALE,
					1.0f,
					m_timer,
					STATE_DURATION[(int)m_state],
					EasingType.OUT_BACK);

				// The IDLE entry then sets the scale to exactly 1, since the last eased frame may
				// stop short of it.
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.IDLE);
			} break;
			case State.IDLE: {} break;
		}
	}

	public void Show() {
		// Only show if the title animation is loaded, otherwise ignore
		if(m_state == State.LOADED) {
			SetState(State.ENTERING);
		}
	}

	public bool animating {
		get { return m_state == State.ENTERING; }
	}

	private void OnAnimationOver(GAFAnimationHandler handler, string id) {
		// Runs when the handler reports that a clip has ended, and switches to the "idle" clip.
		m_animation.Play("idle", false);
	}

	private void SetState(State state) {
		m_state = state;
		m_timer = 0;
		switch(m_state) {
			case State.INITIAL: {
				gameObject.SetActive(false);
				m_animationContainer.SetActive(false);
			} break;
			case State.LOADED: {
				m_animationContainer.SetActive(false);
			} break;
			case State.ENTERING: {
				// Play entering sound
				Fabric.EventManager.Instance.PostEvent(APPEAR_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, this.gameObject);

				// Set initial scale
				m_titleLabel.transform.localScale = Vector3.one * TITLE_APPEAR_ANIMATION_SCALE;

				if(m_animation != null) {
					m_animation.gameObject.SetActive(true);
					m_animation.Play("start", false);
				}

				m_animationContainer.SetActive(true);
				// Activated last so that the object, left inactive by INITIAL, starts getting the
				// Update calls that drive the scale animation.
				gameObject.SetActive(true);
			} break;
			case State.IDLE: {
				m_titleLabel.transform.localScale = Vector3.one;
			} break;
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton overlay that pools tutorial hint elements and drives them through delay, enter, show
/// and exit states for the current message.
/// </summary>
public class TutorialMessageVisual : MonoBehaviour {
	private const float ENTERING_DURATION = 0.25f;
	private const float EXITING_DURATION = 0f;
	private const string ENTERING_SOUND_EFFECT = "Sound/Menus/TutorialPopUp";
	private const string EXITING_SOUND_EFFECT = "Sound/Menus/WindowDisappear";

	private enum State {
		IDLE,

		DELAY,
		ENTERING,
		SHOWING,
		EXITING
	}

	private State m_state;

	private float m_timer;
	private bool m_paused;

	private TutorialMessage m_message;
	private List<TutorialVisualElement> m_activeVisuals;

	// Cache references	
	private List<TutorialVisualElement> m_visualsPool;
	private UIButton m_disableButton;

	// Singleton implementation
	private static TutorialMessageVisual m_isntance;
	public static TutorialMessageVisual Instance {
		get {
			return m_isntance;
		}
	}

	public void Awake() {
		m_activeVisuals = new List<TutorialVisualElement>();

		m_visualsPool = new List<TutorialVisualElement>();
		// Pre-warms the pool with a fixed number of each type; further elements are created on
		// demand.
		Cache(TutorialVisualElement.Type.TEXT_BOX, 2);
		Cache(TutorialVisualElement.Type.CLICK_INDICATOR, 2);
		Cache(TutorialVisualElement.Type.ARROW, 3);
		Cache(TutorialVisualElement.Type.HIGHLIGHT, 9);
		Cache(TutorialVisualElement.Type.GENERIC, 7);
		Cache(TutorialVisualElement.Type.BLOCKER, 1);

		// Bind disable button and deactivate it
		Utils.BindComponent(ref m_disableButton, "DisableTutorialsButton", transform);
		m_disableButton.gameObject.SetActive(false);

		// Redefine singleton
		m_isntance = this;
	}

	public void Start() {
		SetState(State.IDLE);

		// Subscribe to Facebook connection event
		EventManager.OnFacebookConnect += OnFacebookConnect;
	}

	public void OnEnable() {
		EventManager.OnTutorialMessageShown += OnTutorialMessageShown;
		EventManager.OnTutorialMessageHidden += OnTutorialMessageHidden;

		EventManager.OnTutorialMessagePaused += OnTutorialMessagePaused;
		EventManager.OnTutorialMessageResumed += OnTutorialMessageResumed;
		EventManager.OnTutorialMessageReset += OnTutorialMessageReset;
	}

	public void OnDisable() {
		EventManager.OnTutorialMessageShown -= OnTutorialMessageShown;
		EventManager.OnTutorialMessageHidden -= OnTutorialMessageHidden;

		EventManager.OnTutorialMessagePaused -= OnTutorialMessagePaused;
		EventManager.OnTutorialMessageResumed -= OnTutorialMessageResumed;
		EventManager.OnTutorialMessageReset -= OnTutorialMessageReset;
	}

	public void Update() {
		// Do nothing when paused
		if(m_paused) return;

		// Update state's timer
		m_timer += Time.unscaledDeltaTime;

		// State-based actions
		switch(m_state) {
			case State.IDLE: {
				break;
			}

			case State.DELAY: {
				// Reached only after Show set a message, so m_message is not null here.
				if(m_timer >= m_message.visualProperties.delay) {
					// Animate enter?
					if(m_message.visualProperties.animateEnter) {
						SetState(State.ENTERING);
					} else {
						SetState(State.SHOWING);
					}
				}
				break;
			}

			case State.ENTERING: {
				// Animate visuals
				for(int i = 0; i < m_activeVisuals.Count; ++i) {
					// Progress runs 0 to 1 across 0.25 s; at 0.125 s the visuals get 0.5.
					m_activeVisuals[i].AnimateEnter(Easing.Apply(0f, 1f, m_timer, ENTERING_DURATION, EasingType.LINEAR));					
				}

				// Check duration
				if(m_timer >= ENTERING_DURATION) {
					SetState(State.SHOWING);
				}
				break;
			}

			case State.SHOWING: {
				// Animate visuals
				for(int i = 0; i < m_activeVisuals.Count; ++i) {
					m_activeVisuals[i].AnimateShow();
				}

				break;
			}

			case State.EXITING: {
				// Animate visuals
				for(int i = 0; i < m_activeVisuals.Count; ++i) {
					// Uses the enter duration for easing progress while the exit check uses
					// EXITING_DURATION of 0, so IDLE is entered on the first update.
					m_activeVisuals[i].AnimateExit(Easing.Apply(0f, 1f, m_timer, ENTERING_DURATION, EasingType.LINEAR));					
				}

				// Check duration
				if(m_timer >= EXITING_DURATION) {
					SetState(State.IDLE);
				}
				break;
			}
		}
	}

	private void Show(TutorialMessage message) {
		// Refresh message
		m_message = message;

		// Hide all visuals
		foreach(TutorialVisualElement visual in m_visualsPool) {
			visual.Hide();
		}

		m_activeVisuals.Clear();

		// Iterate visuals on the message and activate them
		foreach(TutorialVisualElementProperties props in m_message.visualProperties.elements) {
			// Activate visual from pool
			TutorialVisualElement visual = GetVisualElement(props.type);
			visual.Init(props, m_message.visualProperties.animateEnter);
			m_activeVisuals.Add(visual);
			visual.gameObject.SetActive(true);
		}

		// Set state
		if(m_message != null && m_message.visualProperties != null && m_message.visualProperties.delay > 0) {
			// Delay - Show after the delay is over
			SetState(State.DELAY);
		} else if(m_message != null && m_message.visualProperties != null && m_message.visualProperties.animateEnter) {
			// Animate - Start entering animation
			SetState(State.ENTERING);
		} else {
			// Just show it
			SetState(State.SHOWING);
		}
	}

	public bool visible {
		get {
			return gameObject.activeSelf;
		}
		set {
			// Just toggle game objet
			gameObject.SetActive(value);
		}
	}

	public bool showing {
		get {
			return m_state != State.IDLE;
		}
	}

	/// <summary>
	/// Messages without visual elements are ignored, leaving any current visuals as they are.
	/// </summary>
	private void OnTutorialMessageShown(TutorialMessage message) {
		// Make sure it has visual elements
		if(message == null || message.visualProperties == null || message.visualProperties.elements == null || message.visualProperties.elements.Count <= 0) return;

		// Refresh visual elemnts
		Show(message);
	}

	private void OnTutorialMessageHidden(TutorialMessage message) {
		// Is this our message?
		if(message == null || m_message != message || message.visualProperties == null || message.visualProperties.elements == null || message.visualProperties.elements.Count <= 0) return;

		// Animate exit?
		if(m_message.visualProperties.animateExit) {
			SetState(State.EXITING);
		} else {
			SetState(State.IDLE);
		}
	}

	private void OnTutorialMessagePaused(TutorialMessage message) {
		// Is this our message?
		if(m_message != message) return;

		// Check if already not paused
		if(!m_paused) {
			// Hide all visuals
			foreach(TutorialVisualElement visual in m_activeVisuals) {
				visual.Hide();
			}

			// Set as paused
			m_paused = true;
		}
	}

	private void OnTutorialMessageResumed(TutorialMessage message) {
		// Is this our message?
		if(m_message != message) return;

		// Check if paused
		if(m_paused) {
			// Show all visuals
			foreach(TutorialVisualElement visual in m_activeVisuals) {
				visual.Show();
			}

			// Set as not paused
			m_paused = false;
		}
	}

	private void OnTutorialMessageReset(TutorialMessage message) {
		// Is this our message?
		if(m_state == State.SHOWING && message == m_message) {
			// Hide it
			SetState(State.IDLE);
		}
	}

	/// <summary>
	/// Reuses an inactive pooled element of the same type and grows the pool by one when none is
	/// free.
	/// </summary>
	private TutorialVisualElement GetVisualElement(TutorialVisualElement.Type type) {
		foreach(TutorialVisualElement visual in m_visualsPool) {
			if(!visual.gameObject.activeSelf && visual.type == type) {
				return visual;
			}
		}

		// Cache a new one because we couldn't find the one we needed	
		Cache(type);

		// Return last added visual
		return m_visualsPool[m_visualsPool.Count - 1];
	}

	/// <summary>
	/// Created elements start inactive, which marks them as free for GetVisualElement.
	/// </summary>
	private void Cache(TutorialVisualElement.Type type, int count = 1) {
		for(int i = 0; i < count ; ++i) {
			TutorialVisualElement visual = TutorialVisualElementFactory.Create(type, transform);
			m_visualsPool.Add(visual);
			visual.gameObject.SetActive(false);
		}
	}

	private void OnFacebookConnect(bool firstTime) {
		// Hide the message
		SetState(State.IDLE);
	}

	/// <summary>
	/// Every transition resets the timer to zero, so each state measures its own elapsed time from
	/// entry.
	/// </summary>
	private void SetState(State state) {
		// Update state
		m_state = state;

		// Reset state timer
		m_timer = 0f;

		// Init new state (if needed)
		switch (m_state) {
			// Hides the whole pool, not just the active list, so nothing from an earlier message
			// stays on screen.
			case State.IDLE: {
				// Hide all visuals
				foreach(TutorialVisualElement visual in m_visualsPool) {
					visual.Hide();
				}
				m_activeVisuals.Clear();

				// Unpause
				m_paused = false;
				break;
			}

			// Active visuals are turned off during the delay and turned back on when ENTERING
			// or SHOWING begins.
			case State.DELAY: {
				// Hide all visuals
				foreach(TutorialVisualElement visual in m_activeVisuals) {
					visual.gameObject.SetActive(false);
				}
				break;
			}

			case State.ENTERING: {
				// Play effect
				Fabric.EventManager.Instance.PostEvent(ENTERING_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);

				// Reset pause
				m_paused = false;

				// Show all visuals
				foreach(TutorialVisualElement visual in m_activeVisuals) {
					visual.gameObject.SetActive(true);
					visual.AnimateEnter(0);
					visual.Show();
				}
				break;
			}

			case State.SHOWING: {
				foreach(TutorialVisualElement visual in m_activeVisuals) {
					// Snaps visuals to their fully entered pose, which also covers showing without
					// an enter animation.
					visual.gameObject.SetActive(true);
					visual.AnimateEnter(1);
				}
				break;
			}

			case State.EXITING: {
				// Play effect
				Fabric.EventManager.Instance.PostEvent(EXITING_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);	
				break;
			}
		}
	}
}

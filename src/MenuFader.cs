using UnityEngine;

/// <summary>
/// Full-screen fade panel. Here "fade in" goes from opaque to clear and ends hidden; "fade out"
/// goes from clear to opaque and ends showing.
/// </summary>
public class MenuFader : MonoBehaviour 
{
	//------------------------------------------------------------------------//
	// STATE DEFINITION													  	  //
	//------------------------------------------------------------------------//
	enum State	// Based on Menu's ones :D
	{
		HIDDEN,
		FADING_IN,
		SHOWING,
		FADING_OUT
	}

	public delegate void AnimationOverCallback();

	//------------------------------------------------------------------------//
	// PRIVATE MEMBERS													  	  //
	//------------------------------------------------------------------------//	
	// State control
	State m_state;
	float m_timer;
	
	// Cache panel
	UIPanel m_panel;

	AnimationOverCallback m_callback;


	// Faders
	float m_duration;

	//------------------------------------------------------------------------//
	// SINGLETON LOGIC													  	  //
	//------------------------------------------------------------------------//	
	private static MenuFader m_instance;
	
	// Public accessor
	public static MenuFader Instance
	{
		get
		{
			// Don't ASK if it exists -> assume it does!
			return m_instance;
		}
	}
	
	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	public void Awake()
	{
		// Store panel for this fader --> cache it
		m_panel = GetComponent<UIPanel>();

		// Store instance for static access
		m_instance = this;
		
		// Initialize state
		SetState(State.HIDDEN);
	}

	public void Update()
	{
		// Update timer
		m_timer += Mathf.Min(Time.unscaledDeltaTime, 0.033333335f);
		
		// On each state...
		switch(m_state)
		{
			case State.HIDDEN:
				// Do nothing
				break;
			
			case State.FADING_IN:
				m_panel.alpha = Easing.Apply(1f, 0f, m_timer, m_duration, EasingType.IN_CUBIC);
				if(m_timer >= m_duration)
				{
					// The state changes before the callback runs, so a fade started inside the
					// callback is kept.
					AnimationOverCallback callback = m_callback;
					SetState(State.HIDDEN);
					if(callback != null) callback();
				}
				break;
				
			case State.SHOWING:
				// Do nothing
				break;
			
			case State.FADING_OUT:
				m_panel.alpha = Easing.Apply(0f, 1f, m_timer, m_duration, EasingType.OUT_CUBIC);
				if(m_timer >= m_duration)
				{
					AnimationOverCallback callback = m_callback;
					SetState(State.SHOWING);
					if(callback != null) callback();
				}
				break;
		}
	}
	
	// Quick solutions to show/hide menu
	public void Show()
	{
		SetState(State.SHOWING);
	}
	
	public void Hide()
	{
		SetState(State.HIDDEN);
	}

	/// <summary>
	/// A duration of 0 or less calls the callback at once and jumps straight to the end state.
	/// </summary>
	public void FadeIn(float duration = 0.25f, AnimationOverCallback callback = null)
	{
		// Store duration and callback
		m_duration = duration;
		m_callback = callback;

		// If transition duration is 0, apply instantly
		if(m_duration <= 0f)
		{
			SetState(State.HIDDEN);
			if(callback != null) callback();
		}
		else
		{
			SetState(State.FADING_IN);
		}
	}
	
	public void FadeOut(float duration = 0.25f, AnimationOverCallback callback = null)
	{
		// Store duration and callback
		m_duration = duration;
		m_callback = callback;

		// If transition duration is 0, apply immediately
		if(m_duration <= 0f)
		{
			SetState(State.SHOWING);
			if(callback != null) callback();
		}
		else
		{
			SetState(State.FADING_OUT);
		}
	}

	// Is the fader animating?
	public bool animating
	{
		get
		{
			return ((m_state == State.FADING_OUT) || (m_state == State.FADING_IN));
		}
	} 

	public bool showing
	{
		get
		{
			// Counts as showing during a fade out as well, because that fade ends covering the
			// screen.
			return ((m_state == State.FADING_OUT) || (m_state == State.SHOWING));
		}
	} 

	//------------------------------------------------------------------------//
	// INTERNAL UTILS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Set current state.
	/// </summary>
	/// <param name="_state">New state.</param>
	void SetState(State _state)
	{
		// Store new state
		m_state = _state;

		// Initialize timer
		m_timer = 0f;

		// Change initial value
		switch(m_state)
		{
			case State.HIDDEN:
			{
				m_panel.alpha = 0f;
				// Hidden deactivates the object, and Update stops; the next Show or fade call
				// reactivates it.
				gameObject.SetActive(false);
			}break;
			
			case State.FADING_IN:
			{
				m_panel.alpha = 1f;
				gameObject.SetActive(true);
			}break;
			
			case State.SHOWING:
			{
				m_panel.alpha = 1f;
				gameObject.SetActive(true);
			}break;
			
			case State.FADING_OUT:
			{
				// A fade out starts fully transparent and eases up to alpha 1.
				m_panel.alpha = 0f;
				gameObject.SetActive(true);
			}break;
		}
	}
    
}

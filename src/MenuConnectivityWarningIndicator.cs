using UnityEngine;

/// <summary>
/// Workaround to notify the user when Unity's internetReachability check fails (NotReachable) while
/// the GameSparks connection availability is mantained.
/// This indicator is meant to show a warning when we are fairly sure the connection has been lost.
/// </summary>
public class MenuConnectivityWarningIndicator : MonoBehaviour
{
	//--------------------------------------------------------------//
	// CONSTANTS													//
	//--------------------------------------------------------------//
	private const float GRACE_PERIOD_DURATION = 3.0f;

	//--------------------------------------------------------------//
	// STATE TYPES													//
	//--------------------------------------------------------------//
	private enum State
	{
		/// <summary>
		/// Flow: MONITORING goes to GRACE_PERIOD on the first failed check; after 3 continuous
		/// seconds still disconnected it goes to SHOWING; any successful check returns it to
		/// MONITORING.
		/// </summary>
		INACTIVE = 0,
		MONITORING,
		GRACE_PERIOD,
		SHOWING
	}

	//--------------------------------------------------------------//
	// MEMBERS														//
	//--------------------------------------------------------------//
	private State m_state = State.INACTIVE;
	private float m_timer = 0;
	private int m_count = 0;

	// Cache components
	private UIPanel m_panel;

	//--------------------------------------------------------------//
	// INSTANCE ACCESS												//
	//--------------------------------------------------------------//
	private static MenuConnectivityWarningIndicator m_instance = null;
	
	public static MenuConnectivityWarningIndicator Instance
	{
		get
		{
			return m_instance;
		}
	}

	//--------------------------------------------------------------//
	// METHODS														//
	//--------------------------------------------------------------//
	public void Awake()
	{
		// Cache components
		m_panel = GetComponent<UIPanel>();
		m_panel.alpha = 1.0f;

		m_count = 0;

		// Store instance for static access
		m_instance = this;

		monitor = false;
	}
	
	private void Update()
	{
		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// On each state...
		switch(m_state)
		{
			case State.INACTIVE:
			{
				// Do nothing
			}break;

			case State.MONITORING:
			{
				if(!IsConnected())
				{
					SetState(State.GRACE_PERIOD);
				}
			}break;

			case State.GRACE_PERIOD:
			{
				// Don't show until GameSparks is initiated
				if(GameSparksManager.instance != null)
				{
					if(IsConnected())
					{
						SetState(State.MONITORING);
					}
					else if(m_timer >= GRACE_PERIOD_DURATION)
					{
						SetState(State.SHOWING);
					}
				}
			}break;

			case State.SHOWING:
			{
				if(IsConnected())
				{
					SetState(State.MONITORING);
				}
			}break;
		}
	}

	//--------------------------------------------------------------//
	// PROPERTIES													//
	//--------------------------------------------------------------//
	public bool monitor
	{
		set
		{
			// Monitoring only starts once the GameSparks manager exists; otherwise the indicator
			// stays inactive.
			SetState(value && GameSparksManager.instance != null ? State.MONITORING : State.INACTIVE);
		}
	}

	/// <summary>
	/// Are we connected?
	/// </summary>
	bool IsConnected()
	{
		// With no GameSparks manager this counts as connected. Otherwise both device reachability
		// and GameSparks availability are required.
		return (GameSparksManager.instance == null || (Application.internetReachability != NetworkReachability.NotReachable && GameSparksManager.instance.available == true));
	}

	//--------------------------------------------------------------//
	// INTERNAL UTILS												//
	//--------------------------------------------------------------//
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
			case State.INACTIVE:
			{
				m_panel.alpha = 0f;
			}break;

			case State.MONITORING:
			{		
				m_panel.alpha = 0f;
			}break;

			case State.GRACE_PERIOD:
			{
				m_panel.alpha = 0f;
			}break;

			case State.SHOWING:
			{
				// Show!
				m_panel.alpha = 1f;

				// Track how many times it's been shown, to help track the quality of the user's connection
				++m_count;
				AnalyticsManager.Instance.Report("connectivity-warning-indicator-shown", "count", m_count.ToString(), false);
			}break;
		}
	}
}

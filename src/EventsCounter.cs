using UnityEngine;

/// <summary>
/// Badge counting the active scheduled events that the player can still play, shown only from the
/// configured player rank upward.
/// </summary>
public class EventsCounter : MonoBehaviour {
	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	private const float REFRESH_INTERVAL = 1F; // Every second
	
	
	// Shortcuts
	private GameObject m_container;
	private UILabel m_label;
	
	// Other members
	private float m_lastRefresh;
	
	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Component setup.
	/// </summary>
	public void Awake() {
		// Initialize shortscuts
		Utils.BindGameObject(ref m_container, "Container", transform);
		Utils.BindComponent<UILabel>(ref m_label, "EventsCounterLabel", transform);

		// Other initializations
		m_lastRefresh = Time.realtimeSinceStartup;
		
		// Start hidden
		m_container.SetActive(false);
	}
	
	/// <summary>
	/// First update call setup.
	/// </summary>
	public void Start() {
		
	}
	
	/// <summary>
	/// This function is called when the object becomes enabled and active.
	/// </summary>
	public void OnEnable() {
		// Update UI
		Refresh();
	}
	
	/// <summary>
	/// This function is called when the behaviour becomes disabled () or inactive.
	/// </summary>
	public void OnDisable() {
	}
	
	/// <summary>
	/// Called once per frame.
	/// </summary>
	public void Update() {
		// Refresh label at a constant interval
		if(Time.realtimeSinceStartup - m_lastRefresh >= REFRESH_INTERVAL) {
			// That's the time to update!
			Refresh();
		}
	}
	
	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Refresh the UI.
	/// </summary>
	private void Refresh() {
        // While any of these sources is missing, the refresh time is left unchanged, so Update
        // retries on every frame until the data appears.
        if (LevelManager.Instance == null || LevelManager.Instance.scheduledEvents == null || Profile.Instance.scheduledEvents == null
            || ScheduleManager.Instance == null || ScheduleManager.Instance.activeEvents == null)
        {
            // An early return leaves the badge in its last state, which is hidden if no refresh
            // has succeeded yet.
            return;
        }
        
        // Update refresh control
        m_lastRefresh = Time.realtimeSinceStartup;

        // Example: a stored rank of 2 is compared as 3 against the required value.
        int playerRank = Profile.Instance.player.rank + 1; // +1 because rank 0 is level 1
        // With no config entry the threshold is 0, so every player passes the check.
        int minPlayerRankRequired = Config.Instance.GetValue<int>("ScheduledEventsRequiredPlayerRank", 0);

        if (playerRank < minPlayerRankRequired)
        {
			// Hidden below the rank threshold, whatever events happen to be open.
			m_container.SetActive(false);
			return;
		}
		
		// Get all uncompleted eventsNotifications
		int eventsCount = 0;
        // Only events that are both active in the schedule and not COMPLETED in the profile are
        // counted.
        foreach (ScheduleManager.Entry entry in ScheduleManager.Instance.activeEvents)
        {
            if (Profile.Instance.scheduledEvents.GetEventStatus(entry.id) != ProfileScheduledEvents.EventEntry.Status.COMPLETED)
            {
                eventsCount += 1;
            }
        }
					
		// Is there any uncompleted event?
		if(eventsCount > 0) {
			// Set text
			m_label.text = eventsCount.ToString();
			
			// Show counter
			m_container.SetActive(true);
		}
		
		// If everything's completed, hide the counter
		else {
			m_container.SetActive(false);
		}
	}
}

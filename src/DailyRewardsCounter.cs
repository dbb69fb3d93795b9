using UnityEngine;

/// <summary>
/// Badge that shows "1" while a daily reward can be claimed and stays hidden otherwise; it rechecks
/// once per second of real time.
/// </summary>
public class DailyRewardsCounter : MonoBehaviour {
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
		// Initialize members and shortcuts
		Utils.BindGameObject(ref m_container, "Container", transform);
		Utils.BindComponent<UILabel>(ref m_label, "DailyRewardsCounterLabel", transform);
		
		// Unscaled real time is used, so the one-second refresh keeps running while the game's
		// time scale is paused or slowed.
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
		if(Time.realtimeSinceStartup - m_lastRefresh >= REFRESH_INTERVAL && m_label != null) {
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
		// Update refresh control
		m_lastRefresh = Time.realtimeSinceStartup;

		// In case the progress gates manager is ready...
		if(ProgressGateManager.Instance != null && ProgressGateManager.Instance.initialized 
		&& BonusesManager.Instance != null
		&& BonusesManager.Instance.IsRewardAvailable()) {
			// Set text
			m_label.text = "1";
			
			// Show counter
			m_container.SetActive(true);
		} 
		
		// Otherwise, hide counter
		else {
			// The badge stays hidden until the progress gate manager has initialized, even if a
			// reward is already waiting.
			m_container.SetActive(false);
		}
	}
}

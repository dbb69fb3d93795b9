using System;
using UnityEngine;

/// <summary>
/// Badge counting free gacha pulls: machines whose free cooldown has run out, plus the player's
/// gacha tokens, capped at 99.
/// </summary>
public class FreeGachaCounter : MonoBehaviour {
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
		Utils.BindComponent<UILabel>(ref m_label, "FreeGachaCounterLabel", transform);
		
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
		// Current available gachas?
		if(GachaManager.Instance == null || GachaManager.Instance.machines == null) {
			// The refresh time is left unchanged, so this is retried on every frame until the
			// machines list exists.
			return;
		} 
		
		// Update refresh control
		m_lastRefresh = Time.realtimeSinceStartup;
		
		// Count all available free activations
		int count = 0;
		
		// A machine whose interval is zero or negative never counts as a free pull.
		foreach(GachaMachineProperties machine in GachaManager.Instance.machines) {
			// Check machine activation time
			if(machine.freeActivationInterval > TimeSpan.Zero && OnlineTimeManager.Instance.GetTime() - Profile.Instance.gacha.GetLastFreeActivation(machine.id) >= machine.freeActivationInterval) {
				count++;
			}
		}

		// Tokens are added on top of the machines' free activations, so either one alone is enough
		// to show the badge.
		count += Profile.Instance.player.gachaTokens;
		
		// Is there any free activation?
		if(count > 0 && ProgressGateManager.Instance != null && ProgressGateManager.Instance.IsOpen("gacha-free-notification")) {
			// Set text (cap to '99')
			m_label.text = Mathf.Min(99, count).ToString();
			
			// Show counter
			m_container.SetActive(true);
		} 
		
		// Otherwise, hide the counter
		else {
			// Hidden while the "gacha-free-notification" gate is closed, even when the count is
			// above zero.
			m_container.SetActive(false);
		}
	}
}

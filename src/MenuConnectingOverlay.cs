/*
 * Full-screen loading overlay reached through a static Instance. Awake caches the panel and the
 * child label named Caption, registers the instance and hides the object. Show sets the caption,
 * falling back to the localized GENERAL_LOADING string for null or empty text, activates the
 * object and pauses connectivity-warning monitoring. Hide raises the overlay-hidden event,
 * deactivates the object and resumes monitoring.
 */
using UnityEngine;

public class MenuConnectingOverlay : MonoBehaviour 
{
	private const string DEFAULT_STRING_ID = "GENERAL_LOADING";

	//--------------------------------------------------------------//
	// MEMBERS														//
	//--------------------------------------------------------------//
	private UIPanel m_panel;
	private UILabel m_label;

	//--------------------------------------------------------------//
	// INSTANCE ACCESS												//
	//--------------------------------------------------------------//
	private static MenuConnectingOverlay m_instance = null;
	
	/// <summary>
	/// Null until Awake runs; a later Awake replaces the reference.
	/// </summary>
	public static MenuConnectingOverlay Instance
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
		// Alpha is fixed at 1 because visibility is driven by the object's active flag.
		m_panel.alpha = 1.0f;
		Utils.BindComponent(ref m_label, "Caption", transform);

		// Store instance for static access
		m_instance = this;

		// Initialize state
		gameObject.SetActive(false);
	}

	public void Show(string text = null)
	{
		// Default text or custom one?
		if(string.IsNullOrEmpty(text)) text = StringManager.Instance.GetString(DEFAULT_STRING_ID);
		m_label.text = text;

		gameObject.SetActive(true);
		// Show requires MenuConnectivityWarningIndicator.Instance to exist, whereas Hide checks it
		// first.
		MenuConnectivityWarningIndicator.Instance.monitor = false;
	}

	public void Hide()
	{
		// The event is raised before deactivation, so handlers still see showing as true.
		EventManager.RaiseOnConnectingOverlayHidden();
		gameObject.SetActive(false);

		// Only if it's needed
		if(MenuConnectivityWarningIndicator.Instance != null)
		{
			MenuConnectivityWarningIndicator.Instance.monitor = true;
		}
	}

	//--------------------------------------------------------------//
	// PROPERTIES													//
	//--------------------------------------------------------------//
	public bool showing
	{
		get
		{
			// activeSelf reflects only this object's own flag, not whether its parents are active.
			return gameObject.activeSelf;
		}
	}
}

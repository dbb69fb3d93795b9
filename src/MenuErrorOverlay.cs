/*
 * Modal error overlay reached through a static Instance, with separate caption and body labels.
 * Awake caches the panel and the CaptionLabel and TextLabel children, registers the instance and
 * hides the object. Show fills the caption, using the localized GENERAL_ERROR_TITLE for null or
 * empty input, copies the body text as given, activates the object and pauses connectivity-warning
 * monitoring. Hide deactivates the object and resumes monitoring when the indicator exists.
 */
using UnityEngine;

public class MenuErrorOverlay : MonoBehaviour 
{
	private const string DEFAULT_CAPTION_STRING_ID = "GENERAL_ERROR_TITLE";
	public const float DEFAULT_DURATION = 3f;

	//--------------------------------------------------------------//
	// MEMBERS														//
	//--------------------------------------------------------------//
	private UIPanel m_panel;
	private UILabel m_captionLabel;
	private UILabel m_textLabel;

	//--------------------------------------------------------------//
	// INSTANCE ACCESS												//
	//--------------------------------------------------------------//
	private static MenuErrorOverlay m_instance = null;
	
	public static MenuErrorOverlay Instance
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
		// Alpha is fixed at 1; showing and hiding only toggle the active flag.
		m_panel.alpha = 1.0f;
		Utils.BindComponent(ref m_captionLabel, "CaptionLabel", transform);
		Utils.BindComponent(ref m_textLabel, "TextLabel", transform);
		
		// Store instance for static access
		m_instance = this;
		
		// Initialize state
		gameObject.SetActive(false);
	}

	public void Show(string caption = null, string text = null)
	{
		// Default text or custom one?
		m_captionLabel.text = string.IsNullOrEmpty(caption) ? StringManager.Instance.GetString(DEFAULT_CAPTION_STRING_ID) : caption;
		// The body text is assigned with no fallback, so a null argument is passed to the label as
		// is.
		m_textLabel.text = text;

		gameObject.SetActive(true);
		// Show requires MenuConnectivityWarningIndicator.Instance to exist; Hide checks it first.
		MenuConnectivityWarningIndicator.Instance.monitor = false;
	}

	public void Hide()
	{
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

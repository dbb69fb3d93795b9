using UnityEngine;

/// <summary>
/// Credits that scroll up automatically, plus links to the legal documents.
/// </summary>
public class GameCreditsPopup : PopupBase
{
	#region Consts
	private const float SCROLLING_DELAY = 1f;			// Seconds
	private const float SCROLL_MAX_SPEED = 80f;			// RU/s
	/// <summary>
	/// Seconds given to SmoothDamp to ease the speed toward its target.
	/// </summary>
	private const float SCROLL_SPEED_SMOOTHING_DURATION = 3f;
	#endregion

	#region Members
	//Scroll
	private float m_scrollTimer = 0f;
	private UIPanel m_scrollPanel;
	private GameObject m_scrollingElement;
	private float m_contentHeight;
	//Scroll speed 
	private float m_scrollSpeed = 0f;
	private float m_scrollSpeedSmoothing = 0f;
	#endregion
	
	// Use this for initialization
	protected override void OnInit() {
        Utils.BindComponent<UIPanel>(ref m_scrollPanel, "ScrollPanel", transform);
        Utils.BindGameObject(ref m_scrollingElement, "Credits", m_scrollPanel.transform);

        // Get the content's height from the box component
        m_contentHeight = m_scrollingElement.GetComponent<BoxCollider>().size.y;

        // Offset by the scroll panel's height to make sure it's fully clipped in its final position
        m_contentHeight -= m_scrollPanel.baseClipRegion.z;
	}
	
	// Called when the popup is shown
	protected override void OnShow(string[] param) {
		// Scroll
		m_scrollTimer = 0f;
		m_scrollSpeed = 0f;
		m_scrollSpeedSmoothing = 0f;
		m_scrollPanel.transform.localPosition = Vector3.zero;
		m_scrollPanel.clipOffset = Vector2.zero;

		// Analytics
		AnalyticsManager.Instance.Report("game-credits-popup-shown");
	}
	
	// Called when the popup gets hidden
	protected override void OnHide() {
	}
	
	// Called every frame
	protected override void OnUpdate() {
		// Check input
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(m_callback != null) {
				m_callback(true);
			}

			// Close the popup
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
			return;
		}

		// Update timer
		m_scrollTimer += Time.unscaledDeltaTime;

		// Time to scroll?
		if(m_scrollTimer >= SCROLLING_DELAY && UICamera.CountInputSources() <= 0) {
			// Only if not done yet
			if(m_scrollPanel.transform.localPosition.y < m_contentHeight) {
				// Smoothly update scrolling speed
				m_scrollSpeed = Mathf.SmoothDamp(m_scrollSpeed, SCROLL_MAX_SPEED, ref m_scrollSpeedSmoothing, SCROLL_SPEED_SMOOTHING_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);
			} else {
				// Smoothly update scrolling speed
				m_scrollSpeed = Mathf.SmoothDamp(m_scrollSpeed, 0, ref m_scrollSpeedSmoothing, SCROLL_SPEED_SMOOTHING_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);
			}

			// Update scroll
			m_scrollPanel.transform.localPosition += new Vector3(0f, m_scrollSpeed * Time.unscaledDeltaTime, 0f);
			// The panel moves up while its clip offset moves down by the same amount, which keeps
			// the clip region fixed on screen.
			m_scrollPanel.clipOffset -= new Vector2(0f, m_scrollSpeed * Time.unscaledDeltaTime);
		} else {
			// Let's reset the speed so that the scroll smoothly stops when player touches the content
			m_scrollSpeed = 0f;
		}
	}

	// Called when a button in the popup is clicked
	protected override void OnButtonClicked(string name) {
		switch(name) {
			// Terms of use
			case "EULAButton": {
				Application.OpenURL(Config.Instance.GetValue<string>("EndUserLicenseAgreementURL"));
			} break;

			// Privacy policy
			case "PrivacyPolicyButton": {
				Application.OpenURL(Config.Instance.GetValue<string>("PrivacyPolicyURL"));
			} break;

			// Close button
			case "CloseButton": {
				if(m_callback != null) {
					m_callback(true);
				}

				// Close the popup
				m_popupManager.Back();
			} break;

			// Any other button
			default: {
				if(m_callback != null) {
					m_callback(false);
				}

				// Close the popup
				m_popupManager.Back();
			} break;
		}
	}
}

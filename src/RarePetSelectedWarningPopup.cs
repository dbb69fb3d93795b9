using UnityEngine;

/// <summary>
/// Controller for the rare pet selected warning popup.
/// </summary>
public class RarePetSelectedWarningPopup : PopupBase {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	public const Pet.Rarity MINIMUM_RARITTY = Pet.Rarity.SUPER;

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// References
	private UILabel m_textLabel = null;

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Initialize the popup.
	/// </summary>
	protected override void OnInit() {
		// Store references for easier access
		Utils.BindComponent<UILabel>(ref m_textLabel, "TextLabel", transform);
	}

	/// <summary>
	/// Show the popup. Custom behaviour.
	/// </summary>
	/// <param name="_param">Optional string parameter/s to be returned in the callback and return the result of the popup.</param>
	protected override void OnShow(string[] _param) {
		// Check params
		if(_param != null && _param.Length > 0 && !string.IsNullOrEmpty(_param[0])) {
			// Without a parameter the label keeps its last text, which can be from a previous
			// showing.
			m_textLabel.text = _param[0];
		}

		// Analytics
		AnalyticsManager.Instance.Report(
			"rare-pet-selected-warning-popup-shown",
			"screenID", MenuManager.Instance.currentScreenName
		);
	}

	/// <summary>
	/// Hide the popup.
	/// </summary>
	protected override void OnHide() {
		
	}

	/// <summary>
	/// Do stuff every frame when the popup is showing.
	/// </summary>
	protected override void OnUpdate() {
		// Back button - works only when listening (i.e. animation finished)
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Notify callback of canceled event (if any)
			if(m_callback != null) m_callback(true, null);

			// Close popup
			m_popupManager.Back();

			// Notify analytics
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}

	/// <summary>
	/// One of the buttons has been clicked.
	/// </summary>
	/// <param name="_name">The name of the button that has been clicked.</param>
	protected override void OnButtonClicked(string _name) {
		// This popup calls Back before the callback, unlike most siblings, so the callback runs
		// after the popup is already hidden.
		switch(_name) {
			// Cancel button - just close the popup
			case "CloseButton": {
				// Close popup
				m_popupManager.Back();

				// Notify callback
				if(m_callback != null) m_callback(true, null);
			} break;

			// Confirm button - close popup and notify callback
			case "ContinueButton": {
				// Close popup
				m_popupManager.Back();

				// Notify callback
				if(m_callback != null) m_callback(false, null);
			} break;
		}
	}
}

using UnityEngine;

/// <summary>
/// Controller for the roster full popup.
/// </summary>
public class RosterFullPopup : PopupBase {
	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Initialize the popup.
	/// </summary>
	protected override void OnInit() {
		
	}

	/// <summary>
	/// Show the popup. Custom behaviour.
	/// </summary>
	/// <param name="_param">Optional string parameter/s to be returned in the callback and return the result of the popup.</param>
	protected override void OnShow(string[] _param) {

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
		// Callback before Back here, so the caller acts while this popup is still on the stack.
		switch(_name) {
			// Cancel button - just close the popup
			case "CloseButton": {
				// Notify callback
				if(m_callback != null) m_callback(true, null);

				// Close popup
				m_popupManager.Back();
			} break;

			// Confirm button - close popup and notify callback
			case "ConfirmButton": {
				// Notify callback
				if(m_callback != null) m_callback(false, null);

				// Close popup
				m_popupManager.Back();
			} break;
		}
	}
}

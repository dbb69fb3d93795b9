using UnityEngine;

/// <summary>
/// Plain confirmation popup: Close or Escape reports canceled = true, and any other button reports
/// false.
/// </summary>
public class GenericPopup : PopupBase
{
	// Use this for initialization
	protected override void OnInit() {
	}
	
	// Called when the popup is shown
	protected override void OnShow(string[] param) {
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
	}

	// Called when a button in the popup is clicked
	protected override void OnButtonClicked(string name) {
		switch(name) {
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

/*
 * Tells the player they lack credits and offers the store instead. Escape and Close report a
 * cancel and step back. Opening the store defers this popup's result until the store popup closes,
 * then relays the store's outcome.
 */
using UnityEngine;

public class NoCreditsPopup : PopupBase {
	protected override void OnInit() {
	}
	
	protected override void OnShow(string[] param) {
        // Show TopBar and currencies
        TopBar.Instance.currenciesOnTop = true;
	}
	
	protected override void OnHide() {
	}
	
	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Callback manager and get back
			m_callback(true, null);
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}
	
	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton": {
				// Callback manager and get back
				m_callback(true, null);
				m_popupManager.Back();
			} break;
			
			case "OpenStoreButton": {
				PopupManager.Instance.Show("StorePopup", OnStorePopupClosed, "credits");
			} break;
		}
	}

    /// <summary>
    /// Passes the store's canceled flag through unchanged, so leaving the store without buying
    /// still reports true, and Back then closes this popup as well.
    /// </summary>
    private void OnStorePopupClosed(bool canceled, string[] param) {
        if(m_callback != null)
            m_callback(canceled, null);
        m_popupManager.Back();
    }
}

using UnityEngine;

/// <summary>
/// Asks the player to enable local notifications, with text chosen by the context passed in.
/// </summary>
public class LocalNotificationsPermissionsPopup : PopupBase {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	public enum PopupContextType {
		RAID,
		STAMINA,
	}
	
	//------------------------------------------------------------------//
	// ATTRIBUTES														//
	//------------------------------------------------------------------//
	private GameObject m_container;
	private UILabel m_popupTextLabel;
	
	//------------------------------------------------------------------//
	// PARENT OVERRIDES													//
	//------------------------------------------------------------------//
	protected override void OnInit() {
		Utils.BindGameObject(ref m_container, "Frame", this.transform);
		Utils.BindComponent<UILabel>(ref m_popupTextLabel, "TextLabel", m_container.transform);
	}
	
	protected override void OnShow(string[] param) {
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			// Marked as requested before the text is chosen, so any non-empty context counts, even
			// one that matches no case.
			Profile.Instance.settings.notificationsRequested = true;
			
			// Show different text based on popup call context
			switch(param[0].ToLower())
			{
				// An unknown context keeps whatever text the label held before.
				case "raid":
				{
					m_popupTextLabel.text = StringManager.Instance.GetString("POPUP_LOCAL_NOTIFICATIONS_PERMISSIONS_RAIDS_TEXT");
				}	break;
				
				case "stamina":
				{
					m_popupTextLabel.text = StringManager.Instance.GetString("POPUP_LOCAL_NOTIFICATIONS_PERMISSIONS_STAMINA_TEXT");
				}	break;
			}
		}
		else
		{
			// Hide popup if it was called with no param
			Hide(false);
		}
	}
	
	protected override void OnHide() {
	}
	
	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Callback manager and get back
			if(m_callback != null) m_callback(true, null);
			m_popupManager.Back();
			// Raised after Back so listeners see the popup already closed.
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}
	
	protected override void OnButtonClicked(string name) {
		switch(name) {
			// Declining turns local notifications off in settings; Escape does not change the
			// setting.
			case "CloseButton": {
				// Disable local notifications from game settings
				Profile.Instance.settings.localNotifications = false;

				// Callback manager and get back
				if(m_callback != null) m_callback(true, null);
				m_popupManager.Back();
			} break;
			
			case "ConfirmButton": {
				// Ask for permissions so the plugin sets notifications button on the "enabled" state
				LocalNotificationsManager.Instance.AskForPermissionsIfNeeded();
				
				// Enable local notifications from game settings
				Profile.Instance.settings.localNotifications = true;
				
				// Callback manager and get back
				if(m_callback != null) m_callback(false, null);
				m_popupManager.Back();
			} break;
		}
		
		// Runs for every button name, including unhandled ones, so the requested flag is saved
		// too.
		Profile.Instance.Save();
	}
}

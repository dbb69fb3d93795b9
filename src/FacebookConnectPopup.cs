using UnityEngine;
using GameSparks.Core;

/// <summary>
/// Links the profile to Facebook and then reloads the player's profile from GameSparks. Steps:
/// login, GameSparks reauthentication, then profile download.
/// </summary>
public class FacebookConnectPopup : PopupBase
{	
	#region States
	private enum State
	{
		LOGIN_REQUIRED,
		CONNECTING,
		REAUTHENTICATE,
		GET_PROFILE,
		ERROR,
		DONE
	}
	#endregion

	#region Members
	private State m_state;
	private float m_timer;
	
	//Menu screen object references
	private GameObject m_loginContainer;
	#endregion
	
	// Use this for initialization
	protected override void OnInit() {
        Utils.BindGameObject(ref m_loginContainer, "LoginContainer", transform);
	}
	
	// Called when the popup is shown
    protected override void OnShow(string[] param) {
		// Only a "reset" parameter, in any case, restarts the flow; otherwise the previous state
		// and screen are kept.
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]) && param[0].ToLower() == "reset") {
			// Analytics
			AnalyticsManager.Instance.Report("facebook-connect-popup-shown");

			SetState(State.LOGIN_REQUIRED);
		}
	}
	
	// Called when the popup gets hidden
	protected override void OnHide() {
		// The overlays are global singletons, so they are hidden here to keep them from staying
		// over other menus.
		MenuConnectingOverlay.Instance.Hide();
		MenuErrorOverlay.Instance.Hide();
	}

	// Called every frame
	protected override void OnUpdate() {
		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// State specific logic
		switch(m_state) {
			case State.LOGIN_REQUIRED: {
				if(Input.GetKeyDown(KeyCode.Escape)) {
					if(m_callback != null) {
						m_callback(true);
					}

					// Close the popup
					m_popupManager.Back();
					EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
					return;
				}
			} break;

			// Moves on only after GameSparks reports ready following Reauthenticate.
			case State.REAUTHENTICATE: {
				// Wait until GS is ready
				if(GameSparksManager.instance.ready) {
					SetState(State.GET_PROFILE);
				}
			} break;

			case State.GET_PROFILE: {
				// Idle until the success or fail callback goes through
			} break;
								
			case State.ERROR: {
				// Keep the error overlay on for a little bit
				if(m_timer >= 3f) {
					MenuErrorOverlay.Instance.Hide();
					if(m_callback != null) {
						m_callback(true);
					}

					// Close the popup
					m_popupManager.Back();
				}
			} break;
		}
	}
	
	// Called when a button in the popup is clicked
	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton": {
				if(m_callback != null) {
					m_callback(true);
				}

				// Close the popup
				m_popupManager.Back();
			} break;
					
			case "ConnectButton": {
				// If the player has level 1 or has not earned any xp, connect right away; otherwise ask them to confirm overwriting their profile on server
				if(Profile.Instance.player.rank == 0 || Profile.Instance.player.xp == 0) {
					SetState(State.CONNECTING);
				} else {
					// Analytics
					AnalyticsManager.Instance.Report("facebook-profile-overwrite-warning-popup-shown");

					PopupManager.Instance.Show("FacebookOverwritePopup", OnFacebookOverwritePopupClosed);
				}
			} break;
		}
	}
		
	// Called when the user chooses to accept or cancel facebook profile overwrite
	private void OnFacebookOverwritePopupClosed(bool _canceled, string[] _param) {
		if(!_canceled) {
			SetState(State.CONNECTING);
		} else {
			if(m_callback != null) {
				m_callback(true);
			}
			m_popupManager.Back();
		}
	}
	
	/// <summary>
	/// Raises the fb login result event.
	/// </summary>
	/// <param name="success">If set to <c>true</c> success.</param>
	/// <param name="cancelled">If set to <c>true</c> cancelled.</param>
	private void OnFacebookLoginResult(bool success, bool cancelled) {
		if(success && !cancelled) {
			SetState(State.REAUTHENTICATE);
		} else if(cancelled) {
			// A cancelled login returns to the login screen instead of showing an error.
			SetState(State.LOGIN_REQUIRED);
		} else {
			SetState(State.ERROR);
		}
	}

	/// <summary>
	/// Raises the profile changed result event.	
	/// </summary>
	/// <param name="success">If set to <c>true</c> success.</param>
	/// <param name="data">Data.</param>
	private void OnGetProfile(bool success, GSData data) {
		if(!success) {
			SetState(State.ERROR);
		} else {
			// Update current user profile and refresh menu
			Profile.Instance.FromGSData(data);
			Profile.Instance.meta.isFBUser = true;
			EventManager.RaiseOnProfileLoaded();
			Profile.Instance.Save();

			// Return back to settings popup
			SetState(State.DONE);
			if(m_callback != null) {
				m_callback(false);
			}
			m_popupManager.Back();
		}
	}
	
	/// <summary>
	/// Change the popup state.
	/// </summary>
	/// <param name="state">The new popup state.</param>
	private void SetState(State state) {
		// Change state
		m_state = state;
		m_timer = 0f;
			
		// State specific logic
		switch(state) {
			case State.LOGIN_REQUIRED: {
				// Show fb login container
				m_loginContainer.SetActive(true);
				
				// Turn off connecting and error overlay if it's on
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
			} break;
					  
			case State.CONNECTING: {
				// Initiate connection
				FacebookManager.instance.Connect(OnFacebookLoginResult);

				// Display overlay
				MenuConnectingOverlay.Instance.Show();
			} break;
						
			case State.REAUTHENTICATE: {
				// Display overlay
				MenuConnectingOverlay.Instance.Show();

				// Reauthenticate with GS
				GameSparksManager.instance.Reauthenticate();
			} break;
				
			case State.GET_PROFILE: {
				// Get back user profile
				 GameSparksProfileManager.Instance.GetProfile(OnGetProfile);
			} break;

			case State.ERROR: {
				// Hide connecting overlay
				MenuConnectingOverlay.Instance.Hide();
				
				// Hide the fb login container
				m_loginContainer.SetActive(false);
				
				// Display error overlay
				MenuErrorOverlay.Instance.Show();
			} break;

			case State.DONE: {
				// Ensure error overlay is off and connecting overlay is off
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
			} break;
		}
	}
}

using UnityEngine;

using System.Collections.Generic;
using System.Text;
using GameSparks.Core;

/// <summary>
/// Settings popup.
/// </summary>
public class SettingsPopup : PopupBase {
	//------------------------------------------------------------------------//
	// ENUMS																  //
	//------------------------------------------------------------------------//	
	private enum State
	{
		IDLE = 0,
		REAUTHENTICATE,
		GET_PROFILE
	}
	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	private float m_initialEffectsVolume;
	private float m_initialMusicVolume;
	private bool m_initialNotificationsValue;

	// Various fields
	private UILabel m_versionLabel = null;
	private UILabel m_dataVersionLabel = null;
	private UILabel m_userIDLabel = null;
	private UISprite m_soundDisabledIcon = null;
	private UISprite m_musicDisabledIcon = null;
	private UIToggle m_sendNotificationsToggle = null;	
	private UIButton m_facebookConnectButton = null;
	private UIButton m_facebookDisconnectButton = null;


	//state
	private State m_state = State.IDLE;

	//------------------------------------------------------------------------//
	// PROPERTIES             												  //
	//------------------------------------------------------------------------//

	//------------------------------------------------------------------------//
	// PUBLIC METHODS           											  //
	//------------------------------------------------------------------------//



	//------------------------------------------------------------------------//
	// INTERNAL METHODS															//
	//------------------------------------------------------------------------//

	//------------------------------------------------------------------//
	// GENERIC MONOBEHAVIOUR METHODS									//
	//------------------------------------------------------------------//
	/// <summary>
	/// Component is being created.
	/// </summary>
	protected override void OnInit() {
		// Find stuff - At this stage all GameObjects supposed to exist and populated, so we can safely look for them
		Utils.BindComponent(ref m_versionLabel, "VersionLabel", this.transform);
		Utils.BindComponent(ref m_dataVersionLabel, "DataVersionLabel", this.transform);		
		Utils.BindComponent(ref m_userIDLabel, "UserIDLabel", this.transform);
		Utils.BindComponent(ref m_soundDisabledIcon, "SoundDisabledIcon", this.transform);
		Utils.BindComponent(ref m_musicDisabledIcon, "MusicDisabledIcon", this.transform);
		Utils.BindComponent(ref m_sendNotificationsToggle, "SendNotificationsToggle", this.transform);
		Utils.BindComponent(ref m_facebookConnectButton, "FacebookConnectButton", this.transform);
		Utils.BindComponent(ref m_facebookDisconnectButton, "FacebookDisconnectButton", this.transform);
		
		// Subscribe event listeners		
		m_sendNotificationsToggle.onChange.Add(new EventDelegate(OnSendNotificationsToggleChanged));
		
		// Initialize texts		
		m_versionLabel.text = Game.VERSION;
	}

	/// <summary>
	/// Popup specific implementation for the shown event.
	/// </summary>
	protected override void OnShow(string[] param) {
		// Initialize fields		
		bool FBConnected = true;

		m_userIDLabel.text = (GameSparksManager.instance != null) ? GameSparksManager.instance.uuid : string.Empty;

		m_initialEffectsVolume = Profile.Instance.settings.effectsVolume;
		m_initialMusicVolume = Profile.Instance.settings.musicVolume;
		m_initialNotificationsValue = Profile.Instance.settings.localNotifications;

		m_soundDisabledIcon.gameObject.SetActive(Profile.Instance.settings.effectsVolume <= 0);
		m_musicDisabledIcon.gameObject.SetActive(Profile.Instance.settings.musicVolume <= 0);
		m_sendNotificationsToggle.value = Profile.Instance.settings.localNotifications;
		
		m_facebookConnectButton.gameObject.SetActive(!Facebook.Unity.FB.IsLoggedIn);
		// Shows the disconnect button only while logged in; the flag compared against is always
		// true.
		m_facebookDisconnectButton.gameObject.SetActive(Facebook.Unity.FB.IsLoggedIn == FBConnected);
		// Connecting is allowed only when both the config switch and the "facebook-connect"
		// progress gate allow it; the config value is false when missing.
		m_facebookConnectButton.isEnabled = Config.Instance.GetValue<bool>("FacebookConnectEnabled", false) && ProgressGateManager.Instance.IsOpen("facebook-connect");

		if (HatchWrapper.HatchVersionManager.Instance == null)
		{
			m_dataVersionLabel.gameObject.SetActive(false);
		}
		else
		{
			m_dataVersionLabel.gameObject.SetActive(true);
			m_dataVersionLabel.text = HatchWrapper.HatchVersionManager.Instance.dataVersion;
		}

		// Analytics
		AnalyticsManager.Instance.Report("settings-popup-shown");
	}

	/// <summary>
	/// Popup specific implementation for the hidden event.
	/// </summary>
	protected override void OnHide() {
		
	}

	/// <summary>
	/// Called every frame while the popup is open.
	/// </summary>
	protected override void OnUpdate() {
		switch(m_state)
		{
			case State.IDLE:
			{
				// Open language selection popup (debug until we add it to the UI)
				if (Input.GetKeyDown(KeyCode.A)) {	// A = dAta
					PopupManager.Instance.Show("LanguageSelectionPopup", OnLanguageSelectionPopupClosed);
				}

				// Check back button
				if(Input.GetKeyDown(KeyCode.Escape)) {
					// Changes?
					if(m_initialEffectsVolume != Profile.Instance.settings.effectsVolume || 
						m_initialMusicVolume != Profile.Instance.settings.musicVolume || 
						m_initialNotificationsValue != Profile.Instance.settings.localNotifications) {
						// Save changes
						Profile.Instance.Save();
					}
					
					// Notify observers
					if(m_callback != null) {		// Can be null!
						m_callback(true, null);
					}
					
					// Hide this popup
					m_popupManager.Back();

					// Notify observers
					EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
				}
			}break;

			case State.REAUTHENTICATE:
			{
				// Waits each frame until GameSparks is ready after reauthenticating, then fetches
				// the profile.
				if (GameSparksManager.instance.ready)
				{
					SetState(State.GET_PROFILE);
				}
			}break;

			case State.GET_PROFILE:
			{
				
			}break;
		}
	}

	/// <summary>
	/// One of the menu's buttons has been pressed.
	/// </summary>
	/// <param name="_buttonName">The button's name.</param>
	protected override void OnButtonClicked(string _buttonName) {
		// Depending on the button's name...
		switch(_buttonName) {
			// Close
			case "CloseButton": {
				// Changes?
				if(m_initialEffectsVolume != Profile.Instance.settings.effectsVolume || 
					m_initialMusicVolume != Profile.Instance.settings.musicVolume || 
					m_initialNotificationsValue != Profile.Instance.settings.localNotifications) {
					// Save changes
					Profile.Instance.Save();
				}

				// Notify observers
				if(m_callback != null) {		// Can be null!
					m_callback(true, null);
				}

				// Hide this popup
				m_popupManager.Back();
			}break;
			
			case "ToggleSoundButton": {
				// Toggle volume between 0 (disabled) and 1 (enabled)
				Profile.Instance.settings.effectsVolume = Profile.Instance.settings.effectsVolume > 0 ? 0f : 1f;

				// Send new value to the sound managers!

				Fabric.EventManager.Instance.PostEvent("SFX", Fabric.EventAction.SetVolume, Profile.Instance.settings.effectsVolume);
				// Both buses get the effects volume, so menu sounds follow the same switch.
				Fabric.EventManager.Instance.PostEvent("Menus", Fabric.EventAction.SetVolume, Profile.Instance.settings.effectsVolume);	// Master Menus still delegates the volume for standalone UI bus

				// Show disabled icon if needed
				m_soundDisabledIcon.gameObject.SetActive(Profile.Instance.settings.effectsVolume <= 0);
			} break;
			
			case "ToggleMusicButton": {
				// Toggle volume between 0 (disabled) and 1 (enabled)
				Profile.Instance.settings.musicVolume = Profile.Instance.settings.musicVolume > 0 ? 0f : 1f;
				
				// Send new value to the sound managers!
				Fabric.EventManager.Instance.PostEvent("Music", Fabric.EventAction.SetVolume, Profile.Instance.settings.musicVolume);
				
				// Show disabled icon if needed
				m_musicDisabledIcon.gameObject.SetActive(Profile.Instance.settings.musicVolume <= 0);
			} break;

			case "FacebookConnectButton": {
				// connected with GameSparks?
				if (GameSparksManager.instance != null && FacebookManager.instance != null && !FacebookManager.instance.connected)
				{
					// Open FB authentication process
					PopupManager.Instance.Show("FacebookConnectPopup", OnFacebookConnectPopupClosed, "reset");
				}
			} break;
			
			case "FacebookDisconnectButton": {
				// Show confirm popup
				PopupManager.Instance.Show("FacebookDisconnectPopup", OnFacebookDisconnectPopupClosed, false);
			} break;

			case "CreditsButton": {
				m_popupManager.Show("GameCreditsPopup");
			} break;
			
			case "CommunityButton": {
				// Analytics
				AnalyticsManager.Instance.Report("settings-popup-community-button-pressed");
				
				// Open the url using the native app for that
				Application.OpenURL(Config.Instance.GetValue<string>("CommunityPageURL"));
			} break;
			
			case "SupportButton": {
				// Analytics
				AnalyticsManager.Instance.Report("settings-popup-support-button-pressed");
				
				// Open the native mailer app with the support mail address
				string supportMail = Config.Instance.GetValue<string>("SupportMailAddress");
				string subject = StringManager.Instance.GetString("POPUP_SETTINGS_SUPPORT_MAIL_TITLE");
				string emailBody = string.Format("{0}{1}", StringManager.Instance.GetString("POPUP_SETTINGS_SUPPORT_MAIL_BODY"), GetEncodedPlayerStats());
				// EscapeURL encodes spaces as "+", which mail clients show literally inside a
				// mailto link, so each "+" is changed to "%20". A literal plus is already escaped
				// as "%2B" and is left alone.
				Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", supportMail, WWW.EscapeURL(subject).Replace("+", "%20"), WWW.EscapeURL(emailBody).Replace("+", "%20")));
			} break;

			case "ChangeLanguageButton": {
				PopupManager.Instance.Show("LanguageSelectionPopup", OnLanguageSelectionPopupClosed);
			} break;
		}
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	private void SetState(State state)
	{
		m_state = state;

		switch (m_state)
		{
			case State.IDLE:
			{
				MenuConnectingOverlay.Instance.Hide();
			} break;

			case State.REAUTHENTICATE:
			{
				MenuConnectingOverlay.Instance.Show();

				GameSparksManager.instance.Reauthenticate();
			} break;

			case State.GET_PROFILE:
			{
				MenuConnectingOverlay.Instance.Show();

				//get profile
				GameSparksProfileManager.Instance.GetProfile(OnGetProfile); 
			} break;
		}
	}

	/// <summary>
	/// Request callback.
	/// </summary>
	/// <param name="_success">Successfully processed.</param>
	/// <param name="_data">Response data related to the game configuration.</param>
	private void OnGetProfile(bool _success, GSData _data)
	{
		// A failed request returns to idle and hides the connecting overlay.
		if (!_success)
		{
			// Back to idle so the popup can be closed
			SetState(State.IDLE);
		}
		else
		{
			//clear the fb user id flag
			Profile.Instance.FromGSData(_data);
			// The server profile is loaded first and the Facebook flag cleared afterwards, so the
			// flag is not overwritten by the loaded data.
			Profile.Instance.meta.isFBUser = false;
			EventManager.RaiseOnProfileLoaded();

			//save the profile with the updated flag
			Profile.Instance.Save();

			//hide the loading overlay
			MenuConnectingOverlay.Instance.Hide();

			//then ask user to quit/restart the game
			PopupManager.Instance.Show("FacebookDisconnectRestartPopup", OnFacebookDisconnectRestartPopupClosed, false);
		}
	}

	/// <summary>
	/// Message popup.
	/// </summary>
	/// <param name="_canceled">Was the operation canceled?</param>
	/// <param name="_extra">Parameter vector</param>
	private void OnFacebookDisconnectRestartPopupClosed(bool _canceled, string[] _extra) {
		// quit app!
		Application.Quit();
	}

	/// <summary>
	/// A user has been logged out succesfully from his FB account
	/// </summary>
	private void OnUserLoggedOut() {
		// Update FB-related fields
		bool FBConnected = true;
		// Refreshes the buttons from the manager's own state once logout has finished.
		m_facebookConnectButton.gameObject.SetActive(!FacebookManager.instance.connected);
		m_facebookDisconnectButton.gameObject.SetActive(FacebookManager.instance.connected == FBConnected);

		// metrics
		m_userIDLabel.text = (GameSparksManager.instance != null) ? GameSparksManager.instance.uuid : string.Empty;

		// reauthenticate with gamesparks!
		SetState(State.REAUTHENTICATE);
	}

	private void OnUserLogoutError(string _message, int _error) {
		// Do nothing?
	}

	private void OnRestorePurchasesSuccess(List<StoreItem> _items) {
		
	}

	private void OnRestorePurchasesError(string _message) {
		
	}

	/// <summary>
	/// The FB confirmation popup has been closed.
	/// </summary>
	/// <param name="_canceled">Whether the popup has been dismissed via [X] or back button (aka canceled).</param>
	private void OnFacebookConnectPopupClosed(bool _canceled, string[] _extra) {
		// If connection was successful, quit spin and jump to splash screen to enjoy automatic FB connection process
		if(GameSparksManager.instance != null && FacebookManager.instance != null && FacebookManager.instance.connected) {
			// Just in case
			MenuConnectingOverlay.Instance.Hide();

			// Hide the top bar
			TopBar.Instance.Hide();

			// Navigate to splash screen
			MenuManager.Instance.SetScreen("SplashScreen", true);

			// Close the settings popup as well
			PopupManager.Instance.Close();
		}
	}

	/// <summary>
	/// The facebook disconnect popup has been closed. 
	/// </summary>
	/// <param name="_canceled">Whether the popup has been dismissed via [X] or back button (aka canceled).</param>
	private void OnFacebookDisconnectPopupClosed(bool _canceled, string[] _extra) {
		if(!_canceled) {
			// Only confirmed disconnects log out; logout then triggers reauthentication and a
			// reloaded profile.
			FacebookManager.instance.Disconnect(OnUserLoggedOut);
		}
	}

	/// <summary>
	/// Send notifications toggle value has changed.
	/// </summary>
	private void OnSendNotificationsToggleChanged() {
		// Just change it!
		Profile.Instance.settings.localNotifications = m_sendNotificationsToggle.value;

		// If we just activated them, ensure permissions are properly set
		if(Profile.Instance.settings.localNotifications) {
			LocalNotificationsManager.Instance.AskForPermissionsIfNeeded();

			// Mark notifications as requested (whatever the result) for the re-engagement triggering to work
			Profile.Instance.settings.notificationsRequested = true;
		}
	}


	/// <summary>
	/// Language selection popup has been closed.
	/// </summary>
	/// <param name="_canceled">Whether the popup has been dismissed via [X] or back button (aka canceled).</param>
	/// <param name="_extra">null</param>
	private void OnLanguageSelectionPopupClosed(bool _canceled, string[] _extra) 
    {
        //do nothing?
	}


	/// <summary>
	/// Builds a support block: the player's ids, device, versions and progress joined into one
	/// string, Base64 encoded as UTF-8, then split into lines of at most 64 characters. Any
	/// exception gives an empty string, so the support mail is still opened.
	/// </summary>
	private string GetEncodedPlayerStats() {
		try {
			StringBuilder builder = new StringBuilder();

			// User ID(s)
			if(HatchWrapper.HatchManager.Instance != null && HatchWrapper.HatchUserManager.Instance != null && GameSparksManager.instance != null && FacebookManager.instance != null) {
				builder.AppendFormat("hatchUserID: {0} | ", HatchWrapper.HatchUserManager.Instance.GetCachedUser() == null ? "<none>" : HatchWrapper.HatchUserManager.Instance.GetCachedUser().id);
				// The Facebook user id is read only while connected, because the current access
				// token is not read otherwise.
				builder.AppendFormat("facebookUserID: {0} | ", !FacebookManager.instance.connected || string.IsNullOrEmpty(Facebook.Unity.AccessToken.CurrentAccessToken.UserId) ? "<none>" : Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
			} else {
				builder.Append("hatchUserID: <offline> | ");
				builder.Append("facebookUserID: <none> | ");
			}
			if(GameSparksManager.instance != null) {
				// The newline breaks the pipe-separated list into separate lines in the mail body.
				builder.AppendFormat("GameSparks UUID: {0}\n", GameSparksManager.instance.uuid);	// New line here to make right column bigger! otherwise support gets very hard to get working
				builder.AppendFormat("GameSparks internal ID: {0}\n", GameSparksManager.instance.gsid);
			}

			// Device
			builder.AppendFormat("deviceModel: {0} | ", SystemInfo.deviceModel);
			builder.AppendFormat("deviceOS: {0} | ", SystemInfo.operatingSystem);

			// Version
			builder.AppendFormat("binaryVersion: {0} | ", Game.VERSION);
			builder.AppendFormat("dataVersion: {0} | ", (HatchWrapper.HatchVersionManager.Instance == null || string.IsNullOrEmpty(HatchWrapper.HatchVersionManager.Instance.dataVersion)) ? "<offline>" : HatchWrapper.HatchVersionManager.Instance.dataVersion);

			// Player stats (GS requests were already done at this point)
			builder.AppendFormat("creationDate: {0} | ",  Profile.Instance.meta.createdTimestamp.ToString("yyyy-MM-dd HH:mm"));
			builder.AppendFormat("sessionCount: {0} | ", 	Profile.Instance.meta.sessions.ToString());

			builder.AppendFormat("playerRank: {0} | ", 		Profile.Instance.player.rank.ToString());
			builder.AppendFormat("playerXP: {0} | ", 		Profile.Instance.player.xp.ToString());
			builder.AppendFormat("playerCredits: {0} | ", 	Profile.Instance.player.credits.ToString());
			builder.AppendFormat("playerGold: {0} | ", 		Profile.Instance.player.gold.ToString());
			builder.AppendFormat("playerStamina: {0} | ", 	Profile.Instance.stamina.currentStamina.ToString());
			builder.AppendFormat("playerGachaTokens: {0} |",Profile.Instance.player.gachaTokens.ToString());
			builder.AppendFormat("isPayingUser: {0} | ", 	Profile.Instance.meta.isPayingUser.ToString().ToLower());
			builder.AppendFormat("powerRating: {0} | ",		Mathf.RoundToInt(Profile.Instance.teams.GetPowerRating()).ToString());
			builder.AppendFormat("maxUnlockedCampaignLevel: {0}-{1}", Profile.Instance.campaign.maxUnlockedRegion, Profile.Instance.campaign.maxUnlockedLevelInMaxUnlockedRegion);

			// Encode into a Base64 string
			string base64string = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(builder.ToString()));

			// Split into lines with a certain amount of characters, and respect the last characters as well
			int maxCharsPerLine = 64;
			StringBuilder lines = new StringBuilder();
			int numChars = base64string.Length;
			// Example: 150 characters give lines of 64, 64 and 22; the last step shrinks the line
			// length so Substring stays in range.
			for(int i = 0; i < numChars; i += maxCharsPerLine) {
				// If the amount of remaining character is not maxCharsPerLine, use only those
				if(i + maxCharsPerLine > numChars) {
					maxCharsPerLine = numChars - i;
				}
				lines.AppendLine(base64string.Substring(i, maxCharsPerLine));
			}

			// Done!
			return lines.ToString();
		} catch (System.Exception) {
			return string.Empty;
		}
	}
}

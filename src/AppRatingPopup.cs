/*
 * Asks the player to rate the app, send feedback by mail, or dismiss the prompt. Showing the popup
 * and pressing rate are both reported to AppRatingManager. Each choice reports an analytics event,
 * invokes the optional callback (true only for dismissal) and closes the popup.
 */
using UnityEngine;

public class AppRatingPopup : PopupBase {

	//======================================
	// PopupBase implementation
	//======================================
	protected override void OnInit() {}

	protected override void OnShow(string[] param) {
		AppRatingManager.Instance.OnRateAppShown();
		AnalyticsManager.Instance.Report("app-rating-popup-shown", null);
	}

	protected override void OnHide() {}

	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			AnalyticsManager.Instance.Report("app-rating-popup-dismissed");
			if(m_callback != null) {
				m_callback(true, null);
			}
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}

	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton": {
				AnalyticsManager.Instance.Report("app-rating-popup-dismissed");
				if(m_callback != null) {
					m_callback(true, null);
				}
				m_popupManager.Back();
			} break;

			case "RateButton": {
				AppRatingManager.Instance.OnAppRated();
				Application.OpenURL(AppRatingManager.Instance.appRatingUrl);
				AnalyticsManager.Instance.Report("app-rating-popup-rate-button-pressed");
				if(m_callback != null) {
					m_callback(false, null);
				}
				m_popupManager.Back();
			} break;

			case "SendFeedbackButton": {
				string mailAddress = Config.Instance.GetValue<string>("FeedbackMailAddress");
				// The subject template receives the player's uuid when GameSparksManager exists,
				// or an empty string otherwise.
				string mailTitle = string.Format(StringManager.Instance.GetString("POPUP_APP_RATING_FEEDBACK_MAIL_TITLE"), GameSparksManager.instance != null ? GameSparksManager.instance.uuid : string.Empty);
				string mailBody = string.Empty;

				AnalyticsManager.Instance.Report("app-rating-popup-send-feedback-button-pressed");
				// EscapeURL writes spaces as '+'. Replacing them with %20 gives percent-encoded
				// spaces in the mailto subject and body.
				Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", mailAddress, WWW.EscapeURL(mailTitle).Replace("+", "%20"), WWW.EscapeURL(mailBody).Replace("+", "%20")));
				
				if(m_callback != null) {
					m_callback(false, null);
				}
				m_popupManager.Back();
			} break;
		}
	}
}

using UnityEngine;
using System.Globalization;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Controller for the "Revive" popup.
/// </summary>
public class RevivePopup : PopupBase {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private static readonly Color32 COUNT_COLOR = new Color32(255, 253, 125, 255);

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// References
	private int m_reviveCost = 0;

	/// <summary>
	/// Shown only for a non-zero cost; m_buttonFreeContainer takes its place when the cost is zero.
	/// </summary>
	private GameObject m_buttonPriceContainer = null;
	private UILabel m_buttonPriceLabel = null;

	private GameObject m_buttonFreeContainer = null;

	private UILabel m_textLabel = null;

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Initialize the popup.
	/// </summary>
	protected override void OnInit() {
		// Store references for easier access
		Utils.BindGameObject(ref m_buttonPriceContainer, "ButtonPriceContainer", transform);
		Utils.BindComponent<UILabel>(ref m_buttonPriceLabel, "ButtonPriceLabel", transform);

		Utils.BindGameObject(ref m_buttonFreeContainer, "ButtonFreeContainer", transform);

		Utils.BindComponent<UILabel>(ref m_textLabel, "TextLabel", transform);
	}

	/// <summary>
	/// Show the popup. Custom behaviour.
	/// </summary>
	/// <param name="_param">Optional string parameter/s to be returned in the callback and return the result of the popup.</param>
	protected override void OnShow(string[] _param) {
		// With no parameter, cost, labels and analytics are left from the last showing, and a
		// confirm charges the previous cost.
		if(_param != null && _param.Length > 0 && !string.IsNullOrEmpty(_param[0])) {
			// Parse revive cost
			m_reviveCost = int.Parse(_param[0], CultureInfo.InvariantCulture);

			// Update labels
			m_buttonPriceLabel.text = _param[0];
			m_buttonFreeContainer.gameObject.SetActive(m_reviveCost == 0);
			m_buttonPriceContainer.gameObject.SetActive(m_reviveCost != 0);

			// Update text label
			int maxRevivesSetting = Profile.Instance.player.reviveCap;
			// maxRevivesSetting and revivesAlreadyIssued are read here but the text uses
			// Level.GetRevivesLeft.
			int revivesAlreadyIssued = Level.Instance.stats.revives;

			// Compose revives count string
			string revivesCountText = string.Format("[{0}]{1}[-]", Utils.ColorToHex(COUNT_COLOR), Level.Instance.GetRevivesLeft());

			// Set dialog text
			m_textLabel.text = string.Format(StringManager.Instance.GetString("POPUP_REVIVE_TEXT"), revivesCountText);

			// Analytics
			Dictionary<string, string> trackingParams = new Dictionary<string, string>();
			// The analytics map assumes currentWave indexes the level's waves array; out of range
			// throws before Report.
			trackingParams.Add("gameMode", LevelManager.Instance.mode.ToString().ToLower());
			trackingParams.Add("regionID", LevelManager.Instance.currentContainerID);
			trackingParams.Add("levelID", LevelManager.Instance.currentLevel.id);
			// currentWave is zero based, so the reported wave number adds one.
			trackingParams.Add("waveNumber", (Level.Instance.currentWave + 1).ToString());
			// True on the last wave, e.g. currentWave 4 with totalWaves 5.
			trackingParams.Add("isFinalWave", (Level.Instance.currentWave >= Level.Instance.totalWaves - 1).ToString());
			trackingParams.Add("isBossWave", LevelManager.Instance.currentLevel.waves[Level.Instance.currentWave].boss.ToString());
			trackingParams.Add("revivesLeft", Level.Instance.GetRevivesLeft().ToString());
			trackingParams.Add("freeRevive", (m_reviveCost == 0).ToString());
			AnalyticsManager.Instance.Report(
				"revive-popup-shown",
				trackingParams
			);
		}

		// Always show the top bar when the popup is shown
		TopBar.Instance.currenciesOnTop = true;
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
			// Close popup with cancel
			m_callback(true, null);
			// m_callback is called without a null check, so this popup must always be shown with a
			// callback.
			m_popupManager.Back();

			// Analytics
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}

	/// <summary>
	/// One of the buttons has been clicked.
	/// </summary>
	/// <param name="_name">The name of the button that has been clicked.</param>
	protected override void OnButtonClicked(string _name) {
		switch(_name) {
			// Close popup
			case "CloseButton": {
				// Callback runs before Back, so the receiver acts while this popup is still on top
				// of the stack.
				m_callback(true, null);
				m_popupManager.Back();
			} break;

			// Confirm button - pay the revive
			case "ConfirmButton": {
				// Analytics
				AnalyticsManager.Instance.Report("defeat-popup-revive-button-pressed");

				// Some validations
				// Do we have enough credits? (should always be true if this panel is shown, but just in case)
				if(Profile.Instance.player.credits >= m_reviveCost) {
					// Pay revive
					// Change in the profile
					Profile.Instance.player.credits -= m_reviveCost;
					// Credits are saved before the revive event is raised, so the spend persists
					// even if a listener throws.
					Profile.Instance.Save();

					// Notify game
					EventManager.RaiseOnLevelPlayerRevived(Level.Instance);

					// Analytics
					AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string, string>() {
						{ "amount", m_reviveCost.ToString() },
						{ "sourceScreen", this.gameObject.name },
						{ "sourceButton", "ReviveButton" }
					});
					AnalyticsManager.Instance.Report("revive-purcahsed", new Dictionary<string, string>() {
						{ "amount", m_reviveCost.ToString() },
						{ "sourceScreen", this.gameObject.name },
						{ "sourceButton", "ReviveButton" }
					});

					// Close popup
					m_callback(false, null);
					// Callback before Back, as for the cancel button.
					m_popupManager.Back();
				} else {
					// Show no credits popup
					m_popupManager.Show("NoCreditsPopup", OnNoCreditsPopupClosed, false);

					// Analytics
					AnalyticsManager.Instance.Report("insufficient-credits-popup-shown", new Dictionary<string, string>() {
						{ "source", "RevivePopup" },
						{ "missingCredits", (m_reviveCost - Profile.Instance.player.credits).ToString() }
					});
				}
			} break;
		}
	}

	/// <summary>
	/// The "No credits" popup has been closed.
	/// </summary>
	/// <param name="_canceled">Whether the popup was canceled.</param>
	/// <param name="_param">Optional return parameters.</param>
	private void OnNoCreditsPopupClosed(bool _canceled, string[] _param) {
		// Anything to do if the popup was canceled?
		// Nope!

		// If the user got some credits, buy revive as well
		if(!_canceled && Profile.Instance.player.credits >= m_reviveCost) {
			// Pay revive
			// Change in the profile
			Profile.Instance.player.credits -= m_reviveCost;
			// Credits are saved before the revive event is raised, as for the confirm button.
			Profile.Instance.Save();

			// Notify game
			EventManager.RaiseOnLevelPlayerRevived(Level.Instance);

			// Analytics
			AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string, string>() {
				{ "amount", m_reviveCost.ToString() },
				{ "sourceScreen", this.gameObject.name },
				{ "sourceButton", "ReviveButton" }
			});
			AnalyticsManager.Instance.Report("revive-purcahsed", new Dictionary<string, string>() {
				{ "amount", m_reviveCost.ToString() },
				{ "sourceScreen", this.gameObject.name },
				{ "sourceButton", "ReviveButton" }
			});

			// Close popup
			m_callback(false, null);
			m_popupManager.Back();
		}
	}
}

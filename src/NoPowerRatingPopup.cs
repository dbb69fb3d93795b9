/*
 * Warns that the team's power rating is below what the current level requires, and shows both
 * values. It reads them from LevelManager and the profile each time it opens and ignores its
 * params, then reports the gap to analytics. Escape and Close report a cancel. Edit Team is the
 * only path that reports false.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoPowerRatingPopup : PopupBase {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	protected const string ERROR_SOUND_ID = "Sound/Menus/ErrorPopup";
	
	//------------------------------------------------------------------//
	// ATTRIBUTES														//
	//------------------------------------------------------------------//
	private UILabel m_requiredLabel;
	private UILabel m_currentLabel;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	protected override void OnInit() {
		Utils.BindComponent<UILabel>(ref m_requiredLabel, "RequiredValueLabel", this.transform);
		Utils.BindComponent<UILabel>(ref m_currentLabel, "CurrentValueLabel", this.transform);
	}
	
	/// <summary>
	/// Both values are rounded with RoundToInt before being formatted with thousands separators, so
	/// a required 1234.6 shows as 1,235. missingPR is the difference of the two rounded values:
	/// 1,235 minus 1,100 gives 135. It goes negative if the popup opens when the rating already
	/// suffices.
	/// </summary>
	protected override void OnShow(string[] param) {
		// Set GUI numbers
		m_requiredLabel.text	= string.Format("{0:n0}", Mathf.RoundToInt(LevelManager.Instance.currentLevel.requiredPowerRating));
		m_currentLabel.text		= string.Format("{0:n0}", Mathf.RoundToInt(Profile.Instance.teams.GetPowerRating()));
		
		// Hide TopBar buttons
		TopBar.Instance.currenciesOnTop = false;

		// Track analytics!
		AnalyticsManager.Instance.Report("insufficient-power-rating-popup-shown", new Dictionary<string, string> {
			{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
			{ "regionID", LevelManager.Instance.currentContainerID },
			{ "levelID", LevelManager.Instance.currentLevel.id },
			{ "requiredPR", Mathf.RoundToInt(LevelManager.Instance.currentLevel.requiredPowerRating).ToString() },
			{ "currentPR", Mathf.RoundToInt(Profile.Instance.teams.GetPowerRating()).ToString() },
			{ "missingPR", (Mathf.RoundToInt(LevelManager.Instance.currentLevel.requiredPowerRating) - Mathf.RoundToInt(Profile.Instance.teams.GetPowerRating())).ToString() }
		});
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
			
			// Reports false rather than true, which tells the caller the player chose to act
			// instead of dismissing the popup.
			case "EditTeamButton": {
				m_callback(false, null);
				m_popupManager.Back();
			} break;
		}
	}

	/// <summary>
	/// Replaces the base show sound with the shared error sound id.
	/// </summary>
	protected override string showSoundID {
		get { return ERROR_SOUND_ID; }
	}
}

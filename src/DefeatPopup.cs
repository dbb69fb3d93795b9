using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shown when a level is lost. Escape abandons the game, and any button retries the level.
/// </summary>
public class DefeatPopup : PopupBase
{
	// Use this for initialization
	protected override void OnInit() {
	}

	// Called when the popup is shown
    protected override void OnShow(string[] param) {
		// Analytics
		AnalyticsManager.Instance.Report("defeat-popup-shown", new Dictionary<string, string> {
			{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
			{ "regionID", LevelManager.Instance.currentContainerID },
			{ "levelID", LevelManager.Instance.currentLevel.id }
		});
	}
	
	// Called when the popup gets hidden
	protected override void OnHide() {
	}

	// Called every frame
	protected override void OnUpdate() {
		// Check input
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Same as leave game: Let the caller know we're done here, abandon game
			m_callback(true);

			// Close the popup
			m_popupManager.Back();
			// m_callback is called without a null check here, so callers must always pass one.
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
			return;
		}
	}

	// Called when a button in the popup is clicked
	protected override void OnButtonClicked(string name) {
		// Let the caller know we're done here, player chose to retry game level
		m_callback(false);

		// Close the popup
		m_popupManager.Back();
	}
}

/*
 * Shows a pet's current level against its level count, for the roster slot whose index comes as
 * the first param. The slot's pet id selects the PetProperties that supply the maximum. Close and
 * Escape report a cancel, and Upgrade reports false.
 */
using UnityEngine;

public class NotMaxLevelPopup : PopupBase {
	private ProfileRoster.Slot m_slot;
	private PetProperties m_petProperties;
	
	private static readonly Color32 INSUFFICIENT_LEVEL_COLOR = new Color32(191, 36, 41, 255);
	private UILabel 	m_levelLabel;
	
	protected override void OnInit() {
		Utils.BindComponent<UILabel>(ref m_levelLabel, "LevelLabel", this.transform);
	}
	
	protected override void OnShow(string[] param) {
		// Get refs to needed data
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			// A missing or empty param skips this whole block, so the label keeps whatever it
			// showed last time.
			int slotIdx = int.Parse(param[0], System.Globalization.CultureInfo.InvariantCulture);
			
			 m_slot = Profile.Instance.roster.GetSlot(slotIdx);
			m_petProperties = PetManager.Instance.GetProperties(m_slot.petID);
			
			// Update pet level label
			string levelTmpl = string.Format(
				"[{0}]{1}[-]/{2}",
				Utils.ColorToHex(INSUFFICIENT_LEVEL_COLOR),
				m_slot.level + 1,
				m_petProperties.levels.Length
			);
			
			// The stored level is shown plus one, so a slot level of 4 with 10 entries in levels
			// gives "5/10", with the 5 wrapped in colour markup. The result fills the localized
			// format string.
			m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), levelTmpl);
		}
	}
	
	protected override void OnHide() {
	}
	
	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Callback manager and get back
			if(m_callback != null) m_callback(true, null);
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}
	
	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton": {
				// Callback manager and get back
				if(m_callback != null) m_callback(true, null);
				m_popupManager.Back();
			} break;
			
			case "UpgradeButton": {
				// Callback manager and get back
				if(m_callback != null) m_callback(false, null);
				m_popupManager.Back();
			} break;
		}
	}
}

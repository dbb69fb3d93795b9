/*
 * Sells one extra roster slot for credits. OnShow prices the slot and caches the price in
 * m_slotCost. OnButtonClicked then either charges the player or opens a no-credits popup, and
 * OnNoCreditsPopupClosed retries the same purchase at the cached price when that popup closes. The
 * callback's first argument is true when the popup is closed without buying and false once a slot
 * has been bought.
 */
using UnityEngine;
using System.Collections.Generic;

public class AddSlotConfirmationPopup : PopupBase {

	//======================================
	// Members
	//======================================
	// Internal
	int m_slotCost = 0;

	// UI
	UILabel m_buttonPriceLabel = null;

	//======================================
	// PopupBase implementation
	//======================================
	protected override void OnInit() {
		Utils.BindComponent<UILabel>(ref m_buttonPriceLabel, "ButtonPriceLabel", transform);
	}

	protected override void OnShow(string[] param) {
		// The price rises by one for each slot already bought and is capped by the config maximum.
		// For example, a base of 10 with 3 slots bought gives 13, and a maximum of 12 would lower
		// that to 12.
		m_slotCost = Config.Instance.GetValue<int>("RosterSlotCostBase") + Profile.Instance.player.rosterSlotsPurchased;
		m_slotCost = Mathf.Min(m_slotCost, Config.Instance.GetValue<int>("RosterSlotCostMax"));
		m_buttonPriceLabel.text = string.Format("{0:n0}", m_slotCost);
		TopBar.Instance.currenciesOnTop = true;
	}

	protected override void OnHide() {}

	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			m_callback(true, null);
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}

	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton": {
				m_callback(true, null);
				m_popupManager.Back();
			} break;

			case "BuyButton": {
				// The balance is checked against the cached price, so the charge matches the
				// label. When credits fall short, a no-credits popup opens and this popup stays
				// open until that one closes.
				if(Profile.Instance.player.credits >= m_slotCost) {
					// Success
					Profile.Instance.player.credits -= m_slotCost;
					Profile.Instance.player.rosterCapacity += 1;
					Profile.Instance.player.rosterSlotsPurchased += 1;
					AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string,string> {
						{ "amount", m_slotCost.ToString() },
						{ "sourceScreen", gameObject.name },
						{ "sourceButton", "BuyButton" }
					});
					AnalyticsManager.Instance.Report("roster-slot-purchased", new Dictionary<string,string> {
						{ "amount", m_slotCost.ToString() },
						{ "sourceScreen", gameObject.name },
						{ "sourceButton", "BuyButton" }
					});

					// The profile is saved before the callback and Back run, so the new capacity
					// and purchase count are persisted first.
					Profile.Instance.Save();
					m_callback(false, null);
					m_popupManager.Back();
				} else {
					// Failed, insufficient credits to buy
					m_popupManager.Show("NoCreditsPopup", OnNoCreditsPopupClosed, false);
					AnalyticsManager.Instance.Report("insufficient-credits-popup-shown", new Dictionary<string,string> {
						{ "source", "AddSlotConfirmationPoupup"	},
						{ "missingCredits",  (m_slotCost - Profile.Instance.player.credits).ToString() }
					});
				}
			} break;
		}
	}

	void OnNoCreditsPopupClosed(bool canceled, string[] param) {
		// The slot is bought only when the no-credits popup was not cancelled and the balance now
		// covers the cached price. Otherwise this popup also closes, reporting cancellation.
		if(!canceled && Profile.Instance.player.credits >= m_slotCost) {

			// Success
			Profile.Instance.player.credits -= m_slotCost;
			Profile.Instance.player.rosterCapacity += 1;
			Profile.Instance.player.rosterSlotsPurchased += 1;
			Profile.Instance.Save();
			AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string,string> {
				{ "amount", m_slotCost.ToString() },
				{ "sourceScreen", gameObject.name },
				{ "sourceButton", "BuyButton" }
			});
			AnalyticsManager.Instance.Report("roster-slot-purchased", new Dictionary<string,string> {
				{ "amount", m_slotCost.ToString() },
				{ "sourceScreen", gameObject.name },
				{ "sourceButton", "BuyButton" }
			});

			m_callback(false, null);
			m_popupManager.Back();
		} else {
			m_callback(true, null);
			m_popupManager.Back();
		}
	}
}

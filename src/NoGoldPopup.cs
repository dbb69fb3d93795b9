using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Offers the missing gold, passed as the first param, in exchange for credits.
/// </summary>
public class NoGoldPopup : PopupBase {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	protected const string ERROR_SOUND_ID = "Sound/Menus/ErrorPopup";
	
	//------------------------------------------------------------------//
	// ATTRIBUTES														//
	//------------------------------------------------------------------//
	private int m_goldValue = 0;
	private int m_creditsPrice = 0;
	private UILabel m_goldValueLabel;
	private UILabel m_creditsPriceLabel;
	
	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	protected override void OnInit() {
		Utils.BindComponent<UILabel>(ref m_goldValueLabel, "GoldValueLabel", this.transform);
		Utils.BindComponent<UILabel>(ref m_creditsPriceLabel, "ButtonPriceLabel", this.transform);
	}
	
	protected override void OnShow(string[] param) {
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			// Parse the gold value making sure it doesn't throw an exception
			try {
				// Unparsable text falls back to 0 gold and a price of 0.
				m_goldValue = int.Parse(param[0], System.Globalization.CultureInfo.InvariantCulture);
			} catch(System.Exception) {
				m_goldValue = 0;
			}
			
			// Compute gold price. Always round it up to allow the user to get that amount of gold
			m_creditsPrice = Mathf.CeilToInt(m_goldValue / Config.Instance.GetValue<float>("GoldPerCredit", 1f));
			
			// Initialize labels
			m_goldValueLabel.text 	= string.Format("{0:n0}?", m_goldValue);
			m_creditsPriceLabel.text= string.Format("{0:n0}", m_creditsPrice);
		}
		
        // Show TopBar and currencies
        TopBar.Instance.currenciesOnTop = true;

		// Track analytics!
		AnalyticsManager.Instance.Report("insufficient-gold-popup-shown", new Dictionary<string, string> {
			{ "screenID", MenuManager.Instance.currentScreenName},
			{ "missingGold", m_goldValue.ToString()},
			{ "creditsPrice", m_creditsPrice.ToString()}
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
			
			case "BuyButton": {
				// Check if the player can afford the purchase
				if(Profile.Instance.player.credits >= m_creditsPrice) {
					// Make the purchase
					Profile.Instance.player.credits -= m_creditsPrice;
					Profile.Instance.player.gold += m_goldValue;
					
					// Track analytics!
					AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string, string> {
						{ "amount", m_creditsPrice.ToString() },
						{ "sourceScreen", 	gameObject.name },
						{ "sourceButton", 	"BuyButton"	}
					});
				
					// Track analytics!
					AnalyticsManager.Instance.Report("gold-added", new Dictionary<string, string> {
						{ "amount", m_goldValue.ToString() },
						{ "sourceButton", 	UIButton.current.name	},
						{ "sourceEvent", 	"insufficient-gold-popup"},
						{ "sourceType", string.Empty},
						{ "sourceName", string.Empty}
					});
				
					// Callback manager and get back
					m_callback(false, null);
					m_popupManager.Back();
				} else {
					// Open no credits popup and force "confirm" result to run buy callback code
					m_popupManager.Show("NoCreditsPopup", OnNoCreditsPopupClosed);

					// Track analytics!
					AnalyticsManager.Instance.Report("insufficient-credits-popup-shown", new Dictionary<string, string> {
						{ "source", "NoGoldPopup" },
						{ "missingCredits", (m_creditsPrice - Profile.Instance.player.credits).ToString() }
					});
				}
			} break;
		}
	}

	protected override string showSoundID {
		get { return ERROR_SOUND_ID; }
	}

	/// <summary>
	/// NoCreditsPopup callback.
	/// </summary>
	private void OnNoCreditsPopupClosed(bool canceled, string[] param) {
		// Credits are rechecked because the player may close the credits popup without buying
		// enough.
		if( !canceled && Profile.Instance.player.credits >= m_creditsPrice ) {
			// Successfully bought more credits! Do the purchase now.
			// Make the purchase
			Profile.Instance.player.credits -= m_creditsPrice;
			Profile.Instance.player.gold += m_goldValue;

			// Track analytics!
			AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string, string> {
				{ "amount", m_creditsPrice.ToString() },
				{ "sourceScreen", 	gameObject.name },
				{ "sourceButton", 	"BuyButton"	}
			});
		
			// Track analytics!
			AnalyticsManager.Instance.Report("gold-added", new Dictionary<string, string> {
				{ "amount", m_goldValue.ToString() },
				{ "sourceButton", 	UIButton.current.name	},
				{ "sourceEvent", 	"insufficient-gold-popup"},
				{ "sourceType", string.Empty},
				{ "sourceName", string.Empty}
			});

			// Trigger callback and close the popup
			m_callback(false, null);
			m_popupManager.Back();
		} else {
            // Trigger callback and close the popup
			m_callback(true, null);
			m_popupManager.Back();
		}
	}
}

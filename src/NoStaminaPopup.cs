using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sells stamina for credits, either refilling to the cap or buying the required amount above it.
/// </summary>
public class NoStaminaPopup : PopupBase {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private enum Action {
		REFILL = 0,
		BUY_MISSING
	}

	private const string STORE_ITEM_ID = "item-stamina-refill";
	protected const string ERROR_SOUND_ID = "Sound/Menus/ErrorPopup";
	
	//------------------------------------------------------------------//
	// ATTRIBUTES														//
	//------------------------------------------------------------------//
	private GameObject m_buttonPriceContainer;
	private UILabel m_buttonCaptionLabel;
	private UILabel m_buttonPriceLabel;
	
	private Action m_action;
	private int m_staminaRequired = 0;
	private int m_price = 0;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	protected override void OnInit() {
		Utils.BindGameObject(ref m_buttonPriceContainer, "ButtonPriceContainer", this.transform);
		Utils.BindComponent<UILabel>(ref m_buttonCaptionLabel, "ButtonCaptionLabel", this.transform);
		Utils.BindComponent<UILabel>(ref m_buttonPriceLabel, "ButtonPriceLabel", this.transform);
	}
	
	protected override void OnShow(string[] param) {
		// Get parameters
		if( param == null || param.Length <= 0 || string.IsNullOrEmpty(param[0]) )
			return;
		// Invariant culture parse; bad text throws. Empty params leave the previous action and
		// price.
		m_staminaRequired = int.Parse(param[0], System.Globalization.CultureInfo.InvariantCulture);
		
		// Requirement above the cap means a refill cannot suffice, so exactly that amount is sold.
		if( m_staminaRequired > Profile.Instance.player.staminaCap ) {
			// Buy the stamina the user is missing
			m_action = Action.BUY_MISSING;

			// Compute stamina refill price
			int priceTarget = Config.Instance.GetValue<int>("StaminaRefillMinimumPrice", 0);
			// Price is stamina divided by stamina per credit, rounded up, with a configured
			// minimum. Example: 30 stamina at 2 per credit gives 15, or the minimum if higher.
			m_price = Mathf.Max(priceTarget, Mathf.CeilToInt(m_staminaRequired / Config.Instance.GetValue<float>("StaminaPerCredit", 0f)));
			m_buttonCaptionLabel.text = StringManager.Instance.GetString("POPUP_NO_STAMINA_BUY_BUTTON");
		} else {
			// Refill stamina up to the cap
			m_action = Action.REFILL;
			
			// Compute stamina refill price
			int priceTarget = Config.Instance.GetValue<int>("StaminaRefillMinimumPrice", 0);
			// Prices the whole cap regardless of current stamina.
			m_price = Mathf.Max(priceTarget, Mathf.CeilToInt(Profile.Instance.player.staminaCap / Config.Instance.GetValue<float>("StaminaPerCredit", 0f)));
			m_buttonCaptionLabel.text = StringManager.Instance.GetString("POPUP_NO_STAMINA_REFILL_BUTTON");
		}

		// Set GUI
		m_buttonPriceLabel.text = string.Format("{0:n0}", m_price);
		
        // Show TopBar and currencies
        TopBar.Instance.currenciesOnTop = true;

		// Track analytics!
		AnalyticsManager.Instance.Report("insufficient-stamina-popup-shown", new Dictionary<string, string> {
			{ "screenID", MenuManager.Instance.currentScreenName},
			{ "missingStmina", (LevelManager.Instance.currentLevel.staminaCost - Profile.Instance.stamina.currentStamina).ToString()},
			{ "creditsPrice", m_price.ToString()}
		});
	}
	
	protected override void OnHide() {
	}
	
	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Track analytics!
			AnalyticsManager.Instance.Report("insufficient-stamina-popup-declined");

			// Callback manager and get back
			m_callback(true, null);
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}
	
	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton": {
				// Track analytics!
				AnalyticsManager.Instance.Report("insufficient-stamina-popup-declined");

				// Callback manager and get back
				m_callback(true, null);
				m_popupManager.Back();
			} break;
			
			case "BuyButton": {
				// Track analytics!
				AnalyticsManager.Instance.Report("insufficient-stamina-popup-accepted");

				// Check if the player can afford the purchase
				if(Profile.Instance.player.credits >= m_price) {
					// Make the purchase
					Profile.Instance.player.credits -= m_price;

					//Set current stamina to required amount
					if(m_action == Action.BUY_MISSING)
						Profile.Instance.stamina.currentStamina = m_staminaRequired;
					else
						Profile.Instance.stamina.currentStamina = Profile.Instance.player.staminaCap;

					// Save profile!
					Profile.Instance.Save();
					
					// Track analytics!
					AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string, string> {
						{ "amount", m_price.ToString() },
						{ "sourceScreen", 	gameObject.name },
						{ "sourceButton", 	"BuyButton"	}
					});

					// Callback manager and get back
					m_callback(false, null);
					m_popupManager.Back();
				} else {
					// Open no credits popup and force confirm result to run buy callback code
					m_popupManager.Show("NoCreditsPopup", OnNoCreditsPopupClosed);

					// Track analytics!
					AnalyticsManager.Instance.Report("insufficient-credits-popup-shown", new Dictionary<string, string> {
						{ "source", "NoStaminaPopup" },
						{ "missingCredits", (m_price - Profile.Instance.player.credits).ToString() }
					});
				}
			} break;
		}
	}

	protected override string showSoundID {
		get { return ERROR_SOUND_ID; }
	}
	
	private void OnNoCreditsPopupClosed(bool canceled, string[] param) {
		// Credits are rechecked since the store may have been closed without buying.
		if( !canceled && Profile.Instance.player.credits >= m_price )
		{
			// Make the purchase
			Profile.Instance.player.credits -= m_price;

			//Set current stamina to required amount
			if(m_action == Action.BUY_MISSING)
				Profile.Instance.stamina.currentStamina = m_staminaRequired;
			else
				Profile.Instance.stamina.currentStamina = Profile.Instance.player.staminaCap;

			// Save profile!
			Profile.Instance.Save();
			
			// Track analytics!
			AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string, string> {
				{ "amount", m_price.ToString() },
				{ "sourceScreen", 	gameObject.name },
				{ "sourceButton", 	"BuyButton"	}
			});

			// Callback manager and get back
			m_callback(false, null);
			m_popupManager.Back();
		}
		else
		{
			// Callback manager and get back
			m_callback(true, null);
			m_popupManager.Back();
		}
	}
}

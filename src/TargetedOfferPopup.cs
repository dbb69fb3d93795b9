using UnityEngine;
using System.Collections.Generic;

public class TargetedOfferPopup : PopupBase
{
	// Data
	private enum State
	{
		IDLE,
		PURCHASING,
		ERROR
	}

	private State					m_state;
	private float					m_timer;

    // Offer info
    private UILabel				m_titleLabel;
	private UILabel					m_descriptionLabel;
	private UITexture				m_itemIcon;
    private MenuTextureFromHatch	m_itemIconFromHatch;
    private UILabel					m_timerLabel;
    private UISprite				m_highlightIcon;
    private UILabel					m_highlightLabel;
    private UILabel					m_highlightLabel2;
    private GameObject				m_timerContainer;
    
    // Buy button
    private UIButton				m_buyButton;
    private GameObject				m_buyButtonRealMoneyContainer;
    private UISprite				m_buyButtonPriceIcon;
	private UILabel					m_buyButtonPriceLabel;

    // Offer-related info
    private TargetedOffer			m_targetedOffer;
    private StoreItem				m_item;

    /// <summary>
	/// Called from ManagersManager(). Do whatever you need to do in order to initialize your screen. Called just once in the lifetime of the game.
	/// </summary>
	protected override void OnInit() {
		Utils.BindComponent(ref m_titleLabel, "TitleLabel", transform);
		Utils.BindComponent(ref m_descriptionLabel, "DescriptionLabel", transform);
		Utils.BindComponent(ref m_itemIcon, "ItemIcon", transform);
        // Read straight from the icon object; OnShow relies on this component being present.
        m_itemIconFromHatch = m_itemIcon.gameObject.GetComponent<MenuTextureFromHatch>();
        Utils.BindComponent(ref m_highlightIcon, "HighlightIcon", transform);
        Utils.BindComponent(ref m_highlightLabel, "HighlightLabel", transform);
        Utils.BindComponent(ref m_highlightLabel2, "HighlightLabel2", transform);
        Utils.BindGameObject(ref m_timerContainer, "TimerContainer", transform);
        Utils.BindComponent(ref m_timerLabel, "TimerLabel", m_timerContainer.transform);

        Utils.BindComponent(ref m_buyButton, "BuyButton", transform);
        Utils.BindGameObject(ref m_buyButtonRealMoneyContainer, "BuyButtonRealMoneyContainer", m_buyButton.transform);
        Utils.BindComponent(ref m_buyButtonPriceLabel, "ButtonPriceLabel", m_buyButtonRealMoneyContainer.transform);
	}
		
	/// <summary>
	/// Called just after Show(), after all popups called from this one have been closed. The actual moment the player can access your screen.
	/// </summary>
	/// <param name="_params">Optional params set when requesting your popup to be shown.</param>
	protected override void OnShow(string[] _params) {
        // Get some initial data
        m_targetedOffer = TargetedOffersManager.Instance.availableTargetedOffer;
        // With no valid offer the labels keep the content from the last showing, but the state is
        // still reset.
        if(m_targetedOffer != null && !string.IsNullOrEmpty(m_targetedOffer.productId)) {
            // Only credits
            m_item = StoreManager.Instance.GetItem(StoreItem.Type.CREDITS, m_targetedOffer.productId);

            // If item is available, refresh popup
            if(m_item != null) {
				// Download item icon
                m_itemIconFromHatch.Download(m_item.iconPathLarge);

                // Item name/description only displayed, no need to store them on member variables
                m_titleLabel.text = m_item.title;
                m_descriptionLabel.text = m_item.description;

				m_buyButtonPriceLabel.text = m_item.priceString;

				// Highlight (if any) has two parts:
				// - the actual label: extra stuff
				// - the dot on the top which color depends on the highlight type: standard/new stuff
                // If HighlightIcon is null, it's not supported, skip 
                if(m_item.highlight != null && m_highlightIcon != null && m_highlightLabel != null && m_item.highlight.type != StoreItemHighlight.Type.NONE) {             
					// Set highlight text and activate root if needed
					m_highlightLabel.text = m_item.highlight.text0;
                    m_highlightLabel2.text = m_item.highlight.text1;
                    m_highlightIcon.gameObject.SetActive(true);
                    m_highlightLabel.gameObject.SetActive(true);
                    m_highlightLabel2.gameObject.SetActive(true);
				} else {
					// Hide highlight root container (if it's already activated)
                    if(m_highlightIcon != null)
						m_highlightIcon.gameObject.SetActive(false);
                    if(m_highlightLabel != null)
						m_highlightLabel.gameObject.SetActive(false);
                    if(m_highlightLabel2 != null)
						m_highlightLabel2.gameObject.SetActive(false);
				}

                // Track event
                AnalyticsManager.Instance.Report("targeted-offer-popup-shown", new Dictionary<string, string>{
                    { "offerID",    m_targetedOffer.id },
                    { "productID",  m_targetedOffer.productId },
                    { "daysLeft",   (m_targetedOffer.endDate - OnlineTimeManager.Instance.GetTime()).TotalDays.ToString() },
                    { "firstTime",  (m_targetedOffer.state != TargetedOffer.State.SEEN).ToString() }
                });

                // Update targeted offer state
                m_targetedOffer.MarkAsSeen();

				// Initialize remaining time label
				RefreshTimerLabel();
            }
        }

		// Reset internal state
		SetState(State.IDLE);
	}
	
	/// <summary>
	/// Called just after Close(), after its closing anim has finished. The actual moment the player can no longer access your screen.
	/// </summary>
	protected override void OnHide() {
        // Clean up targeted offer and item refs
        m_targetedOffer = null;
        m_item = null;
	}
	
	
	/// <summary>
	/// Called every frame.
	/// </summary>
	protected override void OnUpdate() {
		// Timer
		m_timer += Time.unscaledDeltaTime;

		// Refresh timer
		if(m_targetedOffer != null && m_displayState == PopupBase.DisplayState.SHOWING) {
			// Updated every frame only while fully shown, so the countdown stops during the open
			// and close animations.
			RefreshTimerLabel();
		}

		// Depending on state...
		switch(m_state) {
			case State.IDLE: {
				// If we're the active popup and the escape button has been pressed, simulate OK button
				if(Input.GetKeyDown(KeyCode.Escape) && !MenuConnectingOverlay.Instance.showing && !MenuErrorOverlay.Instance.showing) {
					// Directly do OK pressed stuff
					if(m_callback != null) m_callback(true, null);
					m_popupManager.Back();

					// Notify listeners
					EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
				}
			} break;

			case State.PURCHASING: {
				// If reconnection is taking too long, show panel as is
				if(ConnectionErrorNotification.Instance.showing) {
					MenuConnectingOverlay.Instance.Hide();
				}
			} break;

			case State.ERROR: {
				if(m_timer >= 3f) {
					SetState(State.IDLE);
				}
			} break;
		}
	}
	
	/// <summary>
	/// A button with the given name has been pressed.
	/// </summary>
	/// <param name="_name">Button name.</param>
	protected override void OnButtonClicked(string _name) {
		// Ignore during non-idle states
		if(m_state != State.IDLE) return;

		// Depending on the button name..
		switch(_name) {
			case "CloseButton": {
				// Directly do OK pressed stuff
				if(m_callback != null) m_callback(true, null);
				m_popupManager.Back();
			} break;

			case "BuyButton": {
                // Can this item be purchased?
                StoreManager.PurchaseResult result;
                // If the purchase cannot go ahead, the press does nothing and there is no prompt
                // for missing funds.
                if(StoreManager.Instance.CanPurchase(m_item, out result)) {
                    // Proceed with purchase
                    SetState(State.PURCHASING);
                    StoreManager.Instance.Purchase(m_item, OnItemPurchased);
                }
			} break;
		}        
	}
	
	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//
	private void OnItemPurchased(List<StoreItem> items, StoreManager.PurchaseResult result) {
		// Cancel?
        if(result == StoreManager.PurchaseResult.ERROR_CANCELED) {
            // Just go back to IDLE state
            SetState(State.IDLE);
            return;
        }

		// Error?
		if(result != StoreManager.PurchaseResult.SUCCESS
        || items == null || items.Count <= 0 || items[0] == null) {
            SetState(State.ERROR);
            return;
        }

        // Just go back to IDLE state
        SetState(State.IDLE);

        // Track event
        AnalyticsManager.Instance.Report("targeted-offer-item-purchased", new Dictionary<string, string>{
            { "offerID",    m_targetedOffer.id },
            { "productID",  m_targetedOffer.productId },
            { "daysLeft",   (m_targetedOffer.endDate - OnlineTimeManager.Instance.GetTime()).TotalDays.ToString() }
        });

		if(m_callback != null) {
			m_callback(false, null);
		}

		// Unlike the store popup, this one always closes after a successful purchase, with or
		// without a callback.
		m_popupManager.Back();
	}
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Update the remaining time label.
	/// </summary>
	private void RefreshTimerLabel() {
		// Skip if not all required variables are set
		if(m_timerLabel == null
		|| !StringManager.Instance.initialized
		|| !m_timerContainer.activeSelf) return;

		// Refresh label
		System.TimeSpan _remainingTime = m_targetedOffer.endDate - OnlineTimeManager.Instance.GetTime();
		// An expired offer shows zero minutes and zero seconds instead of a negative time.
		if(_remainingTime.TotalSeconds <= 0) {
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_MINUTES"), 0, 0);
		} else if(_remainingTime.TotalDays >= 1) {
			// Above one day only days and hours are shown; 1 day 5 h 30 min shows as 1 and 5.
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_DAYS"), _remainingTime.Days, _remainingTime.Hours);
		} else if(_remainingTime.TotalHours >= 1) {
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_HOURS"), _remainingTime.Hours);
		} else {
			// Under an hour shows minutes and seconds, for example 59 and 12.
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_MINUTES"), _remainingTime.Minutes, _remainingTime.Seconds);
		}
	}
	
	/// <summary>
	/// Set the popup state and take proper actions.
	/// </summary>
	/// <param name="newState">The new state.</param>
	private void SetState(State newState) {		
		// Store new state
		m_state = newState;
		m_timer = 0f;
		
		// Do different stuff
		switch(m_state) {
			case State.IDLE: {
				// Hide error overlay if it's not active
				MenuErrorOverlay.Instance.Hide();
                MenuConnectingOverlay.Instance.Hide();                
			} break;
			
			case State.PURCHASING: {
				// Hide error overlay if it's not active
				MenuErrorOverlay.Instance.Hide();
                // Show panel with loading spinner
                MenuConnectingOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_STORE_PURCHAING_OVERLAY_CAPTION"));
			} break;
			
			case State.ERROR: {
				// Show error overlay if it's not active
				MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_STORE_PURCHASE_ERROR_OVERLAY_CAPTION"), StringManager.Instance.GetString("POPUP_STORE_PURCHASE_ERROR_OVERLAY_TEXT"));
                MenuConnectingOverlay.Instance.Hide();
			} break;
		}
	}
}

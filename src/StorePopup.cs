using UnityEngine;
using System.Collections.Generic;

public class StorePopup : PopupBase
{
	// Data
	private const int				SUPPORTED_TARGETED_OFFERS				= 1;
	/// <summary>
	/// SetLayout shows the special grid only when exactly this many special items exist; any other
	/// count hides it and its items.
	/// </summary>
	private const int				SUPPORTED_SPECIAL_ITEMS					= 2;
	private const float				ITEMS_Y0								= 650f;
	/// <summary>
	/// Vertical space reserved for the targeted offer block: with it shown, the special grid starts
	/// at 650 - 430 = 220.
	/// </summary>
	private const float				TARGETED_OFFERS_HEIGHT					= 430f;		// ITEMS_Y0 - this. Dirty way to not require to change its container anchor = ugly
	/// <summary>
	/// Vertical space reserved for the special items block: with both blocks shown, the default
	/// grid starts at 650 - 430 - 425 = -205.
	/// </summary>
	private const float				SPECIAL_ITEMS_HEIGHT					= 425f;		// ITEMS_Y0 - this. Dirty way to not require to change its container anchor = ugly
	private enum State
	{
		IDLE,
		PURCHASING,
		ERROR
	}

	private State					m_state;
	private float					m_timer;

	/// <summary>
	/// Filled lazily by OnShow or OnStoreRefreshed, whichever runs first; the credits tab is only
	/// added once the store manager is ready.
	/// </summary>
	private Dictionary<StoreItem.Type, Tab>	m_tabs;
	private class Tab
	{
		public GameObject			container;
		public UIScrollView		scrollView;
		public GameObject			targetedOfferContainer;
		public UIGrid				defaultItemsGrid;
		public UIGrid				specialItemsGrid;
		public List<StorePopupItem>	items;
	};

	// Buy confirm box data
	private StoreItem				m_currentItem;


	/// <summary>
	/// Called from ManagersManager(). Do whatever you need to do in order to initialize your screen. Called just once in the lifetime of the game.
	/// </summary>
	protected override void OnInit() {
		// The refresh callback may arrive before or after the first OnShow, so both paths guard
		// against adding the same tab twice.
		StoreManager.Instance.Refresh(OnStoreRefreshed);
	}
		
	/// <summary>
	/// Called just after Show(), after all popups called from this one have been closed. The actual moment the player can access your screen.
	/// </summary>
	/// <param name="_params">Optional params set when requesting your popup to be shown.</param>
	protected override void OnShow(string[] _params) {		
		// Create or refresh the gold tab
		if(m_tabs == null) {
			m_tabs = new Dictionary<StoreItem.Type, Tab>();
			AddTab(StoreItem.Type.GOLD, "GoldContainer");
		} else if(m_tabs.ContainsKey(StoreItem.Type.GOLD)) {
			RefreshTab(StoreItem.Type.GOLD, "GoldContainer");
		}

		// Create or refresh the credits tab
		if(!m_tabs.ContainsKey(StoreItem.Type.CREDITS) && StoreManager.Instance.ready) {
			AddTab(StoreItem.Type.CREDITS, "CreditsContainer");
		} else if(m_tabs.ContainsKey(StoreItem.Type.CREDITS) && StoreManager.Instance.ready) {
			RefreshTab(StoreItem.Type.CREDITS, "CreditsContainer");
		}

		// Top bar setup
		TopBar.Instance.currenciesOnTop = true;
		TopBar.Instance.currencyButtonHandler = OnTopBarCurrencyButton;

		// Track event
		AnalyticsManager.Instance.Report("shop-popup-shown", null);

		// Select initial tab
		if(_params != null && _params.Length > 0 && !string.IsNullOrEmpty(_params[0])) {
			// Any parameter other than "gold" opens the credits tab, even one that is not a known
			// tab name.
			switch(_params[0].ToLower()) {
				case "gold":	SetTab(StoreItem.Type.GOLD);	break;
				case "credits":
				default:		SetTab(StoreItem.Type.CREDITS);	break;
			}
		} else {
			SetTab(StoreItem.Type.GOLD);
		}

		// Reset internal state
		SetState(State.IDLE);
	}
	
	/// <summary>
	/// Called just after Close(), after its closing anim has finished. The actual moment the player can no longer access your screen.
	/// </summary>
	protected override void OnHide() {
		// Clear callbacks
		TopBar.Instance.currencyButtonHandler = null;
		m_callback = null;
	}
	
	
	/// <summary>
	/// Called every frame.
	/// </summary>
	protected override void OnUpdate() {
		// Timer
		m_timer += Time.unscaledDeltaTime;

		// Depending on state...
		switch(m_state) {
			case State.IDLE: {
				// If we're the active popup and the escape button has been pressed, simulate OK button
				if(Input.GetKeyDown(KeyCode.Escape) && !MenuConnectingOverlay.Instance.showing && !MenuErrorOverlay.Instance.showing && !ConnectionErrorNotification.Instance.showing) {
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
				// The error overlay stays for 3 seconds of unscaled time, so it still counts down
				// with the game paused.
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
		switch(_name)
		{
			case "CloseButton": {
				// Directly do OK pressed stuff
				if(m_callback != null) m_callback(true, null);
				m_popupManager.Back();
			} break;

			case "GoldTabButton": {
				SetTab(StoreItem.Type.GOLD);
			} break;

			case "CreditsTabButton": {
				SetTab(StoreItem.Type.CREDITS);
			} break;
		}        
	}
	
	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//
	private void SetTab(StoreItem.Type _type) {
		// Fall back to the gold tab if the requested one has not been created yet
		if(!m_tabs.ContainsKey(_type)) _type = StoreItem.Type.GOLD;

		// Show selected panel, hide the rest
		foreach(StoreItem.Type t in m_tabs.Keys) {
			// Toggle visibility
			m_tabs[t].container.SetActive(t == _type);

			// Reset scrollbar pos
			m_tabs[t].scrollView.ResetPosition();
		}

		// Track event
		switch(_type) {
			case StoreItem.Type.GOLD:		AnalyticsManager.Instance.Report("shop-popup-gold-tab-shown", null);	break;
			case StoreItem.Type.CREDITS:	AnalyticsManager.Instance.Report("shop-popup-credits-tab-shown", null);	break;
		}
	}

	private void AddTab(StoreItem.Type _type, string _rootName) {
		// Create new tab
		Tab _newTab =  new Tab();

		// Find items root and scrollview
		Utils.BindGameObject(ref _newTab.container, _rootName, transform);
		Utils.BindComponent(ref _newTab.scrollView, "ItemsPanel", _newTab.container.transform);
		Utils.BindComponent(ref _newTab.defaultItemsGrid, "ItemsGrid", _newTab.container.transform);
		Utils.BindComponent(ref _newTab.specialItemsGrid, "SpecialItemsGrid", _newTab.container.transform);
		Utils.BindGameObject(ref _newTab.targetedOfferContainer, "TargetedOfferContainer", _newTab.container.transform);

		// We need to keep track of how many of each category we have to properly position TargetedOffer/SpecialItem grids
		int[] _categoryCount = new int[3];

		// Create all items
		_newTab.items = new List<StorePopupItem>();
		if(StoreManager.Instance.GetItems(_type).Count > 0) {
			List<StoreItem> _itemsToAdd = new List<StoreItem>(StoreManager.Instance.GetItems(_type).Values);
			// Sorting fixes the order of creation, which is the order the grids lay out the items.
			_itemsToAdd.Sort(SortStoreItems);

			foreach(StoreItem item in _itemsToAdd) {
				if (item != null && item.isActive) {
					switch(item.category) {
						case StoreItem.Category.DEFAULT: {
							_categoryCount[(int)item.category]++;
							_newTab.items.Add(StorePopupItem.Create(_newTab.defaultItemsGrid.transform, item, OnStoreItemClicked));
						} break;

						case StoreItem.Category.SPECIAL: {
							_categoryCount[(int)item.category]++;
							_newTab.items.Add(StorePopupItem.Create(_newTab.specialItemsGrid.transform, item, OnStoreItemClicked));
						} break;

						case StoreItem.Category.TARGETED_OFFER: {
							// Of all targeted offer items, only the one matching the currently
							// available offer is created; the others get no widget.
							if(item.category == StoreItem.Category.TARGETED_OFFER
							&& TargetedOffersManager.Instance.availableTargetedOffer != null
							&& item.id.Equals(TargetedOffersManager.Instance.availableTargetedOffer.productId)) {
								_categoryCount[(int)item.category]++;
								_newTab.items.Add(StorePopupItem.Create(_newTab.targetedOfferContainer.transform, item, TargetedOffersManager.Instance.availableTargetedOffer, OnStoreItemClicked));
							}
						} break;
					}
				}
			}
		}


		// Reposition grids
		_newTab.defaultItemsGrid.repositionNow = true;
		_newTab.specialItemsGrid.repositionNow = true;

		// Check visibility of grids depending on number of items
		SetLayout(_newTab, _categoryCount, _rootName);

		// Store new tab
		m_tabs.Add(_type, _newTab);
	}

	/// <summary>
	/// Default and special items are reused as they are; only the targeted offer widget is created,
	/// updated or hidden, so changes to the other items only show up after a restart.
	/// </summary>
	private void RefreshTab(StoreItem.Type _type, string _rootName) {
		Tab _tab = m_tabs[_type];

		// We need to keep track of how many of each category we have to properly position TargetedOffer/SpecialItem grids
		int[] _categoryCount = new int[3];

		// Storing the first targeted offer to avoid instantiation
		StorePopupItem _targetedOfferItem = null;

		// Re-use all items
		foreach(StorePopupItem item in _tab.items) {
			// Targeted offers are counted below from current store data, not from the existing
			// widgets.
			if(item.storeItem.category == StoreItem.Category.TARGETED_OFFER) {
				if(_targetedOfferItem == null) {
					_targetedOfferItem = item;
				} else {
					// Ignore extra targeted offers (shouldn't be more than one active/available at same time)
				}
			}else {
				_categoryCount[(int)item.storeItem.category]++;
			}
		}

		bool _targetedOfferUpdated = false;
		if(StoreManager.Instance.GetItems(_type).Count > 0) {
			List<StoreItem> _itemsToAdd = new List<StoreItem>(StoreManager.Instance.GetItems( _type ).Values);
			foreach(StoreItem item in _itemsToAdd) {
				if (item != null && item.isActive && item.category == StoreItem.Category.TARGETED_OFFER
				&& TargetedOffersManager.Instance.availableTargetedOffer != null
				&& item.id.Equals(TargetedOffersManager.Instance.availableTargetedOffer.productId)) {
					_targetedOfferUpdated = true;
					_categoryCount[(int)item.category]++;
					// Only one targeted offer widget is kept; later matches update it instead of
					// creating more.
					if(_targetedOfferItem == null) {
						_tab.items.Add(StorePopupItem.Create(_tab.targetedOfferContainer.transform, item, TargetedOffersManager.Instance.availableTargetedOffer, OnStoreItemClicked));
					} else {
						// Update existing pooled targeted offer description
						_targetedOfferItem.gameObject.SetActive(true);
						_targetedOfferItem.storeItem = item;
						_targetedOfferItem.Refresh();
					}
				}
			}
		}

		// The offer expired or changed while the popup was closed, so the reused widget is hidden.
		if(!_targetedOfferUpdated && _targetedOfferItem != null) {
			_targetedOfferItem.gameObject.SetActive(false);
		}
		

		// Check visibility of grids depending on number of items
		SetLayout(_tab, _categoryCount, _rootName);
	}

	private void SetLayout(Tab tab, int[] categoryCount, string rootName) {
		if(categoryCount[(int)StoreItem.Category.TARGETED_OFFER] == SUPPORTED_TARGETED_OFFERS
		&& categoryCount[(int)StoreItem.Category.SPECIAL] == SUPPORTED_SPECIAL_ITEMS) {
			tab.targetedOfferContainer.transform.localPosition = new Vector3(0, ITEMS_Y0, 0);
			tab.targetedOfferContainer.SetActive(true);

			tab.specialItemsGrid.transform.localPosition = new Vector3(0, (ITEMS_Y0 - TARGETED_OFFERS_HEIGHT), 0);
			tab.specialItemsGrid.gameObject.SetActive(true);

			tab.defaultItemsGrid.transform.localPosition = new Vector3(0, (ITEMS_Y0 - TARGETED_OFFERS_HEIGHT - SPECIAL_ITEMS_HEIGHT), 0);
		} else if(categoryCount[(int)StoreItem.Category.SPECIAL] == SUPPORTED_SPECIAL_ITEMS) {
			tab.targetedOfferContainer.SetActive(false);

			tab.specialItemsGrid.transform.localPosition = new Vector3(0, ITEMS_Y0, 0);
			tab.specialItemsGrid.gameObject.SetActive(true);

			// With no targeted offer, the default grid goes below the special items: 650 - 425 =
			// 225.
			tab.defaultItemsGrid.transform.localPosition = new Vector3(0, 225f, 0f);
		} else {
			tab.targetedOfferContainer.SetActive(false);
			tab.specialItemsGrid.gameObject.SetActive(false);

			tab.defaultItemsGrid.transform.localPosition = new Vector3(0, ITEMS_Y0, 0);
		}

		// Reset scroll position
		tab.scrollView.ResetPosition();
	}

	/// <summary>
	/// Null items compare as equal, which leaves their place in the order undefined.
	/// </summary>
	private static int SortStoreItems(StoreItem a, StoreItem b) {		
		// Error
		if(a == null || b == null) return 0;

		// Order by type
		if (a.type != b.type) {
			return a.type.CompareTo(b.type);
		}
		
		// In case of same type, order by category
		if (a.category != b.category) {
			return a.category.CompareTo(b.category);
		}
		
		// In case of same category, order by id
		return a.id.CompareTo(b.id);
	}
		
	
	private void OnStoreItemClicked(StoreItem item) {
		// Can this item be purchased?
		StoreManager.PurchaseResult result;
		// Only insufficient funds gets a response; other failures do nothing and leave the popup
		// idle.
		if(!StoreManager.Instance.CanPurchase(item, out result)) {
			if (result == StoreManager.PurchaseResult.ERROR_INSUFFICIENT_FUNDS) {
				m_currentItem = item;
				m_popupManager.Show( "NoCreditsPopup", OnNoCreditsPopupClosed );
			}
		} else {
			SetState(State.PURCHASING);
			StoreManager.Instance.Purchase(item, OnItemPurchased);
		}
	}


	/// <summary>
    /// "No Credits" popup closed.
    /// </summary>
    /// <param name="_canceled">Whether the popup was closed using the cancel button or not.</param>
    /// <param name="_params">The parameters that came with the popup back to its listener.</param>
    private void OnNoCreditsPopupClosed(bool _canceled, string[] _params) {
    }
	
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
		} else {
			// Track purchased items
			foreach(StoreItem item in items) {
				// Ignore invalid items
				if(item == null) continue;

				// Different approach depending on item type
				switch(item.type) {
					case StoreItem.Type.GOLD: {
						// Report event
						AnalyticsManager.Instance.Report("credits-spent", new Dictionary<string, string>{
							{ "amount", item.priceValue.ToString() },
							{ "sourceScreen", gameObject.name },
							{ "sourceButton", item.id }
						});
						
						// Track event
						AnalyticsManager.Instance.Report("gold-added", new Dictionary<string, string>{
							{ "amount", 		item.amount.ToString() },
							{ "sourceButton", 	"BuyButton" },
							{ "sourceEvent", 	"store" },
							{ "sourceType", 	"" },
							{ "sourceName", 	item.id }
						});
					} break;
					
					case StoreItem.Type.CREDITS: {
						// Track event
						AnalyticsManager.Instance.Report("credits-added", new Dictionary<string, string>{
							{ "amount", 		item.amount.ToString() },
							{ "sourceButton", 	"BuyButton" },
							{ "sourceEvent", 	"store" },
							{ "sourceType", 	"" },
							{ "sourceName", 	item.id }
						});
					} break;
				}
			}

			// Just go back to IDLE state
			SetState(State.IDLE);

			// Only when opened with a callback does a successful purchase close the popup;
			// otherwise the player stays in the store.
			if(m_callback != null) {
				m_callback(false, null);
				m_popupManager.Back();
			}
		}

	}
	
	
	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//
	private void OnTopBarCurrencyButton(string buttonName) {
		// Go to the proper tab depending on the clicked button
		switch(buttonName) {
			case "AddCreditsButton": SetTab(StoreItem.Type.CREDITS); break;
			case "AddGoldButton":	 SetTab(StoreItem.Type.GOLD);	 break;
		}
	}
	
	
	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//
    /// <summary>
    /// The store has been refreshed.
    /// </summary>
    /// <param name="items">New store items.</param>
	private void OnStoreRefreshed(Dictionary<StoreItem.Type, Dictionary<string, StoreItem>> items, bool hasOnlineItems) {
		// If the tab dictionary is still there don't re-add
		if(m_tabs == null) {
			m_tabs = new Dictionary<StoreItem.Type, Tab>();
			AddTab(StoreItem.Type.GOLD, "GoldContainer");
		}

		if(!m_tabs.ContainsKey(StoreItem.Type.CREDITS) && StoreManager.Instance.ready) {
			AddTab(StoreItem.Type.CREDITS, "CreditsContainer");
		}		
	}
	
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Set the popup state and take proper actions.
	/// </summary>
	/// <param name="newState">The new state.</param>
	private void SetState(State newState) {		
		// Store new state
		m_state = newState;
		// The timer is reset on every state change, so the error delay starts when the error is
		// shown.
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

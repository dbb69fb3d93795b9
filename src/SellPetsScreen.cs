using System;
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------//
// CLASSES																  //
//------------------------------------------------------------------------//
/// <summary>
/// Sell pets screen.
/// </summary>
public class SellPetsScreen : MenuScreen {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const float PRICE_ICON_OFFSET = 10f;
	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// Internal
	private int m_totalPrice = 0;
	private int m_selectedCount = 0;
	private Pet.Rarity m_maxSelectedRarity = Pet.Rarity.COMMON;

	// Roster
	private GameObject m_rosterContainer = null;
	private UIPanel m_rosterPanel = null;
	private UIGrid m_rosterGrid = null;
	private List<SellPetsScreenRosterPage> m_rosterPages = null;
    private RosterPageIndicator m_rosterPageIndicator = null;
	private UICenterOnChild m_rosterCenterOnChild = null;

	// Stats
	private UILabel m_priceValueLabel = null;
	private UISprite m_priceIcon = null;

	// Sell
	private UIButton m_sellButton = null;
	private UILabel m_sellButtonLabel = null;
	private UILabel m_emptyCaption = null;
	

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Second-stage initialization.
	/// </summary>
	protected override void OnInit() {
		// Initialize members
		Utils.BindGameObject(ref m_rosterContainer, "RosterContainer", transform);
		Utils.BindComponent<UIPanel>(ref m_rosterPanel, "RosterPanel", transform);
		Utils.BindComponent<UIGrid>(ref m_rosterGrid, "RosterPageGrid", transform);

		// Init roster
		m_rosterCenterOnChild = m_rosterGrid.GetComponent<UICenterOnChild>();
		// Equipped pets are subtracted before sizing the pages. For example, 30 owned with 6
		// equipped gives pages for 24 portraits.
		int numPages = SellPetsScreenRosterPage.RequiredPages(Profile.Instance.roster.GetTotalPopulatedSlots() - Profile.Instance
		                                                      .teams.GetTotalEquippedPets());
		m_rosterPages = new List<SellPetsScreenRosterPage>(numPages);
		for(int i = 0; i < numPages; i++) {
			m_rosterPages.Add(SellPetsScreenRosterPage.Create(i, new MenuRosterPetPortrait.ClickCallback(OnRosterElementClicked), m_rosterGrid.transform));
		}
		m_rosterPageIndicator = GetComponentInChildren<RosterPageIndicator>();
		m_rosterPageIndicator.Init(m_rosterCenterOnChild, new RosterPageIndicator.ClickCallback(OnRosterPageIndicatorClicked));

		// Stats
		Utils.BindComponent<UILabel>(ref m_priceValueLabel, "PriceValueLabel", transform);
		Utils.BindComponent<UISprite>(ref m_priceIcon, "PriceIcon", transform);

		// Buttons
		Utils.BindComponent<UIButton>(ref m_sellButton, "SellButton", transform);
		Utils.BindComponent<UILabel>(ref m_sellButtonLabel, "CaptionLabel", m_sellButton.transform);
		Utils.BindComponent<UILabel>(ref m_emptyCaption, "EmptyCaption", transform);
	}

	/// <summary>
	/// Called every frame.
	/// </summary>
	public void Update() {
		// Skip if not completely initialized
		if(!m_initialized) {
			return;
		}

		// Back button
		if(Input.GetKeyDown(KeyCode.Escape) && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton")) {
			// Same behaviour than the top bar back button
			m_menuManager.Back();
			return;
		}
	}
	
	/// <summary>
	/// The screen has been enabled.
	/// </summary>
	/// <param name="_param">Param passed from previous screen.</param>
	protected override void OnShow(string[] _param) {
		// Show the top bar
		TopBar.Instance.Show(TopBar.Mode.BACK);
		TopBar.Instance.allowInput = true;

		// Hide the map
		RegionMap.Instance.Hide();

		// Make sure menu is in the expected state
		Refresh();

        // Set roster offset position
		m_rosterPanel.transform.localPosition = new Vector3(0, m_rosterPanel.transform.localPosition.y, 0);
		m_rosterPanel.clipOffset = Vector2.zero;
		AnalyticsManager.Instance.Report("sell-pets-screen-shown", new Dictionary<string, string>() {
			{ "petsOwned", Profile.Instance.roster.GetTotalPopulatedSlots().ToString() },
			{ "emptyRosterSlots", (Profile.Instance.roster.GetTotalPopulatedSlots() > Profile.Instance.player.rosterCapacity) ? "0" : (Profile.Instance.player.rosterCapacity - Profile.Instance.roster.GetTotalPopulatedSlots()).ToString() }
		});
	}
	
	/// <summary>
	/// The screen has been disabled.
	/// </summary>
	protected override void OnHide() {
	}

	/// <summary>
	/// Refresh all elements in the screen.
	/// </summary>
	private void Refresh() {
		RefreshRoster();
		RefreshStats();
		RefreshButton();
	}

	/// <summary>
	/// Refresh the roster menu.
	/// </summary>
	private void RefreshRoster() {
		int requiredPages = SellPetsScreenRosterPage.RequiredPages(Profile.Instance.roster.GetTotalPopulatedSlots() - Profile.Instance.teams.GetTotalEquippedPets());
		// Pages are only ever added, never removed. Surplus pages deactivate themselves on
		// Refresh, which is why every loop skips inactive pages.
		while(m_rosterPages.Count < requiredPages) {
			m_rosterPages.Add(SellPetsScreenRosterPage.Create(m_rosterPages.Count, new MenuRosterPetPortrait.ClickCallback(OnRosterElementClicked), m_rosterGrid.transform));
		}
		int numActivePages = 0;
		for(int i = 0; i < m_rosterPages.Count; i++) {
			m_rosterPages[i].Refresh();
			numActivePages += (m_rosterPages[i].gameObject.activeSelf ? 1 : 0);
		}
		m_rosterGrid.repositionNow = true;

		// Update indicators
		m_rosterPageIndicator.pageCount = numActivePages;
		// The empty caption appears only when no page is active.
		m_emptyCaption.gameObject.SetActive(numActivePages <= 0);
	}
	
	/// <summary>
	/// Refresh the stats of the screen.
	/// </summary>
	private void RefreshStats() {
		// Calculate total price and element count
		Calculate();
		m_priceValueLabel.text = string.Format("{0:n0}", m_totalPrice);
		// The icon is placed left of the label by the label width plus 10 units, so it follows the
		// number as the number grows. This relies on the label's x being its right edge.
		m_priceIcon.transform.localPosition = new Vector3(m_priceValueLabel.transform.localPosition.x - m_priceValueLabel.width - PRICE_ICON_OFFSET, m_priceIcon.transform.localPosition.y, m_priceIcon.transform.localPosition.z);
	}
	
	/// <summary>
	/// Refresh the purchase button.
	/// </summary>
	private void RefreshButton() {
		// Set enabled state depending on whether at least one element has been selected
		m_sellButton.isEnabled = (m_totalPrice > 0);
	}
	
	/// <summary>
	/// Called when one of the UI buttons gets pressed.
	/// </summary>
	/// <param name="_name">Button called.</param>
	protected override void OnButtonClicked(string _name) {
		switch(_name) {
			case "SellButton": {
				// Selling is blocked when fewer than 4 pets would remain. For example, 6 owned
				// with 3 selected leaves 3, so CantSellPopup is shown.
				if(Profile.Instance.roster.GetTotalPopulatedSlots() - m_selectedCount < 4) {
					PopupManager.Instance.Show("CantSellPopup", new PopupBase.ClosedCallback(OnCantSellPopupClosed));
				} else if((int)m_maxSelectedRarity >= (int)Pet.Rarity.RARE && ProgressGateManager.Instance.IsOpen("rarity-warning-popup")) {
					PopupManager.Instance.Show("RarePetSelectedWarningPopup", new PopupBase.ClosedCallback(OnRarePetSelectedWarningPopupClosed), StringManager.Instance.GetString("POPUP_RARE_PET_SELECTED_WARNING_SELL_TEXT"));
				} else {
					PopupManager.Instance.Show("SellMultiplePetsConfirmationPopup", new PopupBase.ClosedCallback(OnSellMultiplePetsConfirmationPopupClosed), m_totalPrice.ToString());
				}
			} break;

			case "SortButton": {
				PopupManager.Instance.Show("SortRosterPopup", new PopupBase.ClosedCallback(OnSortRosterPopupClosed));
			} break;
		}
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Calculate the stats of the current selections.
	/// </summary>
	private void Calculate() {
		// Store values into local members
		m_totalPrice = 0;
		m_selectedCount = 0;
		m_maxSelectedRarity = Pet.Rarity.COMMON;
		for(int i = 0; i < m_rosterPages.Count; i++) {
			SellPetsScreenRosterPage page = m_rosterPages[i];
			if(!page.gameObject.activeSelf) continue;
			for(int j = 0; j < page.elements.Length; j++) {
				if(!page.elements[j].selected) continue;
				ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(page.elements[j].slotID);
				if(slot != null) {
					PetProperties petData = PetManager.Instance.GetProperties(slot.petID);
					if(petData != null) {
						// A selected slot counts only when both the slot and its pet data resolve.
						// The price, the count and the rarity all skip the same entries.
						m_totalPrice += slot.GetSellValue();
						m_selectedCount++;
						if(petData.rarity > m_maxSelectedRarity) {
							m_maxSelectedRarity = petData.rarity;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Perform the necessary actions for selling the selected items.
	/// </summary>
	private void SellSelected() {
		// Go thorugh all pages
		for(int i = 0; i < m_rosterPages.Count; i++) {
			SellPetsScreenRosterPage page = m_rosterPages[i];
			if(!page.gameObject.activeSelf) continue;

			// Go through all slots
			for(int j = 0; j < page.elements.Length; j++) {
				// Only if selected
				if(!page.elements[j].selected) continue;

				// Delete this slot
				ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(page.elements[j].slotID);
				if(slot != null) {
					// Check that the pet data exists
					PetProperties petData = PetManager.Instance.GetProperties(slot.petID);
					// The same null checks as in Calculate keep the gold paid equal to the price
					// shown. Gold is added before the slot is removed because GetSellValue reads
					// the slot.
					if(petData != null) {
						// Analytics
						AnalyticsManager.Instance.Report("pet-sold", new Dictionary<string, string>{
                            { "petID", petData.id },
                            { "petLevel", slot.level.ToString() },
                            { "goldValue", slot.GetSellValue().ToString() },
						    { "screenID", MenuManager.Instance.currentScreenName },
						});
						// Pet price
						Profile.Instance.player.gold += slot.GetSellValue();

						// Delete pet from roster
						Profile.Instance.roster.Remove(slot.id);
					}
				}
			}
		}

		// Persist profile
		Profile.Instance.Save();
	}

    /// <summary>
    /// One of the pet portraits in the roster has been clicked.
    /// </summary>
    /// <param name="_portrait">Pet portrait clicked.</param>
    private void OnRosterElementClicked(MenuRosterPetPortrait _portrait) {
        if(_portrait != null) {
            _portrait.selected = !_portrait.selected;
            Fabric.EventManager.Instance.PostEvent("Sound/Menus/ItemSelect", Fabric.EventAction.PlaySound, this.gameObject);
            RefreshStats();
            RefreshButton();
        }
    }

	/// <summary>
	/// One of the page indicators has been clicked.
	/// </summary>
	/// <param name="_pageIndex">Page element clicked.</param>
	private void OnRosterPageIndicatorClicked(int _pageIndex) {
		// Force refresh of the center on child component
		m_rosterCenterOnChild.CenterOn(m_rosterPages[_pageIndex].transform);
	}

	/// <summary>
	/// Callback from the Cant Sell popup.
	/// </summary>
	/// <param name="_canceled">Has the popup been canceled?.</param>
	/// <param name="_param">Extra user params.</param>
	private void OnCantSellPopupClosed(bool _canceled, string[] _param) {
	}


	/// <summary>
	/// Callback from the rare pet selected warning popup.
	/// </summary>
	/// <param name="_canceled">Has the popup been canceled?.</param>
	/// <param name="_param">Extra user params.</param>
	private void OnRarePetSelectedWarningPopupClosed(bool _canceled, string[] _param) {
		// Only continue with he sell pets confirmation popup if the player continues pressing the sell button
		if(!_canceled) {
			PopupManager.Instance.Show("SellMultiplePetsConfirmationPopup", new PopupBase.ClosedCallback(OnSellMultiplePetsConfirmationPopupClosed), m_totalPrice.ToString());
		}
	}


	/// <summary>
	/// Callback from the sell multiple pets confirmation popup.
	/// </summary>
	/// <param name="_canceled">Has the popup been canceled?.</param>
	/// <param name="_param">Extra user params.</param>
	private void OnSellMultiplePetsConfirmationPopupClosed(bool _canceled, string[] _param) {
		if(!_canceled) {
			// Actually sell the selected pets!
			SellSelected();
			// Refresh runs after selling to rebuild the pages from the reduced roster and
			// recompute the stats, which are zero once nothing is selected. The scroll is then
			// reset to the first page.
			Refresh();
			m_rosterPanel.transform.localPosition = new Vector3(0, m_rosterPanel.transform.localPosition.y, 0);
			m_rosterPanel.clipOffset = Vector2.zero;
		}
	}
	

	/// <summary>
	/// Callback from the sort roster popup.
	/// </summary>
	/// <param name="_canceled">Has the popup been canceled?.</param>
	/// <param name="_param">Extra user params.</param>
	private void OnSortRosterPopupClosed(bool _canceled, string[] _param) {
		if(!_canceled) {
			// Store selections
			HashSet<int> selection = new HashSet<int>();
			for(int i = 0; i < m_rosterPages.Count; i++) {
				SellPetsScreenRosterPage page = m_rosterPages[i];
				if(!page.gameObject.activeSelf) continue;
				for(int j = 0; j < page.elements.Length; j++) {
					if(page.elements[j].selected) {
						selection.Add(page.elements[j].slotID);
					}
				}
			}

			// Re-create the roster
			RefreshRoster();

			// Restore selections
			for(int i = 0; i < m_rosterPages.Count; i++) {
				SellPetsScreenRosterPage page = m_rosterPages[i];
				if(!page.gameObject.activeSelf) continue;
				for(int j = 0; j < page.elements.Length; j++) {
					// Stats and the button are not refreshed here, which is correct only while the
					// restored set matches what was selected before.
					page.elements[j].selected = selection.Contains(page.elements[j].slotID);
				}
			}
		}
	}
}

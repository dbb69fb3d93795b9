using UnityEngine;
using System.Globalization;

/// <summary>
/// Controller for sell single pet confirmation popup
/// </summary>
public class SellSinglePetConfirmationPopup : PopupBase
{
	//------------------------------------------------------------------------//	
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const string SOUND_EVENT_ID = "Sound/SFX/Ingame/PetSell";

	/// <summary>
	/// Gap in pixels between the coin icon and the price label, as in the multiple-pet popup.
	/// </summary>
	private const float PRICE_ICON_OFFSET = 8;	// Offset from price icon to value label, in pixels

	//------------------------------------------------------------------------//	
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// References
	private UITexture m_portrait = null;
	private UISprite m_elementalIcon = null;

	private UILabel m_nameLabel = null;
	
	// Pet's rarity stars stuff
	private UIGrid m_rarityStarsGrid = null;
	private UISprite[] m_rarityStars = null;

	private UILabel m_valueLabel = null;
	private UISprite m_valueIcon = null;

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Initialize the popup.
	/// </summary>
	protected override void OnInit() {
		// Store references for easier access
		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
		Utils.BindComponent<UISprite>(ref m_elementalIcon, "ElementalIcon", transform);

		Utils.BindComponent<UILabel>(ref m_nameLabel, "PetNameLabel", transform);

		Utils.BindComponent<UILabel>(ref m_valueLabel, "PriceValueLabel", transform);
		Utils.BindComponent<UISprite>(ref m_valueIcon, "CoinIcon", transform);

		// Rare stars
		Utils.BindComponent<UIGrid>(ref m_rarityStarsGrid, "RarityStars", transform);
		// Seven star sprites named RarityStar0 to RarityStar6 must exist in the prefab.
		m_rarityStars = new UISprite[7];
		for(int i = 0; i < m_rarityStars.Length; i++) {
			Utils.BindComponent<UISprite>(ref m_rarityStars[i], string.Format("RarityStar{0}", i), transform);
		}
	}
		
	/// <summary>
	/// Show the popup. Custom behaviour.
	/// </summary>
	/// <param name="_param">Optional string parameter/s to be returned in the callback and return the result of the popup.</param>
	protected override void OnShow(string[] _param) {
		// Check params
		if(_param != null && _param.Length > 0 && !string.IsNullOrEmpty(_param[0])) {
			// The pet to be sold is in the PetSelectionScreen
			int slotIdx = int.Parse(_param[0], CultureInfo.InvariantCulture);
			// The parameter is a roster slot index, not a price; it must name a filled slot.
			ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(slotIdx);
			PetProperties properties = PetManager.Instance.GetProperties(slot.petID);

			// Portrait and elemental icon
			m_portrait.mainTexture = Utils.GetTexture(properties.resources.portrait) as Texture2D;
			m_elementalIcon.spriteName = MenuDefinitions.ELEMENTAL_SPRITES_SMALL[properties.elementalType];

			// Pet name
			m_nameLabel.text = StringManager.Instance.GetString(properties.resources.name);

			// Sell value
			m_valueLabel.text = string.Format("{0:n0}", slot.GetSellValue());
			// Same left-of-label placement as the multiple-pet popup: x minus width minus 8 px.
			m_valueIcon.transform.localPosition = new UnityEngine.Vector3(m_valueLabel.transform.localPosition.x - m_valueLabel.width - PRICE_ICON_OFFSET, 
				m_valueIcon.transform.localPosition.y, m_valueIcon.transform.localPosition.z);

			for (int i = 0; i < m_rarityStars.Length; i++) {
				// Stars up to and including the rarity index are lit, so rarity 0 lights one star.
				m_rarityStars[i].spriteName = (i <= (int)properties.rarity) ? "UI_Rarity_Big_On" : "UI_Rarity_Big_Off";
				// Stars above rarityCap are hidden, and the grid is not repositioned here.
				m_rarityStars[i].gameObject.SetActive(i <= (int)properties.rarityCap);
			}
		}

		// Always show the top bar when the popup is shown
		TopBar.Instance.currenciesOnTop = true;
	}

	/// <summary>
	/// Hides the popup.
	/// </summary>
	protected override void OnHide() {
		
	}

	/// <summary>
	/// Do stuff every frame when the popup is showing.
	/// </summary>
	protected override void OnUpdate() {
		// Back button - works only when listening (i.e. animation finished)
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// Close popup with cancel
			m_callback(true, null);
			// The callback is invoked unchecked, so a callback must be supplied.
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
			// Cancel button - just close the popup
			case "CloseButton": {
				m_callback(true, null);
				m_popupManager.Back();
			} break;

			// Confirm button - sell the pet and close the popup
			case "ConfirmButton": {
				// Sell pet!
				m_callback(false, null);

				// Close popup
				m_popupManager.Back();

				// The sell sound is posted after Back, with no object, so it plays even though the
				// popup is now hidden.
				Fabric.EventManager.Instance.PostEvent(SOUND_EVENT_ID, Fabric.EventAction.PlaySound);
			} break;
		}
	}
}

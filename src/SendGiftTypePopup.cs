using UnityEngine;


/// <summary>
/// Popup shown when user clicks the "send" button corresponding to a friend in the list.
/// Aks what's the currency type to gift to the selected friend (stamina or gacha tokens).
/// </summary>
public class SendGiftTypePopup : PopupBase
{
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	public enum GiftType
	{
		STAMINA,
		GACHA_TOKENS,
	}

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//	
	private UIButton m_giftTypeButtonStamina;
	private UIButton m_giftTypeButtonGachaTokens;
	private GameObject m_buttonHighlightStamina;
	/// <summary>
	/// Only one of these two frames is active at a time; SetSelectedGiftType keeps them in step
	/// with the selected type.
	/// </summary>
	private GameObject m_buttonHighlightGachaTokens;

	//SELECTED ITEM MANAGEMENT
	private GiftType m_selectedGiftType;

	//------------------------------------------------------------------------//
	// PROPERTIES             												  //
	//------------------------------------------------------------------------//

	//------------------------------------------------------------------------//
	// PUBLIC METHODS           											  //
	//------------------------------------------------------------------------//



	//------------------------------------------------------------------------//
	// INTERNAL METHODS															//
	//------------------------------------------------------------------------//

	//------------------------------------------------------------------//
	// GENERIC MONOBEHAVIOUR METHODS									//
	//------------------------------------------------------------------//
	/// <summary>
	/// Component is being created.
	/// </summary>
	protected override void OnInit()
	{
		Utils.BindComponent(ref m_giftTypeButtonStamina, "GiftTypeStamina", this.transform);
		Utils.BindComponent(ref m_giftTypeButtonGachaTokens, "GiftTypeGachaToken", this.transform);
		// The highlight frames are looked up under their buttons, so the buttons must be bound
		// first.
		Utils.BindGameObject(ref m_buttonHighlightStamina, "SelectionFrameStamina", m_giftTypeButtonStamina.transform);
		Utils.BindGameObject(ref m_buttonHighlightGachaTokens, "SelectionFrameGachaToken", m_giftTypeButtonGachaTokens.transform);

		//set default type (only gacha tokens, for the moment).
		m_selectedGiftType = GiftType.GACHA_TOKENS;
	}

	/// <summary>
	/// Popup specific implementation for the shown event.
	/// </summary>
	protected override void OnShow(string[] param)
	{
		// The selection is kept from the last time the popup was open, so reopening shows the
		// previous choice rather than the default.
		SetSelectedGiftType();

	}

	/// <summary>
	/// Popup specific implementation for the hidden event.
	/// </summary>
	protected override void OnHide()
	{

	}

	/// <summary>
	/// Called every frame while the popup is open.
	/// </summary>
	protected override void OnUpdate()
	{
		// Nothing to do!	
	}

	/// <summary>
	/// One of the menu's buttons has been pressed.
	/// </summary>
	/// <param name="_buttonName">The button's name.</param>
	protected override void OnButtonClicked(string _buttonName)
	{
		switch (_buttonName)
		{
			
			case "CloseButton": 
			{
				// Notify observers
				if (m_callback != null) {		// Can be null!
					// Closing reports cancelled with no data, so observers must not expect a gift
					// type here.
					m_callback(true, null);
				}

				// Hide this popup
				m_popupManager.Back();
			}break;

			case "ChooseButton":
			{
				if (m_callback != null)
				{
					// The choice goes out as the enum name, "STAMINA" or "GACHA_TOKENS", so
					// renaming a member changes what the callback receives.
					m_callback(false, new string[] { m_selectedGiftType.ToString() });
				}

				m_popupManager.Back();
			}
			break;

			case "GiftTypeStamina":
			{
				m_selectedGiftType = GiftType.STAMINA;
				SetSelectedGiftType();			
			}break;

			case "GiftTypeGachaToken":
			{
				m_selectedGiftType = GiftType.GACHA_TOKENS;
				SetSelectedGiftType();
			}break;

		}
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	private void SetSelectedGiftType()
	{
		// The chosen button is disabled as well as highlighted, so clicking it again does nothing
		// and only the other type can be picked.
		if (m_selectedGiftType == GiftType.STAMINA)
		{
			m_buttonHighlightStamina.SetActive(true);
			m_buttonHighlightGachaTokens.SetActive(false);
			m_giftTypeButtonStamina.isEnabled = false;
			m_giftTypeButtonGachaTokens.isEnabled = true;
		}
		else
		{
			m_buttonHighlightStamina.SetActive(false);
			m_buttonHighlightGachaTokens.SetActive(true);
			m_giftTypeButtonStamina.isEnabled = true;
			m_giftTypeButtonGachaTokens.isEnabled = false;
		}

	}
}

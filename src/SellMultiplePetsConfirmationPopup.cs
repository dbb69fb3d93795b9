using UnityEngine;
using System.Globalization;

/// <summary>
/// Controller for sell multiple pets confirmation popup
/// </summary>
public class SellMultiplePetsConfirmationPopup : PopupBase
{
	//------------------------------------------------------------------------//	
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const float PRICE_ICON_OFFSET = 8;	// Offset from price icon to value label, in pixels

	//------------------------------------------------------------------------//	
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// References
	private UILabel m_priceValueLabel = null;
	/// <summary>
	/// Placed to the left of the price label each time it is shown, so it follows the text width.
	/// </summary>
	private UISprite m_priceIcon = null;

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Initialize the popup.
	/// </summary>
	protected override void OnInit() {
		// Store references for easier access
		Utils.BindComponent<UILabel>(ref m_priceValueLabel, "PriceValueLabel", transform);
		Utils.BindComponent<UISprite>(ref m_priceIcon, "PriceIcon", transform);
	}
		
	/// <summary>
	/// Show the popup. Custom behaviour.
	/// </summary>
	/// <param name="_param">Optional string parameter/s to be returned in the callback and return the result of the popup.</param>
	protected override void OnShow(string[] _param) {
		// Check params
		if(_param != null && _param.Length > 0 && !string.IsNullOrEmpty(_param[0])) {
			// From the parameter, retrieve sell price
			int sellPrice = int.Parse(_param[0], CultureInfo.InvariantCulture);
			// "n0" adds group separators with no decimals, using the current culture.
			m_priceValueLabel.text = string.Format("{0:n0}", sellPrice);
			// The icon goes left of the label by the label width plus 8 px, e.g. label at x 100
			// and width 60 puts it at x 32.
			m_priceIcon.transform.localPosition = new UnityEngine.Vector3(m_priceValueLabel.transform.localPosition.x - m_priceValueLabel.width - PRICE_ICON_OFFSET, m_priceIcon.transform.localPosition.y, m_priceIcon.transform.localPosition.z);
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
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Notify callback of canceled event (if any)
			if(m_callback != null) m_callback(true, null);

			// Close popup
			m_popupManager.Back();

			// Notify analytics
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
				// Notify callback
				if(m_callback != null) m_callback(true, null);
			
				// Close popup
				m_popupManager.Back();
			} break;

			// Confirm button - close popup and notify callback
			case "ConfirmButton": {
				// Notify callback
				if(m_callback != null) m_callback(false, null);
			
				// Close popup
				m_popupManager.Back();
			} break;
		}
	}
}

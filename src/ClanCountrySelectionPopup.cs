/*
 * Lets the player pick a clan country from a scrollable list. OnInit builds one element per
 * country code plus a leading no-country entry, stacked vertically. OnShow resets all elements,
 * highlights the code passed in param[0] and scrolls to it. Clicking an element marks it selected,
 * returns its code through the callback and closes the popup. Close or Escape reports cancellation
 * instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClanCountrySelectionPopup : PopupBase {

	//======================================
	// Consts
	//======================================
	const float ELEMENTS_Y0 = -130;
	/// <summary>
	/// Elements sit at ELEMENTS_Y0 + i * ELEMENTS_DY inside the table, so index 0 is at -130 and
	/// index 2 at -342.
	/// </summary>
	const float ELEMENTS_DY = -106;
	const float ELEMENT_SCROLL_OFFSET = 100;
	const float ELEMENT_CENTER_OFFSET = 139;

	//======================================
	// Member
	//======================================
	UIScrollView m_scrollPanel = null;
	UIPanel m_elementsPanel = null;
	Transform m_table = null;
	ClanCountrySelectionPopupCountryElement[] m_elements = null;
	ClanCountrySelectionPopupCountryElement m_currentlySelectedElement = null;

	//======================================
	// PopupBase implementation
	//======================================
	protected override void OnInit() {
		// Bind components
		Utils.BindComponent<UIScrollView>(ref m_scrollPanel, "ScrollPanel", transform);
		Utils.BindComponent<UIPanel>(ref m_elementsPanel, "ScrollPanel", transform);
		Utils.BindTransform(ref m_table, "Table", m_scrollPanel.transform);

		// Create country elements
		List<string> countries = CountryManager.Instance.GetCodes();
		// A null code list still yields one element, the no-country entry.
		int count = (countries != null ? countries.Count : 0) + 1; // + 1 for no country
		m_elements = new ClanCountrySelectionPopupCountryElement[count];

		// First one, No country!
		m_elements[0] = ClanCountrySelectionPopupCountryElement.Create(m_table.transform, string.Empty);
		// An empty code marks the no-country entry, and OnShow and CenterOnCountry compare codes
		// against it like any other.
		m_elements[0].transform.localPosition = new Vector3(0, ELEMENTS_Y0, 0);

		// Now all other countries
		for(int i = 1; i < m_elements.Length; ++i) {
			// Indexes are offset by one because slot 0 is taken by the no-country entry.
			m_elements[i] = ClanCountrySelectionPopupCountryElement.Create(m_table.transform, countries[i - 1]);
			m_elements[i].transform.localPosition = new Vector3(0, ELEMENTS_Y0 + i * ELEMENTS_DY, 0);
		}

		// Reset scroll panel
		m_scrollPanel.ResetPosition();
	}

	protected override void OnShow(string[] param) {
		// Centre clip panel on currently selected country
		bool hasPassedCountryCode = false;
		int currentlySelectedElementIndex = 0;
		// A null, empty or missing param leaves every element in NORMAL mode and skips the
		// centring step.
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			hasPassedCountryCode = true;
		}

		// Show elements
		for(int i = 0; i < m_elements.Length; ++i) {
			// Every element is set back to NORMAL first, which clears any highlight left from a
			// previous show.
			m_elements[i].Show(ClanCountrySelectionPopupCountryElement.DisplayMode.NORMAL, OnCountryElementClicked);
			if(hasPassedCountryCode && param[0].Equals(m_elements[i].countryCode)) {
				m_elements[i].SetDisplayMode(ClanCountrySelectionPopupCountryElement.DisplayMode.SELECTED);
				m_currentlySelectedElement = m_elements[i];
				currentlySelectedElementIndex = i;
			}
		}

		// Centre on the right country
		if(hasPassedCountryCode) {
			// If the passed code matches no element, the index stays 0, so the view centres on the
			// no-country entry.
			CenterOnCountry(m_elements[currentlySelectedElementIndex].countryCode);
		}

		AnalyticsManager.Instance.Report("clan-country-selection-popup-shown", null);
	}

	private void CenterOnCountry(string code) {
		// Find the target's index first and forget if it's not there
		int targetIndex = 0;
		bool exists = false;
		for(int i = 0; i < m_elements.Length; ++i) {
			if(code.Equals(m_elements[i].countryCode)) {
				exists = true;
				targetIndex = i;
				break;
			}
		}
		if(!exists) {
			return;
		}

		// Centre view on given element
		float targetY = m_elements[targetIndex].transform.localPosition.y - ELEMENT_CENTER_OFFSET;
		// For index 2, targetY is -342 - 139 = -481, so the clip offset becomes -481 and the panel
		// moves to y = 381. Both values are derived from the same targetY.
		m_elementsPanel.clipOffset = new Vector2(0, targetY);
		m_scrollPanel.transform.localPosition = new Vector3(0, -(targetY + ELEMENT_SCROLL_OFFSET), 0);
	}

	protected override void OnHide() {}

	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(m_callback != null) {
				m_callback(true, null);
			}
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}

	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton": {
				if(m_callback != null) {
					m_callback(true, null);
				}
				m_popupManager.Back();
			} break;
		}
	}

	private void OnCountryElementClicked(ClanCountrySelectionPopupCountryElement element, string countryCode) {
		// Deselect currently selected country
		if(m_currentlySelectedElement != null) {
			m_currentlySelectedElement.SetDisplayMode(ClanCountrySelectionPopupCountryElement.DisplayMode.NORMAL);
		}

		// Select new country
		m_currentlySelectedElement = element;
		m_currentlySelectedElement.SetDisplayMode(ClanCountrySelectionPopupCountryElement.DisplayMode.SELECTED);

		// Return to previous screen (passing currently selected country code)
		if(m_callback != null && m_currentlySelectedElement != null) {
			m_callback(false, new string[] { m_currentlySelectedElement.countryCode });
		} else if(m_callback != null) {
			m_callback(true, null);
		}
		m_popupManager.Back();
	}
}

using UnityEngine;

/// <summary>
/// Scrolling list of languages; choosing a different language applies it right away and closes the
/// popup.
/// </summary>
public class LanguageSelectionPopup : PopupBase
{
	#region Consts
    private const float ELEMENTS_Y0 = -130f;        // Y coordinate of the first element when ScrollPanel has not moved (ie. clipOffset.y is 0)
	private const float ELEMENTS_DY = -106f;		// Distance between each language selection element
	private const float LEVEL_ELEMENT_SCROLL_OFFSET = 100f;		// How much to scroll the popup so that the element is not overlapped by the title
	/// <summary>
	/// Example: an element at y = -342 gives a clipOffset of -481 and a panel y of 381.
	/// </summary>
	private const float LEVEL_ELEMENT_CENTER_OFFSET = 139f;		// How much to scroll the popup so that the element is nicely centered
	#endregion
	
	#region Members
    // Scroll
    private UIScrollView m_scrollPanel;
    private UIPanel m_elementsPanel;

    // Elements
	private Transform m_table;
    private LanguageSelectionPopupElement[] m_elements;

	// Current selection
	private LanguageSelectionPopupElement m_currentlySelectedElement;
    private string m_originalLanguageID;
	#endregion
	
	// Use this for initialization
	protected override void OnInit() {
		// Find objects and setup scrolling spring panel
        Utils.BindComponent<UIScrollView>(ref m_scrollPanel, "ScrollPanel", transform);
        Utils.BindComponent<UIPanel>(ref m_elementsPanel, "ScrollPanel", transform);
        Utils.BindTransform(ref m_table, "Table", m_scrollPanel.transform);

        // Initialize elements references
        m_elements = new LanguageSelectionPopupElement[StringManager.Instance.languageIDs.Count];

		// Initialize elements
		for (int i = 0; i < m_elements.Length; i++)
		{  	
            // Add to list of elements
            m_elements[i] = LanguageSelectionPopupElement.Create(m_table.transform, StringManager.Instance.languageIDs[i], OnLanguageElementClicked);
            // Example: the third element (i = 2) sits at -130 + 2 * -106 = -342.
            m_elements[i].transform.localPosition = new Vector3(0f, ELEMENTS_Y0 + i * ELEMENTS_DY, 0f);
        }
        m_scrollPanel.ResetPosition();
	}

	// Called when the popup is shown
	protected override void OnShow(string[] param) {
        // Cache current language in case user cancels the popup, we can reset all texts to original
        m_originalLanguageID = Profile.Instance.meta.language;

		// Update the display mode of each language element
		for(int i = 0; i < m_elements.Length; ++i) {		
            // Show current language
			m_elements[i].Show((m_elements[i].languageID == Profile.Instance.meta.language ? LanguageSelectionPopupElement.DisplayMode.SELECTED : LanguageSelectionPopupElement.DisplayMode.NORMAL));
            if (m_elements[i].languageID == Profile.Instance.meta.language)
            {
                m_currentlySelectedElement = m_elements[i];
            }
		}

		// Analytics
		AnalyticsManager.Instance.Report("language-selection-popup-shown");
	}

    /// <summary>
    /// Centers the popup on a particular language.
    /// </summary>
    /// <param name="id">Identifier of the language to be centered.</param>
    private void CenterOnLanguage(string id) {
        for(int i = 0; i < m_elements.Length; ++i) {
            if(id == m_elements[i].languageID) {
                // Calculate and apply clip offset needed to center on it
                float clipOffset = m_elements[i].transform.localPosition.y - LEVEL_ELEMENT_CENTER_OFFSET;
                m_elementsPanel.clipOffset = new Vector2(0f, clipOffset);

                // Likewise, move the scroll panel so that the element is visible
                m_scrollPanel.transform.localPosition = new Vector3(0f, -(clipOffset + LEVEL_ELEMENT_SCROLL_OFFSET), 0f);
                break;
            }
        }
    }
	
	// Called when the popup gets hidden
	protected override void OnHide() {
	}
	
	// Called every frame
	protected override void OnUpdate() {
		// Check input
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(m_callback != null) {
				m_callback(true);
			}

			// Close the popup
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
			return;
		}
	}
	
	// Called when a button in the popup is clicked
	protected override void OnButtonClicked(string name) {
		// Depending on the button clicked...
		switch(name) {
			// Close popup button
			case "CloseButton": {
				if(m_callback != null) {
					m_callback(true);
				}

				// Close the popup
				m_popupManager.Back();
			} break;
		}
	}

    /// <summary>
    /// Called when the user selects a language.
    /// </summary>
    /// <param name="element">The card owning the button that was clicked.</param>
    /// <param name="languageID">The language button identifier.</param>
    private void OnLanguageElementClicked(LanguageSelectionPopupElement element, string languageID) {         
        // Unselect current card
        if (m_currentlySelectedElement != null) {
            m_currentlySelectedElement.SetDisplayMode(LanguageSelectionPopupElement.DisplayMode.NORMAL);
        }

		// Update selection and highlight new card
		m_currentlySelectedElement = element;
        m_currentlySelectedElement.SetDisplayMode(LanguageSelectionPopupElement.DisplayMode.SELECTED);

        // Update language
        if (m_currentlySelectedElement != null && m_currentlySelectedElement.languageID != m_originalLanguageID) {
            Profile.Instance.meta.language = m_currentlySelectedElement.languageID;

            // Reload texts
            StringManager.Instance.LoadLanguage(Profile.Instance.meta.language);
            // The new language is stored in the profile before listeners are notified, so they
            // read the updated profile.
            Profile.Instance.Save();

            // Notify listeners of the language change
            EventManager.RaiseOnLanguageChanged(Profile.Instance.meta.language);

            // Analytics
            AnalyticsManager.Instance.Report("user-language-changed", "selectedLangugae", Profile.Instance.meta.language);

            // Let the caller know we're done here
            if (m_callback != null) {
                m_callback(false);
            }

            // Close popup
            m_popupManager.Back();
        }
    }
}

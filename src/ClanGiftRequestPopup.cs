/*
 * Lists every gift request type from ClanGiftManager as a clickable element and returns the id of
 * the chosen one. OnInit builds and positions the elements once, and OnShow only refreshes them.
 * Clicking an element makes it the single selection and stores its id, which the request button
 * then passes to the callback.
 */
using UnityEngine;

public class ClanGiftRequestPopup : PopupBase
{

    //
    // Constants
    //

    const float ELEMENT_X0 = -235.0f;
    const float ELEMENT_Y0 = 415.0f;

    const float ELEMENT_DX = 235.0f;
    const float ELEMENT_DY = -247.0f;

    const int ELEMENTS_PER_ROW = 3;

    //
    // Members
    //

    UIScrollView m_scrollPanel;
    UIPanel m_elementsPanel;
    ClanGiftRequestSelectionElement[] m_elements;
    string m_selectedID;

    //
    // PopupBase Overrides
    //

    protected override void OnInit()
    {

        Utils.BindComponent<UIScrollView>(ref m_scrollPanel, "ScrollPanel", transform);
        // The scroll view and the panel both come from the same ScrollPanel object.
        Utils.BindComponent<UIPanel>(ref m_elementsPanel, "ScrollPanel", transform);

        m_elements = new ClanGiftRequestSelectionElement[ClanGiftManager.Instance.giftRequestProperties.Count];

        for (int i = 0; i < m_elements.Length; i++)
        {

            m_elements[i] = ClanGiftRequestSelectionElement.Create(
                m_elementsPanel.transform, this.OnElementClicked,
                ClanGiftManager.Instance.giftRequestProperties[i].id);

            // The first element sits alone and centred on the top row, and the rest fill rows of
            // three below it. Example: i = 1 gives row 1, column 0, at (-235, 168); i = 5 gives
            // tempIndex 4, row 2, column 1, at (0, -79).
            if (i == 0)
            {
                m_elements[i].transform.localPosition = new Vector3(0.0f, ELEMENT_Y0, 0.0f);
            }
            else
            {

                int tempIndex = i - 1;
                int row = 1 + (tempIndex / ELEMENTS_PER_ROW);
                int col = tempIndex % ELEMENTS_PER_ROW;
                m_elements[i].transform.localPosition = new Vector3(ELEMENT_X0 + (col * ELEMENT_DX), ELEMENT_Y0 + (row * ELEMENT_DY), 0.0f);
            }
        }
    }

    protected override void OnShow(string[] param)
    {

        for (int i = 0; i < m_elements.Length; i++)
        {
            m_elements[i].Refresh();
        }

        AnalyticsManager.Instance.Report("clan-gift-request-popup-shown");
    }

    protected override void OnHide()
    {
    }

    protected override void OnUpdate()
    {

        // Escape acts like the close button and also raises the close-button event for listeners.
        if (Input.GetKeyDown(KeyCode.Escape) == true)
        {

            if (m_callback != null)
            {
                m_callback(true, null);
            }

            m_popupManager.Back();

            EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
        }
    }

    protected override void OnButtonClicked(string name)
    {

        switch (name)
        {

            case "CloseButton":
            {

                if (m_callback != null)
                {
                    m_callback(true, null);
                }

                m_popupManager.Back();
                break;
            }

            case "RequestButton":
            {

                if (m_callback != null)
                {
                    // m_selectedID stays null until an element is clicked and is kept across
                    // shows, because OnShow does not reset it.
                    m_callback(false, new string[] { m_selectedID });
                }

                m_popupManager.Back();
                break;
            }
        }
    }

    //
    // Private methods
    //

    void OnElementClicked(ClanGiftRequestSelectionElement element)
    {

        if (element != null)
        {

            m_selectedID = element.giftRequestID;

            for (int i = 0; i < m_elements.Length; i++)
            {
                // Only the clicked element is marked as selected, and every other element is
                // cleared.
                m_elements[i].selected = (element == m_elements[i]);
            }
        }
    }
}

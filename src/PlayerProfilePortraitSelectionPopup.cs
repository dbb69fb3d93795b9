/*
 * Lets the player pick a portrait from the pets in their roster history, laid out in pages on a
 * horizontally scrolled grid with a page indicator. OnShow takes the currently selected pet ID,
 * then Refresh creates the pages needed, refreshes them and jumps to the page holding that pet.
 * Clicking a portrait passes false and the chosen pet ID to the callback and goes back; Close and
 * Escape pass true with no data. OnHide destroys every page, so each show builds them again.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerProfilePortraitSelectionPopup : PopupBase 
{
    // ROSTER
    private string m_selectedPetID;
    private GameObject m_rosterContainer;
    private UIPanel m_rosterPanel;
    private UIGrid m_rosterGrid;
    /// <summary>
    /// Pages are created in Refresh and destroyed in OnHide; within one show the list only grows.
    /// </summary>
    private List<PlayerProfilePopupPortraitSelectionPage> m_rosterPages;

    private RosterPageIndicator m_rosterPageIndicator;
    private UICenterOnChild m_rosterCenterOnChild;


    protected override void OnInit()
    {
        Utils.BindGameObject(ref m_rosterContainer, "RosterContainer", transform);
        Utils.BindComponent<UIPanel>(ref m_rosterPanel, "RosterPanel", transform);
        Utils.BindComponent<UIGrid>(ref m_rosterGrid, "RosterPageGrid", transform);
        // Shared with the page indicator, which uses it to center on a tapped page.
        m_rosterCenterOnChild = m_rosterGrid.GetComponent<UICenterOnChild>();

        m_rosterPages = new List<PlayerProfilePopupPortraitSelectionPage>();

        m_rosterPageIndicator = GetComponentInChildren<RosterPageIndicator>();
        m_rosterPageIndicator.Init(m_rosterCenterOnChild, OnRosterPageIndicatorClicked);
    }

    protected override void OnShow(string[] param)
    {
        if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
        {
            m_selectedPetID = param[0];
        }
        else
        {
            // An empty ID matches no page, so Refresh falls back to the first page.
            m_selectedPetID = string.Empty;
        }

        Refresh();

        AnalyticsManager.Instance.Report("player-profile-select-portrait-popup");
    }

    protected override void OnHide()
    {
        for(int i = 0; i < m_rosterPages.Count; ++i)
        {
            // Destroying the page objects here is why Refresh must create pages again on the next
            // show.
            GameObject.Destroy(m_rosterPages[i].gameObject);
            m_rosterPages[i] = null;
        }

        m_rosterPages.Clear();
    }

    protected override void OnUpdate()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(m_callback != null)
            {
                m_callback(true, null);
            }
            
            m_popupManager.Back();
            
            EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
        }
    }

    protected override void OnButtonClicked(string name)
    {
        switch(name)
        {
            case "CloseButton":
            {
                if(m_callback != null)
                {
                    m_callback(true, null);
                }

                m_popupManager.Back();
                break;
            }
        }
    }

    private void Refresh()
    {
        // Get the total number of pets in the roster.
        int count = 0;

        // Only pets with known properties that are not placeholders are counted.
        foreach(string petID in Profile.Instance.roster.history)
        {
            PetProperties properties = PetManager.Instance.GetProperties(petID);

            if(properties != null && !properties.placeholder)
            {
                ++count;
            }
        }

        // Determine the number of pages needed to display the roster.
        int pages = SellPetsScreenRosterPage.RequiredPages(count);

        // Create new pages if needed.
        while(m_rosterPages.Count < pages)
        {
            // Each new page gets its index as the list's current count, so indices run 0, 1, 2 in
            // creation order.
            m_rosterPages.Add(PlayerProfilePopupPortraitSelectionPage.Create(m_rosterPages.Count,
                                                                             OnRosterElementClicked,
                                                                             m_rosterGrid.transform));
        }

        // Refresh the pages.
        int visiblePages = 0;

        for(int i = 0; i < m_rosterPages.Count; ++i)
        {
            m_rosterPages[i].Refresh();
            // Only active pages count toward the indicator; each page's own Refresh decides
            // whether it is active.
            visiblePages += m_rosterPages[i].gameObject.activeSelf ? 1 : 0;
        }

        m_rosterGrid.repositionNow = true;
        m_rosterPageIndicator.pageCount = visiblePages;

        int newSelectedPage = 0;

        // Every page is told the selection; if several report a match, the last one wins, and with
        // none the first page is used.
        for(int i = 0; i < m_rosterPages.Count; ++i)
        {
            if(m_rosterPages[i].SetSelected(m_selectedPetID))
            {
                newSelectedPage = i;
            }
        }

        // Fails only when there are no pages, since newSelectedPage starts at 0 and 0 is not below
        // a count of 0.
        if(newSelectedPage >= 0 && newSelectedPage < m_rosterPages.Count)
        {
            // The clip offset and the panel position move by the same amount in opposite
            // directions: with a cell width of 600 and page 2, the offset x is 1200 and the panel
            // x is -1200.
            m_rosterPanel.clipOffset = new Vector3(m_rosterGrid.cellWidth * newSelectedPage, 0.0f, 0.0f);
            m_rosterPanel.transform.localPosition = new Vector3(-m_rosterGrid.cellWidth * newSelectedPage,
                                                                m_rosterPanel.transform.localPosition.y, 0.0f);
        }
    }

    private void OnRosterElementClicked(MenuGenericPetPortrait portrait)
    {
        if(portrait != null)
        {
            m_selectedPetID = portrait.petID;

            for(int i = 0; i < m_rosterPages.Count; ++i)
            {
                m_rosterPages[i].SetSelected(m_selectedPetID);
            }

            Fabric.EventManager.Instance.PostEvent("Sound/Menus/ItemSelect", Fabric.EventAction.PlaySound, gameObject);

            if(m_callback != null)
            {
                // false marks a completed selection, as opposed to the true that Close and Escape
                // pass.
                m_callback(false, new string[] { m_selectedPetID });
            }

            m_popupManager.Back();
        }
    }

    private void OnRosterPageIndicatorClicked(int pageIndex)
    {
        // The tapped index is used directly as a position in the page list.
        m_rosterCenterOnChild.CenterOn(m_rosterPages[pageIndex].transform);
    }
}

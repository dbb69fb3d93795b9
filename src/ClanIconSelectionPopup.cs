/*
 * Shows all clan icons on horizontally paged grid pages and returns the id of the icon the player
 * taps. Refresh creates any missing pages, refreshes every page, counts the active ones for the
 * page indicator and applies the stored selection again. OnShow scrolls to the page holding the
 * icon id passed in, and tapping an icon hands its id to the callback and closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClanIconSelectionPopup : PopupBase
{

    //
    // Members
    //

    string m_selectedClanIconID;

    GameObject m_iconContainer;
    UIPanel m_iconPanel;
    UIGrid m_iconGrid;
    List<ClanIconSelectionPopupPage> m_iconPages;
    RosterPageIndicator m_iconPageIndicator;
    UICenterOnChild m_iconCenterOnChild;

    //
    // PopupBase Overrides
    //

    protected override void OnInit()
    {

        Utils.BindGameObject(ref m_iconContainer, "IconContainer", transform);
        Utils.BindComponent<UIPanel>(ref m_iconPanel, "IconPanel", transform);
        Utils.BindComponent<UIGrid>(ref m_iconGrid, "IconPageGrid", transform);
        m_iconCenterOnChild = m_iconGrid.GetComponent<UICenterOnChild>();
        m_iconPages = new List<ClanIconSelectionPopupPage>();
        m_iconPageIndicator = GetComponentInChildren<RosterPageIndicator>();
        // The indicator receives the centering component together with OnIconPageIndicatorClicked,
        // which centres the grid on a chosen page.
        m_iconPageIndicator.Init(m_iconCenterOnChild, this.OnIconPageIndicatorClicked);
    }

    protected override void OnShow(string[] param)
    {

        Refresh();

        if (param != null && param.Length > 0 && string.IsNullOrEmpty(param[0]) == false)
        {
            foreach (ClanIconSelectionPopupPage page in m_iconPages)
            {
                if (page.SetSelected(param[0]) == true)
                {

                    // Pages are 1000 units apart, so the panel moves left by 1000 per page index
                    // while its clip offset moves right by the same amount, keeping the clip area
                    // over that page. For example, page 2 gives x -2000 and clip offset 2000.
                    // Every page that reports a match moves the panel, so the last match wins.
                    m_iconPanel.transform.localPosition = new Vector3(-1000.0f * page.Index, m_iconPanel.transform.localPosition.y, 0.0f);
                    m_iconPanel.clipOffset = new Vector2(1000.0f * page.Index, 0.0f);
                }
            }
        }
        else
        {

            // Without an icon id, the view returns to the first page.
            m_iconPanel.transform.localPosition = new Vector3(0.0f, m_iconPanel.transform.localPosition.y, 0.0f);
            m_iconPanel.clipOffset = Vector2.zero;
        }

        AnalyticsManager.Instance.Report("clan-icon-selection-popup-shown");
    }

    protected override void OnHide()
    {
    }

    protected override void OnUpdate()
    {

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
        }
    }

    //
    // Private Methods
    //

    void Refresh()
    {
        
        int requiredIconPages = ClanIconSelectionPopupPage.RequiredPages(ClanIcons.ICONS.Length);
        // Pages are only ever added here, so later shows reuse the pages created earlier.
        while (m_iconPages.Count < requiredIconPages)
        {
            m_iconPages.Add(ClanIconSelectionPopupPage.Create(m_iconPages.Count, this.OnIconElementClicked, m_iconGrid.transform));
        }

        int pageCount = 0;
        for (int i = 0; i < m_iconPages.Count; i++)
        {

            m_iconPages[i].Refresh();
            // Only the pages still active after their own Refresh count toward the indicator's
            // page total.
            pageCount += m_iconPages[i].gameObject.activeSelf == true ? 1 : 0;
        }
        // The grid lays out its children again, since pages may have been added or hidden.
        m_iconGrid.repositionNow = true;

        m_iconPageIndicator.pageCount = pageCount;

        for (int i = 0; i < m_iconPages.Count; i++)
        {
            m_iconPages[i].SetSelected(m_selectedClanIconID);
        }
    }

    void OnIconElementClicked(ClanIconSelectionElement portrait)
    {

        // Taps on elements that have no icon id are ignored.
        if (string.IsNullOrEmpty(portrait.iconID) == false)
        {

            m_selectedClanIconID = portrait.iconID;
            for (int i = 0; i < m_iconPages.Count; i++)
            {
                m_iconPages[i].SetSelected(m_selectedClanIconID);
            }

            Fabric.EventManager.Instance.PostEvent("Sound/Menus/ItemSelect", Fabric.EventAction.PlaySound, this.gameObject);

            if (m_callback != null && string.IsNullOrEmpty(m_selectedClanIconID) == false)
            {
                // The chosen id is handed back before the popup goes back.
                m_callback(false, new string[] { m_selectedClanIconID });
            }
            else if (m_callback != null)
            {
                m_callback(true, null);
            }

            m_popupManager.Back();
        }
    }

    void OnIconPageIndicatorClicked(int pageIndex)
    {
        // pageIndex is used directly as an index into m_iconPages.
        m_iconCenterOnChild.CenterOn(m_iconPages[pageIndex].transform);
    }
}

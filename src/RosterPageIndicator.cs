/*
 * Shows one button per page of a list that a UICenterOnChild scrolls, highlights the centered page
 * and reports clicks on the other pages. Init builds a starting pool of elements and hooks the
 * centering callback. Setting pageCount, or the end of a centering pass, runs Refresh. Refresh
 * grows the pool, reads the current page from the centered child's name and shows or hides each
 * element. Every button shares one click delegate, which finds the pressed element through
 * UIButton.current and passes its index to the caller's callback.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Globalization;

public class RosterPageIndicator : MonoBehaviour
{
    public delegate void ClickCallback(int pageIndex);

    private const int INITIAL_PAGE_COUNT = 16;

    public const string ELEMENT_PREFAB_PATH = "Prefabs/UI/General/RosterPageIndicatorElement";
    
    private class Element
    {
        public int index;
        public UIButton button;
        public GameObject container;
        public GameObject foreground;
    }

    private UICenterOnChild m_centerOnChild;
    private UIGrid m_grid;

    private int m_pageCount;
    private List<Element> m_elements;

    private ClickCallback m_callback;

    private EventDelegate m_clickEventDelegate;


    /// <summary>
    /// Must run before pageCount is set, because Refresh uses the grid, the element list and the
    /// centering component assigned here.
    /// </summary>
    public void Init(UICenterOnChild centerOnChild, ClickCallback callback)
    {
        m_centerOnChild = centerOnChild;
        m_callback = callback;

        m_grid = GetComponent<UIGrid>();

        m_centerOnChild.onCenter = new UICenterOnChild.OnCenterCallback(OnCenterFinished);

        // One delegate is shared by every element's button; OnElementClicked tells the buttons
        // apart through UIButton.current.
        m_clickEventDelegate = new EventDelegate(new EventDelegate.Callback(OnElementClicked));

        m_elements = new List<Element>(INITIAL_PAGE_COUNT);

        // Create the initial pool of page elements
        for (int i = 0; i < INITIAL_PAGE_COUNT; ++i)
        {
            Element element = new Element();

            element.container = Instantiate(Utils.GetResource(ELEMENT_PREFAB_PATH, true) as GameObject) as GameObject;
            element.container.transform.parent = transform;
            element.container.transform.localPosition = Vector3.zero;
            element.container.transform.localScale = Vector3.one;
            element.container.name = string.Format("{0:000}", i);

            element.index = i;

            Utils.BindGameObject(ref element.foreground, "Foreground", element.container.transform);

            element.button = element.container.GetComponent<UIButton>();

            element.button.onClick.Add(m_clickEventDelegate);

            m_elements.Add(element);
        }
    }

    public int pageCount
    {
        set
        {
            m_pageCount = value;

            Refresh();
        }
    }

    private void Refresh()
    {
        // Instantiate new elements if necessary
        while (m_pageCount > m_elements.Count)
        {
            Element element = new Element();

            element.container = Instantiate(Utils.GetResource(ELEMENT_PREFAB_PATH, true) as GameObject) as GameObject;
            element.container.transform.parent = transform;
            element.container.transform.localPosition = Vector3.zero;
            element.container.transform.localScale = Vector3.one;
            element.container.name = string.Format("{0:000}", m_elements.Count);

            element.index = m_elements.Count;

            Utils.BindGameObject(ref element.foreground, "Foreground", element.container.transform);
            
            element.button = element.container.GetComponent<UIButton>();

            element.button.onClick.Add(m_clickEventDelegate);

            m_elements.Add(element);
        }

        // Extract the current index
        int currentPageIndex = 0;

        if (m_centerOnChild != null && m_centerOnChild.centeredObject != null)
        {
            try
            {
                // The centered child's name is read as a page number, so "003" gives 3; a missing
                // or non-numeric name leaves page 0 highlighted.
                currentPageIndex = int.Parse(m_centerOnChild.centeredObject.name, CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        // Update the content of each element
        for (int i = 0; i < m_elements.Count; ++i)
        {
            // A single page shows no indicator, since every element is hidden when m_pageCount is
            // 1. The current page shows its foreground and has its button disabled, so only other
            // pages can be clicked.
            if (i < m_pageCount && m_pageCount != 1)
            {
                m_elements[i].container.SetActive(true);
                m_elements[i].foreground.SetActive(currentPageIndex == i);
                m_elements[i].button.enabled = currentPageIndex != i;
            }
            else
            {
                m_elements[i].container.SetActive(false);
            }
        }

        // Repositions after toggling so the grid lays out only the active elements.
        m_grid.Reposition();
    }

    /// <summary>
    /// Runs when centering ends, so the highlight follows swipes as well as clicks.
    /// </summary>
    private void OnCenterFinished(GameObject centeredObject)
    {
        Refresh();
    }

    private void OnElementClicked()
    {
        // Clicks are dropped when no callback was given or the tutorial does not allow the
        // "PageIndicator" button.
        if (m_callback != null && TutorialManager.Instance.IsButtonAllowed("PageIndicator"))
        {
            for (int i = 0; i < m_elements.Count; ++i)
            {
                if (UIButton.current == m_elements[i].button)
                {
                    m_callback(m_elements[i].index);

                    return;
                }
            }
        }
    }
}

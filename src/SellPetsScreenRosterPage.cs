/*
 * Shows one page of a grid of pet portraits offered for selling. Create instantiates the page and
 * names it by index. Init fills the page's grid with a fixed number of portraits that share one
 * click callback. Refresh rebuilds the list of sellable roster slots, meaning slots holding a pet
 * that is in no team. It then gives this page its share of them by page index, hiding the page
 * when none are left for it. RequiredPages gives the number of pages that list needs.
 */
using System.Collections.Generic;
using UnityEngine;

public class SellPetsScreenRosterPage : MonoBehaviour {

	// Consts
	public const int 	ROWS		= 5;

	public const int 	COLUMNS		= 4;

    public const int    MAX_ELEMENTS    = 20; // must equal rows * columns


    private const string 	PREFAB_PATH = "Prefabs/UI/General/SellPetsScreenRosterPage";



	// Members
	private int 						m_index;

	private UIGrid 						m_grid;

	private MenuRosterPetPortrait[] 	m_elements;

	private MenuRosterPetPortrait.ClickCallback 	m_clickCallback;



	// Creation

	public static SellPetsScreenRosterPage Create(int index, MenuRosterPetPortrait.ClickCallback clickCallback, Transform parent)
	{
		// Instantiate the element
		GameObject containerObject = Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		
		// Re-parent it to the passed in transform
		containerObject.transform.parent = parent;
		containerObject.transform.localPosition = Vector3.zero;
		containerObject.transform.localScale = Vector3.one;
		// Zero-padded index name; for example, page 2 is named "002".
		containerObject.name = string.Format("{0:000}", index);
		
		SellPetsScreenRosterPage page = containerObject.AddComponent<SellPetsScreenRosterPage>();
		page.Init(index, clickCallback);
		
		return page;
	}



	// Pages calculator

    public static int RequiredPages(int count)
	{
        // Ceiling division: 41 gives 2 + 1 = 3 pages, 40 gives 2 and 0 gives 0.
        return (count / MAX_ELEMENTS) + ((count % MAX_ELEMENTS) != 0 ? 1 : 0);
	}



	
	// Public methods
	
	// Clear the page
	public void Clear()
	{
		for (int i = 0; i < m_elements.Length; ++i)
		{
			// -1 marks a portrait as empty, the same value Refresh uses for unused positions.
			m_elements[i].slotID = -1;
		}
	}
	
	// Refresh the elements in terms of their slot ID
	public void Refresh()
	{
		// Traverse Roster, make list of slotIDs to offer for selling
		List<int> slotIDs = new List<int>(Profile.Instance.roster.slots.Count);
		for (int i = 0; i < Profile.Instance.roster.slots.Count; ++i)
		{
			ProfileRoster.Slot slot = Profile.Instance.roster.slots[i];
			// Skips empty slots (null or id -1) and pets that are in a team.
			if (slot != null && slot.id != -1 && !Profile.Instance.teams.IsInTeam(slot.id))
			{
                slotIDs.Add(slot.id);
            }
		}
		
		// Distribute valid slot IDs on the page, as we run out just hide
        int offset = m_index * MAX_ELEMENTS;
        // For example, with 45 sellable pets, page 2 starts at 40 and fills 5 portraits, setting
        // the other 15 to -1; page 3 would start at 60 and is hidden.
        if (offset >= slotIDs.Count)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
            for (int i = 0; i < m_elements.Length; ++i)
			{
                m_elements[i].slotID = (offset + i < slotIDs.Count ? slotIDs[offset + i] : -1);
            }
		}
	}

	// Properties
	public MenuRosterPetPortrait[] elements
	{
		get { return m_elements; }
	}

	
	// Internal
	private void Init(int index, MenuRosterPetPortrait.ClickCallback clickCallback)
	{
		m_index = index;
		m_clickCallback = clickCallback;

		m_grid = GetComponentInChildren<UIGrid>(true);
        m_elements = new MenuRosterPetPortrait[MAX_ELEMENTS];
        for (int i = 0; i < MAX_ELEMENTS; ++i)
		{
            m_elements[i] = MenuRosterPetPortrait.Create(m_grid.transform, MenuRosterPetPortrait.SelectionMode.NORMAL, MenuRosterPetPortrait.DisplayElement.EVOLVE_INDICATOR);
			m_elements[i].clickCallback = clickCallback;
			m_elements[i].dragDropCallback = null;
			m_elements[i].gameObject.name = string.Format("RosterElement{0:00}", index > 0 ? i : i + 1);
		}

		// Lays out the portraits just created.
		m_grid.Reposition();
	}
}

/*
 * Builds and fills one page of a creature roster grid holding up to twelve cells (three rows of
 * four). Create instantiates the page prefab and runs Init. Init creates the portraits and, on
 * page 0 when asked, an add-slot button that takes the first cell, leaving eleven portraits there.
 * Refresh then maps the player's filled roster slots and capacity onto this page's cells by page
 * index, using the same cell counts that RequiredPages uses to count pages. Portrait clicks and
 * drag-drops go to the callbacks passed to Create, and the add-slot button calls the click
 * callback with null.
 */
using System;
using UnityEngine;

public class CreaturesScreenRosterPage : MonoBehaviour
{
	public const int ROWS = 3;
	public const int COLUMNS = 4;
	public const int MAX_ELEMENTS = ROWS * COLUMNS;

	private const string PREFAB_PATH = "Prefabs/UI/General/CreaturesScreenRosterPage";
	private const string ADD_SLOT_BUTTON_PREFAB_PATH = "Prefabs/UI/General/CreaturesScreenAddSlotButton";

	private int m_index = 0;
	private UIGrid m_grid = null;

	private MenuRosterPetPortrait[] m_elements = null;
	private MenuRosterPetPortrait.ClickCallback m_clickCallback = null;
	private MenuRosterPetPortrait.DragDropCallback m_dragDropCallback = null;

	private bool m_showAddSlotButton = false;

	/// <summary>
	/// One background per grid cell, always twelve, bound by name from the prefab; Refresh shows
	/// those that stand for roster positions within capacity.
	/// </summary>
	private GameObject[] m_emptySlotBackgrounds = null;

	// Create =========================================================================
	public static CreaturesScreenRosterPage Create(int index, MenuRosterPetPortrait.ClickCallback clickCallback
		, MenuRosterPetPortrait.DragDropCallback dragDropCallback, bool showAddButton, Transform parent)
	{
		GameObject go = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		// Names the object by its zero-padded page number, so page 5 is called 005.
		go.name = string.Format("{0:000}", index);

		CreaturesScreenRosterPage page = go.AddComponent<CreaturesScreenRosterPage>();
		page.Init(index, clickCallback, dragDropCallback, showAddButton);
		return page;
	}

	// RequiredPages ==================================================================
	public static int RequiredPages(int count, bool showAddButton)
	{
		// With the add-slot button the first page holds eleven creatures and each later page
		// twelve; for count 30, 30 - 11 = 19 remain, 19 / 12 gives 1 full page plus 1 for the
		// remaining 7, so 3 pages in all.
		if (showAddButton)
		{
			if (count <= MAX_ELEMENTS - 1)
			{
				return 1;
			}
			else
			{
				count -= (MAX_ELEMENTS - 1);
				return 1 + (count / MAX_ELEMENTS + ((count % MAX_ELEMENTS != 0) ? 1 : 0));
			}
		}
		else
		{
			// Without the button this is the ceiling of count / 12 but never below one, so counts
			// 0, 24 and 25 give 1, 2 and 3 pages.
			return Mathf.Max(1, count / MAX_ELEMENTS + ((count % MAX_ELEMENTS != 0) ? 1 : 0));
		}
	}

	// Clear =========================================================================
	public void Clear()
	{
		for (int i = 0; i < m_elements.Length; ++i)
		{
			m_elements[i].slotID = -1;
		}
	}

	// Refresh =========================================================================
	public void Refresh()
	{
		// Cache the roster indices
		ProfileRoster roster = Profile.Instance.roster;
		// Keeps only filled slots, skipping null and -1, in roster order, so a gap in the roster
		// leaves no empty cell between creatures.
		System.Collections.Generic.List<int> indices = new System.Collections.Generic.List<int>(roster.slots.Count);
		for (int i = 0; i < roster.slots.Count; i++)
		{
			ProfileRoster.Slot slot = roster.slots[i];
			if (slot != null && slot.id != -1)
			{
				indices.Add(slot.id);
			}
		}

		// Refresh the pet elements
		int start = -1;
		if (m_showAddSlotButton)
		{
			// Page 0 starts at position 0; page n starts after the first page's eleven plus n - 1
			// full pages, so page 2 starts at 11 + 12 = 23.
			start = m_index == 0 ? 0 : (m_index - 1) * CreaturesScreenRosterPage.MAX_ELEMENTS + (CreaturesScreenRosterPage.MAX_ELEMENTS - 1);
		}
		else
		{
			start = m_index * CreaturesScreenRosterPage.MAX_ELEMENTS;
		}

		// For 10 creatures, capacity 20 and no button, page 1 starts at 12 and shows, while page 2
		// starts at 24 and hides.
		if (start >= Mathf.Max(indices.Count, Profile.Instance.player.rosterCapacity))
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);

			for (int i = 0; i < m_elements.Length; ++i)
			{
				// Each cell becomes a creature with its current-team flag, an owned but empty slot
				// with ID -1, or, past the capacity, a hidden portrait.
				if (start + i < indices.Count)
				{
					m_elements[i].slotID = indices[start + i];
					m_elements[i].equipped = Profile.Instance.teams.IsInCurrentTeam(m_elements[i].slotID);
				}
				else if (start + i < Profile.Instance.player.rosterCapacity)
				{
					m_elements[i].slotID = (start + i < indices.Count) ? indices[start + i] : -1;
				}
				else
				{
					m_elements[i].gameObject.SetActive(false);
				}
			}

			for (int i = 0; i < m_emptySlotBackgrounds.Length; ++i)
			{
				// Here background 0 sits under the button, and portrait i fills cell i + 1, so
				// background i stands for roster position i - 1 and shows while i <= capacity;
				// capacity 5 shows backgrounds 1 to 5.
				if (m_index == 0 && m_showAddSlotButton)
				{
					if (i == 0)
					{
						m_emptySlotBackgrounds[i].SetActive(false);
					}
					else
					{
						m_emptySlotBackgrounds[i].SetActive(start + i <= Profile.Instance.player.rosterCapacity);
					}
				}
				else
				{
					m_emptySlotBackgrounds[i].SetActive(start + i < Profile.Instance.player.rosterCapacity);
				}
			}
		}
	}

	// ReturnToParent =================================================================
	public void ReturnToParent()
	{
		for (int i = 0; i < m_elements.Length; i++)
		{
			if (m_elements[i] != null)
			{
				m_elements[i].ReturnToParent();
			}
		}
	}

	// Init ===========================================================================
	private void Init(int index, MenuRosterPetPortrait.ClickCallback clickCallback, MenuRosterPetPortrait.DragDropCallback dragDropCallback, bool showAddButton)
	{
		m_index = index;
		m_clickCallback = clickCallback;
		m_dragDropCallback = dragDropCallback;
		m_showAddSlotButton = showAddButton;

		Utils.BindComponent(ref m_grid, "Grid", transform);

		// Special case for first page, which contains the add slot button
		if (showAddButton && index == 0)
		{
			GameObject go = GameObject.Instantiate(Utils.GetResource(ADD_SLOT_BUTTON_PREFAB_PATH, true) as GameObject) as GameObject;
			go.transform.parent = m_grid.transform;
			go.transform.localScale = Vector3.one;
			go.name = "00";

			UIButton button = go.GetComponentsInChildren<UIButton>(true)[0];
			button.onClick.Add(new EventDelegate(OnAddSlotButtonClicked));
		}

		// Page 0 with the button, or any index below zero, gets eleven portraits, otherwise
		// twelve, matching RequiredPages and Refresh.
		int max = (index <= 0 && showAddButton) ? MAX_ELEMENTS - 1 : MAX_ELEMENTS;

		m_elements = new MenuRosterPetPortrait[max];
		for (int i = 0; i < max; ++i)
		{
			m_elements[i] = MenuRosterPetPortrait.Create(m_grid.transform, MenuRosterPetPortrait.SelectionMode.NORMAL, MenuRosterPetPortrait.DisplayElement.EVOLVE_INDICATOR);
			m_elements[i].clickCallback = clickCallback;
			m_elements[i].dragDropCallback = dragDropCallback;
			m_elements[i].restriction = UIDragDropItem.Restriction.Vertical;
			m_elements[i].gameObject.name = string.Format("RosterElement{0:00}",  (index <= 0 && showAddButton) ? i + 1 : i);
		}

		m_emptySlotBackgrounds = new GameObject[MAX_ELEMENTS];

		for (int i = 0; i < m_emptySlotBackgrounds.Length; i++)
		{
			Utils.BindGameObject(ref m_emptySlotBackgrounds[i], string.Format("EmptySlot{0:00}", i), transform);
		}

		// Lays out the grid only after the button and every portrait have been added.
		m_grid.Reposition();
	}

	/// <summary>
	/// Passes null in place of a portrait, which is how the click callback receives add-slot
	/// presses.
	/// </summary>
	private void OnAddSlotButtonClicked()
	{
		if (m_clickCallback != null)
		{
			m_clickCallback(null);
		}
	}
}

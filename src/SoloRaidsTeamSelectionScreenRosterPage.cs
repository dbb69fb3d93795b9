/*
 * Shows one page of up to twelve roster pet portraits for solo raid team selection. Init makes the
 * portraits with the given callbacks and binds twelve empty-slot backgrounds. Refresh maps this
 * page's share of the filled roster slots onto the portraits and marks each one used or equipped.
 * RequiredPages tells the caller how many pages a roster needs.
 */
using System.Collections.Generic;

using UnityEngine;

public class SoloRaidsTeamSelectionScreenRosterPage : MonoBehaviour {
	public const int ROWS = 3;
	public const int COLUMNS = 4;
	public const int MAX_ELEMENTS = ROWS * COLUMNS;

	private const string PREFAB_PATH = "Prefabs/UI/General/SoloRaidsTeamSelectionScreenRosterPage";

	private int m_index;
	private UIGrid m_grid;
	private MenuRosterPetPortrait[] m_elements;
	private MenuRosterPetPortrait.ClickCallback m_clickCallback;
	private MenuRosterPetPortrait.DragDropCallback m_dragDropCallback;
	private GameObject[] m_emptySlotBackgrounds;

	public static SoloRaidsTeamSelectionScreenRosterPage Create(int index, MenuRosterPetPortrait.ClickCallback clickCallback, MenuRosterPetPortrait.DragDropCallback dragDropCallback, Transform parent) {
		GameObject obj = (GameObject)GameObject.Instantiate((GameObject)Utils.GetResource(PREFAB_PATH, true));
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.name = string.Format("{0:000}", index);
		
		SoloRaidsTeamSelectionScreenRosterPage page = obj.AddComponent<SoloRaidsTeamSelectionScreenRosterPage>();
		page.Init(index, clickCallback, dragDropCallback);
		return page;
	}

	/// <summary>
	/// Rounds count / 12 up, with a minimum of one page. Example: 25 gives 2 + 1 = 3, 24 gives 2,
	/// and 0 gives 1.
	/// </summary>
	public static int RequiredPages(int count) {
		int min = 1;
		int div = (count / MAX_ELEMENTS);
		int mod = (count % MAX_ELEMENTS != 0 ? 1 : 0);
		return Mathf.Max(min, div + mod);
	}

	public void Clear() {
		for (int i = 0; i < m_elements.Length; i++) {
			m_elements[i].slotID = -1;
		}
	}

	public void Refresh() {
		// Skips null slots and ID -1, so page positions count only filled slots, in roster order.
		List<int> slots = new List<int>();
		for (int i = 0; i < Profile.Instance.roster.slots.Count; i++) {
			ProfileRoster.Slot slot = Profile.Instance.roster.slots[i];
			if (slot != null && slot.id != -1) {
				slots.Add(slot.id);
			}
		}
		
		int baseIndex = m_index * MAX_ELEMENTS;
		// Example: page 2 starts at 24. With 20 pets and capacity 30 it shows; with capacity 24 it
		// is hidden.
		if (baseIndex >= Mathf.Max(slots.Count, Profile.Instance.player.rosterCapacity)) {
			gameObject.SetActive(false);
		} else {
			gameObject.SetActive(true);
			for (int i = 0; i < m_elements.Length; i++) {
				if (baseIndex + i < slots.Count) {
					m_elements[i].slotID = slots[baseIndex + i];
					// A pet used in the current tier also counts as equipped.
					m_elements[i].used = Profile.Instance.soloRaids.tiers[LevelManager.Instance.soloRaids.currentTier.id].usedSlotIDs.Contains(m_elements[i].slotID);
					m_elements[i].equipped = LevelManager.Instance.soloRaids.team.Contains(m_elements[i].slotID) || m_elements[i].used;
				} else if (baseIndex + i < Profile.Instance.player.rosterCapacity) {
					m_elements[i].slotID = (baseIndex + i < slots.Count ? slots[baseIndex + i] : -1);
				} else {
					m_elements[i].gameObject.SetActive(false);
				}
			}

			int totalPets = Profile.Instance.roster.GetTotalPopulatedSlots();
			for (int i = 0; i < m_emptySlotBackgrounds.Length; i++) {
				if (baseIndex + i < totalPets) {
					m_emptySlotBackgrounds[i].SetActive(true);
				} else {
					m_emptySlotBackgrounds[i].SetActive(false);
				}
			}
		}
	}

	public void ReturnToParent()
	{
		for (int i = 0; i < m_elements.Length; i++) {
			if (m_elements[i] != null) {
				m_elements[i].ReturnToParent();
			}
		}
	}

	/// <summary>
	/// Portraits can only be dragged vertically. The backgrounds are found as EmptySlot00 to
	/// EmptySlot11 under the page itself.
	/// </summary>
	private void Init(int index, MenuRosterPetPortrait.ClickCallback clickCallback, MenuRosterPetPortrait.DragDropCallback dragDropCallback) {
		m_index = index;
		m_clickCallback = clickCallback;
		m_dragDropCallback = dragDropCallback;

		Utils.BindComponent(ref m_grid, "Grid", transform);

		m_elements = new MenuRosterPetPortrait[MAX_ELEMENTS];
		for (int i = 0; i < m_elements.Length; i++) {
			m_elements[i] = MenuRosterPetPortrait.Create(m_grid.transform, MenuRosterPetPortrait.SelectionMode.NORMAL, MenuRosterPetPortrait.DisplayElement.USED_INDICATOR);
			m_elements[i].clickCallback = clickCallback;
			m_elements[i].dragDropCallback = dragDropCallback;
			m_elements[i].restriction = UIDragDropItem.Restriction.Vertical;
			m_elements[i].gameObject.name = string.Format("RosterElement{0:00}", i);
		}
		
		m_emptySlotBackgrounds = new GameObject[MAX_ELEMENTS];
		for (int i = 0; i < m_emptySlotBackgrounds.Length; i++) {
			Utils.BindGameObject(ref m_emptySlotBackgrounds[i], string.Format("EmptySlot{0:00}", i), transform);
		}

		m_grid.Reposition ();
	}

}

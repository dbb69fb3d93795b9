/*
 * Shows one page of the upgrade-screen roster: a fixed grid of 3 rows by 4 columns of portraits,
 * all built once in Init. Refresh filters the profile's roster and fills this page's share of the
 * remaining slots, marking each as critical when its pet is related to the current one. A page
 * with nothing to show is deactivated. Animate starts a staggered shrink of the selected
 * portraits, and Update keeps the page in ANIMATING until none of them report animating, then
 * settles in DONE. Refresh and Animate read m_elements, so Init must run first, which Create
 * ensures.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeScreenRosterPage : MonoBehaviour
{
	public const	int		ROWS			= 3;
	public const	int		COLUMNS			= 4;
	public const	int		MAX_ELEMENTS	= ROWS * COLUMNS;

	private const	float	ELEMENT_ANIMATION_DELAY = 0.25f;
	
	private const	string	PREFAB_PATH		= "Prefabs/UI/General/UpgradeScreenRosterPage";

	private enum State
	{
		IDLE,
		ANIMATING,
		DONE
	}

	private State m_state = State.IDLE;
	private float m_timer = 0.0f;	
	private int m_index;

	private UIGrid m_grid;
	private UpgradeScreenPetPortrait[] m_elements;
	private MenuRosterPetPortrait.ClickCallback	m_clickCallback = null;
	
	public static UpgradeScreenRosterPage Create(int index, MenuRosterPetPortrait.ClickCallback clickCallback, Transform parent)
	{
		GameObject _object = (GameObject)GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject);
		_object.transform.parent = parent;
		_object.transform.localPosition = Vector3.zero;
		_object.transform.localScale = Vector3.one;
		// The name is the page index padded to three digits, so index 7 becomes "007".
		_object.name = string.Format("{0:000}", index);

		UpgradeScreenRosterPage rosterPage = _object.AddComponent<UpgradeScreenRosterPage>();
		rosterPage.Init(index, clickCallback);

		return rosterPage;
	}	

	public static int RequiredPages(int count)
	{
		// Ceiling division: 25 slots give 2 full pages plus 1 for the remainder, 3 in total; 24
		// give exactly 2; 0 give 0.
		return (count / MAX_ELEMENTS) + (count % MAX_ELEMENTS == 0 ? 0 : 1);
	}

	protected void Update()
	{
		m_timer += Time.unscaledDeltaTime;

		switch (m_state)
		{
			case State.IDLE:
				// do nothing
				break;
			
			case State.ANIMATING:
				bool animating = false;

				for (int i = 0; i < m_elements.Length; ++i)
				{
					// ORs every portrait's flag, so the page stays in ANIMATING while any one
					// portrait is still delaying or shrinking.
					animating |= m_elements[i].animating;
				}

				if (!animating)
				{
					SetState(State.DONE);
				}

				break;

			case State.DONE:
				// do nothing;
				break;
		}
	}

	public void Animate()
	{
		SetState(State.ANIMATING);
	}

	public bool animating
	{
		get { return gameObject.activeSelf && (m_state != State.IDLE && m_state != State.DONE); }
	}
	
	public void Clear()
	{
		for (int i = 0; i < m_elements.Length; ++i)
		{
			// -1 is the same value Refresh gives positions past the end of the filtered list.
			m_elements[i].slotID = -1;
		}
	}

	public void Refresh(int currentSlotID)
	{
		List<int> slots = new List<int>(Profile.Instance.roster.slots.Count);

		// Filter out discarded slots
		for (int i = 0; i < Profile.Instance.roster.slots.Count; ++i)
		{
			ProfileRoster.Slot slot = Profile.Instance.roster.slots[i];
        	// Drops null and -1 slots, the slot being upgraded, and slots used in any team; only
        	// what is left can fill the page.
        	if (slot != null && slot.id != -1 && slot.id != currentSlotID && !Profile.Instance.teams.IsInTeam(slot.id))
			{
				slots.Add(slot.id);
			}
		}

		// The page's first position in the filtered list. For example, page 2 starts at position
		// 24.
		int slotIndex = m_index * MAX_ELEMENTS;

		// With 13 filtered slots, page 1 starts at 12, which is below 13, so it is shown with one
		// filled portrait and eleven set to -1.
		if (slotIndex >= slots.Count)
		{
			gameObject.SetActive(false);						
		}
		else
		{
			gameObject.SetActive(true);

			string currentPetID = Profile.Instance.roster.GetSlot(currentSlotID).petID;

			for (int i = 0; i < m_elements.Length; ++i)
			{
				if (slotIndex + i < slots.Count)
				{	
					m_elements[i].slotID = slots[slotIndex + i];
					m_elements[i].critical = PetManager.Instance.ArePetsRelated(currentPetID, Profile.Instance.roster.GetSlot(slots[slotIndex + i]).petID);
				}
				else
				{
					m_elements[i].slotID = -1;
				}
			}
		}

		// Every Refresh ends in IDLE, so a page left in DONE by an earlier animation can animate
		// again.
		SetState(State.IDLE);
	}

	public MenuRosterPetPortrait[] elements
	{
		get { return m_elements; }
	}

	private void Init(int index, MenuRosterPetPortrait.ClickCallback clickCallback)
	{
		m_index = index;
		m_clickCallback = clickCallback;

		// The true argument also finds a grid on an inactive child. maxPerLine then wraps the grid
		// into rows of 4.
		m_grid = GetComponentInChildren<UIGrid>(true);
		m_grid.maxPerLine = COLUMNS;

		m_elements = new UpgradeScreenPetPortrait[MAX_ELEMENTS];

		for (int i = 0; i < MAX_ELEMENTS; ++i)
		{
			m_elements[i] = UpgradeScreenPetPortrait.Create(m_grid.transform);
			m_elements[i].clickCallback = clickCallback;
			m_elements[i].dragDropCallback = null;
			m_elements[i].restriction = UIDragDropItem.Restriction.Vertical;
			// Page 0 numbers its portraits 01 to 12, while every other page numbers them 00 to 11.
			m_elements[i].gameObject.name = string.Format("RosterElement{0:00}", index > 0 ? i : i + 1);
		}

		// Reposition runs after all twelve portraits are parented, so the grid lays out the full
		// set at once.
		m_grid.Reposition();
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
			case State.IDLE:
				// do nothing;
				break;
			
			case State.ANIMATING:
				int index = 0;

				for (int i = 0; i < m_elements.Length; ++i)
				{					
					// Only selected portraits animate, each delayed by its rank among the selected
					// ones: the third selected waits 0.5 seconds. If none are selected, the next
					// Update finds nothing animating and moves to DONE.
					if (m_elements[i].selected)
					{						
						m_elements[i].Animate(index * ELEMENT_ANIMATION_DELAY);
						index++;
					}
				}

				break;

			case State.DONE:
				// do nothing;
				break;
		}
	}
}

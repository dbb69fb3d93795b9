/*
 * Runs one page of a paged grid of pet portraits, 20 per page in 5 rows of 4. Create builds the
 * page from a prefab, names it after its zero-padded index, and fills its grid with portraits that
 * share one click callback. Refresh rebuilds the list of non-placeholder pets from the roster
 * history and shows the slice that belongs to this page. A page whose first slot lies past the end
 * of the list is deactivated.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerProfilePopupPortraitSelectionPage : MonoBehaviour
{
	public const int						ROWS = 5;
	public const int						COLUMNS = 4;
	public const int						MAX_ELEMENTS = ROWS * COLUMNS;
	
	private const string					PREFAB_PATH = "Prefabs/UI/General/PlayerProfilePopupPortraitSelectionPage";
	
	
	private int								m_index;
	
	private UIGrid							m_grid;
	
	private MenuGenericPetPortrait[]		m_elements;
	
	
	private MenuGenericPetPortrait.ClickCallback	m_clickCallback;
	
	
	public static PlayerProfilePopupPortraitSelectionPage Create(int index, MenuGenericPetPortrait.ClickCallback clickCallback, Transform parent)
	{
		GameObject	containerGO = Instantiate(Utils.GetResource(PREFAB_PATH)) as GameObject;
		
		containerGO.transform.parent = parent;
		containerGO.transform.localPosition = Vector3.zero;
		containerGO.transform.localScale = Vector3.one;
		containerGO.name = string.Format("{0:000}", index);
		
		PlayerProfilePopupPortraitSelectionPage	page = containerGO.AddComponent<PlayerProfilePopupPortraitSelectionPage>();
		
		page.Init(index, clickCallback);
		
		return page;
	}
	
	public static int RequiredPages(int count)
	{
		// This is the ceiling of count divided by 20: 40 pets need 2 pages, 41 need 3 and 0 need
		// none.
		return count / MAX_ELEMENTS + ((count % MAX_ELEMENTS == 0) ? 0 : 1);
	}
	
	public void Clear()
	{
		for (int i = 0; i < m_elements.Length; i++)
		{
			m_elements[i].Hide();
		}
	}
	
	public void Refresh()
	{
		List<string>	pets = new List<string>();
		
		foreach (string item in Profile.Instance.roster.history)
		{
			PetProperties	properties = PetManager.Instance.GetProperties(item);
			
			if (properties != null && !properties.placeholder)
			{
				pets.Add(item);
			}
		}
		
		// Page 2 starts at pet 40; the list is rebuilt on every call, so the pages stay in step
		// with the roster history.
		int	petIndex = m_index * MAX_ELEMENTS;
		
		if (petIndex >= pets.Count)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
			
			for (int i = 0; i < m_elements.Length; i++)
			{
				if (petIndex + i < pets.Count)
				{
					// A level of -1 and no intro bonus are passed for every portrait on the page.
					m_elements[i].Show(pets[petIndex + i], -1, false);
				}
				else
				{
					m_elements[i].Hide();
				}
			}
		}
	}
	
	public MenuGenericPetPortrait[] elements { get { return m_elements; } }
	
	/// <summary>
	/// Marks only the portraits whose petID matches and clears all the others; the return value
	/// tells whether the id appears on this page.
	/// </summary>
	public bool SetSelected(string id)
	{
		bool	selected = false;
		
		for (int i = 0; i < m_elements.Length; i++)
		{
			m_elements[i].selected = (m_elements[i].petID == id);
			
			selected |= m_elements[i].selected;
		}
		
		return selected;
	}
	
	private void Init(int index, MenuGenericPetPortrait.ClickCallback clickCallback)
	{
		m_index = index;
		m_clickCallback = clickCallback;
		
		m_grid = GetComponentInChildren<UIGrid>(true);
		
		m_elements = new MenuGenericPetPortrait[MAX_ELEMENTS];
		
		for (int i = 0; i < MAX_ELEMENTS; i++)
		{
			m_elements[i] = MenuGenericPetPortrait.Create(m_grid.transform, MenuGenericPetPortrait.DisplayOptions.NONE);
			m_elements[i].clickCallback = clickCallback;
			m_elements[i].dragDropCallback = null;
			
			// Page 0 names its portraits 01 to 20, while every other page names them 00 to 19.
			m_elements[i].gameObject.name = string.Format("PortraitElement{0:00}", (index > 0) ? i : (i + 1));
		}
		
		// The grid is laid out once, after all 20 portraits have been added.
		m_grid.Reposition();
	}
}

/*
 * Lays out one page of the clan icon picker as a grid of up to twenty icon elements. Create
 * instantiates the page and Init builds all twenty elements under the grid with a shared click
 * callback and arranges them. Refresh maps the page index to a slice of ClanIcons.ICONS, showing
 * one icon per slot and hiding slots past the end, and SetSelected marks the element whose id
 * matches.
 */
using System;
using UnityEngine;

public class ClanIconSelectionPopupPage : MonoBehaviour
{
	public const int ROWS = 5;

	public const int COLUMNS = 4;

	public const int MAX_ELEMENTS = 20;

	public const float PAGE_WIDTH = 1000f;

	private const string PREFAB_PATH = "Prefabs/UI/Clans/ClanIconSelectionPopupPage";

	private int m_index;

	private UIGrid m_grid;

	private ClanIconSelectionElement[] m_elements;

	private ClanIconSelectionElement.ClickCallback m_clickCallback;

	public int Index
	{
		get
		{
			return m_index;
		}
	}

	public static ClanIconSelectionPopupPage Create(int index, ClanIconSelectionElement.ClickCallback clickCallback, Transform parent)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		gameObject.name = string.Format("{0:000}", index);
		ClanIconSelectionPopupPage clanIconSelectionPopupPage = gameObject.AddComponent<ClanIconSelectionPopupPage>();
		clanIconSelectionPopupPage.Init(index, clickCallback);
		return clanIconSelectionPopupPage;
	}

	public static int RequiredPages(int count)
	{
		// Rounds the page count up: 60 icons gives 3 pages, and 45 gives 2 full pages plus 1 for
		// the remaining 5.
		int result = count / 20;
		int num;
		if (count % 20 != 0)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return result + num;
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
		// Page index 2 starts at icon 40 and shows icons 40 to 59; page 3 starts at 60, past the
		// 60 icons, so it is hidden.
		int num = m_index * 20;
		if (num >= ClanIcons.ICONS.Length)
		{
			base.gameObject.SetActive(false);
			return;
		}
		base.gameObject.SetActive(true);
		for (int i = 0; i < m_elements.Length; i++)
		{
			if (num + i < ClanIcons.ICONS.Length)
			{
				m_elements[i].Show(ClanIcons.ICONS[num + i].id);
			}
			else
			{
				m_elements[i].Hide();
			}
		}
	}

	public ClanIconSelectionElement[] elements
	{
		get
		{
			return m_elements;
		}
	}

	/// <summary>
	/// Updates every element, deselecting all but the match, and returns true only when this page
	/// holds the icon, so a caller can tell which page contains it.
	/// </summary>
	public bool SetSelected(string id)
	{
		bool result = false;
		for (int i = 0; i < m_elements.Length; i++)
		{
			bool selected = m_elements[i].iconID == id;
			m_elements[i].selected = selected;
			if (selected)
			{
				result = true;
			}
		}
		return result;
	}

	private void Init(int index, ClanIconSelectionElement.ClickCallback clickCallback)
	{
		m_index = index;
		m_clickCallback = clickCallback;
		m_grid = GetComponentInChildren<UIGrid>(true);
		// A page always creates a full set of twenty elements, even when fewer icons remain for
		// it.
		m_elements = new ClanIconSelectionElement[20];
		for (int i = 0; i < 20; i++)
		{
			m_elements[i] = ClanIconSelectionElement.Create(m_grid.transform);
			m_elements[i].clickCallback = clickCallback;
			m_elements[i].gameObject.name = string.Format("IconElement{0:00}", (index <= 0) ? (i + 1) : i);
		}
		// Repositioning after all elements exist places them in the grid's rows and columns.
		m_grid.Reposition();
	}
}

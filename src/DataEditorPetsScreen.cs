/*
 * Shows an editable table of pets, one row per id in PetManager, with custom scroll bars. OnInit
 * binds the drag handles, grids and item template and caches the handles' travel limits and the
 * grids' starting positions. OnShow resets scrolling, rebuilds the rows and resets the search
 * text. Every Update turns the handle positions into 0..1 fractions and, when they change, moves
 * both grids. SearchByName moves the vertical handle to a matching row, and Save writes each row's
 * edited values back to that pet's properties before saving the manager.
 */
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------------

public class DataEditorPetsScreen : MenuScreen 
{
	//------------------------------------------------------------------------------		

	private UIPanel m_horizontalScrollBarPanel;
	private UIDragObject m_horizontalScrollBarDrag;

	private UIPanel m_verticalScrollBarPanel;
	private UIDragObject m_verticalScrollBarDrag;

	//------------------------------------------------------------------------------		

	private UIGrid m_itemsGrid;
	private UIGrid m_titlesGrid;
	private DataEditorPetSelectionItem m_itemPrefab;
	private List<DataEditorPetSelectionItem> m_items;
	private UIInput m_nameSearchInput;

	//------------------------------------------------------------------------------		

	private float m_horizontalScrollBarMin;
	private float m_horizontalScrollBarMax;

	private float m_verticalScrollBarMin;
	private float m_verticalScrollBarMax;

	private float m_currentHorizontalPos;
	private float m_currentVerticalPos;
	private float m_lastHorizontalPos;
	private float m_lastVerticalPos;

	private Vector3 m_titlesGridOrigPos;
	private Vector3 m_itemsOrigPos;

	public DataEditorPetsScreen()
	{
	}

	public override void Awake()
	{
		base.Awake();
	}

	//------------------------------------------------------------------------------		

	protected override void OnInit()
	{	
		Utils.BindComponent<UIPanel>(ref m_horizontalScrollBarPanel, "HorizontalDragLimitsPanel", transform);
		Utils.BindComponent<UIDragObject>(ref m_horizontalScrollBarDrag, "HorizontalDrag", transform);

		// The horizontal handle's starting x is the low end; the high end is the panel view width
		// minus the handle sprite width, and Update divides by it.
		m_horizontalScrollBarMin = m_horizontalScrollBarDrag.transform.localPosition.x;
		m_horizontalScrollBarMax = m_horizontalScrollBarPanel.GetViewSize().x - m_horizontalScrollBarDrag.GetComponent<UISprite>().localSize.x;

		Utils.BindComponent<UIPanel>(ref m_verticalScrollBarPanel, "VerticalDragLimitsPanel", transform);
		Utils.BindComponent<UIDragObject>(ref m_verticalScrollBarDrag, "VerticalDrag", transform);

		m_verticalScrollBarMin = m_verticalScrollBarDrag.transform.localPosition.y;
		// The vertical high end combines half the panel view height, the handle sprite's x size
		// and the absolute clip offset y.
		m_verticalScrollBarMax = m_verticalScrollBarPanel.GetViewSize().y / 2.0f - m_verticalScrollBarDrag.GetComponent<UISprite>().localSize.x + Mathf.Abs(m_verticalScrollBarPanel.clipOffset.y);

		Utils.BindComponent<UIGrid>(ref m_itemsGrid, "ItemsGrid", transform);
		// Kept so ResetScroll can restore the grid and UpdateScrollViews can offset from a fixed
		// origin.
		m_itemsOrigPos = m_itemsGrid.transform.localPosition;

		Utils.BindComponent<UIGrid>(ref m_titlesGrid, "TitlesGrid", transform);
		m_titlesGridOrigPos = m_titlesGrid.transform.localPosition;

		GameObject itemPrefabGO = Utils.FindGameObject(transform, "ItemPrefab");
		// Adding the component to the template means every Instantiate clone already carries it;
		// deactivating hides the template itself.
		m_itemPrefab = itemPrefabGO.AddComponent<DataEditorPetSelectionItem>();
		m_itemPrefab.gameObject.SetActive(false);

		m_items = new List<DataEditorPetSelectionItem>();

		m_nameSearchInput = Utils.FindGameObject(transform, "SearchByNameArea").GetComponentInChildren<UIInput>();
	}

	protected override void OnShow(string[] param)
	{
		ResetScroll();
		SetItems();
		m_nameSearchInput.value = "Pet name";
	}

	protected override void OnHide()
	{
	}

	public void Update()
	{
		// Example: min -100 and max 200 with the handle at x=0 gives (0+100)/200 = 0.5.
		m_currentHorizontalPos =  (m_horizontalScrollBarDrag.transform.localPosition.x + Mathf.Abs(m_horizontalScrollBarMin)) / m_horizontalScrollBarMax;
		// Inverted so the fraction falls as y rises: with min 150 and max 150, y=150 gives
		// 1-300/300 = 0 and y=-150 gives 1.
		m_currentVerticalPos = 1.0f - ((m_verticalScrollBarDrag.transform.localPosition.y + Mathf.Abs(m_verticalScrollBarMax)) / (Mathf.Abs(m_verticalScrollBarMin) + Mathf.Abs(m_verticalScrollBarMax)));

		UpdateScrollViews();

		// Stored after UpdateScrollViews so the grids move only on frames where a handle actually
		// moved.
		m_lastHorizontalPos = m_currentHorizontalPos;
		m_lastVerticalPos = m_currentVerticalPos;
	}

	protected override void OnButtonClicked(string name)
	{
		switch (name)
		{
			case "ButtonBack": 
				m_menuManager.Back();
			break;

			case "ButtonSearchByName":
				SearchByName();
			break;

			case "ButtonSave":
				Save();
			break;
		}

		// Runs after the switch, taking the text after the first '_' as the pet id:
		// "ButtonMore_abc" gives "abc", and "ButtonMore_a_b" gives only "a".
		if(name.Contains("ButtonMore"))
		{
			string id = name.Split('_')[1];
			m_menuManager.SetScreen("DataEditorPetEditScreen", id);
		}
	}

	private void SearchByName()
	{
		string nameToSearch = m_nameSearchInput.value;
		bool found = false;

		for(int i = 0; i < m_items.Count; i++)
		{
			// Exact, case-sensitive match against each row's id field; the first match wins.
			if(nameToSearch == m_items[i].m_idInput.value)
			{
				found = true;

				// Row index as a fraction of the last index: 5 rows and index 2 give 0.5.
				m_currentVerticalPos = i / (float)(m_items.Count - 1);

				// Inverse of the vertical formula in Update, so the next Update reads the same
				// fraction back: min 150, max 150 and fraction 0.5 give y = 0.
				float localPos = -(m_currentVerticalPos - 1.0f) * (Mathf.Abs(m_verticalScrollBarMin) + Mathf.Abs(m_verticalScrollBarMax)) - m_verticalScrollBarMax;
				m_verticalScrollBarDrag.transform.localPosition = new Vector3(m_verticalScrollBarDrag.transform.localPosition.x, localPos, m_verticalScrollBarDrag.transform.localPosition.z);
				Debug.Log(localPos.ToString());

				break;
			}
		}

		if(!found)
		{
			// The input field doubles as the status display, overwriting the query.
			m_nameSearchInput.value = "Not found!";	
		}
		else
		{
			m_nameSearchInput.value = "Pet found";
		}
	}

	//------------------------------------------------------------------------------

	private void SetItems()
	{
		string[] ids = PetManager.Instance.ids;

		//
		// Clear items
		foreach(DataEditorPetSelectionItem item in m_items)
		{
			if(item != null)
			{
				// Destroy takes effect at the end of the frame, so detaching first keeps old rows
				// out of the grid's children when Reposition runs below.
				item.transform.parent = null;
				Destroy(item.gameObject);
			}
		}
		m_items.Clear();

		//
		// Setting items
		m_itemPrefab.gameObject.SetActive(true);

		for(int i = 0; i < ids.Length; i++)
		{
			PetProperties properties = PetManager.Instance.GetProperties(ids[i]);

			// The template is switched on just for this loop so that clones start active, and it
			// is switched off again afterwards.
			GameObject item = Instantiate(m_itemPrefab.gameObject) as GameObject;
			DataEditorPetSelectionItem selectionItem = item.GetComponent<DataEditorPetSelectionItem>();
			
			item.transform.parent = m_itemsGrid.transform;
			selectionItem.SetData(properties);
			
			// Reparenting keeps the world transform, so the local position and scale are reset
			// before the grid lays the rows out.
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one;

			m_items.Add(selectionItem);
		}

		m_itemPrefab.gameObject.SetActive(false);

		m_itemsGrid.Reposition();
	}

	//------------------------------------------------------------------------------		

	private void ResetScroll()
	{
		m_horizontalScrollBarDrag.transform.localPosition = new Vector3(m_horizontalScrollBarMin, m_horizontalScrollBarDrag.transform.localPosition.y, m_horizontalScrollBarDrag.transform.localPosition.z);
		m_verticalScrollBarDrag.transform.localPosition = new Vector3(m_verticalScrollBarDrag.transform.localPosition.x, m_verticalScrollBarMin, m_verticalScrollBarDrag.transform.localPosition.z);
		
		m_titlesGrid.transform.localPosition = m_titlesGridOrigPos;
		m_itemsGrid.transform.localPosition = m_itemsOrigPos;
	}

	private void ClearItems()
	{

	}

	//------------------------------------------------------------------------------		

	private void UpdateScrollViews()
	{
		//
		// Horizontal
		//
		if(m_currentHorizontalPos != m_lastHorizontalPos)
		{
			// Both grids shift by the same amount so the columns stay under their titles: 5
			// titles, 100-wide cells and fraction 0.5 move them 200 left.
			m_titlesGrid.transform.localPosition = new Vector3(m_titlesGridOrigPos.x - m_currentHorizontalPos * (m_titlesGrid.GetChildList().Count-1) * m_titlesGrid.cellWidth, m_titlesGrid.transform.localPosition.y, m_titlesGrid.transform.localPosition.z);
			m_itemsGrid.transform.localPosition = new Vector3(m_itemsOrigPos.x - m_currentHorizontalPos * (m_titlesGrid.GetChildList().Count-1) * m_titlesGrid.cellWidth, m_itemsGrid.transform.localPosition.y, m_itemsGrid.transform.localPosition.z);
		}

		//
		// Vertical
		//

		if(m_currentVerticalPos != m_lastVerticalPos)
		{
			// Scrolls up by fraction × (rows − 1) × cell height, so fraction 1 brings the last row
			// to the first row's place.
			m_itemsGrid.transform.localPosition = new Vector3(m_itemsGrid.transform.localPosition.x, m_itemsOrigPos.y + m_currentVerticalPos * (m_itemsGrid.GetChildList().Count-1) * m_itemsGrid.cellHeight, m_itemsGrid.transform.localPosition.z);
		}
	}

	private void Save()
	{
		for(int i = 0; i < m_items.Count; i++)
		{
			// Looked up by the original id, because the id field may have been edited and is
			// written below.
			PetProperties properties = PetManager.Instance.GetProperties(m_items[i].m_origId);

			if(properties != null)
			{
				properties.id = m_items[i].m_idInput.value;

				// Parsing ignores case, but the popup text must name an enum member or Enum.Parse
				// throws.
				properties.elementalType = (Character.ElementalType)System.Enum.Parse(typeof(Character.ElementalType), m_items[i].m_elementList.value, true);
				properties.rarity = (Pet.Rarity)System.Enum.Parse(typeof(Pet.Rarity), m_items[i].m_rarityList.value, true);
				properties.rarityCap = (Pet.Rarity)System.Enum.Parse(typeof(Pet.Rarity), m_items[i].m_rarityCapList.value, true);

				// float.TryParse uses the current culture; empty or non-numeric text keeps the previous drag.
				float drag;
				if(float.TryParse(m_items[i].m_dragInput.value, out drag))
				{
					properties.drag = drag;
				}

				properties.SaveXML();
			}
		}

		// Each pet saves its own XML first; the manager's XML is saved once after all rows.
		PetManager.Instance.SaveXML();
	}
}

/*
 * Lets the level editor pick an enemy id from a list of buttons. Init creates one button per enemy
 * id in sorted order under a grid and maps each enemy's properties to its button, then hides the
 * popup. Show stores the callback and reveals the popup, scrolled back to the start. Pressing an
 * enemy button or the close button reports to the callback and hides the popup. The elemental
 * dropdown and the search box each reset every button's visibility using only their own test, so
 * whichever was changed last decides what is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelEditorPopupEnemySelection : LevelEditorPopupBase
{
	private const string BUTTON_PREFAB_PATH = "LevelEditor/LevelEditorEnemySelectionPopupButton";

	private UIGrid m_buttonGrid;

	private Dictionary<EnemyProperties, GameObject> m_buttons;

	private HashSet<string> m_buttonNames;

	private UIPopupList m_elementalPopupList;

	private UIInput m_searchInput;

	private UIScrollView m_enemyListScrollView;

	public override void Init()
	{
		Utils.BindComponent(ref m_buttonGrid, "Grid", base.transform);
		Utils.BindComponent(ref m_elementalPopupList, "ElementalPopupList", base.transform);
		Utils.BindComponent(ref m_searchInput, "SearchInput", base.transform);
		m_elementalPopupList.onChange.Add(new EventDelegate(OnElementalChanged));
		m_searchInput.onChange.Add(new EventDelegate(OnSearchInputChange));
		m_elementalPopupList.Clear();
		// The -1 data value means no filter, because OnElementalChanged treats any negative value
		// as "show all"; 0 to 4 are compared with the integer value of each enemy's elementalType.
		m_elementalPopupList.AddItem("ALL ELEMENTALS", -1);
		m_elementalPopupList.AddItem("WATER", 0);
		m_elementalPopupList.AddItem("FIRE", 1);
		m_elementalPopupList.AddItem("NATURE", 2);
		m_elementalPopupList.AddItem("LIGHT", 3);
		m_elementalPopupList.AddItem("DARK", 4);
		m_buttons = new Dictionary<EnemyProperties, GameObject>();
		m_buttonNames = new HashSet<string>();
		// Sorting a new list leaves EnemyManager's own id collection in its original order, while
		// the buttons are created alphabetically.
		List<string> list = new List<string>(EnemyManager.Instance.ids);
		list.Sort();
		foreach (string item in list)
		{
			GameObject gameObject = Object.Instantiate(Resources.Load("LevelEditor/LevelEditorEnemySelectionPopupButton") as GameObject);
			gameObject.transform.parent = m_buttonGrid.transform;
			gameObject.transform.localScale = Vector3.one;
			// The id is both the object name and an entry in m_buttonNames, which is the set
			// OnButtonPressed accepts names from.
			gameObject.name = item;
			gameObject.GetComponentInChildren<UILabel>(true).text = item;
			m_buttonNames.Add(item);
			// Dictionary.Add throws if two ids yield the same properties object.
			m_buttons.Add(EnemyManager.Instance.GetProperties(item), gameObject);
		}
		m_buttonGrid.Reposition();
		m_enemyListScrollView = GetComponentInChildren<UIScrollView>();
		// The popup stays hidden after setup until Show is called.
		base.gameObject.SetActive(false);
	}

	public override void Show(ClosedCallback callback, string param = null)
	{
		m_callback = callback;
		RegisterButtons();
		base.gameObject.SetActive(true);
		m_buttonGrid.transform.parent.GetComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
		m_enemyListScrollView.ResetPosition();
	}

	public override void Hide()
	{
		base.gameObject.SetActive(false);
	}

	protected override void OnButtonPressed(string name)
	{
		// Presses from any button other than close or a known enemy id are ignored and leave the
		// popup open.
		if (!(name == "CloseButton") && !m_buttonNames.Contains(name))
		{
			return;
		}
		if (m_callback != null)
		{
			// The first argument is true only for close; the second is the pressed name, such as
			// an enemy id or "CloseButton".
			m_callback(name == "CloseButton", name);
		}
		Hide();
	}

	private void OnElementalChanged()
	{
		foreach (KeyValuePair<EnemyProperties, GameObject> button in m_buttons)
		{
			// For example, selecting FIRE gives data 1, so only enemies whose elementalType casts
			// to 1 stay active.
			if ((int)m_elementalPopupList.data < 0)
			{
				button.Value.SetActive(true);
			}
			else
			{
				button.Value.SetActive((int)button.Key.elementalType == (int)m_elementalPopupList.data);
			}
		}
		m_buttonGrid.Reposition();
		m_enemyListScrollView.ResetPosition();
	}

	private void OnSearchInputChange()
	{
		foreach (KeyValuePair<EnemyProperties, GameObject> button in m_buttons)
		{
			// The match is a case-insensitive substring test, so typing "RA" keeps an id like
			// "crab"; an empty box shows every button.
			button.Value.SetActive(string.IsNullOrEmpty(m_searchInput.value) || button.Key.id.ToLower().Contains(m_searchInput.value.ToLower()));
		}
		m_buttonGrid.Reposition();
		m_enemyListScrollView.ResetPosition();
	}
}

/*
 * Shows a searchable grid with one button per preset from the editor settings and reports which
 * preset was picked. Show sets the title from param, stores the callback and rebuilds every button
 * from the current preset list. Typing in the search box hides buttons whose id doesn't contain
 * the text, ignoring case, and repositions the grid. A press on the close button or on a preset
 * button reports through the callback and hides the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelEditorPopupPresetSelection : LevelEditorPopupBase
{
	// Constants ------------------------------------------------
	private const string BUTTON_PREFAB_PATH = "LevelEditor/LevelEditorPresetSelectionPopupButton";

	// References -----------------------------------------------
	UILabel m_titleLabel 						= null;

	UIGrid m_buttonGrid 						= null;
	Dictionary<LevelEditorPreset, GameObject> m_buttons		= null;
	HashSet<string> m_buttonNames 				= null;

	UIInput m_searchInput 						= null;

	// Standard Functions ---------------------------------------
	public override void Init()
	{
		Utils.BindComponent<UILabel>(ref m_titleLabel, 	"TitleLabel",  	transform);

		Utils.BindComponent<UIGrid>(ref m_buttonGrid, 	"Grid", 		transform);

		Utils.BindComponent<UIInput>(ref m_searchInput, "SearchInput",  transform);
		m_searchInput.onChange.Add(new EventDelegate(OnSearchInputChange));

		// Buttons are registered once here, and Show doesn't register them again.
		RegisterButtons();
		gameObject.SetActive(false);
	}

	public override void Show(ClosedCallback callback, string param = null)
	{
		m_titleLabel.text = param;
		m_callback = callback;
		CreateButtons();
		gameObject.SetActive(true);
	}

	public override void Hide()
	{
		gameObject.SetActive(false);
	}

	// Callbacks ------------------------------------------------
	protected override void OnButtonPressed(string name)
	{
		// m_buttonNames holds the preset ids from the last rebuild, so presses with any other name
		// are ignored and the popup stays open.
		if(name == "CloseButton" || m_buttonNames.Contains(name))
		{
			if(m_callback != null)
			{
				// The flag is true only for the close button. For a preset button named "A" the
				// callback gets (false, {"A"}).
				m_callback(name == "CloseButton", new string[] { name });
			}

			Hide();
			return;
		}
	}

	// Private Functions ----------------------------------------
	private void CreateButtons()
	{
		// On the first Show the dictionary is still null, so there is nothing to clear.
		if(m_buttons != null)
		{
			foreach(GameObject button in m_buttons.Values)
			{
				Destroy(button);
			}

			foreach(Transform child in m_buttonGrid.transform)
			{
				Destroy(child);
			}
		}

		// New collections on every rebuild keep deleted presets out of both the search loop and
		// the name check.
		m_buttons = new Dictionary<LevelEditorPreset, GameObject>();
		m_buttonNames = new HashSet<string>();

		foreach(LevelEditorPreset preset in LevelEditor.Instance.settings.presets)
		{
			GameObject prefab = Instantiate(Resources.Load(BUTTON_PREFAB_PATH) as GameObject) as GameObject;
			prefab.transform.parent = m_buttonGrid.transform;
			prefab.transform.localScale = Vector3.one;
			// The button object takes the preset id as its name, which is the name the press
			// handler matches against.
			prefab.name = preset.id;

			foreach(UILabel label in prefab.GetComponentsInChildren<UILabel>(true))
			{
				if(label.gameObject.name == "IDLabel")
				{
					label.text = preset.id;
				}
				else if(label.gameObject.name == "DateLabel")
				{
					label.text = preset.timestamp.ToString("yyyy-MM-dd hh:mm:ss");
				}
			}

			foreach(UIButton button in prefab.GetComponentsInChildren<UIButton>(true))
			{
				// Clearing first leaves each button with just the shared delegate, even if the
				// prefab came with handlers of its own.
				button.onClick.Clear();
				button.onClick.Add(m_eventDelegate);
			}

			m_buttonNames.Add(preset.id);
			// Dictionary.Add throws if the same preset object appears twice, while the HashSet
			// silently skips a repeated id.
			m_buttons.Add(preset, prefab);
		}

		// Make sure the grid updates itself.
		m_buttonGrid.Reposition();
		m_buttonGrid.repositionNow = true;
	}

	private void OnSearchInputChange()
	{
		foreach(KeyValuePair<LevelEditorPreset, GameObject> pair in m_buttons)
		{
			// An empty search shows every button. Otherwise, "ab" shows an id such as "LabTest"
			// because both sides are lowercased first.
			pair.Value.SetActive(string.IsNullOrEmpty(m_searchInput.value) || pair.Key.id.ToLower().Contains(m_searchInput.value.ToLower()));
		}

		m_buttonGrid.Reposition();
	}
}

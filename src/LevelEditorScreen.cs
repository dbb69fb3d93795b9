/*
 * Level-editor screen: OnInit binds popups, tabs, nav buttons and overlays by child name, and
 * Update, which relies on those fields, fades the saving message, handles keyboard shortcuts and
 * draws the drag-select rectangle and arena border in UI space. Button clicks and keys switch
 * tabs, save, load, undo or preview. Save and preview first run Verify and open the validation
 * popup when it fails. OnShow subscribes to LevelEditor.onChanged and OnHide unsubscribes, so
 * while shown Refresh updates the title label and the per-enemy UI elements whenever the editor
 * reports a change.
 */
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;


public class LevelEditorScreen : MenuScreen
{
	/// <summary>
	/// Values index m_popups, and NUM is both the array length and the upper bound ShowPopup
	/// checks.
	/// </summary>
	public enum Popup
	{
		LOAD_LEVEL = 0,
		NEW_LEVEL,

		SELECT_ENEMY,
		SELECT_PRESET,

		NEW_PRESET,

		VALIDATION_ERROR,

		NUM
	}

	/// <summary>
	/// Values index m_tabs and m_tabNavButtons, and OnButtonClicked casts an array index back to
	/// Tab, so both arrays must stay in enum order.
	/// </summary>
	private enum Tab
	{
		LEVEL = 0,
		ENEMIES,
		PETS,
		PICKUPS,
		TOOLS,

		NUM
	}

	private LevelEditorPopupBase[] m_popups;

	private MenuTab[] m_tabs;
	private UIButton[] m_tabNavButtons;
	private Tab m_currentTab;

	private UISprite m_selectionArea;
	private UISprite m_borderArea;
	private UILabel m_levelNameLabel;

	private UnityEngine.Camera m_editorCamera;
	private UnityEngine.Camera m_uiCamera;

	private GameObject m_enemyElementsContainer;
	/// <summary>
	/// One UI element per enemy entity; SyncEnemyUIElements keeps the keys equal to the enemies in
	/// LevelEditor.Instance.entities.
	/// </summary>
	private Dictionary<LevelEditorEnemy, LevelEditorEnemyUIElement> m_enemyUIElements;
	private const float SAVING_MESSAGE_DURATION = 0.75f;
	private UIPanel m_savingMessagePanel;
	/// <summary>
	/// Save sets this to 0 and Update adds unscaled time each frame; it feeds the easing that sets
	/// the saving message's alpha.
	/// </summary>
	private float m_savingMessageTimer;

	/// <summary>
	/// Assigned in OnInit; null until the first screen initializes.
	/// </summary>
	public static LevelEditorScreen m_instance;
	public static LevelEditorScreen Instance
	{
		get { return m_instance; }
	}

	protected override void OnInit()
	{
		// Makes repeat calls do nothing, so popups and tabs are bound and initialized only once.
		if (m_initialized)
		{
			return;
		}

		m_instance = this;

		// The loop further down calls Init on every slot without a null check, so each named child
		// must be found here.
		m_popups = new LevelEditorPopupBase[((int)Popup.NUM)];
		Utils.BindComponent<LevelEditorPopupBase>(ref m_popups[(int)Popup.LOAD_LEVEL], "LoadLevelPopup", transform);
		Utils.BindComponent<LevelEditorPopupBase>(ref m_popups[(int)Popup.NEW_LEVEL], "NewLevelPopup", transform);
		Utils.BindComponent<LevelEditorPopupBase>(ref m_popups[(int)Popup.SELECT_ENEMY], "EnemySelectionPopup", transform);
		Utils.BindComponent<LevelEditorPopupBase>(ref m_popups[(int)Popup.SELECT_PRESET], "PresetSelectionPopup", transform);
		Utils.BindComponent<LevelEditorPopupBase>(ref m_popups[(int)Popup.NEW_PRESET], "NewPresetPopup", transform);
		Utils.BindComponent<LevelEditorPopupBase>(ref m_popups[(int)Popup.VALIDATION_ERROR], "ValidationErrorPopup", transform);

		// Tabs
		m_tabs = new MenuTab[(int)Tab.NUM];
		Utils.BindComponent<MenuTab>(ref m_tabs[(int)Tab.LEVEL], "TabLevel", transform);
		Utils.BindComponent<MenuTab>(ref m_tabs[(int)Tab.ENEMIES], "TabEnemies", transform);
		Utils.BindComponent<MenuTab>(ref m_tabs[(int)Tab.PETS], "TabPets", transform);
		Utils.BindComponent<MenuTab>(ref m_tabs[(int)Tab.PICKUPS], "TabPickups", transform);
		Utils.BindComponent<MenuTab>(ref m_tabs[(int)Tab.TOOLS], "TabTools", transform);

		// Tab nav bar buttons
		m_tabNavButtons = new UIButton[((int)Tab.NUM)];
		Utils.BindComponent<UIButton>(ref m_tabNavButtons[(int)Tab.LEVEL], "TabsNavBarButtonLevel", transform);
		Utils.BindComponent<UIButton>(ref m_tabNavButtons[(int)Tab.ENEMIES], "TabsNavBarButtonEnemies", transform);
		Utils.BindComponent<UIButton>(ref m_tabNavButtons[(int)Tab.PETS], "TabsNavBarButtonPets", transform);
		Utils.BindComponent<UIButton>(ref m_tabNavButtons[(int)Tab.PICKUPS], "TabsNavBarButtonPickups", transform);
		Utils.BindComponent<UIButton>(ref m_tabNavButtons[(int)Tab.TOOLS], "TabsNavBarButtonTools", transform);

		Utils.BindComponent<UISprite>(ref m_selectionArea, "SelectionArea", transform);
		Utils.BindComponent<UISprite>(ref m_borderArea, "BorderArea", transform);
		Utils.BindComponent<UILabel>(ref m_levelNameLabel, "LevelNameLabel", transform);

		// Used by ConvertWolrdToUI to project world points to screen pixels.
		m_editorCamera = LevelEditor.Instance.camera;

		// The camera rendering the NGUI layer, through which screen points are mapped back into UI
		// space.
		m_uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));

		for (int i = 0; i < (int)Popup.NUM; i++)
		{
			m_popups[i].Init();
		}

		for (int i = 0; i < (int)Tab.NUM; ++i)
		{
			m_tabs[i].Init();
		}

		Utils.BindComponent<UIPanel>(ref m_savingMessagePanel, "SavingMessage", transform);

		Utils.BindGameObject(ref m_enemyElementsContainer, "EnemyElements", transform);
		m_enemyUIElements = new Dictionary<LevelEditorEnemy, LevelEditorEnemyUIElement>();

		m_initialized = true;
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	public void Update()
	{
		// Unscaled time keeps the fade running when Time.timeScale changes.
		m_savingMessageTimer += Time.unscaledDeltaTime;
		m_savingMessagePanel.alpha = Easing.Apply(1, 0, m_savingMessageTimer, SAVING_MESSAGE_DURATION, EasingType.IN_EXPONENTIAL);

		if (LevelEditor.Instance.inputEnabled)
		{
			HandleKeyboardInput();
		}

		// The rectangle is shown only while select-dragging and when both sides exceed 0.05 world
		// units, so clicks and tiny drags draw nothing.
		if (LevelEditor.Instance.dragMode == LevelEditor.DragMode.SELECT &&
		    LevelEditor.Instance.dragRect.width > 0.05f &&
		    LevelEditor.Instance.dragRect.height > 0.05f)
		{
			Vector3 uiMin = ConvertWolrdToUI(LevelEditor.Instance.dragRect.min);
			Vector3 uiMax = ConvertWolrdToUI(LevelEditor.Instance.dragRect.max);
			// The sprite is anchored at the converted min corner and sized by rounded absolute
			// differences, e.g. corners at x 10.2 and 52.9 give width 43.
			uiMin.z = 0;
			m_selectionArea.transform.localPosition = uiMin;
			m_selectionArea.width = (int)Mathf.Round(Mathf.Abs(uiMax.x - uiMin.x));
			m_selectionArea.height = (int)Mathf.Round(Mathf.Abs(uiMin.y - uiMax.y));
			m_selectionArea.gameObject.SetActive(true);
		}
		else
		{
			m_selectionArea.gameObject.SetActive(false);
		}

		m_borderArea.gameObject.SetActive(LevelEditor.Instance.showColliders);
	}

	public void ShowPopup(Popup popup, LevelEditorPopupBase.ClosedCallback onClose, string param = null)
	{
		// Out-of-range values and unbound slots are ignored without error.
		if (popup >= 0 && popup < Popup.NUM)
		{
			if (m_popups[(int)popup] != null)
			{
				m_popups[(int)popup].Show(onClose, param);
			}
		}
	}

	private void Refresh()
	{
		// A mode without a case leaves the prefix empty.
		string modeString = string.Empty;
		switch (LevelEditor.Instance.currentMode)
		{
			case LevelManager.Mode.CAMPAIGN:
				modeString = "Campaign";
				break;
			case LevelManager.Mode.SCHEDULED_EVENT:
				modeString = "Event";
				break;
			case LevelManager.Mode.SOLO_RAID:
				modeString = "Solo Raid";
				break;
		}

		// Wave is shown 1-based with a trailing star when unsaved, e.g. index 1 of 5 waves while
		// dirty gives "wave 2/5*".
		m_levelNameLabel.text =
			string.Format("{0} :: {1} :: {2} :: wave {3}/{4}{5}",
				modeString,
				LevelEditor.Instance.currentRegionID,
				LevelEditor.Instance.currentLevelID,
				LevelEditor.Instance.currentWaveIndex + 1,
				LevelEditor.Instance.currentLevelProperties.waves.Length,
				LevelEditor.Instance.dirty ? "*" : string.Empty);

		SyncEnemyUIElements();
	}

	#region MenuScreen overrides

	protected override void OnShow(string[] param)
	{
		// Paired with the removal in OnHide, so repeated show and hide does not stack handlers.
		LevelEditor.Instance.onChanged += OnLevelEditorChanged;

		// The arena border is measured once per show with the same conversion as the selection;
		// Update then toggles it with showColliders.
		Vector3 uiMin = ConvertWolrdToUI(Arena.Instance.bounds.min);
		Vector3 uiMax = ConvertWolrdToUI(Arena.Instance.bounds.max);
		uiMin.z = 0;
		m_borderArea.transform.localPosition = uiMin;
		m_borderArea.width = (int)Mathf.Round(Mathf.Abs(uiMax.x - uiMin.x));
		m_borderArea.height = (int)Mathf.Round(Mathf.Abs(uiMin.y - uiMax.y));
		m_borderArea.gameObject.SetActive(false);

		m_selectionArea.gameObject.SetActive(false);

		m_savingMessagePanel.alpha = 0;
		// Starting at the full duration, not 0, means opening the screen does not count as a save;
		// only Save resets it to 0.
		m_savingMessageTimer = SAVING_MESSAGE_DURATION;
		
		Refresh();
		SetTab(Tab.LEVEL);
	}

	protected override void OnHide()
	{
		LevelEditor.Instance.onChanged -= OnLevelEditorChanged;
	}

	protected override void OnButtonClicked(string name)
	{
		// Nav buttons are matched by GameObject name first; a match switches tab and skips the
		// active tab's handler.
		for (int i = 0; i < m_tabNavButtons.Length; ++i)
		{
			if (m_tabNavButtons[i].gameObject.name == name)
			{
				SetTab((Tab)i);
				return;
			}
		}

		// Save returns at once, so the tab never sees that click; the other cases break and
		// continue to the tab forwarding below.
		switch (name)
		{
			case "SaveLevelButton":
				{
					Save();
				}
				return;
			case "LoadLevelButton":
				{
					ShowPopup(Popup.LOAD_LEVEL, OnLoadLevelPopupClosed);
				}
				break;
			case "NewLevelButton":
				{
					ShowPopup(Popup.NEW_LEVEL, OnNewLevelPopupClosed);
				}
				break;
			case "UndoButton":
				{
					LevelEditor.Instance.Undo();
				}
				break;
			case "PreviewLevelButton":
				{
					if (!LevelEditor.Instance.Verify())
					{
						ShowPopup(Popup.VALIDATION_ERROR, OnValidtionErrorPopupClosed);
					}
					else
					{
						LevelEditor.Instance.PreviewLevel();
					}
				}
				break;
			case "PreviewWaveButton":
				{
					if (!LevelEditor.Instance.Verify())
					{
						ShowPopup(Popup.VALIDATION_ERROR, OnValidtionErrorPopupClosed);
					}
					else
					{
						LevelEditor.Instance.PreviewWave();
					}
				}
				break;
		}

		// Every click not consumed above, including Load, New, Undo and Preview, also reaches the
		// active tab.
		m_tabs[(int)m_currentTab].OnButtonPressed(name);
	}

	#endregion

	private void HandleKeyboardInput()
	{
		// Shortcuts are ignored while any popup is active or a text input has focus, so typing
		// letters in a field does not save, duplicate or move.
		if (IsPopupOpen() || UICamera.inputHasFocus)
		{
			return;
		}

		// The else-if chain lets at most one shortcut act per frame, with earlier keys taking
		// priority.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			LevelEditor.Instance.Close();
			m_menuManager.Back();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			SetTab(Tab.LEVEL);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			SetTab(Tab.ENEMIES);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			SetTab(Tab.PETS);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha4))
		{
			SetTab(Tab.PICKUPS);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha5))
		{
			SetTab(Tab.TOOLS);
		}
		else if (Input.GetKeyDown(KeyCode.S))
		{
			Save();
		}
		else if (Input.GetKeyDown(KeyCode.Z))
		{
			LevelEditor.Instance.Undo();
		}
		else if (Input.GetKeyDown(KeyCode.Delete))
		{
			LevelEditor.Instance.DeleteSelection();
		}
		else if (Input.GetKeyDown(KeyCode.D))
		{
			LevelEditor.Instance.DuplicateSelection();
		}
		else if (Input.GetKeyDown(KeyCode.G))
		{
			LevelEditor.Instance.snapEnabled = !LevelEditor.Instance.snapEnabled;
		}
		else if (Input.GetKeyDown(KeyCode.C))
		{
			LevelEditor.Instance.showColliders = !LevelEditor.Instance.showColliders;
		}
		else if (Input.GetKeyDown(KeyCode.L))
		{
			if (!LevelEditor.Instance.Verify())
			{
				ShowPopup(Popup.VALIDATION_ERROR, OnValidtionErrorPopupClosed);
			}
			else
			{
				LevelEditor.Instance.PreviewLevel();
			}
		}
		else if (Input.GetKeyDown(KeyCode.W))
		{
			if (!LevelEditor.Instance.Verify())
			{
				ShowPopup(Popup.VALIDATION_ERROR, OnValidtionErrorPopupClosed);
			}
			else
			{
				LevelEditor.Instance.PreviewWave();
			}
		}
		else if (Input.GetKeyDown(KeyCode.PageDown) && LevelEditor.Instance.currentWaveIndex > 0)
		{
			LevelEditor.Instance.Load(LevelEditor.Instance.currentMode, LevelEditor.Instance.currentRegionID, LevelEditor.Instance.currentLevelID, LevelEditor.Instance.currentWaveIndex - 1, false, true);
		}
		else if (Input.GetKeyDown(KeyCode.PageUp) && LevelEditor.Instance.currentWaveIndex < LevelEditor.Instance.currentLevelProperties.waves.Length - 1)
		{
			LevelEditor.Instance.Load(LevelEditor.Instance.currentMode, LevelEditor.Instance.currentRegionID, LevelEditor.Instance.currentLevelID, LevelEditor.Instance.currentWaveIndex + 1, false, true);
		}
		else if (Input.GetKeyDown(KeyCode.RightArrow) && LevelEditor.Instance.selection.Count > 0)
		{
			// Arrow keys nudge a non-empty selection by one snap grid step along x or y.
			LevelEditor.Instance.MoveSelection(new Vector3(LevelEditor.Instance.snapGridSize, 0, 0), false);
		}
		else if (Input.GetKeyDown(KeyCode.LeftArrow) && LevelEditor.Instance.selection.Count > 0)
		{
			LevelEditor.Instance.MoveSelection(new Vector3(-LevelEditor.Instance.snapGridSize, 0, 0), false);
		}
		else if (Input.GetKeyDown(KeyCode.UpArrow) && LevelEditor.Instance.selection.Count > 0)
		{
			LevelEditor.Instance.MoveSelection(new Vector3(0, LevelEditor.Instance.snapGridSize, 0), false);
		}
		else if (Input.GetKeyDown(KeyCode.DownArrow) && LevelEditor.Instance.selection.Count > 0)
		{
			LevelEditor.Instance.MoveSelection(new Vector3(0, -LevelEditor.Instance.snapGridSize, 0), false);
		}
	}

	/// <summary>
	/// Projects a world point to screen pixels with the editor camera, drops depth, maps it back
	/// through the UI camera, then divides by the scale of the UI camera's parent to get
	/// coordinates local to that root.
	/// </summary>
	private Vector3 ConvertWolrdToUI(Vector3 worldPos)
	{
		Vector3 uiPos = m_editorCamera.WorldToScreenPoint(worldPos);
		uiPos.z = 0;
		uiPos = m_uiCamera.ScreenToWorldPoint(uiPos);

		uiPos.x /= m_uiCamera.transform.parent.localScale.x;
		uiPos.y /= m_uiCamera.transform.parent.localScale.y;

		return uiPos;
	}

	/// <summary>
	/// The chosen tab is shown with its nav button disabled; every other tab is hidden with its
	/// button enabled.
	/// </summary>
	private void SetTab(Tab tab)
	{
		m_currentTab = tab;
		
		for (int i = 0; i < m_tabs.Length; ++i)
		{
			if (i == (int)tab)
			{
				m_tabs[i].Show(null);
				m_tabNavButtons[i].isEnabled = false;
			}
			else
			{
				m_tabs[i].Hide();
				m_tabNavButtons[i].isEnabled = true;
			}
		}
	}

	private void Save()
	{
		// Only a verified level is saved; a failed check opens the validation popup instead.
		if (!LevelEditor.Instance.Verify())
		{
			ShowPopup(Popup.VALIDATION_ERROR, OnValidtionErrorPopupClosed);
		}
		else
		{
			m_savingMessageTimer = 0;
			LevelEditor.Instance.Save();
		}
	}

	/// <summary>
	/// A popup counts as open when its own GameObject is active, whatever its parents' state.
	/// </summary>
	private bool IsPopupOpen()
	{
		for (int i = 0; i < m_popups.Length; ++i)
		{
			if (m_popups[i].gameObject.activeSelf)
			{
				return true;
			}
		}

		return false;
	}

	private void OnLevelEditorChanged()
	{
		Refresh();
	}

	private void OnLoadLevelPopupClosed(bool canceled, string[] param)
	{
		if (!canceled)
		{
			// Only the exact mode, region and level triple is accepted, and the level opens at
			// wave 0; any other shape is ignored.
			if (param != null && param.Length == 3)
			{
				string mode = param[0];
				string region = param[1];
				string level = param[2];
				LevelEditor.Instance.Load(LevelManager.ParseMode(mode), region, level, 0, false, true);
			}
		}
	}

	private void OnNewLevelPopupClosed(bool canceled, string[] param)
	{
		if (!canceled)
		{
			if (param != null && param.Length == 3)
			{
				LevelManager.Mode mode = LevelManager.ParseMode(param[0]);
				string region = param[1];
				string level = param[2];

				// Title casing follows the current thread's culture.
				TextInfo textInfo = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo;
				string source = string.Empty;
				switch (mode)
				{
					case LevelManager.Mode.CAMPAIGN:
						source = "Campaign";
						break;
					case LevelManager.Mode.SCHEDULED_EVENT:
						source = "ScheduledEvents";
						break;
					case LevelManager.Mode.SOLO_RAID:
						source = "SoloRaids";
						break;
				}

				// Level is title-cased into the folder and region into the file name, e.g.
				// CAMPAIGN, "forest", "boss" gives XML/Levels/Campaign/Boss/Forest.xml.
				string levelFileName = string.Format("XML/Levels/{0}/{2}/{1}.xml", source, textInfo.ToTitleCase(region), textInfo.ToTitleCase(level));

				// The new level is registered with LevelManager, then opened at wave 0.
				LevelManager.Instance.NewLevel(mode, region, level, levelFileName);
				LevelEditor.Instance.Load(mode, region, level, 0, false, true);
			}
		}
	}

	private void OnValidtionErrorPopupClosed(bool canceled, string[] param)
	{
		if (!canceled)
		{
			// Confirming calls HandleError and then Save, which verifies again and reopens this
			// popup if errors remain.
			LevelEditor.Instance.HandleError();
			Save();
		}
	}

	private void SyncEnemyUIElements()
	{
		// Set difference of existing elements and current enemies: added keys get a new element,
		// removed keys lose theirs, shared keys are untouched; elements for A and B with enemies B
		// and C add C and remove A.
		HashSet<LevelEditorEnemy> currentKeys = new HashSet<LevelEditorEnemy>(m_enemyUIElements.Keys);
		HashSet<LevelEditorEnemy> claimedKeys = new HashSet<LevelEditorEnemy>();
		foreach (LevelEditorEntity entity in LevelEditor.Instance.entities)
		{
			if (entity.type == LevelEditorEntity.Type.ENEMY)
			{
				// Entities typed ENEMY are cast to LevelEditorEnemy; any other runtime class there
				// would throw InvalidCastException.
				claimedKeys.Add((LevelEditorEnemy)entity);
			}
		}

		HashSet<LevelEditorEnemy> addedKeys = new HashSet<LevelEditorEnemy>(claimedKeys);
		addedKeys.ExceptWith(currentKeys);
		
		HashSet<LevelEditorEnemy> removedKeys = new HashSet<LevelEditorEnemy>(currentKeys);
		removedKeys.ExceptWith(claimedKeys);

		foreach (LevelEditorEnemy key in addedKeys)
		{
			// Each new element is a prefab loaded from Resources, parented under the container at
			// unit scale and zero local position, then bound to its enemy.
			GameObject obj = Instantiate(Resources.Load("LevelEditor/LevelEditorEnemyUIElement")) as GameObject;
			obj.transform.parent = m_enemyElementsContainer.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;

			LevelEditorEnemyUIElement element = obj.GetComponent<LevelEditorEnemyUIElement>();
			element.Init(key);

			m_enemyUIElements.Add(key, element);
		}

		foreach (LevelEditorEnemy key in removedKeys)
		{
			// Iterating removedKeys, a separate set, lets entries be removed from the dictionary
			// inside this loop.
			LevelEditorEnemyUIElement element = m_enemyUIElements[key];
			Destroy(element.gameObject);
			m_enemyUIElements.Remove(key);
		}
	}
}

/*
 * Edits one pet's data in an editor menu. OnInit binds the id label, four popup panels and five
 * area helpers to named child objects. OnShow then loads the pet named by param[0] and has each
 * area fill its widgets from that PetProperties. Popups are shown and hidden by setting their
 * alpha to 1 or 0, and the screen's buttons and the level buttons are told apart by object name.
 * Saving writes back only the general area's element, rarities and drag before calling SaveXML.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataEditorPetEditScreen : MenuScreen
{
	/// <summary>
	/// Holds the element, rarity, rarity cap and drag widgets found under the general area's
	/// transform. SaveData reads these widgets directly, so whatever they hold after Refresh and
	/// user edits is what gets saved.
	/// </summary>
	private class PetEditScreenGeneralArea
	{
		public Transform m_parent;

		public UIPopupList m_elementList;

		public UIPopupList m_rarityList;

		public UIPopupList m_rarityCapList;

		public UIInput m_dragInput;

		public PetEditScreenGeneralArea(Transform parent)
		{
			m_parent = parent;
			Utils.BindComponent<UIPopupList>(ref m_elementList, "ElementalList", m_parent);
			Utils.BindComponent<UIPopupList>(ref m_rarityList, "RarityList", m_parent);
			Utils.BindComponent<UIPopupList>(ref m_rarityCapList, "RarityCapList", m_parent);
			Utils.BindComponent<UIInput>(ref m_dragInput, "DragInput", m_parent);
		}

		/// <summary>
		/// Refills each popup with every name of its enum and selects the name equal to the pet's
		/// current value, and shows drag through float ToString. If no name matches, the list keeps
		/// whatever value it already had.
		/// </summary>
		public void Refresh(PetProperties properties)
		{
			m_elementList.Clear();
			for (int i = 0; i < Enum.GetValues(typeof(Character.ElementalType)).Length; i++)
			{
				string text = Enum.GetNames(typeof(Character.ElementalType))[i];
				m_elementList.AddItem(text);
				if (text == properties.elementalType.ToString())
				{
					m_elementList.value = text;
				}
			}
			m_rarityList.Clear();
			for (int j = 0; j < Enum.GetValues(typeof(Pet.Rarity)).Length; j++)
			{
				string rarityName = Enum.GetNames(typeof(Pet.Rarity))[j];
				m_rarityList.AddItem(rarityName);
				if (rarityName == properties.rarity.ToString())
				{
					m_rarityList.value = rarityName;
				}
			}
			// The rarity cap list uses the same Pet.Rarity names as the rarity list, so both offer
			// identical choices.
			m_rarityCapList.Clear();
			for (int k = 0; k < Enum.GetValues(typeof(Pet.Rarity)).Length; k++)
			{
				string rarityCapName = Enum.GetNames(typeof(Pet.Rarity))[k];
				m_rarityCapList.AddItem(rarityCapName);
				if (rarityCapName == properties.rarityCap.ToString())
				{
					m_rarityCapList.value = rarityCapName;
				}
			}
			m_dragInput.value = properties.drag.ToString();
		}
	}

	/// <summary>
	/// Added at runtime to the required-pet row template. Awake finds its icon sprite, id label and
	/// toggle among the children named Icon, ID and Toggle.
	/// </summary>
	private class PetEditScreenRequiredPet : MonoBehaviour
	{
		public UISprite m_sprite;

		public UILabel m_idLabel;

		public UIToggle m_toggle;

		public string m_id;

		public void Awake()
		{
			m_sprite = Utils.FindGameObject(base.transform, "Icon").GetComponent<UISprite>();
			m_idLabel = Utils.FindGameObject(base.transform, "ID").GetComponent<UILabel>();
			m_toggle = Utils.FindGameObject(base.transform, "Toggle").GetComponent<UIToggle>();
		}
	}

	/// <summary>
	/// Fills the evolves-to list and the gold cost, and builds one toggle row per known pet inside
	/// the required-pets popup's grid.
	/// </summary>
	private class PetEditScreenEvolutionArea
	{
		public Transform m_parent;

		public UIPopupList m_evolvesList;

		public UIInput m_goldCostInput;

		public UIPanel m_popup;

		public PetEditScreenRequiredPet m_visualPrefab;

		public UIGrid m_itemsGrid;

		public List<PetEditScreenRequiredPet> m_items;

		/// <summary>
		/// Binds widgets from two places: the list and gold input under the area's transform, and
		/// the row template and grid inside the required-pets popup.
		/// </summary>
		public PetEditScreenEvolutionArea(Transform parent, UIPanel popup)
		{
			m_parent = parent;
			m_popup = popup;
			Utils.BindComponent<UIPopupList>(ref m_evolvesList, "EvolvesToList", m_parent);
			Utils.BindComponent<UIInput>(ref m_goldCostInput, "GoldInput", m_parent);
			// Adding the component to the template means every clone made from it carries a
			// PetEditScreenRequiredPet. The template is then hidden so it never shows as a row
			// itself.
			GameObject original = Utils.FindGameObject(m_popup.transform, "ItemPrefab");
			m_visualPrefab = original.AddComponent<PetEditScreenRequiredPet>();
			m_visualPrefab.gameObject.SetActive(false);
			m_items = new List<PetEditScreenRequiredPet>();
			m_itemsGrid = Utils.FindGameObject(m_popup.transform, "ItemsGrid").GetComponent<UIGrid>();
		}

		/// <summary>
		/// Every pet id is offered as an evolution target, and the current target is selected only
		/// when the pet has an evolution. The row grid is built only on the first call, while
		/// m_items is empty, so later refreshes for another pet reuse the same rows.
		/// </summary>
		public void Refresh(PetProperties properties)
		{
			string[] ids = PetManager.Instance.ids;
			m_evolvesList.Clear();
			foreach (string text in ids)
			{
				m_evolvesList.AddItem(text);
				if (properties.evolution != null && text == properties.evolution.evolvesTo)
				{
					m_evolvesList.value = text;
				}
			}
			if (properties.evolution != null)
			{
				m_goldCostInput.value = properties.evolution.goldCost.ToString();
			}
			if (m_items.Count == 0)
			{
				// The template is active only during cloning so each clone starts active and its
				// Awake runs at instantiation. That binds m_sprite, m_idLabel and m_toggle before
				// they are set just below. The template is hidden again afterwards.
				m_visualPrefab.gameObject.SetActive(true);
				foreach (string petId in ids)
				{
					PetProperties properties2 = PetManager.Instance.GetProperties(petId);
					GameObject gameObject = UnityEngine.Object.Instantiate(m_visualPrefab.gameObject) as GameObject;
					PetEditScreenRequiredPet component = gameObject.GetComponent<PetEditScreenRequiredPet>();
					gameObject.transform.parent = m_itemsGrid.transform;
					// Uses each listed pet's resources.portrait as the row icon, so GetProperties
					// must return properties with resources for every id in the list.
					component.m_sprite.spriteName = properties2.resources.portrait;
					component.m_id = petId;
					component.m_idLabel.text = petId;
					// Gives each row's toggle an object name carrying its pet id, such as Toggle_
					// followed by the id.
					component.m_toggle.gameObject.name = $"Toggle_{petId}";
					// Reset after reparenting so the grid, not the template's transform, decides
					// placement. Reposition then lays out all rows.
					gameObject.transform.localPosition = Vector3.zero;
					gameObject.transform.localScale = Vector3.one;
					m_items.Add(component);
				}
				m_visualPrefab.gameObject.SetActive(false);
				m_itemsGrid.Reposition();
			}
		}
	}

	/// <summary>
	/// Manages a list of level buttons and a popup that edits one level at a time. m_items and
	/// m_levelProperties stay the same length and are matched by index, and a button named
	/// ButtonLevel_n edits index n - 1.
	/// </summary>
	private class PetEditScreenLevelsArea
	{
		public Transform m_parent;

		public UIPanel m_popup;

		public UIInput m_levelsInput;

		public GameObject m_visualPrefab;

		public UIGrid m_itemsGrid;

		public List<GameObject> m_items;

		public List<PetLevelProperties> m_levelProperties;

		public UIInput m_xpInput;

		public UIInput m_speedInput;

		public UIInput m_damageInput;

		public UIInput m_hitPointsInput;

		public UIInput m_manaInput;

		public UIInput m_upgradeFuelInput;

		public UIInput m_sellValueInput;

		public EventDelegate m_inputDelegate;

		public EventDelegate m_buttonsDelegate;

		/// <summary>
		/// Index into m_levelProperties of the level shown in the popup. ShowPopup sets it and
		/// HidePopup uses it to write the inputs back.
		/// </summary>
		public int m_currentEditedLevel;

		/// <summary>
		/// The level count input and template come from the area's transform, while the seven
		/// per-level inputs are found inside the level popup.
		/// </summary>
		public PetEditScreenLevelsArea(Transform parent, UIPanel popup)
		{
			m_parent = parent;
			m_popup = popup;
			Utils.BindComponent<UIInput>(ref m_levelsInput, "TotalLevelsInput", m_parent);
			m_visualPrefab = Utils.FindGameObject(m_parent, "LevelItemPrefab");
			m_visualPrefab.SetActive(false);
			m_items = new List<GameObject>();
			m_itemsGrid = Utils.FindGameObject(m_parent, "LevelsItemsGrid").GetComponent<UIGrid>();
			m_levelProperties = new List<PetLevelProperties>();
			Utils.BindComponent<UIInput>(ref m_xpInput, "XpInput", m_popup.transform);
			Utils.BindComponent<UIInput>(ref m_speedInput, "SpeedInput", m_popup.transform);
			Utils.BindComponent<UIInput>(ref m_damageInput, "DamageInput", m_popup.transform);
			Utils.BindComponent<UIInput>(ref m_hitPointsInput, "HitPointsInput", m_popup.transform);
			Utils.BindComponent<UIInput>(ref m_manaInput, "ManaInput", m_popup.transform);
			Utils.BindComponent<UIInput>(ref m_upgradeFuelInput, "UpgradeFuelInput", m_popup.transform);
			Utils.BindComponent<UIInput>(ref m_sellValueInput, "SellValueInput", m_popup.transform);
			// Submitting the total-levels input resizes the level list. The single buttons
			// delegate is kept so the same instance is added to every level button's onClick.
			m_inputDelegate = new EventDelegate(OnLevelInputSubmit);
			m_levelsInput.onSubmit.Add(m_inputDelegate);
			m_buttonsDelegate = new EventDelegate(OnButtonClick);
		}

		/// <summary>
		/// Destroys all previous buttons and rebuilds one per entry of properties.levels, labelled
		/// from 1. The list holds the pet's own level objects. PetLevelProperties must be a class,
		/// since HidePopup assigns fields through the list indexer, so popup edits change
		/// properties.levels directly. With no levels the count shows 0 and the grid is empty.
		/// </summary>
		public void Refresh(PetProperties properties)
		{
			for (int i = 0; i < m_items.Count; i++)
			{
				UnityEngine.Object.Destroy(m_items[i]);
			}
			m_items.Clear();
			m_levelsInput.value = "0";
			m_levelProperties.Clear();
			// As in the evolution area, the template is active only while cloning so clones start
			// active, and it is hidden again after.
			m_visualPrefab.gameObject.SetActive(true);
			if (properties.levels != null)
			{
				m_levelsInput.value = properties.levels.Length.ToString();
				for (int j = 0; j < properties.levels.Length; j++)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(m_visualPrefab) as GameObject;
					gameObject.transform.parent = m_itemsGrid.transform;
					Utils.FindGameObject(gameObject.transform, "Label").GetComponent<UILabel>().text = $"Level {j + 1}";
					gameObject.name = $"ButtonLevel_{j + 1}";
					gameObject.transform.localPosition = Vector3.zero;
					gameObject.transform.localScale = Vector3.one;
					m_items.Add(gameObject);
					gameObject.GetComponent<UIButton>().onClick.Add(m_buttonsDelegate);
					m_levelProperties.Add(properties.levels[j]);
				}
			}
			m_visualPrefab.gameObject.SetActive(false);
			m_itemsGrid.Reposition();
		}

		/// <summary>
		/// Resizes the list to the number typed in the levels input, keeping existing buttons and
		/// properties by index. With 3 levels, entering 5 keeps levels 1 to 3 and adds buttons 4
		/// and 5 with new PetLevelProperties. Entering 2 keeps levels 1 and 2 and destroys button
		/// 3. int.Parse throws on non-numeric text, leaving both lists unchanged. Added levels are
		/// held only in this list.
		/// </summary>
		private void OnLevelInputSubmit()
		{
			List<GameObject> items = new List<GameObject>();
			int levelCount = int.Parse(m_levelsInput.value);
			List<PetLevelProperties> levelProperties = new List<PetLevelProperties>();
			m_visualPrefab.SetActive(true);
			for (int i = 0; i < levelCount; i++)
			{
				if (i < m_items.Count)
				{
					items.Add(m_items[i]);
					levelProperties.Add(m_levelProperties[i]);
					continue;
				}
				GameObject gameObject = UnityEngine.Object.Instantiate(m_visualPrefab) as GameObject;
				gameObject.transform.parent = m_itemsGrid.transform;
				Utils.FindGameObject(gameObject.transform, "Label").GetComponent<UILabel>().text = $"Level {i + 1}";
				gameObject.name = $"ButtonLevel_{i + 1}";
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				items.Add(gameObject);
				gameObject.GetComponent<UIButton>().onClick.Add(m_buttonsDelegate);
				levelProperties.Add(new PetLevelProperties());
			}
			// Only buttons at or beyond the new count are destroyed. The kept ones were already
			// copied into the new list above.
			for (int j = 0; j < m_items.Count; j++)
			{
				if (j >= levelCount)
				{
					UnityEngine.Object.Destroy(m_items[j]);
				}
			}
			// Clears the old list object, then replaces both lists with the rebuilt ones so they
			// stay aligned by index.
			m_items.Clear();
			m_items = items;
			m_levelProperties = levelProperties;
			m_visualPrefab.gameObject.SetActive(false);
			m_itemsGrid.Reposition();
		}

		/// <summary>
		/// Recovers the level index from the clicked button's name. For example, ButtonLevel_3
		/// splits into ButtonLevel and 3, so the popup opens for index 2.
		/// </summary>
		private void OnButtonClick()
		{
			string name = UIButton.current.name;
			string[] array = name.Split('_');
			ShowPopup(int.Parse(array[1]) - 1);
		}

		/// <summary>
		/// Copies the chosen level's seven values into the popup inputs, shows the popup through
		/// alpha and remembers the index for HidePopup. level must be a valid index into
		/// m_levelProperties.
		/// </summary>
		public void ShowPopup(int level)
		{
			m_xpInput.value = m_levelProperties[level].xp.ToString();
			m_speedInput.value = m_levelProperties[level].speed.ToString();
			m_damageInput.value = m_levelProperties[level].damage.ToString();
			m_hitPointsInput.value = m_levelProperties[level].hitPoints.ToString();
			m_manaInput.value = m_levelProperties[level].mana.ToString();
			m_upgradeFuelInput.value = m_levelProperties[level].upgradeFuelXPValue.ToString();
			m_sellValueInput.value = m_levelProperties[level].sellValue.ToString();
			m_popup.alpha = 1f;
			m_currentEditedLevel = level;
		}

		/// <summary>
		/// Parses all seven inputs back into the level being edited, then hides the popup. Xp,
		/// mana, upgrade fuel and sell value are parsed as int; speed, damage and hit points as
		/// float. A parse exception stops midway, leaving the earlier fields written and the popup
		/// still visible.
		/// </summary>
		public void HidePopup()
		{
			m_levelProperties[m_currentEditedLevel].xp = int.Parse(m_xpInput.value);
			m_levelProperties[m_currentEditedLevel].speed = float.Parse(m_speedInput.value);
			m_levelProperties[m_currentEditedLevel].damage = float.Parse(m_damageInput.value);
			m_levelProperties[m_currentEditedLevel].hitPoints = float.Parse(m_hitPointsInput.value);
			m_levelProperties[m_currentEditedLevel].mana = int.Parse(m_manaInput.value);
			m_levelProperties[m_currentEditedLevel].upgradeFuelXPValue = int.Parse(m_upgradeFuelInput.value);
			m_levelProperties[m_currentEditedLevel].sellValue = int.Parse(m_sellValueInput.value);
			m_popup.alpha = 0f;
		}
	}

	/// <summary>
	/// Shows the special attack's type, target sorting, numbers, and effect and text names in its
	/// popup. Nothing in this area writes them back to the pet.
	/// </summary>
	private class PetEditScreenSpecialAttackArea
	{
		public UIPanel m_popup;

		public UIPopupList m_attackTypeList;

		public UIPopupList m_attackSortingList;

		public UIInput m_attackIdInput;

		public UIInput m_attackDamageInput;

		public UIInput m_attackSpeedInput;

		public UIInput m_attackLimitInput;

		public UIInput m_attackCooldownInput;

		public UIInput m_attackStartVisualInput;

		public UIInput m_attackStartSoundInput;

		public UIInput m_attackActiveVisualInput;

		public UIInput m_attackActiveSoundInput;

		public UIInput m_attackExecuteVisualInput;

		public UIInput m_attackExecuteSoundInput;

		public UIInput m_attackEndVisualInput;

		public UIInput m_attackEndSoundInput;

		public UIInput m_attackTargetVisualInput;

		public UIInput m_attackTitleIdInput;

		public UIInput m_attackDescriptionIdInput;

		public UIInput m_attackHudImageInput;

		public UIInput m_attackMenuImageInput;

		public PetEditScreenSpecialAttackArea(UIPanel popup)
		{
			m_popup = popup;
			Utils.BindComponent<UIPopupList>(ref m_attackTypeList, "AttackTypeList", popup.transform);
			Utils.BindComponent<UIPopupList>(ref m_attackSortingList, "AttackSortingList", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackIdInput, "AttackIdInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackDamageInput, "AttackDamageInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackSpeedInput, "AttackSpeedInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackLimitInput, "AttackLimitInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackCooldownInput, "AttackCooldownInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackStartVisualInput, "AttackStartVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackStartSoundInput, "AttackStartSoundInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackActiveVisualInput, "AttackActiveVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackActiveSoundInput, "AttackActiveSoundInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackExecuteVisualInput, "AttackExecuteVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackExecuteSoundInput, "AttackExecuteSoundInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackEndVisualInput, "AttackEndVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackEndSoundInput, "AttackEndSoundInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackTargetVisualInput, "AttackTargetVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackTitleIdInput, "AttackTitleIdInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackDescriptionIdInput, "AttackDescriptionIdInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackHudImageInput, "AttackHudImageInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_attackMenuImageInput, "AttackMenuImageInput", popup.transform);
		}

		/// <summary>
		/// When the pet has no special attack nothing is touched, so the widgets keep the previous
		/// pet's values.
		/// </summary>
		public void Refresh(PetProperties properties)
		{
			if (properties.specialAttack != null)
			{
				// Same pattern as the general area: every enum name is listed and the attack's
				// current value is selected.
				m_attackTypeList.Clear();
				for (int i = 0; i < Enum.GetValues(typeof(Attack.Type)).Length; i++)
				{
					string text = Enum.GetNames(typeof(Attack.Type))[i];
					m_attackTypeList.AddItem(text);
					if (text == properties.specialAttack.type.ToString())
					{
						m_attackTypeList.value = text;
					}
				}
				m_attackSortingList.Clear();
				for (int j = 0; j < Enum.GetValues(typeof(Attack.TargetSorting)).Length; j++)
				{
					string sortingName = Enum.GetNames(typeof(Attack.TargetSorting))[j];
					m_attackSortingList.AddItem(sortingName);
					if (sortingName == properties.specialAttack.targetSorting.ToString())
					{
						m_attackSortingList.value = sortingName;
					}
				}
				m_attackIdInput.value = properties.specialAttack.id;
				m_attackDamageInput.value = properties.specialAttack.damage.ToString();
				m_attackSpeedInput.value = properties.specialAttack.speed.ToString();
				m_attackLimitInput.value = properties.specialAttack.limit.ToString();
				m_attackCooldownInput.value = properties.specialAttack.cooldown.ToString();
				m_attackStartVisualInput.value = properties.specialAttack.startVisualEffect;
				m_attackStartSoundInput.value = properties.specialAttack.startSoundEffect;
				m_attackActiveVisualInput.value = properties.specialAttack.activeVisualEffect;
				m_attackActiveSoundInput.value = properties.specialAttack.activeSoundEffect;
				m_attackEndVisualInput.value = properties.specialAttack.endVisualEffect;
				m_attackEndSoundInput.value = properties.specialAttack.endSoundEffect;
				m_attackTargetVisualInput.value = properties.specialAttack.targetVisualEffect;
				m_attackTitleIdInput.value = properties.specialAttack.title;
				m_attackDescriptionIdInput.value = properties.specialAttack.description;
				m_attackHudImageInput.value = properties.specialAttack.hudImage;
				m_attackMenuImageInput.value = properties.specialAttack.menuImage;
			}
		}

		/// <summary>
		/// Shown and hidden only through alpha, so the popup's objects stay active throughout.
		/// </summary>
		public void ShowPopup()
		{
			m_popup.alpha = 1f;
		}

		public void HidePopup()
		{
			m_popup.alpha = 0f;
		}
	}

	/// <summary>
	/// Shows the pet's resource names (model, trail, text ids, portrait and effects) in the
	/// resources popup. Nothing in this area writes them back.
	/// </summary>
	private class PetEditScreenResourcesArea
	{
		public UIPanel m_popup;

		public UIInput m_modelInput;

		public UIInput m_trailInput;

		public UIInput m_nameIdInput;

		public UIInput m_descriptionIdInput;

		public UIInput m_hudPortraitInput;

		public UIInput m_menuPortraitInput;

		public UIInput m_wakeUpVisualInput;

		public UIInput m_wakeUpSoundInput;

		public UIInput m_painVisualInput;

		public UIInput m_painSoundInput;

		public UIInput m_bounceVisualInput;

		public UIInput m_bounceSoundInput;

		public UIInput m_specialActiveVisualInput;

		public UIInput m_specialFlyingVisualInput;

		public PetEditScreenResourcesArea(UIPanel popup)
		{
			m_popup = popup;
			Utils.BindComponent<UIInput>(ref m_modelInput, "ModelInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_trailInput, "TrailInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_nameIdInput, "NameIdInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_descriptionIdInput, "DescriptionIdInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_hudPortraitInput, "HudPortraitInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_menuPortraitInput, "MenuPortraitInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_wakeUpVisualInput, "WakeupVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_wakeUpSoundInput, "WakaupSoundInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_painVisualInput, "PainVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_painSoundInput, "PainSoundInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_bounceVisualInput, "BounceVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_bounceSoundInput, "BounceSoundInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_specialActiveVisualInput, "SpecialAttackVisualInput", popup.transform);
			Utils.BindComponent<UIInput>(ref m_specialFlyingVisualInput, "SpecialFlyingVisualInput", popup.transform);
		}

		public void Refresh(PetProperties properties)
		{
			// Skipped entirely when resources is null, which leaves the earlier values in the
			// inputs.
			if (properties.resources != null)
			{
				m_modelInput.value = properties.resources.model;
				m_trailInput.value = properties.resources.trail;
				m_nameIdInput.value = properties.resources.name;
				m_descriptionIdInput.value = properties.resources.description;
				m_hudPortraitInput.value = properties.resources.portrait;
				m_wakeUpVisualInput.value = properties.resources.wakeUpVisualEffect;
				m_wakeUpSoundInput.value = properties.resources.wakeUpSoundEffect;
				m_painVisualInput.value = properties.resources.painVisualEffect;
				m_painSoundInput.value = properties.resources.painSoundEffect;
				m_bounceVisualInput.value = properties.resources.bounceVisualEffect;
				m_bounceSoundInput.value = properties.resources.bounceSoundEffect;
				m_specialActiveVisualInput.value = properties.resources.bounceVisualEffect;
				m_specialFlyingVisualInput.value = properties.resources.specialFlyingVisualEffect;
			}
		}

		public void ShowPopup()
		{
			m_popup.alpha = 1f;
		}

		public void HidePopup()
		{
			m_popup.alpha = 0f;
		}
	}

	/// <summary>
	/// Properties of the pet being edited, fetched in OnShow. SaveData writes into this same
	/// object.
	/// </summary>
	private PetProperties m_editedPet;

	private UILabel m_petId;

	private UIPanel m_requiredPetsPopup;

	private UIPanel m_levelPopup;

	private UIPanel m_specialAttackPopup;

	private UIPanel m_resourcesPopup;

	private PetEditScreenGeneralArea m_generalArea;

	private PetEditScreenEvolutionArea m_evolutionArea;

	private PetEditScreenLevelsArea m_levelsArea;

	private PetEditScreenSpecialAttackArea m_specialAttackArea;

	private PetEditScreenResourcesArea m_resourcesArea;

	public DataEditorPetEditScreen()
	{
	}

	public override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Popup panels are bound first because the evolution and levels areas take them in their
	/// constructors. OnShow relies on every area being built here.
	/// </summary>
	protected override void OnInit()
	{
		Utils.BindComponent<UILabel>(ref m_petId, "IdLabel", transform);
		Utils.BindComponent<UIPanel>(ref m_requiredPetsPopup, "RequiredPetsPopup", transform);
		Utils.BindComponent<UIPanel>(ref m_levelPopup, "LevelPopup", transform);
		Utils.BindComponent<UIPanel>(ref m_specialAttackPopup, "SpecialAttackPopup", transform);
		Utils.BindComponent<UIPanel>(ref m_resourcesPopup, "ResourcesPopup", transform);
		m_generalArea = new PetEditScreenGeneralArea(Utils.FindGameObject(transform, "GeneralPropertiesArea").transform);
		m_evolutionArea = new PetEditScreenEvolutionArea(Utils.FindGameObject(transform, "EvolotionPropertiesArea").transform, m_requiredPetsPopup);
		m_levelsArea = new PetEditScreenLevelsArea(Utils.FindGameObject(transform, "LevelsPropertiesArea").transform, m_levelPopup);
		m_specialAttackArea = new PetEditScreenSpecialAttackArea(m_specialAttackPopup);
		m_resourcesArea = new PetEditScreenResourcesArea(m_resourcesPopup);
	}

	/// <summary>
	/// Every popup starts hidden through alpha 0. The resources area is refreshed here too.
	/// </summary>
	protected override void OnShow(string[] param)
	{
		// param[0] must be a pet id known to PetManager. The label then shows the id stored in the
		// loaded properties.
		m_editedPet = PetManager.Instance.GetProperties(param[0]);
		m_petId.text = m_editedPet.id;
		m_requiredPetsPopup.alpha = 0f;
		m_levelPopup.alpha = 0f;
		m_specialAttackPopup.alpha = 0f;
		m_resourcesPopup.alpha = 0f;
		m_generalArea.Refresh(m_editedPet);
		m_evolutionArea.Refresh(m_editedPet);
		m_levelsArea.Refresh(m_editedPet);
		m_specialAttackArea.Refresh(m_editedPet);
		m_resourcesArea.Refresh(m_editedPet);
	}

	protected override void OnHide()
	{
	}

	public void Update()
	{
	}

	/// <summary>
	/// Routes clicks by button name. Closing the level popup goes through HidePopup, which stores
	/// the popup's inputs into the level before hiding it.
	/// </summary>
	protected override void OnButtonClicked(string name)
	{
		switch (name)
		{
		case "ButtonBack":
			m_menuManager.Back();
			break;
		case "ButtonSave":
			SaveData();
			break;
		case "ButtonAttackProperties":
			m_specialAttackArea.ShowPopup();
			break;
		case "ButtonResourcesProperties":
			m_resourcesArea.ShowPopup();
			break;
		// The required-pets popup has no area method, so its alpha is set directly here.
		case "RequiredPetsButton":
			m_requiredPetsPopup.alpha = 1f;
			break;
		case "ButtonCloseRequiredPopup":
			m_requiredPetsPopup.alpha = 0f;
			break;
		case "ButtonCloseLevelPopup":
			m_levelsArea.HidePopup();
			break;
		case "ButtonCloseSpecialAttackPopup":
			m_specialAttackArea.HidePopup();
			break;
		case "ButtonCloseResourcesPopup":
			m_resourcesArea.HidePopup();
			break;
		}
	}

	/// <summary>
	/// Parses the general area's selections back to enums, ignoring case, and drag as a float, then
	/// calls SaveXML on the edited properties. Edits to existing levels already sit in the same
	/// level objects. The evolution, attack and resources widgets are not read here. A bad drag
	/// string throws before SaveXML, so nothing is saved.
	/// </summary>
	private void SaveData()
	{
		m_editedPet.elementalType = (Character.ElementalType)(int)Enum.Parse(typeof(Character.ElementalType), m_generalArea.m_elementList.value, true);
		m_editedPet.rarity = (Pet.Rarity)(int)Enum.Parse(typeof(Pet.Rarity), m_generalArea.m_rarityList.value, true);
		m_editedPet.rarityCap = (Pet.Rarity)(int)Enum.Parse(typeof(Pet.Rarity), m_generalArea.m_rarityCapList.value, true);
		m_editedPet.drag = float.Parse(m_generalArea.m_dragInput.value);
		m_editedPet.SaveXML();
	}
}

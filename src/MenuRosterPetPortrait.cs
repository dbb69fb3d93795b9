/*
 * Shows one roster slot as a draggable portrait card. Create instantiates the prefab, adds this
 * component and calls Init, which binds the named child widgets and sizes the selection frame for
 * the chosen mode. Assigning slotID runs Refresh, which reads the slot from the profile roster and
 * the pet's properties, fills portrait, element, category, intro bonus, level, evolve indicator
 * and rarity stars, and then resets the selected, equipped, used and critical overlays. The click
 * and drag-drop callbacks are optional: setting one enables the button or drag interaction, and
 * Update scales the card up while it is being dragged.
 */
using System;
using System.Text;
using UnityEngine;

[SelectionBase]
public class MenuRosterPetPortrait : UIDragDropItem {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	// Elements to display in portrait
	public enum DisplayElement {
		/// <summary>
		/// Values are bit masks that callers combine with |; they start at bit 1, so
		/// EVOLVE_INDICATOR is 2 and USED_INDICATOR is 4. Refresh tests EVOLVE_INDICATOR with a
		/// bitwise AND.
		/// </summary>
		NONE				= 0,
		EVOLVE_INDICATOR	= 1 << 1,
		USED_INDICATOR		= 1 << 2
	};

	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	protected const float DRAG_SCALE_ANIMATION_SIZE = 1.2f;
	protected const float DRAG_SCALE_ANIMATION_DURATION = 0.15f;

	/// <summary>
	/// Cast to int, these values index SELECTION_FRAME_SPRITE_NAME and SELECTION_FRAME_SPRITE_SIZE,
	/// so NORMAL (0) and UPGRADE (1) must stay in the same order as those arrays.
	/// </summary>
	public enum SelectionMode {
		NORMAL,
		UPGRADE,
	};
	public delegate void ClickCallback(MenuRosterPetPortrait portrait);
	public delegate void DragDropCallback(MenuRosterPetPortrait portrait, GameObject target);
	public const string SELECTION_SOUND_ID = "Sound/Menus/ItemSelect";
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	protected static readonly Color32 ELEMENT_COLOR_NORMAL = MenuDefinitions.ELEMENT_ENABLED_COLOR;
	protected static readonly Color32 ELEMENT_COLOR_EQUIPPED = MenuDefinitions.ELEMENT_DISABLED_COLOR;

	protected static readonly string[] SELECTION_FRAME_SPRITE_NAME = new string[] {
		"UI_Inventory_Highlight", "UI_Upgrade_Selected_Frame"
	};	// Use to eliminate GC allocation every time the states change

	/// <summary>
	/// Init truncates each entry to int and uses it as the frame widget's width and height; for
	/// example, UPGRADE gives a 234 x 235 frame.
	/// </summary>
	protected static readonly Vector2[] SELECTION_FRAME_SPRITE_SIZE = {
		new Vector2(286, 286), new Vector2(234, 235)
	};	// Use to eliminate GC allocation every time the states change

	protected const string PREFAB_PATH = "Prefabs/UI/General/MenuRosterPetPortrait";

	//------------------------------------------------------------------//
	// STATIC METHODS													//
	//------------------------------------------------------------------//
	public static MenuRosterPetPortrait Create(Transform parent, SelectionMode selectionMode = SelectionMode.NORMAL, DisplayElement displayElements = DisplayElement.EVOLVE_INDICATOR) {
		// Instantiate object
		GameObject go = Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		// Parenting happens before the local position and scale are reset, so the card sits at the
		// parent's origin at unit scale.
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		// Get script and initialize
		MenuRosterPetPortrait newObject = go.AddComponent<MenuRosterPetPortrait>();
		// Init must run before any property setter, because slotID, selected, equipped and the
		// other setters use the components that Init binds.
		newObject.Init(selectionMode, displayElements);

		// Done!
		return newObject;
	}

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// Data
	protected int m_slotID;
	/// <summary>
	/// Init sets this to -1, the value for a portrait with no team slot.
	/// </summary>
	protected int m_teamSlotIndex;
	protected ClickCallback m_clickCallback = null;
	protected DragDropCallback m_dragDropCallback = null;

	protected bool m_selected = false;
	protected SelectionMode m_selectionMode;
	protected DisplayElement m_displayElements;

	// Components
	protected UIButton m_button = null;
	protected UITexture m_portrait = null;
	protected UISprite m_statsBackground = null;
	protected UILabel m_levelLabel = null;
	protected UISprite[] m_rarityStars = null;
	protected UISprite m_elementalIcon = null;
	protected UISprite m_categoryIcon;
	protected UISprite m_introIndicator = null;
	protected UISprite m_introIFrame = null;
    protected GameObject m_evolveIndicator = null;

    //The evole indicator has the equipped overlay! Find them.
    protected UISprite[] m_evolveIndicatorSprites = null;

	protected UISprite m_selectionFrame = null;
	protected UISprite m_selectionIcon = null;
	protected UITexture m_equippedOverlay = null;
	protected GameObject m_usedIndicator = null;

	// Upgrade
	protected UISprite m_criticalIndicator = null;

	// Tweeners
	protected UITweener[] m_tweeners = null;

	// Animate drag scale
	protected Vector3 m_dragScaleAnimationVelocity;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//

	protected override void Update() {
		// Calls base update
		base.Update();

		// Animate image size during drag & drop
		if(m_dragDropCallback != null) {
			// Runs only while a drag-drop callback is set. It eases the scale toward 1.2 while
			// mDragging is true and back to 1 otherwise, taking roughly 0.15 seconds. It uses
			// unscaled delta time, so a time scale of zero does not freeze the animation.
			transform.localScale = Vector3.SmoothDamp(
				transform.localScale,
				Vector3.one * (mDragging ? DRAG_SCALE_ANIMATION_SIZE : 1f),
				ref m_dragScaleAnimationVelocity,
				DRAG_SCALE_ANIMATION_DURATION ,
				Mathf.Infinity,
				Time.unscaledDeltaTime
			);
		}
	}
	/// <summary>
	/// Every assignment calls Refresh, even when the value is unchanged, so each one reloads the
	/// portrait from the roster.
	/// </summary>
	public virtual int slotID {
		get { return m_slotID; }

		// Stores the value and refreshes the pet properties accordingly
		set {
			// Store value
			m_slotID = value;
			Refresh();
		}
	}

	public virtual int teamSlotIndex {
		get { return m_teamSlotIndex; }

		set {
			// Store value
			m_teamSlotIndex = value;
		}
	}

	public virtual bool selected {
		get { return m_selected; }

		// The selection icon is shown only in UPGRADE mode; in NORMAL mode only the frame reacts.
		set {
			m_selected = value;

			// Update selection indicators
			m_selectionFrame.gameObject.SetActive(m_selected);
			m_selectionIcon.gameObject.SetActive((m_selectionMode == SelectionMode.UPGRADE) && m_selected);
		}
	}

	/// <summary>
	/// The getter reports the overlay's own active flag. The setter also tints the evolve indicator
	/// sprites, category icon and intro bonus widgets with the disabled colour while equipped, or
	/// the enabled colour otherwise.
	/// </summary>
	public virtual bool equipped {
		get { return m_equippedOverlay.gameObject.activeSelf; }

		set {
			// Overlay
			m_equippedOverlay.gameObject.SetActive(value);

            // Evolve indicator
            for (int i = 0; i < m_evolveIndicatorSprites.Length; i++)
            {
                m_evolveIndicatorSprites[i].color = value ? ELEMENT_COLOR_EQUIPPED : ELEMENT_COLOR_NORMAL;
            }

			// Category icon
			m_categoryIcon.color = value ? ELEMENT_COLOR_EQUIPPED : ELEMENT_COLOR_NORMAL;

			// Intro bonus indicator
			m_introIndicator.color = value ? ELEMENT_COLOR_EQUIPPED : ELEMENT_COLOR_NORMAL;

			// Intro bonus i-frame highlight
			m_introIFrame.color = value ? ELEMENT_COLOR_EQUIPPED : ELEMENT_COLOR_NORMAL;
		}
	}

	public virtual bool used {
		get { return m_usedIndicator.activeSelf; }
		set { m_usedIndicator.SetActive(value); }
	}

	public virtual bool critical {
		get {
			return m_criticalIndicator.gameObject.activeSelf;
		}

		set {
			m_criticalIndicator.gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// This property is write-only. The button is disabled whenever the callback is null, so a
	/// portrait without a callback cannot be clicked.
	/// </summary>
	public virtual ClickCallback clickCallback {
		set {
			m_clickCallback = value;
			m_button.isEnabled = (m_clickCallback != null);
		}
	}

	/// <summary>
	/// This setter does not check the team-editing gate; the next Refresh recomputes interactable
	/// with that gate included.
	/// </summary>
	public virtual DragDropCallback dragDropCallback {
		set {
			m_dragDropCallback = value;
			this.interactable = (m_dragDropCallback != null);
		}
	}

	/// <summary>
	/// Ends a drag by calling the base item's StopDragging with no target surface.
	/// </summary>
	public void ReturnToParent() {
		StopDragging(null);
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	protected virtual void Init(SelectionMode selectionMode = SelectionMode.NORMAL, DisplayElement displayElements = DisplayElement.EVOLVE_INDICATOR) {
		// Store settings
		m_selectionMode = selectionMode;
		m_displayElements = displayElements;

		// Initialize slots
		m_teamSlotIndex = -1;	// By default

		// Load components
		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
		Utils.BindComponent<UISprite>(ref m_statsBackground, "StatsBackground", transform);
		Utils.BindComponent<UILabel>(ref m_levelLabel, "LevelLabel", transform);
		Utils.BindComponent<UISprite>(ref m_elementalIcon, "ElementalIcon", transform);
		Utils.BindComponent<UISprite>(ref m_categoryIcon, "CategoryIcon", transform);
		Utils.BindComponent<UISprite>(ref m_introIndicator, "IntroIndicator", transform);
		Utils.BindComponent<UISprite>(ref m_introIFrame, "IntroFrame", transform);
		Utils.BindGameObject(ref m_evolveIndicator, "EvolveIndicator", transform);
		Utils.BindComponent<UISprite>(ref m_selectionFrame, "SelectionFrame", transform);
		Utils.BindComponent<UISprite>(ref m_selectionIcon, "SelectionIcon", transform);
		Utils.BindComponent<UITexture>(ref m_equippedOverlay, "EquippedOverlay", transform);
        Utils.BindGameObject(ref m_usedIndicator, "UsedIndicator", transform);
		Utils.BindComponent<UISprite>(ref m_criticalIndicator, "CriticalIndicator", transform);

        // Both lookups include inactive children, so widgets that start hidden are still found.
        m_button = GetComponentInChildren<UIButton>(true);
		m_tweeners = GetComponentsInChildren<UITweener>(true);

        // These sprites are cached once here so the equipped setter can recolour them without
        // searching again.
        m_evolveIndicatorSprites = m_evolveIndicator.GetComponentsInChildren<UISprite>(true);


        // Load rarity stars
		m_rarityStars = new UISprite[7];
		// Binds seven stars named RarityStar0 to RarityStar6. Refresh later turns on stars up to
		// the rarity index and shows only those up to the rarity cap.
		for(int i = 0; i < m_rarityStars.Length; i++) {
			Utils.BindComponent<UISprite>(ref m_rarityStars[i], "RarityStar" + i, transform);
		}

		// Initialize selection frame size according to the mode
		m_selectionFrame.spriteName = SELECTION_FRAME_SPRITE_NAME[(int)m_selectionMode];
		// The frame mode is fixed at Init; changing m_selectionMode afterwards would not resize
		// the frame.
		m_selectionFrame.width = (int)SELECTION_FRAME_SPRITE_SIZE[(int)m_selectionMode].x;
		m_selectionFrame.height = (int)SELECTION_FRAME_SPRITE_SIZE[(int)m_selectionMode].y;
	}

	/// <summary>
	/// Requires Init to have run. A missing slot or missing pet properties deactivates the whole
	/// GameObject instead of showing a blank card.
	/// </summary>
	protected virtual void Refresh() {
		// Aux vars
		ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(m_slotID);

		// Show empty slot?
		if(slot == null) {
			// Just hide contents
			m_portrait.mainTexture = null;
			gameObject.SetActive(false);
		}

		// Show slot contents then...
		else {
			// Aux vars
			PetProperties petProperties = PetManager.Instance.GetProperties(slot.petID);

			// Sanity check (shouldn't happen)
			if(petProperties == null) {
				// Just hide contents
				gameObject.SetActive(false);
				return;
			}

			// Show contents
			gameObject.SetActive(true);

			// Apply values to all components
			m_portrait.mainTexture = Utils.GetTexture(petProperties.resources.portrait) as Texture2D;
			// elementalType and category are used directly as lookup keys into the MenuDefinitions
			// tables.
			m_statsBackground.color = MenuDefinitions.ELEMENTAL_COLORS[petProperties.elementalType];
			m_elementalIcon.spriteName = MenuDefinitions.ELEMENTAL_SPRITES_SMALL[petProperties.elementalType];
			// A category whose icon entry is empty hides the icon instead of showing a blank
			// sprite.
			if(string.IsNullOrEmpty(MenuDefinitions.PET_CATEGORY_ICONS[petProperties.category])) {
				m_categoryIcon.gameObject.SetActive(false);
			} else {
				m_categoryIcon.spriteName = MenuDefinitions.PET_CATEGORY_ICONS[petProperties.category];
				m_categoryIcon.gameObject.SetActive(true);
			}

			// Intro bonus
			if(slot.IsIntroBonusActive()) {
				m_introIFrame.gameObject.SetActive(true);
				m_introIndicator.gameObject.SetActive(true);
			} else {
				m_introIFrame.gameObject.SetActive(false);
				m_introIndicator.gameObject.SetActive(false);
			}

			// Compute pet level
			if(slot.level >= petProperties.levels.Length - 1) {
				// Max level
				m_levelLabel.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");

				// If requested, display the evolve indicator when the pet can evolve
				if((m_displayElements & DisplayElement.EVOLVE_INDICATOR) == DisplayElement.EVOLVE_INDICATOR) {
					// The indicator appears only when all of these hold: the pet is at its last
					// level (for example, slot.level 4 with five levels), EVOLVE_INDICATOR was
					// requested, the evolve-pets gate is open, and the pet has a non-empty
					// evolvesTo.
					m_evolveIndicator.SetActive(ProgressGateManager.Instance.IsOpen("evolve-pets")
						&& petProperties.evolution != null
						&& !string.IsNullOrEmpty(petProperties.evolution.evolvesTo));
				}

				// Otherwise keep it hidden
				else {
					m_evolveIndicator.SetActive(false);
				}
			} else {
				// Regular level
				m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), slot.level + 1);
				// The displayed level is 1-based; slot.level 2 is shown as 3.
				m_evolveIndicator.SetActive(false);
			}

			// Set rarity indicators
			for(int i = 0; i < m_rarityStars.Length; i++) {
				// Icons
				m_rarityStars[i].spriteName = i <= (int)petProperties.rarity?"UI_Rarity_Big_On":"UI_Rarity_Big_Off";

				// Display only if pet rarity cap is reachable
				m_rarityStars[i].gameObject.SetActive(i <= (int)petProperties.rarityCap);
			}

			// Make sure optional elements are hidden
			selected = false;
			// Because these setters run on every refresh, any equipped, used or critical state
			// must be reapplied by the owner after each slotID change.
			equipped = false;
            used = false;
            critical = false;

			// Only interactable if draggable and team editing is unlocked
			this.interactable = (m_dragDropCallback != null) && ProgressGateManager.Instance.IsOpen("team-editing");
		}
	}

	/// <summary>
	/// A click that the tutorial blocks is ignored. Otherwise, the roster-selected event is raised
	/// only after a callback has been invoked.
	/// </summary>
	protected virtual void OnClick() {
		// Do nothing if the tutorial is blocking the button
		if(!TutorialManager.Instance.IsButtonAllowed(this.gameObject.name)) return;

		// Trigger callback
		if(m_clickCallback != null) {
			// Callback
			m_clickCallback(this);
			// Raise event
			EventManager.RaiseOnRosterPetSelected(string.Empty);
		}
	}


	/// <summary>
	/// The owner is notified only when the item was dropped on a surface. The base handler runs
	/// afterwards in every case.
	/// </summary>
	protected override void OnDragDropRelease(GameObject surface) {
		// Notify owner
		if(surface != null && m_dragDropCallback != null) {
			m_dragDropCallback(this, surface);
		}

		// Call base!
		base.OnDragDropRelease(surface);
	}
}

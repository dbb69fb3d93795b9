/*
 * Shows one roster pet as a portrait tile in the team selection popup, built on NGUI's
 * UIDragDropItem. Create instantiates the prefab, adds this component and calls Init, which binds
 * the child widgets and picks the selection frame for the mode. Assigning slotID runs Refresh.
 * Refresh loads the roster slot and pet properties and fills the portrait, or deactivates the tile
 * if either is missing. Refresh also resets selected and equipped to false and recomputes
 * interactable, so callers set those after slotID. Click and drag-drop callbacks control whether
 * the button and dragging are enabled. While a drag callback is set, Update eases the tile's scale
 * toward a larger size during a drag.
 */
using UnityEngine;

/// <summary>
/// Controls the pet portrait used in Select Team popup
/// </summary>
[SelectionBase]
public class MenuPetPortrait : UIDragDropItem
{
    public delegate void ClickCallback(MenuPetPortrait portrait);
    public delegate void DragDropCallback(MenuPetPortrait portrait, GameObject target);

    /// <summary>
    /// Each value is cast to int to index SELECTION_FRAME_SPRITE_NAME and
    /// SELECTION_FRAME_SPRITE_SIZE, which hold two entries each, so a new mode needs an entry in
    /// both.
    /// </summary>
    public enum SelectionMode
    {
        NORMAL = 0,
        UPGRADE
    }

    protected const float DRAG_SCALE_ANIMATION_SIZE = 1.2f;
    protected const float DRAG_SCALE_ANIMATION_DURATION = 0.15f;
    protected const string PREFAB_PATH = "Prefabs/UI/General/MenuPetPortrait";

    protected static readonly Color32 EVOLVE_INDICATOR_COLOR_NORMAL = Color.white;
    /// <summary>
    /// Grey tint applied to every evolve-indicator sprite when the portrait is marked equipped.
    /// </summary>
    protected static readonly Color32 EVOLVE_INDICATOR_COLOR_EQUIPPED = new Color32(128, 128, 128, 255);
    protected static readonly string[] SELECTION_FRAME_SPRITE_NAME = { "UI_Inventory_Highlight", "UI_Upgrade_Selected_Frame" };
    /// <summary>
    /// Frame width and height in pixels per selection mode, truncated to int when applied in Init.
    /// </summary>
    protected static readonly Vector2[] SELECTION_FRAME_SPRITE_SIZE = { new Vector2(280, 280), new Vector2(234, 235) };

    protected int m_slotID;
    protected ClickCallback m_clickCallback;
    protected DragDropCallback m_dragDropCallback;
    protected bool m_selected;
    protected SelectionMode m_selectionMode;

    // Properties from the Prefab
    protected UIButton m_button;
    protected UITexture m_portrait;
    protected UISprite m_statsBackground;
    protected UILabel m_levelLabel;
    protected UISprite[] m_rarityStars;
    protected UISprite m_elementalIcon;
    protected UISprite m_categoryIcon;
    protected GameObject m_evolveIndicator;
    protected UISprite[] m_evolveIndicatorSprites;
    protected UISprite m_selectionFrame;
    protected UISprite m_selectionIcon;
    protected UITexture m_equippedOverlay;
    protected UITweener[] m_tweeners;
    /// <summary>
    /// Velocity carried between frames by Vector3.SmoothDamp; it must persist across Update calls
    /// for the easing to be continuous.
    /// </summary>
    protected Vector3 m_dragScaleAnimationVelocity;

    #region Public accessors

    /// <summary>
    /// Assigning a slot redraws right away through Refresh, and Refresh can deactivate the whole
    /// object.
    /// </summary>
    public virtual int slotID
    {
        get { return m_slotID; }
        set 
        { 
            m_slotID = value;
            Refresh();
        }
    }

    /// <summary>
    /// The frame follows the flag in every mode, but the selection icon is shown only in non-NORMAL
    /// modes such as UPGRADE.
    /// </summary>
    public virtual bool selected
    {
        get { return m_selected; }
        set 
        { 
            m_selected = value;
            m_selectionFrame.gameObject.SetActive(m_selected);
            m_selectionIcon.gameObject.SetActive(m_selectionMode != SelectionMode.NORMAL && m_selected);
        }
    }

    public virtual bool equipped
    {
        // The overlay's active state is the only record of being equipped; there is no separate
        // field.
        get { return m_equippedOverlay.gameObject.activeSelf; }
        set
        {
            m_equippedOverlay.gameObject.SetActive(value);

            // Darken the evolve indicator when equipped
            for (int i = 0; i < m_evolveIndicatorSprites.Length; ++i)
                m_evolveIndicatorSprites[i].color = value ? EVOLVE_INDICATOR_COLOR_EQUIPPED : EVOLVE_INDICATOR_COLOR_NORMAL;
        }
    }

    public virtual ClickCallback clickCallback 
    { 
        set 
        { 
            m_clickCallback = value;
            // A null callback also disables the button, so the tile stops reacting to taps.
            m_button.isEnabled = (m_clickCallback != null);
        }
    }

    public virtual DragDropCallback dragDropCallback 
    { 
        set 
        { 
            m_dragDropCallback = value;
            // Refresh recomputes interactable and also requires the "team-editing" gate, so
            // whichever of the two runs last decides.
            interactable = (m_dragDropCallback != null);
        }
    }

    #endregion

    #region Public interface

    /// <summary>
    /// The mode is fixed at creation because Init applies the matching frame sprite and size only
    /// once.
    /// </summary>
    public static MenuPetPortrait Create(Transform parent, SelectionMode selectionMode = SelectionMode.NORMAL)
    {
        GameObject go = Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        MenuPetPortrait portrait = go.AddComponent<MenuPetPortrait>();
        portrait.Init(selectionMode);
        return portrait;
    }

    protected override void Update()
    {
        base.Update();

        // The scale target is 1.2 while mDragging and 1 otherwise, reached over about 0.15 s.
        // Infinite max speed means no cap. Unscaled delta time keeps it moving while the game's
        // time scale is zero.
        if (m_dragDropCallback != null)
        {
            // Create a spring animation while scaling the portrait while dragging
            transform.localScale = Vector3.SmoothDamp(transform.localScale,
                                                      Vector3.one * (mDragging ? DRAG_SCALE_ANIMATION_SIZE : 1f),
                                                      ref m_dragScaleAnimationVelocity,
                                                      DRAG_SCALE_ANIMATION_DURATION,
                                                      Mathf.Infinity,
                                                      Time.unscaledDeltaTime);
        }
    }

    public void ReturnToParent()
    {
        // Ends any drag through the base class with no drop surface.
        StopDragging(null);
    }

    #endregion

    #region Private members

    protected virtual void Init(SelectionMode selectionMode = SelectionMode.NORMAL)
    {
        m_selectionMode = selectionMode;

        // References to members
        Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
        Utils.BindComponent<UISprite>(ref m_statsBackground, "StatsBackground", transform);
        Utils.BindComponent<UILabel>(ref m_levelLabel, "LevelLabel", transform);
        Utils.BindComponent<UISprite>(ref m_elementalIcon, "ElementalIcon", transform);
        Utils.BindComponent<UISprite>(ref m_categoryIcon, "CategoryIcon", transform);
        Utils.BindGameObject(ref m_evolveIndicator, "EvolveIndicator", transform);
        Utils.BindComponent<UISprite>(ref m_selectionFrame, "SelectionFrame", transform);
        Utils.BindComponent<UISprite>(ref m_selectionIcon, "SelectionIcon", transform);
        Utils.BindComponent<UITexture>(ref m_equippedOverlay, "EquippedOverlay", transform);
        // Takes the first UIButton among the children, inactive ones included, so the prefab must
        // contain at least one.
        m_button = GetComponentsInChildren<UIButton>(true)[0];
        m_tweeners = GetComponentsInChildren<UITweener>(true);
        // Collected once here so that the equipped setter can recolour every indicator sprite.
        m_evolveIndicatorSprites = m_evolveIndicator.GetComponentsInChildren<UISprite>(true);
        m_rarityStars = new UISprite[MenuPetDefinitions.MAX_RARITY_STARS];
        for (int i = 0; i < m_rarityStars.Length; ++i)
            Utils.BindComponent<UISprite>(ref m_rarityStars[i], string.Format("RarityStar{0}", i), transform);

        // Set the selection sprite
        m_selectionFrame.spriteName = SELECTION_FRAME_SPRITE_NAME[(int)m_selectionMode];
        m_selectionFrame.width = (int)SELECTION_FRAME_SPRITE_SIZE[(int)m_selectionMode].x;
        m_selectionFrame.height = (int)SELECTION_FRAME_SPRITE_SIZE[(int)m_selectionMode].y;
    }

    /// <summary>
    /// Reads the roster slot for m_slotID. A missing slot clears the texture and hides the tile.
    /// Missing properties only hide it, leaving the previous texture set.
    /// </summary>
    protected virtual void Refresh()
    {
        // Query the profile for the current pet configuration
        ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(m_slotID);
        if (slot == null)
        {
            m_portrait.mainTexture = null;
            gameObject.SetActive(false);
        }
        else
        {
            // Find the properties for this pet
            PetProperties properties = PetManager.Instance.GetProperties(slot.petID);
            if (properties == null)
                gameObject.SetActive(false);
            else
            {
                gameObject.SetActive(true);

                // Load the pet stuff from the prefab
                m_portrait.mainTexture = Utils.GetTexture(properties.resources.portrait) as Texture2D;
                m_statsBackground.color = MenuPetDefinitions.ELEMENTAL_COLORS[properties.elementalType];
                m_elementalIcon.spriteName = MenuPetDefinitions.ELEMENTAL_SPRITES_SMALL[properties.elementalType];

                // DEFAULT maps to an empty name, so those pets have the category icon hidden;
                // other categories get their sprite and the icon is shown.
                if (string.IsNullOrEmpty(MenuPetDefinitions.PET_CATEGORY_ICONS[properties.category]))
                    m_categoryIcon.gameObject.SetActive(false);
                else
                {
                    m_categoryIcon.spriteName = MenuPetDefinitions.PET_CATEGORY_ICONS[properties.category];
                    m_categoryIcon.gameObject.SetActive(true);
                }

                // Same max-level rule as the team element: with 10 levels, level 9 shows MAX and
                // may show the evolve indicator; lower levels show level + 1.
                if (slot.level >= properties.levels.Length - 1)    // Show MAX level
                {
                    m_levelLabel.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");
                    m_evolveIndicator.SetActive(ProgressGateManager.Instance.IsOpen("evolve-pets") &&
                                                properties.evolution != null &&
                                                !string.IsNullOrEmpty(properties.evolution.evolvesTo));
                }
                else
                {
                    m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), slot.level + 1);
                    m_evolveIndicator.SetActive(false);
                }
                // Star i is lit when i is no greater than rarity and shown when i is no greater
                // than rarityCap, across all seven stars.
                for (int i = 0; i < m_rarityStars.Length; ++i)
                {
                    m_rarityStars[i].spriteName = (i <= (int)properties.rarity) ?
                                                    MenuPetDefinitions.RARITY_STAR_ON_SPRITE :
                                                    MenuPetDefinitions.RARITY_STAR_OFF_SPRITE;
                    m_rarityStars[i].gameObject.SetActive(i <= (int)properties.rarityCap);
                }

                // Going through the property setters also hides the frame, icon and overlay and
                // resets the indicator tint, so a reused tile carries no state from its previous
                // pet.
                selected = false;
                equipped = false;
                // Dragging needs both a drag-drop callback and the "team-editing" gate to be open.
                interactable = (m_dragDropCallback != null) && ProgressGateManager.Instance.IsOpen("team-editing");
            }
        }
    }

    /// <summary>
    /// Gated by the tutorial on the object name. The roster-selected event is raised only when a
    /// click callback exists, always with an empty string, after the callback.
    /// </summary>
    protected virtual void OnClick()
    {
		// Limit user input during the tutorial
		if (TutorialManager.Instance.IsButtonAllowed(gameObject.name) == false)
			return;

        if (m_clickCallback != null)
        {
            m_clickCallback(this);
            EventManager.RaiseOnRosterPetSelected(string.Empty);
        }
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        // A release over nothing gives a null surface and skips the callback; the base
        // implementation runs in every case, after the callback.
        if (surface != null && m_dragDropCallback != null)
            m_dragDropCallback(this, surface);

        // Execute the parent's implementation
        base.OnDragDropRelease(surface);
    }

    #endregion
}

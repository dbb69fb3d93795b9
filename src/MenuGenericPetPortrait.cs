/// <summary>
/// Shows one pet as a menu portrait, with optional level, rarity, element, category and intro-bonus
/// overlays. Create builds it from a prefab and calls Init, which binds the child widgets that
/// every later call uses. Show and Hide store the pet data and call Refresh, which rebuilds the
/// visible state from PetManager properties and the DisplayOptions flags. Setting clickCallback or
/// dragDropCallback switches the button or the drag behaviour on and off. Those callbacks are then
/// fired from OnClick and OnDragDropRelease, while Update animates the scale during a drag.
/// </summary>
[UnityEngine.SelectionBase]
public class MenuGenericPetPortrait : UIDragDropItem
{
	private const float DRAG_SCALE_ANIMATION_SIZE = 1.2f;
	private const float DRAG_SCALE_ANIMATION_DURATION = 0.15f;
	public const string SELECTION_SOUND_ID = "Sound/Menus/ItemSelect";
	private const string PREFAB_PATH = "Prefabs/UI/General/MenuGenericPetPortrait";

	private string m_petID;
	private int m_petLevel;
	private bool m_introBonusActive;
	private MenuGenericPetPortrait.ClickCallback m_clickCallback;
	private MenuGenericPetPortrait.DragDropCallback m_dragDropCallback;
	private bool m_selected;
	private MenuGenericPetPortrait.DisplayOptions m_displayOptions;
	private global::UIButton m_button;
	private global::UITexture m_portrait;
	private global::UISprite m_statsBackground;
	private global::UILabel m_levelLabel;
	private global::UISprite[] m_rarityStars;
	private global::UISprite m_elementalIcon;
	private global::UISprite m_categoryIcon;
	private global::UISprite m_selectionFrame;
	private global::UISprite m_selectionIcon;
	protected global::UISprite m_introIndicator;
	private global::UnityEngine.Vector3 m_dragScaleAnimationVelocity;

	public delegate void ClickCallback(MenuGenericPetPortrait portrait);

	public delegate void DragDropCallback(MenuGenericPetPortrait portrait, global::UnityEngine.GameObject target);

	/// <summary>
	/// Bit flags tested with a bitwise AND in Refresh. DEFAULT is 14, which is STATS | ELEMENTAL |
	/// INTRO_BONUS (2 + 4 + 8), and NONE turns every overlay off.
	/// </summary>
	public enum DisplayOptions
	{
		NONE = 0,
		STATS = 2,
		ELEMENTAL = 4,
		INTRO_BONUS = 8,
		DEFAULT = 14
	}

	/// <summary>
	/// Init must run before Show, Hide or selected, because those touch widget fields that only
	/// Init binds. The position and scale are reset so the new portrait sits at the parent's origin
	/// at normal size.
	/// </summary>
	public static MenuGenericPetPortrait Create(global::UnityEngine.Transform parent, MenuGenericPetPortrait.DisplayOptions displayOptions = MenuGenericPetPortrait.DisplayOptions.DEFAULT)
	{
		global::UnityEngine.GameObject gameObject = global::UnityEngine.Object.Instantiate(Utils.GetResource("Prefabs/UI/General/MenuGenericPetPortrait", true) as global::UnityEngine.GameObject) as global::UnityEngine.GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = global::UnityEngine.Vector3.zero;
		gameObject.transform.localScale = global::UnityEngine.Vector3.one;
		MenuGenericPetPortrait menuGenericPetPortrait = gameObject.AddComponent<MenuGenericPetPortrait>();
		menuGenericPetPortrait.Init(displayOptions);
		return menuGenericPetPortrait;
	}

	/// <summary>
	/// The scale animation only runs while a drag callback is set. It eases toward 1.2 while
	/// dragging and back toward 1 otherwise, taking about 0.15 s. Unscaled delta time keeps it
	/// moving even when the game's time scale is zero.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (this.m_dragDropCallback != null)
		{
			base.transform.localScale = global::UnityEngine.Vector3.SmoothDamp(base.transform.localScale, global::UnityEngine.Vector3.one * ((!this.mDragging) ? 1f : 1.2f), ref this.m_dragScaleAnimationVelocity, 0.15f, float.PositiveInfinity, global::UnityEngine.Time.unscaledDeltaTime);
		}
	}

	/// <summary>
	/// A level of -1 means no level is known. Refresh shows such a pet as level 1 when stats are
	/// displayed.
	/// </summary>
	public void Show(string id, int level = -1, bool introBonusActive = false)
	{
		this.m_petID = id;
		this.m_petLevel = level;
		this.m_introBonusActive = introBonusActive;
		this.Refresh();
	}

	/// <summary>
	/// Hide clears only the id and level, so an earlier intro-bonus flag stays stored until the
	/// next Show. If PetManager gives no properties for the empty id, Refresh deactivates the whole
	/// object.
	/// </summary>
	public void Hide()
	{
		this.m_petID = string.Empty;
		this.m_petLevel = -1;
		this.Refresh();
	}

	public string petID
	{
		get
		{
			return this.m_petID;
		}
	}

	public int petLevel
	{
		get
		{
			return this.m_petLevel;
		}
	}

	/// <summary>
	/// The frame and icon both follow the flag. Refresh sets it back to false each time a pet is
	/// shown.
	/// </summary>
	public bool selected
	{
		get
		{
			return this.m_selected;
		}
		set
		{
			this.m_selected = value;
			this.m_selectionFrame.gameObject.SetActive(this.m_selected);
			this.m_selectionIcon.gameObject.SetActive(this.m_selected);
		}
	}

	/// <summary>
	/// The button is enabled only while a callback is set, so a null value makes the portrait
	/// unclickable.
	/// </summary>
	public virtual MenuGenericPetPortrait.ClickCallback clickCallback
	{
		set
		{
			this.m_clickCallback = value;
			this.m_button.isEnabled = (this.m_clickCallback != null);
		}
	}

	public virtual MenuGenericPetPortrait.DragDropCallback dragDropCallback
	{
		set
		{
			this.m_dragDropCallback = value;
			base.interactable = (this.m_dragDropCallback != null);
		}
	}

	public void ReturnToParent()
	{
		base.StopDragging(null);
	}

	/// <summary>
	/// The children are found by name. The seven rarity star sprites must be named RarityStar0
	/// through RarityStar6.
	/// </summary>
	private void Init(MenuGenericPetPortrait.DisplayOptions displayOptions = MenuGenericPetPortrait.DisplayOptions.DEFAULT)
	{
		this.m_displayOptions = displayOptions;
		this.m_petID = string.Empty;
		this.m_petLevel = -1;
		Utils.BindComponent<global::UITexture>(ref this.m_portrait, "Portrait", base.transform);
		Utils.BindComponent<global::UISprite>(ref this.m_statsBackground, "StatsBackground", base.transform);
		Utils.BindComponent<global::UILabel>(ref this.m_levelLabel, "LevelLabel", base.transform);
		Utils.BindComponent<global::UISprite>(ref this.m_elementalIcon, "ElementalIcon", base.transform);
		Utils.BindComponent<global::UISprite>(ref this.m_categoryIcon, "CategoryIcon", base.transform);
		Utils.BindComponent<global::UISprite>(ref this.m_selectionFrame, "SelectionFrame", base.transform);
		Utils.BindComponent<global::UISprite>(ref this.m_selectionIcon, "SelectionIcon", base.transform);
		Utils.BindComponent<global::UISprite>(ref this.m_introIndicator, "IntroIndicator", base.transform);
		this.m_button = base.GetComponentInChildren<global::UIButton>(true);
		this.m_rarityStars = new global::UISprite[7];
		for (int i = 0; i < this.m_rarityStars.Length; i++)
		{
			Utils.BindComponent<global::UISprite>(ref this.m_rarityStars[i], string.Format("RarityStar{0}", i), base.transform);
		}
	}

	private void Refresh()
	{
		// With no properties, the portrait gets the default texture and the object is deactivated,
		// so none of the overlays below are updated.
		PetProperties properties = PetManager.Instance.GetProperties(this.m_petID);
		if (properties == null)
		{
			this.m_portrait.mainTexture = (Utils.GetTexture("UI/Portraits/Pet_Portrait_Default") as global::UnityEngine.Texture2D);
			base.gameObject.SetActive(false);
		}
		else
		{
			base.gameObject.SetActive(true);
			this.m_portrait.mainTexture = (Utils.GetTexture(properties.resources.portrait) as global::UnityEngine.Texture2D);
			if ((this.m_displayOptions & MenuGenericPetPortrait.DisplayOptions.ELEMENTAL) == MenuGenericPetPortrait.DisplayOptions.ELEMENTAL)
			{
				this.m_elementalIcon.spriteName = MenuDefinitions.ELEMENTAL_SPRITES_SMALL[properties.elementalType];
				this.m_elementalIcon.gameObject.SetActive(true);
			}
			else
			{
				this.m_elementalIcon.gameObject.SetActive(false);
			}
			if ((this.m_displayOptions & MenuGenericPetPortrait.DisplayOptions.STATS) == MenuGenericPetPortrait.DisplayOptions.STATS)
			{
				this.m_statsBackground.color = MenuDefinitions.ELEMENTAL_COLORS[properties.elementalType];
				this.m_statsBackground.gameObject.SetActive(true);
				// Example with 10 entries in levels: a level of 9 or more shows the max-level
				// string. A level of 3 shows 4, and -1 is clamped to 0 and shows 1.
				if (this.m_petLevel >= properties.levels.Length - 1)
				{
					this.m_levelLabel.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");
				}
				else
				{
					this.m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), global::UnityEngine.Mathf.Max(this.m_petLevel, 0) + 1);
				}
				this.m_levelLabel.gameObject.SetActive(true);
				// An empty entry in the category table hides the icon instead of giving it a blank
				// sprite name.
				if (string.IsNullOrEmpty(MenuDefinitions.PET_CATEGORY_ICONS[properties.category]))
				{
					this.m_categoryIcon.gameObject.SetActive(false);
				}
				else
				{
					this.m_categoryIcon.spriteName = MenuDefinitions.PET_CATEGORY_ICONS[properties.category];
					this.m_categoryIcon.gameObject.SetActive(true);
				}
				// Star i is lit when i <= rarity and visible when i <= rarityCap. For rarity 2 and
				// cap 4, stars 0–2 are on, stars 3–4 are off, and stars 5–6 are hidden.
				for (int i = 0; i < this.m_rarityStars.Length; i++)
				{
					this.m_rarityStars[i].spriteName = ((i > (int)properties.rarity) ? "UI_Rarity_Big_Off" : "UI_Rarity_Big_On");
					this.m_rarityStars[i].gameObject.SetActive(i <= (int)properties.rarityCap);
				}
			}
			else
			{
				this.m_statsBackground.gameObject.SetActive(false);
				this.m_levelLabel.gameObject.SetActive(false);
				this.m_categoryIcon.gameObject.SetActive(false);
				for (int j = 0; j < this.m_rarityStars.Length; j++)
				{
					this.m_rarityStars[j].gameObject.SetActive(false);
				}
			}
			if ((this.m_displayOptions & MenuGenericPetPortrait.DisplayOptions.INTRO_BONUS) == MenuGenericPetPortrait.DisplayOptions.INTRO_BONUS && this.m_introBonusActive)
			{
				this.m_introIndicator.gameObject.SetActive(true);
			}
			else
			{
				this.m_introIndicator.gameObject.SetActive(false);
			}
			this.selected = false;
			// This reapplies the same rule as the dragDropCallback setter, so a refreshed portrait
			// stays draggable only if a callback exists.
			base.interactable = (this.m_dragDropCallback != null);
		}
	}

	private void OnClick()
	{
		// The tutorial check uses the GameObject's name, so renaming the object changes whether
		// clicks pass the check.
		if (!TutorialManager.Instance.IsButtonAllowed(base.gameObject.name))
		{
			return;
		}
		if (this.m_clickCallback != null)
		{
			this.m_clickCallback(this);
			// The event is raised with an empty id after the callback has run.
			EventManager.RaiseOnRosterPetSelected(string.Empty);
		}
	}

	protected override void OnDragDropRelease(global::UnityEngine.GameObject surface)
	{
		// A release over no surface skips the callback. The base handler still runs in both cases.
		if (surface != null && this.m_dragDropCallback != null)
		{
			this.m_dragDropCallback(this, surface);
		}
		base.OnDragDropRelease(surface);
	}
}

using UnityEngine;

[SelectionBase]
public class MenuEnemyPortrait : MonoBehaviour {
	private const string BOSS_INDICATOR_SPRITE_NAME = "UI_Solo_Raids_Boss_Title";
	private const string MINI_BOSS_INDICATOR_SPRITE_NAME = "UI_Solo_Raids_Mini_Boss_Title";
	private const bool SHOW_RARITY = false;
	private static readonly Color32 ELEMENT_COLOR_ACTIVE = MenuDefinitions.ELEMENT_ENABLED_COLOR;
	private static readonly Color32 ELEMENT_COLOR_INACTIVE = MenuDefinitions.ELEMENT_DISABLED_COLOR;
	private const string PREFAB_PATH = "Prefabs/UI/General/MenuEnemyPortrait";

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// Input data
	string m_enemyID;

	// Internal references
	private UITexture m_portrait;
	private UISprite m_statsBackground;
	private UISprite[] m_rarityStars;
	private UISprite m_elementalIcon;
	private UISprite m_bossIndicator;
	private UISprite m_defeatedIcon;


	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	#region Internal
	public static MenuEnemyPortrait Create(Transform parent) {
		// Create GameObject and attach it to parent
		GameObject obj = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;

		// Create script component and initialize it
		MenuEnemyPortrait script = obj.AddComponent<MenuEnemyPortrait>();
		// Init binds the children, so it has to run before Show sets an id.
		script.Init();

		return script;
	}

	public void Show(string enemyID) {
		// Just assign enemy id and refresh
		id = enemyID;
	}


	/// <summary>
	/// An empty id makes Refresh hide the whole object.
	/// </summary>
	public void Hide() {
		// Just assign enemy id and refresh
		id = string.Empty;
	}
	#endregion

	#region Getters/Setters
	/// <summary>
	/// Every set calls Refresh, even when the value is unchanged.
	/// </summary>
	public string id {			
		get { return m_enemyID; }
		set { 
			m_enemyID = value;
			Refresh(); 
		}
	}

	/// <summary>
	/// When set to true the "defeated icon" will be turned on, off otherwise.
	/// </summary>
	public bool defeated {
		// Write-only; Refresh sets it back to false each time, so callers must set it again after
		// changing the id.
		set { m_defeatedIcon.gameObject.SetActive(value); }
	}

	/// <summary>
	/// Shows the element in active or inactive mode.
	/// </summary>
	public bool active {
		// Does nothing when the id is unknown to EnemyManager. The stats background switches
		// between the elemental color tables rather than white and grey.
		set {
			// Skip of we're not showing any enemy
			EnemyProperties props = EnemyManager.Instance.GetProperties(m_enemyID);
			if(props == null) { return; }

			// For the elements that are always present just set color
			m_portrait.color = value ? ELEMENT_COLOR_ACTIVE : ELEMENT_COLOR_INACTIVE;
			m_elementalIcon.color = value ? ELEMENT_COLOR_ACTIVE : ELEMENT_COLOR_INACTIVE;
			m_statsBackground.color = value ? 
				MenuDefinitions.ELEMENTAL_COLORS[props.elementalType] :
				MenuDefinitions.ELEMENTAL_COLORS_DISABLED[props.elementalType];
			m_bossIndicator.color = value ? ELEMENT_COLOR_ACTIVE : ELEMENT_COLOR_INACTIVE;

			// Rarity stars
			for(int i = 0; i < m_rarityStars.Length; i++) {
				m_rarityStars[i].color = value ? ELEMENT_COLOR_ACTIVE : ELEMENT_COLOR_INACTIVE;
			}
		}
	}
	#endregion


	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	#region Internal
	protected void Init() {
		// Bind internal components
		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
		Utils.BindComponent<UISprite>(ref m_statsBackground, "StatsBackground", transform);
		Utils.BindComponent<UISprite>(ref m_elementalIcon, "ElementalIcon", transform);
		Utils.BindComponent<UISprite>(ref m_bossIndicator, "BossIndicator", transform);
		Utils.BindComponent<UISprite>(ref m_defeatedIcon, "DefeatedIcon", transform);

		// Store rarity stars in an array to be able to iterate over them
		m_rarityStars = new UISprite[MenuDefinitions.MAX_RARITY_STARS];
		// The count comes from MenuDefinitions.MAX_RARITY_STARS, so the prefab needs one child per
		// index, starting at RarityStar0.
		for(int i = 0; i < m_rarityStars.Length; i++) {
			Utils.BindComponent<UISprite>(ref m_rarityStars[i], string.Format("RarityStar{0}", i), transform);
		}
	}

	protected void Refresh() {
		// Empty ID? Just clear portrait and hide object
		if(string.IsNullOrEmpty(m_enemyID)) {
			// Clear portrait's texture
			m_portrait.mainTexture = null;

			// Hide this item
			gameObject.SetActive(false);
		}

		// Get properties from id
		EnemyProperties props = EnemyManager.Instance.GetProperties(m_enemyID);

		// No props? Just clear portrait and hide object
		if(props == null) {
			// Clear portrait's texture
			m_portrait.mainTexture = null;

			// Hide this item
			gameObject.SetActive(false);
		} 

		// All good! Show this item and update it
		else {		
			// Arms up!
			gameObject.SetActive(true);

			// Pet properties may be used for the portrait, so get it
			PetProperties petProps = PetManager.Instance.GetProperties(props.petID);


			// Load portrait
			// If portrait specified in enemy props, try that one first
			if(!string.IsNullOrEmpty(props.resources.portrait)) {
				// A portrait set on the enemy takes priority over the one from its pet.
				m_portrait.mainTexture = Utils.GetTexture(props.resources.portrait) as Texture2D;
			} 
			// Fall back to enemy's pet's one
			else if(petProps != null) {
				m_portrait.mainTexture = Utils.GetTexture(petProps.resources.portrait) as Texture2D;
			}
			// Last option: no portrait
			else {
				m_portrait.mainTexture = null;
			}
			

			// Block color
			m_statsBackground.color = MenuDefinitions.ELEMENTAL_COLORS[props.elementalType];	// Corner already done in prefab

			// Hide stats background
			m_statsBackground.gameObject.SetActive(false);

			// Elemental icon
			m_elementalIcon.spriteName = MenuDefinitions.ELEMENTAL_SPRITES_SMALL[props.elementalType];

			// Boss/mini-boss indicator - hide for minions
			if(props.type == Enemy.Type.NORMAL) {
				m_bossIndicator.gameObject.SetActive(false);

				// Hide all rarity stars
				for(int i = 0; i < m_rarityStars.Length; i++) {
					m_rarityStars[i].gameObject.SetActive(false);
				}
			} else {
				// Hide all rarity stars
				for(int i = 0; i < m_rarityStars.Length; i++) {
					m_rarityStars[i].gameObject.SetActive(false);
				}

				// Show and set proper sprite (Boss or Mini boss)
				m_bossIndicator.gameObject.SetActive(true);
				m_bossIndicator.spriteName = (props.type == Enemy.Type.BOSS) ? BOSS_INDICATOR_SPRITE_NAME : MINI_BOSS_INDICATOR_SPRITE_NAME;
				// Resizes the widget to the new sprite's native size, as the boss and mini-boss
				// sprites can differ.
				m_bossIndicator.MakePixelPerfect();
			}

			// Defeated object hidden
			this.defeated = false;

			// Make it visible in inactive mode
			this.active = false;
		} // props != null
	}
	#endregion
}

/*
 * Builds and fills a swipeable three-page profile card for one roster slot's pet: page 1 shows
 * stats, page 2 the special attack and page 3 the leader skill. Create instantiates the prefab and
 * attaches this component, and Init binds each widget by its child name and wires page centering
 * and button clicks. Show must come after Create: it loads the slot and its pet properties into
 * shared fields, and Refresh then writes all three pages from them. Icon clicks and page indicator
 * clicks scroll to a page through UICenterOnChild, and landing on page 2 or 3 reports an analytics
 * event carrying the slot's pet ID.
 */
using UnityEngine;

public class CreatureProfileElement : MonoBehaviour
{
	#region private members
	
	private const string LEVEL_LABEL_FORMAT = "{0} {1}/{2}";
	
	private const string PREFAB_PATH = "Prefabs/UI/General/CreatureProfileElement";
	
	/// <summary>
	/// Set by Show and read by Refresh and OnPageChanged.
	/// </summary>
	private ProfileRoster.Slot m_slot;
	
	/// <summary>
	/// Looked up from m_slot.petID in Show; holds the per-level table, rarity, element and skill
	/// data that Refresh displays.
	/// </summary>
	private PetProperties 	m_petProperties;
	
	//
	// Page 1 of 3
	//
	
	private UITexture 	m_elementalBackground;
	private UISprite 	m_elementalIcon;
	
	protected UISprite 	m_categoryIcon;
	
	private UIGrid 		m_rarityStarsGrid;
	/// <summary>
	/// Seven stars bound from children RarityStar0 to RarityStar6; Refresh lights and hides them by
	/// rarity.
	/// </summary>
	private UISprite[]	m_rarityStars;
	
	private PetIntroTimer	m_introTimer;
	
	private UISprite	m_levelXPBarFillCurrent;

	private UILabel 	m_levelLabelCurrent;
	private UILabel 	m_levelLabelTotal;
	private UILabel 	m_levelXPLabel;
	
	private UILabel		m_hpValueLabel;
	private UISprite	m_hpIntroFrame;
	private UISprite	m_hpIntroIcon;
	
	private UILabel		m_damageValueLabel;
	private UISprite	m_damageIntroFrame;
	private UISprite	m_damageIntroIcon;
	
	private UILabel		m_speedValueLabel;

	private UILabel		m_criticalValueLabel;
	private GameObject	m_criticalValueMaxContainer;
	private UILabel		m_criticalValueMaxValueLabel;
	
	private UIButton	m_specialAttackIcon;
	private UILabel		m_specialAttackNameLabel;
	private UILabel		m_specialAttackTierLabel;

	private UILabel		m_priceValueLabel;

	private UISprite	m_leaderSkillEmptyIcon;

	private UIButton	m_leaderSkillIcon;
	private UILabel		m_leaderSkillNameLabel;
	private UILabel		m_leaderSkillTierLabel;
	private GameObject	m_leaderSkillEnabledContainer;

	//
	// Page 2 of 3 (Special attack)
	//
	
	private UILabel		m_descriptionLabel;

	private UISprite	m_specialAttackDetailsIcon;
	private UILabel		m_specialAttackDetailsTierLabel;
	private UILabel		m_specialAttackDetailsNameLabel;
	private UILabel		m_specialAttackDetailsDescriptionLabel;

	//
	// Page 3 of 3 (Leader skill)
	//

	private UISprite	m_leaderSkillDetailsEmptyIcon;

	private UISprite	m_leaderSkillDetailsIcon;
	private UILabel		m_leaderSkillDetailsNameLabel;
	private UILabel		m_leaderSkillDetailsDescriptionLabel;
	private UILabel		m_leaderSkillDetailsTierLabel;
	private GameObject	m_leaderSkillDetailsEnabledContainer;

	//
	// Page-based UI

	private UICenterOnChild		m_centerOnChild;
	private RosterPageIndicator	m_pageIndicator;

	private UIPanel				m_pagePanel;
	/// <summary>
	/// Page roots indexed by the Page enum, bound from children named "0", "1" and "2".
	/// </summary>
	private GameObject[] 		m_pages;

	/// <summary>
	/// Values double as indices into m_pages, and NUM (3) sizes that array.
	/// </summary>
	private enum Page
	{
		STATS,
		SPECIAL_ATTACK,
		LEADER_SKILL,
		NUM
	}
	
	#endregion
	
	#region public static methods

	/// <summary>
	/// Resets local position and scale so the card sits at the parent's origin at parent scale,
	/// then runs Init at once, so all widgets are bound before a caller can call Show. panelDepth
	/// is applied only to the page panel.
	/// </summary>
	public static CreatureProfileElement Create(Transform parent, int panelDepth)
	{
		GameObject instance = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		
		instance.transform.parent = parent;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;
		instance.name = "CreatureProfileElement";

		CreatureProfileElement element = instance.AddComponent<CreatureProfileElement>();
		
		element.Init(panelDepth);
		
		return element;
	}

	/// <summary>
	/// With resetPage true, the page panel's position and clip offset go back to zero, which
	/// scrolls to the first page; passing false redraws the new data while keeping the page the
	/// player is on.
	/// </summary>
	public void Show(int slotID, bool resetPage = true)
	{
		m_slot = Profile.Instance.roster.GetSlot(slotID);
		m_petProperties = PetManager.Instance.GetProperties(m_slot.petID);
		
		if (resetPage)
		{
			m_pagePanel.transform.localPosition = Vector3.zero;
			m_pagePanel.clipOffset = Vector2.zero;
		}
		
		Refresh();
	}

	#endregion
	
	#region private methods
	
	/// <summary>
	/// Each field is found by child name under this transform, so renaming a child in the prefab
	/// means changing the matching string here.
	/// </summary>
	private void Init(int panelDepth)
	{
		Utils.BindComponent<UIPanel>(ref m_pagePanel, "PagePanel", transform);
		
		Utils.BindComponent<UITexture>(ref m_elementalBackground, "ElementalBackground", transform);
		Utils.BindComponent<UISprite>(ref m_elementalIcon, "ElementalIcon", transform);
		
		Utils.BindComponent<UISprite>(ref m_categoryIcon, "CategoryIcon", transform);

		Utils.BindComponent<UISprite>(ref m_levelXPBarFillCurrent, "LevelXPBarFillCurrent", transform);
		
		Utils.BindComponent<UILabel>(ref m_levelLabelCurrent, "LevelLabelCurrent", transform);
		Utils.BindComponent<UILabel>(ref m_levelLabelTotal, "LevelLabelTotal", transform);

		Utils.BindComponent<UILabel>(ref m_levelXPLabel, "LevelXPLabel", transform);

		Utils.BindComponent<UIGrid>(ref m_rarityStarsGrid, "RarityStars", transform);
		
		// Seven matches the stars the prefab names RarityStar0 to RarityStar6.
		m_rarityStars = new UISprite[7];
		for (int ii = 0; ii < m_rarityStars.Length; ++ii)
		{
			Utils.BindComponent<UISprite>(ref m_rarityStars[ii], string.Format("RarityStar{0}", ii), transform);
		}

		m_pages = new GameObject[(int)Page.NUM];
		for (int ii = 0; ii < m_pages.Length; ++ii)
		{
			// Page children are named by their index, so page order in the prefab must follow the
			// Page enum.
			Utils.BindGameObject(ref m_pages[ii], ii.ToString(), transform);
		}

		Utils.BindComponent<PetIntroTimer>(ref m_introTimer, "IntroTimerContainer", transform);

		Utils.BindComponent<UILabel>(ref m_hpValueLabel, "HPValue", transform);
		Utils.BindComponent<UISprite>(ref m_hpIntroFrame, "HPIntroFrame", transform);
		Utils.BindComponent<UISprite>(ref m_hpIntroIcon, "HPIntroIcon", transform);
		Utils.BindComponent<UILabel>(ref m_damageValueLabel, "DamageValue", transform);
		Utils.BindComponent<UISprite>(ref m_damageIntroFrame, "DamageIntroFrame", transform);
		Utils.BindComponent<UISprite>(ref m_damageIntroIcon, "DamageIntroIcon", transform);
		Utils.BindComponent<UILabel>(ref m_speedValueLabel, "SpeedValue", transform);
		Utils.BindComponent<UILabel>(ref m_criticalValueLabel, "CriticalValue", transform);
		Utils.BindGameObject(ref m_criticalValueMaxContainer, "CriticalValueMaxContainer", transform);
		// This label is searched under the max container rather than the root, so the container
		// must be bound on the line above first.
		Utils.BindComponent<UILabel>(ref m_criticalValueMaxValueLabel, "CriticalValueMaxValue", m_criticalValueMaxContainer.transform);
		Utils.BindComponent<UILabel>(ref m_priceValueLabel, "PriceValue", transform);
		
		Utils.BindComponent<UIButton>(ref m_specialAttackIcon, "SpecialAttackIcon", transform);
		Utils.BindComponent<UILabel>(ref m_specialAttackNameLabel, "SpecialAttackNameLabel", transform);
		Utils.BindComponent<UILabel>(ref m_specialAttackTierLabel, "SpecialAttackTierLabel", transform);
		
		Utils.BindComponent<UISprite>(ref m_leaderSkillEmptyIcon, "LeaderSkillEmptyIcon", transform);

		Utils.BindComponent<UIButton>(ref m_leaderSkillIcon, "LeaderSkillIcon", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillNameLabel, "LeaderSkillNameLabel", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillTierLabel, "LeaderSkillTierLabel", transform);
		Utils.BindGameObject(ref m_leaderSkillEnabledContainer, "LeaderSkillEnabledContainer", transform);

		Utils.BindComponent<UILabel>(ref m_descriptionLabel, "DescriptionLabel", transform);
		
		Utils.BindComponent<UISprite>(ref m_specialAttackDetailsIcon, "SpecialAttackDetailsIcon", transform);
		Utils.BindComponent<UILabel>(ref m_specialAttackDetailsTierLabel, "SpecialAttackDetailsTierLabel", transform);
		Utils.BindComponent<UILabel>(ref m_specialAttackDetailsNameLabel, "SpecialAttackDetailsNameLabel", transform);
		Utils.BindComponent<UILabel>(ref m_specialAttackDetailsDescriptionLabel, "SpecialAttackDetailsDescriptionLabel", transform);
		
		Utils.BindComponent<UISprite>(ref m_leaderSkillDetailsIcon, "LeaderSkillDetailsIcon", transform);
		Utils.BindComponent<UISprite>(ref m_leaderSkillDetailsEmptyIcon, "LeaderSkillDetailsEmptyIcon", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillDetailsNameLabel, "LeaderSkillDetailsNameLabel", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillDetailsDescriptionLabel, "LeaderSkillDetailsDescriptionLabel", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillDetailsTierLabel, "LeaderSkillDetailsTierLabel", transform);
		Utils.BindGameObject(ref m_leaderSkillDetailsEnabledContainer, "LeaderSkillDetailsEnabledContainer", transform);

		m_centerOnChild = GetComponentInChildren<UICenterOnChild>();
		// onFinished fires when a centering scroll ends; OnPageChanged uses it to report which
		// page was reached.
		m_centerOnChild.onFinished += OnPageChanged;

		m_pageIndicator = GetComponentInChildren<RosterPageIndicator>();
		m_pageIndicator.Init(m_centerOnChild, OnPageIndicatorClicked);

		m_pagePanel.depth = panelDepth;
		
		// Passing true includes inactive buttons, so icons inside hidden containers also get the
		// handler; OnButtonClicked then dispatches on each button's GameObject name.
		foreach (UIButton button in GetComponentsInChildren<UIButton>(true))
		{
			button.onClick.Add(new EventDelegate(OnButtonClicked));
		}
	}

	private void OnButtonClicked()
	{
		// UIButton.current is the button whose onClick list is running now.
		string name = UIButton.current.name;
		
		// During a tutorial a button not on the allowed list does nothing.
		if (!TutorialManager.Instance.IsButtonAllowed(name))
		{
			return;
		}

		// Names not listed here are ignored.
		switch (name)
		{
		case "SpecialAttackIcon":
		{
			m_centerOnChild.CenterOn(m_pages[(int)Page.SPECIAL_ATTACK].transform);
			break;
		}
		case "LeaderSkillIcon":
		// The empty icon also opens page 3, where Refresh shows the empty leader skill text.
		case "LeaderSkillEmptyIcon":
		{
			m_centerOnChild.CenterOn(m_pages[(int)Page.LEADER_SKILL].transform);
			break;
		}
		}
	}

	/// <summary>
	/// pageIndex is used directly as an index into m_pages, so it must be 0 to 2.
	/// </summary>
	private void OnPageIndicatorClicked(int pageIndex)
	{
		m_centerOnChild.CenterOn(m_pages[pageIndex].transform);
	}

	private void OnPageChanged()
	{
		// Compares the centered object with each page root; reaching the stats page reports
		// nothing.
		if (m_centerOnChild.centeredObject.transform == m_pages[(int)Page.SPECIAL_ATTACK].transform)
		{
			AnalyticsManager.Instance.Report("pet-profile-special-attack-page-shown", "petID", m_slot.petID);
		}
		else if (m_centerOnChild.centeredObject.transform == m_pages[(int)Page.LEADER_SKILL].transform)
		{
			AnalyticsManager.Instance.Report("pet-profile-leader-skill-page-shown", "petID", m_slot.petID);
		}
	}
	
	private void Refresh()
	{
		//
		// Page 1 of 3
		//
		
		m_elementalBackground.color = MenuDefinitions.ELEMENTAL_COLORS[m_petProperties.elementalType];
		// elementalType indexes both tables, so each table needs an entry for every element.
		m_elementalIcon.spriteName = MenuDefinitions.ELEMENTAL_SPRITES_LARGE[m_petProperties.elementalType];
		
		// An empty entry in the category table means the category has no icon, so the icon is
		// hidden.
		if (string.IsNullOrEmpty(MenuDefinitions.PET_CATEGORY_ICONS[m_petProperties.category]) )
		{
			m_categoryIcon.gameObject.SetActive(false);
		}
		else
		{
			m_categoryIcon.spriteName = MenuDefinitions.PET_CATEGORY_ICONS[m_petProperties.category];
			m_categoryIcon.gameObject.SetActive(true);
		}
		
		for (int ii = 0; ii < m_rarityStars.Length; ++ii)
		{
			// Star ii is lit when ii <= rarity and shown when ii <= rarityCap. For rarity 1 and
			// rarityCap 3, stars 0 and 1 are lit, 2 and 3 are unlit, and 4 to 6 are hidden.
			m_rarityStars[ii].spriteName = (ii <= (int)m_petProperties.rarity) ? "UI_Rarity_Big_On" : "UI_Rarity_Big_Off";
			m_rarityStars[ii].gameObject.SetActive(ii <= (int)m_petProperties.rarityCap);
		}
		
		// The number of visible stars can change, so the grid is told to re-lay its children.
		m_rarityStarsGrid.repositionNow = true;

		// level is a zero-based index into levels, and the last index is the maximum. With 10
		// levels and level 4 this shows the caption with 5 and "/10"; at level 9 the max branch
		// runs.
		if (m_slot.level < m_petProperties.levels.Length - 1)
		{
			m_levelLabelCurrent.text = string.Format("{0} {1}", StringManager.Instance.GetString("CREATURE_PROFILE_LEVEL_CAPTION"), m_slot.level + 1);
			m_levelLabelTotal.text = string.Format("/{0}", m_petProperties.levels.Length);
			
			// xp is measured against the amount held at the current level's entry; Clamp01 keeps
			// the bar between empty and full even when xp exceeds it.
			m_levelXPBarFillCurrent.fillAmount = Mathf.Clamp01((float)m_slot.xp / (float)m_petProperties.levels[m_slot.level].xp);
			
			m_levelXPLabel.text = string.Format("{0:n0}/{1:n0}", m_slot.xp, m_petProperties.levels[m_slot.level].xp);
			m_levelXPLabel.gameObject.SetActive(true);
		}
		else
		{
			// pet is Max level
			m_levelLabelCurrent.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");
			m_levelLabelTotal.text = string.Empty;
			
			m_levelXPBarFillCurrent.fillAmount = 1.0f;
			m_levelXPLabel.gameObject.SetActive(false);
		}
		
		// The timer and both HP and damage intro markers are switched as one group.
		if (m_slot.IsIntroBonusActive())
		{
			m_introTimer.expirationDate = m_slot.introBonusExpiration;
			m_introTimer.gameObject.SetActive(true);
			m_hpIntroFrame.gameObject.SetActive(true);
			m_hpIntroIcon.gameObject.SetActive(true);
			m_damageIntroFrame.gameObject.SetActive(true);
			m_damageIntroIcon.gameObject.SetActive(true);
		}
		else
		{
			m_introTimer.gameObject.SetActive(false);
			m_hpIntroFrame.gameObject.SetActive(false);
			m_hpIntroIcon.gameObject.SetActive(false);
			m_damageIntroFrame.gameObject.SetActive(false);
			m_damageIntroIcon.gameObject.SetActive(false);
		}

		// While the intro bonus is active, HP and damage are multiplied by factors from Config.
		// For example, hitPoints 1000 with factor 1.5 shows "1,500"; the n0 format rounds to a
		// whole number with group separators.
		m_hpValueLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_slot.level].hitPoints * (m_slot.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor", 0.0f) : 1.0f));
		m_damageValueLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_slot.level].damage * (m_slot.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusDamageFactor", 0.0f) : 1.0f));
		m_speedValueLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_slot.level].speed);
		// criticalHitChance is a fraction that is scaled here by hand: 0.125 shows "12.5%". The
		// next line instead uses the % specifier, which multiplies by 100 itself, so 0.25 shows
		// "(25%)".
		m_criticalValueLabel.text = string.Format("{0:0.#}%", m_slot.criticalHitChance * 100);
		m_criticalValueMaxValueLabel.text = string.Format("({0:0.#%})", m_petProperties.maxCriticalHitChance);
		
		m_specialAttackNameLabel.text = StringManager.Instance.GetString(m_petProperties.specialAttack.title);
		// The tier shown is based on pet rarity plus one, not on slot level.
		m_specialAttackTierLabel.text = string.Format("{0}", (int)m_petProperties.rarity + 1);
		
		// The same sprite is used for all three button states, so hovering or pressing does not
		// swap the image.
		m_specialAttackIcon.normalSprite = m_petProperties.specialAttack.menuImage;
		m_specialAttackIcon.hoverSprite = m_petProperties.specialAttack.menuImage;
		m_specialAttackIcon.pressedSprite = m_petProperties.specialAttack.menuImage;

		// At or above the pet's cap, the max container with the cap value replaces the current
		// value label.
		if (m_slot.criticalHitChance >= m_petProperties.maxCriticalHitChance)
		{
			m_criticalValueMaxContainer.SetActive(true);
			m_criticalValueLabel.gameObject.SetActive(false);
		}
		else
		{
			m_criticalValueMaxContainer.SetActive(false);
			m_criticalValueLabel.gameObject.SetActive(true);
		}

		// A null result means the slot has no leader skill; both page 1 and page 3 branch on it.
		LeaderSkillProperties leaderSkillProperties = LeaderSkillManager.Instance.GetProperties(m_slot);
		
		if (leaderSkillProperties == null)
		{
			m_leaderSkillEnabledContainer.SetActive(false);
			m_leaderSkillEmptyIcon.gameObject.SetActive(true);
			m_leaderSkillNameLabel.text = StringManager.Instance.GetString("CREATURE_PROFILE_LEADER_SKILL_EMPTY");
		}
		else
		{
			m_leaderSkillEnabledContainer.SetActive(true);
			m_leaderSkillEmptyIcon.gameObject.SetActive(false);
			m_leaderSkillNameLabel.text = StringManager.Instance.GetString(leaderSkillProperties.titleStringID);
			m_leaderSkillTierLabel.text = string.Format("{0}", leaderSkillProperties.tier);

			m_leaderSkillIcon.normalSprite = leaderSkillProperties.menuImage;
			m_leaderSkillIcon.hoverSprite = leaderSkillProperties.menuImage;
			m_leaderSkillIcon.pressedSprite = leaderSkillProperties.menuImage;
		}

		// When the pet has no description key, the label keeps whatever text it already had.
		if (!string.IsNullOrEmpty(m_petProperties.resources.description))
		{
			m_descriptionLabel.text = StringManager.Instance.GetString(m_petProperties.resources.description);
		}
		
		m_specialAttackDetailsNameLabel.text = StringManager.Instance.GetString(m_petProperties.specialAttack.title);
		m_specialAttackDetailsTierLabel.text = string.Format("{0}", (int)m_petProperties.rarity + 1);
		m_specialAttackDetailsDescriptionLabel.text = StringManager.Instance.GetString(m_petProperties.specialAttack.description);
		m_specialAttackDetailsIcon.spriteName = m_petProperties.specialAttack.menuImage;

		if (leaderSkillProperties == null)
		{
			m_leaderSkillDetailsEnabledContainer.gameObject.SetActive(false);
			m_leaderSkillDetailsEmptyIcon.gameObject.SetActive(true);
			m_leaderSkillDetailsNameLabel.text = StringManager.Instance.GetString("CREATURE_PROFILE_LEADER_SKILL_EMPTY");
			m_leaderSkillDetailsDescriptionLabel.text = string.Empty;
		}
		else
		{
			m_leaderSkillDetailsEnabledContainer.gameObject.SetActive(true);
			m_leaderSkillDetailsEmptyIcon.gameObject.SetActive(false);
			m_leaderSkillDetailsNameLabel.text = StringManager.Instance.GetString(leaderSkillProperties.titleStringID);
			m_leaderSkillDetailsDescriptionLabel.text = leaderSkillProperties.GetFormattedDescription();

			m_leaderSkillDetailsIcon.spriteName = leaderSkillProperties.menuImage;
			m_leaderSkillDetailsTierLabel.text = string.Format("{0}", leaderSkillProperties.tier);
			// The sprite changed above, so the widget is resized to the new sprite's native size.
			m_leaderSkillDetailsIcon.MakePixelPerfect();
		}

		m_priceValueLabel.text = string.Format("{0:n0}", m_slot.GetSellValue());

		// Set on every refresh from the bound page count, which is 3.
		m_pageIndicator.pageCount = m_pages.Length;
	}
	
	#endregion
}

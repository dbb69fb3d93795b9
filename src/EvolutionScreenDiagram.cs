using UnityEngine;

/// <summary>
/// Stats panel for a single pet: rarity stars, combat values, level progress, special attack,
/// leader skill and evolution arrow. Show fills it in; the silhouette appears only on a later
/// ShowSilhouette call.
/// </summary>
public class EvolutionScreenDiagram : MonoBehaviour {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const float ZOOM_FACTOR = 1f;
	//------------------------------------------------------------------------//
	// MEMBERS															                          //
	//------------------------------------------------------------------------//

	PetProperties m_properties;
	
	MenuPetSilhouette m_silhouette;

	UIGrid m_rarityStarsGrid;
	UISprite[] m_rarityStars;

	UILabel m_hpLabel;
	UISprite m_hpIntroFrame;
	UISprite m_hpIntroIcon;

	UILabel m_powerLabel;
	UISprite m_powerIntroFrame;
	UISprite m_powerIntroIcon;

	UILabel m_speedLabel;
	UILabel m_criticalLabel;

    UILabel m_levelLabel;
    UILabel m_levelXpLabel;

	UISprite m_specialAttackIcon;
	UILabel m_specialAttackTierLabel;

	GameObject m_leaderSkillEnabledContainer;
	UISprite m_leaderSkillIcon;
	UILabel m_leaderSkillTierLabel;

	UISprite m_levelFill;
	UISprite m_nextEvolutionArrow;


	Color32 m_tintColor;
	bool m_fill;
	
	//------------------------------------------------------------------------//
	// GENERIC															  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Component setup.
	/// </summary>
	public void Awake() {
		// Find objects
		Utils.BindComponent<MenuPetSilhouette>(ref m_silhouette, "DiagramPetSilhouette", transform);

		Utils.BindComponent<UILabel>(ref m_hpLabel, "HPLabel", transform);
		Utils.BindComponent<UISprite>(ref m_hpIntroFrame, "HPIntroFrame", transform);
		Utils.BindComponent<UISprite>(ref m_hpIntroIcon, "HPIntroIcon", transform);

		Utils.BindComponent<UILabel>(ref m_powerLabel, "PowerLabel", transform);
		Utils.BindComponent<UISprite>(ref m_powerIntroFrame, "PowerIntroFrame", transform);
		Utils.BindComponent<UISprite>(ref m_powerIntroIcon, "PowerIntroIcon", transform);

		Utils.BindComponent<UILabel>(ref m_speedLabel, "SpeedLabel", transform);
		Utils.BindComponent<UILabel>(ref m_criticalLabel, "CriticalLabel", transform);

		Utils.BindComponent<UILabel>(ref m_levelLabel, "LevelLabel", transform);
        Utils.BindComponent<UILabel>(ref m_levelXpLabel, "LevelXPLabel", transform);
        Utils.BindComponent<UISprite>(ref m_levelFill, "LevelFill", transform);

		Utils.BindComponent<UISprite>(ref m_specialAttackIcon, "SpecialAttackIcon", transform);
		Utils.BindComponent<UILabel>(ref m_specialAttackTierLabel, "SpecialAttackTierLabel", transform);

		Utils.BindGameObject(ref m_leaderSkillEnabledContainer, "LeaderSkillEnabledContainer", transform);
		Utils.BindComponent<UISprite>(ref m_leaderSkillIcon, "LeaderSkillIcon", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillTierLabel, "LeaderSkillTierLabel", transform);

		Utils.BindComponent<UISprite>(ref m_nextEvolutionArrow, "NextEvolutionArrow", transform);
		
		
		Utils.BindComponent<UIGrid>(ref m_rarityStarsGrid, "RarityStars", transform);

			// Seven star sprites, RarityStar0 to RarityStar6, must exist under the RarityStars
			// grid; a pet whose rarityCap reaches 7 or above would need more.
			m_rarityStars = new UISprite[7];
			for (int i = 0; i < m_rarityStars.Length; ++i) {
				string rarityStarName = string.Format("RarityStar{0}", i);
				
				Utils.BindComponent<UISprite>(ref m_rarityStars[i], rarityStarName, m_rarityStarsGrid.transform);
			}

	}

	//------------------------------------------------------------------//
	// PUBLIC METHODS													//
	//------------------------------------------------------------------//

    /// <summary>
    /// Show the diagram.
    /// </summary>
    /// <param name="petID">Pet id to show</param>
    /// <param name="tint">Color to apply in the silhouette</param>
    /// <param name="currentLevel">0-based</param>
    /// <param name="xp">Current experience within the level</param>
    /// <param name="minCriticalChance">The minimum critical chance to display (in case we display a demo pet)</param>
    /// <param name="leaderSkillProperties">Leader skill properties</param>
    /// <param name="fill">Wether the silhouette should be fully coloured or just the edges</param>
    /// <param name="introBonus">Wether the pet is showing its introductory bonus</param>
    public void Show(string petID, Color32 tint, int currentLevel, int xp, float minCriticalChance, LeaderSkillProperties leaderSkillProperties, bool fill, bool introBonus) {

		// An empty id clears the stored properties, so a later ShowSilhouette call does nothing.
		if(string.IsNullOrEmpty(petID)) {
			m_properties = null;
			gameObject.SetActive(false);
			return;
		}

		// currentLevel indexes levels directly (0-based), so it must lie within the pet's level
		// range.
		m_properties = PetManager.Instance.GetProperties(petID);
		m_tintColor = tint;
		m_fill = fill;

		// Hide silhouette
		m_silhouette.gameObject.SetActive(false);

		// Rarity Stars (level is 0 based)
		if ( m_rarityStars != null ) {
			for (int i = 0; i < m_rarityStars.Length; ++i) {
				// Rarity is 0-based, so star i lights when i <= rarity: rarity 2 lights stars 0 to
				// 2, which is three stars.
				m_rarityStars [i].spriteName = (i <= (int)m_properties.rarity) ? "UI_Rarity_Big_On" : "UI_Rarity_Big_Off";
				// Maybe somebody has some more rarity stars eg 6 not 5 so just make visible up to the rarityCap
				m_rarityStars [i].gameObject.SetActive(i <= (int)m_properties.rarityCap);
			}
		}

		// Stars beyond rarityCap were just deactivated, so the grid has to recompute its layout to
		// close the gaps.
		m_rarityStarsGrid.repositionNow = true;
        
		// STATUS LABELS
		// Power and speed
		m_hpLabel.text = string.Format("{0:n0}", 	m_properties.levels[currentLevel].hitPoints * (introBonus ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f));
		// With the intro bonus, shown HP and damage are multiplied by config factors; e.g. damage
		// 120 with factor 1.5 is displayed as 180.
		m_powerLabel.text = string.Format("{0:n0}", m_properties.levels[currentLevel].damage * (introBonus ? Config.Instance.GetValue<float>("PetIntroBonusDamageFactor") : 1f));
		m_speedLabel.text = string.Format("{0:n0}",	m_properties.levels[currentLevel].speed);

		// Critical chance! (never below the given minimum)
		m_criticalLabel.text = string.Format("{0:0.#%}", Mathf.Max(m_properties.baseCriticalHitChance, minCriticalChance));

		// Level
		m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), currentLevel + 1);
        m_levelXpLabel.text = string.Format("{0:n0}", xp);
        // Fraction of this level's xp requirement that has been reached; 50 of 200 xp fills a
        // quarter.
        m_levelFill.fillAmount = (float)xp / (float)m_properties.levels[currentLevel].xp;

		// Intro bonus Pet discount! //
		m_hpIntroFrame.gameObject.SetActive(introBonus);
		// Frames and icons follow introBonus, so they only appear while the boosted numbers are on
		// display.
		m_hpIntroIcon.gameObject.SetActive(introBonus);
		m_powerIntroFrame.gameObject.SetActive(introBonus);
		m_powerIntroIcon.gameObject.SetActive(introBonus);
		
		m_specialAttackIcon.spriteName = m_properties.specialAttack.menuImage;
		// The tier shown is the 0-based rarity plus one, not the pet's level.
		m_specialAttackTierLabel.text = string.Format("{0}", (int) m_properties.rarity + 1); // Rarity is 0 base
        

		// Leader skill! //
		if(leaderSkillProperties != null) {
			m_leaderSkillTierLabel.text = string.Format("{0}", leaderSkillProperties.tier);
			m_leaderSkillIcon.spriteName = leaderSkillProperties.menuImage;
			m_leaderSkillEnabledContainer.SetActive(true);
		} else {
			m_leaderSkillEnabledContainer.SetActive(false);
		}

		// Show next tier icon arrow?
		m_nextEvolutionArrow.gameObject.SetActive(m_properties.evolution != null);

		// Show Level Up Diagram screen!
		gameObject.SetActive(true);		
	}

	/// <summary>
	/// Hide the diagram.
	/// </summary>
	public void Hide() {
		// Guarded because Hide may run before Awake has bound the silhouette.
		if ( m_silhouette != null ) {
			m_silhouette.Hide();
		}
		gameObject.SetActive(false);
	}
    
    /// <summary>
	/// Show and animate the tiny silhouette! :D!
	/// </summary>
	public void ShowSilhouette() {
		// activeSelf rules out calling this after an empty-id Show or after Hide.
		if(m_properties != null && gameObject.activeSelf) {
			// The silhouette size is 256 scaled by ZOOM_FACTOR and floored; with a factor of 1 it
			// stays 256.
			m_silhouette.Show(m_properties, m_tintColor, m_fill, Mathf.FloorToInt(256 * ZOOM_FACTOR));
			m_silhouette.gameObject.SetActive(true);
		}
	}
}

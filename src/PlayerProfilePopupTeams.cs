/*
 * Shows a profile's saved teams one at a time, with pet portraits, total hit points, a power
 * rating and the leader skill. Init must run once to bind widgets and create the four portrait
 * slots. Show starts at team 0 and hides the section when there are no teams. SetTeam is the
 * single path for changing m_teamIndex: it hides the section on an out-of-range index and
 * otherwise refreshes portraits, stats and navigation in that order.
 */
using UnityEngine;

public class PlayerProfilePopupTeams : MonoBehaviour {

	//======================================
	// Members
	//======================================
	static readonly Color32 LEADER_SKILL_HEADING_COLOR = new Color32(255, 233, 132, 255);

	PublicProfile m_profile = null;
	UIGrid m_teamGrid = null;
	MenuGenericPetPortrait[] m_teamPortraits = null;
	UISprite m_teamLeaderIndicator = null;
	/// <summary>
	/// Index into m_profile.teams of the team being displayed. It changes only through SetTeam.
	/// </summary>
	int m_teamIndex = 0;
	UILabel m_currentTeamLabel = null;
	UIButton m_nextTeamButton = null;
	UIButton m_prevTeamButton = null;
	UILabel m_totalTeamHitPointsLabel = null;
	UILabel m_totalPowerLabel = null;
	GameObject m_leaderSkillDisabledContainer = null;
	UILabel m_leaderSkillDisabledLabel = null;
	GameObject m_leaderSkillEnabledContainer = null;
	UILabel m_leaderSkillEnabledLabel = null;
	UISprite m_leaderSkillIcon = null;
	UILabel m_leaderSkillTierLabel = null;

	//======================================
	//  Methods
	//======================================
	public void Init() {

		Utils.BindComponent<UIGrid>(ref m_teamGrid, "TeamGrid", transform);
		Utils.BindComponent<UISprite>(ref m_teamLeaderIndicator, "TeamLeaderIndicator", transform);
		Utils.BindComponent<UILabel>(ref m_currentTeamLabel, "CurrentTeamLabel", transform);
		Utils.BindComponent<UILabel>(ref m_totalTeamHitPointsLabel, "TotalTeamHitPointsLabel", transform);
		Utils.BindComponent<UILabel>(ref m_totalPowerLabel, "TotalTeamPowerLabel", transform);
		Utils.BindGameObject(ref m_leaderSkillDisabledContainer, "LeaderSkillDisabledContainer", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillDisabledLabel, "LeaderSkillDisabledLabel", m_leaderSkillDisabledContainer.transform);
		Utils.BindGameObject(ref m_leaderSkillEnabledContainer, "LeaderSkillEnabledContainer", transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillEnabledLabel, "LeaderSkillEnabledLabel", m_leaderSkillEnabledContainer.transform);
		Utils.BindComponent<UILabel>(ref m_leaderSkillTierLabel, "LeaderSkillTierLabel", m_leaderSkillEnabledContainer.transform);
		Utils.BindComponent<UISprite>(ref m_leaderSkillIcon, "LeaderSkillIcon", m_leaderSkillEnabledContainer.transform);
		Utils.BindComponent<UIButton>(ref m_nextTeamButton, "NextTeamButton", transform);
		Utils.BindComponent<UIButton>(ref m_prevTeamButton, "PrevTeamButton", transform);

		// The four slots match the four-pet teams that the stat methods require.
		m_teamPortraits = new MenuGenericPetPortrait[4];
		for(int i = 0; i < m_teamPortraits.Length; ++i) {
			m_teamPortraits[i] = MenuGenericPetPortrait.Create(m_teamGrid.transform, MenuGenericPetPortrait.DisplayOptions.DEFAULT);
			// Callbacks are cleared so the portraits only display pets and don't react to clicks
			// or drags.
			m_teamPortraits[i].clickCallback = null;
			m_teamPortraits[i].dragDropCallback = null;
		}

		// Buttons
		UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
		foreach(UIButton button in buttons) {
			button.onClick.Clear();
			button.onClick.Add(new EventDelegate(OnClick));
		}
	}

	public void Show(bool isSelf, PublicProfile profile) {
		m_profile = profile;
		if(profile == null || profile.teams == null || profile.teams.Count <= 0) {
			Hide();
			return;
		}

		SetTeam(0);
		gameObject.SetActive(true);
	}

	public void Hide() {
		m_profile = null;
		for(int i = 0; i < m_teamPortraits.Length; ++i) {
			m_teamPortraits[i].Hide();
		}
		gameObject.SetActive(false);
	}

	void SetTeam(int index) {
		m_teamIndex = index;
		// Hide also clears m_profile, so an invalid index leaves the section empty until Show is
		// called again.
		if(m_teamIndex < 0 || m_teamIndex > m_profile.teams.Count - 1) {
			Hide();
			return;
		}

		RefreshPortraits();
		RefreshStats();
		RefreshNavigation();
	}

	void RefreshPortraits() {
		if(m_teamPortraits == null) {
			return;
		}

		for(int i = 0; i < m_teamPortraits.Length; ++i) {
			// Slot i shows a pet only if the team has that many entries and the entry has an id.
			// Other slots are hidden, so shorter teams leave trailing slots empty.
			if(i < m_profile.teams[m_teamIndex].pets.Count && m_profile.teams[m_teamIndex].pets[i] != null && !string.IsNullOrEmpty(m_profile.teams[m_teamIndex].pets[i].id)) {

				PublicProfile.Pet pet = m_profile.teams[m_teamIndex].pets[i];
				m_teamPortraits[i].Show(pet.id, pet.level, pet.introBonus);

			} else {
				m_teamPortraits[i].Hide();
			}
		}

		// The grid is told to lay out again because the set of visible portraits may have changed.
		m_teamGrid.repositionNow = true;
		m_teamLeaderIndicator.gameObject.SetActive(true);
	}

	void RefreshStats() {
		m_totalTeamHitPointsLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(GetTotalHitPoints()));
		m_totalPowerLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(GetPowerRating()));

		// The first pet is the team leader, and its properties select the leader skill.
		PublicProfile.Pet leader = m_profile.teams[m_teamIndex].pets[0];
		LeaderSkillProperties leaderSkill = LeaderSkillManager.Instance.GetProperties(PetManager.Instance.GetProperties(leader.id), m_profile.teams[m_teamIndex].leaderSkill);
		if(leaderSkill == null) {
			// The heading is wrapped in NGUI colour markup so only it takes
			// LEADER_SKILL_HEADING_COLOR. The disabled container shows the empty-skill text, while
			// the enabled one gets the description, tier and icon.
			m_leaderSkillDisabledLabel.text = string.Format("[{0}]{1}[-] {2}", Utils.ColorToHex(LEADER_SKILL_HEADING_COLOR), StringManager.Instance.GetString("PRE_BATTLE_LEADER_SKILL_HEADING"), StringManager.Instance.GetString("PRE_BATTLE_LEADER_SKILL_EMPTY"));
			m_leaderSkillDisabledContainer.SetActive(true);
			m_leaderSkillEnabledContainer.SetActive(false);
		} else {

			m_leaderSkillEnabledLabel.text = string.Format("[{0}]{1}[-] {2}", Utils.ColorToHex(LEADER_SKILL_HEADING_COLOR), StringManager.Instance.GetString("PRE_BATTLE_LEADER_SKILL_HEADING"), leaderSkill.GetFormattedDescription());
			m_leaderSkillTierLabel.text = string.Format("{0}", leaderSkill.tier);
			m_leaderSkillIcon.spriteName = leaderSkill.menuImage;
			m_leaderSkillIcon.MakePixelPerfect();
			m_leaderSkillDisabledContainer.SetActive(false);
			m_leaderSkillEnabledContainer.SetActive(true);
		}
	}

	void RefreshNavigation() {
		// The format receives the one-based team number and the team count, for example 2 and 3
		// for the second of three teams.
		m_currentTeamLabel.text = string.Format(StringManager.Instance.GetString("POPUP_PLAYER_PROFILE_TEAMS_NAVIGATION_FORMAT"), m_teamIndex + 1, m_profile.teams.Count);
		m_nextTeamButton.isEnabled = m_teamIndex < m_profile.teams.Count - 1;
		m_prevTeamButton.isEnabled = m_teamIndex > 0;
	}

	float GetTotalHitPoints() {
		// Returns 0 unless pets are loaded and the team has exactly four entries with a leader id.
		if(PetManager.Instance == null ||
			!PetManager.Instance.initialized ||
			m_profile == null ||
			m_profile.teams == null ||
			m_profile.teams.Count <= m_teamIndex ||
			m_profile.teams[m_teamIndex].pets.Count != 4 ||
			m_profile.teams[m_teamIndex].pets[0] == null ||
			string.IsNullOrEmpty(m_profile.teams[m_teamIndex].pets[0].id)) {
			return 0;
		}

		PublicProfile.Pet leader = m_profile.teams[m_teamIndex].pets[0];
		LeaderSkillProperties lSkill = LeaderSkillManager.Instance.GetProperties(PetManager.Instance.GetProperties(leader.id), m_profile.teams[m_teamIndex].leaderSkill);

		float totalHitPoints = 0;
		for(int i = 0; i < m_profile.teams[m_teamIndex].pets.Count; ++i) {
			PublicProfile.Pet pet = m_profile.teams[m_teamIndex].pets[i];
			PetProperties proto = PetManager.Instance.GetProperties(pet.id);
			if(proto != null) {
				// Each pet adds its level's hit points times the leader skill modifier for that
				// pet, times the intro-bonus factor when it has one. Pets whose properties are not
				// found add nothing.
				totalHitPoints += proto.levels[pet.level].hitPoints * LeaderSkillManager.Instance.GetHitPointsModifier(lSkill, proto) * (pet.introBonus ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f);
			}
		}
		return totalHitPoints;
	}

	float GetPowerRating() {
		if(PetManager.Instance == null ||
			!PetManager.Instance.initialized ||
			m_profile == null ||
			m_profile.teams == null ||
			m_profile.teams.Count <= m_teamIndex ||
			m_profile.teams[m_teamIndex].pets.Count != 4 ||
			m_profile.teams[m_teamIndex].pets[0] == null ||
			string.IsNullOrEmpty(m_profile.teams[m_teamIndex].pets[0].id)) {
			return 0;
		}

		// Power is the total expected damage times 1.5 plus the average hit points over the pets
		// found, divided by 10. For 400 damage and 2000 hit points over four pets, that is (600 +
		// 500) / 10 = 110.
		int petCount = 0;
		float totalHitPoints = 0;
		float totalIncomingDamage = 0;
		PublicProfile.Pet leader = m_profile.teams[m_teamIndex].pets[0];
		LeaderSkillProperties lSkill = LeaderSkillManager.Instance.GetProperties(PetManager.Instance.GetProperties(leader.id), m_profile.teams[m_teamIndex].leaderSkill);
		for(int i = 0; i < 4; ++i) {
			PublicProfile.Pet pet = m_profile.teams[m_teamIndex].pets[i];
			PetProperties proto = PetManager.Instance.GetProperties(pet.id);
			if(proto != null) {
				++petCount;
				totalHitPoints += proto.levels[pet.level].hitPoints * LeaderSkillManager.Instance.GetHitPointsModifier(lSkill, proto) * (pet.introBonus ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f);
				float incomingDamage = proto.levels[pet.level].damage * LeaderSkillManager.Instance.GetAttackModifier(lSkill, proto) * (pet.introBonus ? Config.Instance.GetValue<float>("PetIntroBonusDamageFactor") : 1f);;
				// Expected damage weighs normal and critical hits by the pet's crit chance. With
				// damage 100, a chance of 0.2 and a multiplier of 2, this is 80 + 40 = 120.
				totalIncomingDamage += incomingDamage * (1f - pet.criticalHitChance) + incomingDamage * Config.Instance.GetValue<float>("CriticalHitDamageMultiplier") * pet.criticalHitChance;
			}
		}
		// Guards the average hit points against division by zero when no pet's properties were
		// found.
		if(petCount <= 0) {
			return 0;
		}

		// formula
		return ((totalIncomingDamage * 1.5f) + (totalHitPoints / petCount)) / 10;
	}

	public void OnClick() {
		string widget = UIButton.current.name;
		switch(widget) {
			case "NextTeamButton": {
				// Bounds are rechecked here as well, alongside RefreshNavigation disabling the
				// buttons at either end.
				if(m_teamIndex < m_profile.teams.Count - 1) {
					SetTeam(m_teamIndex + 1);
				}
			} break;

			case "PrevTeamButton": {
				if(m_teamIndex > 0) {
					SetTeam(m_teamIndex - 1);
				}
			} break;
		}
	}
}

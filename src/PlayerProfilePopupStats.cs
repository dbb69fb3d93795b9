/*
 * Fills and drives the stats section of a player profile popup from a PublicProfile. Init must run
 * once before Show: it binds the child widgets and routes every child button to OnClick, which
 * dispatches on the clicked button's name. When the profile is the player's own, the name and
 * portrait can be edited. Accepted edits are written both to the shown profile and to
 * Profile.Instance.player.
 */
using UnityEngine;

public class PlayerProfilePopupStats : MonoBehaviour {

	//======================================
	// Consts
	//======================================
	const int MIN_NAME_LENGTH = 4;

	//======================================
	// Members
	//======================================
	PublicProfile m_profile = null;
	UITexture m_portrait = null;
	UIButton m_editPortraitButton = null;
	UILabel m_nameLabel = null;
	UIInput m_nameInput = null;
	UIButton m_editNameButton = null;
	UILabel m_idLabel = null;
	UILabel m_rankLabel = null;
	UILabel m_xpLabel = null;
	UISprite m_fill = null;
	UILabel m_staminaLabel = null;
	UILabel m_rosterLabel = null;
	UILabel m_revivesLabel = null;

	//======================================
	//  Methods
	//======================================
	public void Init() {

		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
		Utils.BindComponent<UIButton>(ref m_editPortraitButton, "EditPortraitButton", transform);
		Utils.BindComponent<UILabel>(ref m_nameLabel, "PlayerNameLabel", transform);
		Utils.BindComponent<UIInput>(ref m_nameInput, "PlayerNameInput", transform);
		Utils.BindComponent<UIButton>(ref m_editNameButton, "EditNameButton", transform);
		Utils.BindComponent<UILabel>(ref m_idLabel, "PlayerIDLabel", transform);
		Utils.BindComponent<UILabel>(ref m_rankLabel, "RankLabel", transform);
		Utils.BindComponent<UILabel>(ref m_xpLabel, "XPLabel", transform);
		Utils.BindComponent<UISprite>(ref m_fill, "ProgressBarFill", transform);
		Utils.BindComponent<UILabel>(ref m_staminaLabel, "StaminaValueLabel", transform);
		Utils.BindComponent<UILabel>(ref m_rosterLabel, "RosterValueLabel", transform);
		Utils.BindComponent<UILabel>(ref m_revivesLabel, "RevivesValueLabel", transform);

		// Pressing submit in the name field runs the length and bad-word checks in
		// OnPlayerNameSubmitted.
		m_nameInput.onSubmit.Add(new EventDelegate(OnPlayerNameSubmitted));

		// Buttons
		UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
		foreach(UIButton button in buttons) {
			// Existing click handlers are cleared so that OnClick is the only handler, even if
			// Init runs again.
			button.onClick.Clear();
			button.onClick.Add(new EventDelegate(OnClick));
		}
	}

	public void Show(bool isSelf, PublicProfile profile) {
		m_profile = profile;
		if(profile == null) {
			// Returning before SetActive(true) means a null profile never activates the section.
			return;
		}

		// Player name
		m_nameInput.value = profile.displayName;
		// The section always opens in label mode. The input only appears after EditNameButton is
		// pressed.
		m_nameInput.gameObject.SetActive(false);
		m_nameLabel.text = profile.displayName;
		m_nameLabel.gameObject.SetActive(true);
		m_editNameButton.gameObject.SetActive(isSelf);

		// User id
		m_idLabel.text = string.Format("{0} {1}", StringManager.Instance.GetString("POPUP_PLAYER_PROFILE_STATS_USER_ID"), profile.uuid);

		// Portrait and edit button
		if(string.IsNullOrEmpty(profile.portrait)) {
			m_portrait.mainTexture = Utils.GetResource("UI/Portraits/Pet_Portrait_Default", true) as Texture2D;
		} else {
			m_portrait.mainTexture = Utils.GetResource(PetManager.Instance.GetProperties(profile.portrait).resources.portrait, true) as Texture2D;
		}
		m_editPortraitButton.gameObject.SetActive(isSelf);

		// Rank
		m_rankLabel.text = string.Format("{0}", profile.rank + 1);

		// XP amount and fill bar
		if(profile.rank >= (PlayerRankManager.Instance.ranks.Length - 1)) {
			m_fill.fillAmount = 1f;
			m_xpLabel.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");
		} else {
			// Otherwise the fill is xp divided by the current rank's xp value. For example, 250 of
			// 1000 gives 0.25 and the label 250/1,000.
			m_fill.fillAmount = ((float) profile.xp) / PlayerRankManager.Instance.ranks[profile.rank].xp;
			m_xpLabel.text = string.Format("{0:n0}/{1:n0}", profile.xp, PlayerRankManager.Instance.ranks[profile.rank].xp);
		}

		// Stamina, Roster, Revs
		m_staminaLabel.text = string.Format("{0:n0}", profile.staminaCap);
		m_rosterLabel.text = string.Format("{0:n0}", profile.rosterCapacity);
		m_revivesLabel.text = string.Format("{0:n0}", profile.reviveCap);

		gameObject.SetActive(true);
	}

	public void Hide() {
		m_profile = null;
		gameObject.SetActive(false);
	}

	void OnPlayerNameSubmitted() {
		// Check for minimum length
		if(m_nameInput.value.Length < MIN_NAME_LENGTH) {
			m_nameInput.value = m_profile.displayName;
			return;
		}

		// Check for bad words
		if(BadWordsManager.Instance.ContainsBadWords(m_nameInput.value, true)) {
			// A rejected name is reported to analytics before the field reverts to the shown name.
			AnalyticsManager.Instance.Report("player-profile-bad-display-name-submitted", "name", m_nameInput.value, false);
			m_nameInput.value = m_profile.displayName;
			return;
		}

		// Save new name
		if(Profile.Instance.player.displayName != m_nameInput.value) {
			// The edit count rises only when the accepted name differs from the one already
			// stored.
			Profile.Instance.player.displayNameEditCount++;
		}
		Profile.Instance.player.displayName = m_nameInput.value;
		m_profile.displayName = m_nameInput.value;
		m_nameLabel.text = m_profile.displayName;

		// Hide input field
		m_nameInput.gameObject.SetActive(false);
		m_nameLabel.gameObject.SetActive(true);
	}

	public void OnClick() {
		string widget = UIButton.current.name;
		switch(widget) {
			case "EditNameButton": {
				m_nameInput.gameObject.SetActive(true);
				m_nameLabel.gameObject.SetActive(false);
				m_nameInput.isSelected = true;
			} break;

			case "EditPortraitButton": {
				PopupManager.Instance.Show("PlayerProfilePortraitSelectionPopup", OnPortraitSelectionPopupClosed, m_profile.portrait, false);
			} break;
		}
	}

	void OnPortraitSelectionPopupClosed(bool canceled, string[] param) {
		// The portrait changes only when the selection popup was not cancelled and returned a
		// non-empty id.
		if(!canceled && param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			m_profile.portrait = param[0];
			Profile.Instance.player.portrait = m_profile.portrait;
			m_portrait.mainTexture = Utils.GetResource(PetManager.Instance.GetProperties(m_profile.portrait).resources.portrait, true) as Texture2D;
		}
	}
}

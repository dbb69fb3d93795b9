/*
 * Shows a player's public profile, either the local player's (first param "self") or another
 * player's by ID, with optional clan admin actions when a clan ID is given as the second param. A
 * state machine drives it: SetState(WAITING_FOR_DATA) shows the connecting overlay and requests
 * the profile; OnProfileRetrieved fills the sections and either goes IDLE or queries the clan;
 * OnClanQueryComplete picks the admin buttons and goes IDLE. Promote, demote and kick wait in
 * WAITING_FOR_CLAN_MEMBER_STATUS_CHANGE and, on success, mark the popup edited and reload
 * everything. Any failure enters ERROR, which closes the popup after three seconds.
 */
using UnityEngine;

public class PlayerProfilePopup : PopupBase
{
    private enum State
    {
        /// <summary>
        /// Default value of m_state; SetState has no case for it and OnUpdate ignores it.
        /// </summary>
        INITIAL,

        WAITING_FOR_DATA,

        WAITING_FOR_CLAN_MEMBER_STATUS_CHANGE,

        IDLE,

        ERROR,
    }

    private State m_state;

    /// <summary>
    /// Unscaled seconds since the last SetState; only ERROR reads it, for its three-second delay.
    /// </summary>
    private float m_timer;

    /// <summary>
    /// Empty means the local player; otherwise it is the ID of the player being viewed and the
    /// target of admin actions.
    /// </summary>
    private string m_gameSparksID;

    private PublicProfile m_profile;

    /// <summary>
    /// Clan to query for admin buttons; empty skips the query and hides the buttons.
    /// </summary>
    private string m_clanID;

    private ClanProperties m_clanProperties;

    /// <summary>
    /// Set after a successful promote, demote or kick; each close path passes its negation to the
    /// callback, so true means nothing changed.
    /// </summary>
    private bool m_wasEdited;

    private UIScrollView m_scroll;

    private UITable m_table;

    private PlayerProfilePopupStats m_stats;

    private PlayerProfilePopupClan m_clan;

    private PlayerProfilePopupSoloRaids m_soloRaids;

    private PlayerProfilePopupTeams m_teams;

    private PlayerProfilePopupPets m_pets;

    private UIButton m_promoteButton;

    private UIButton m_demoteButton;

    private UIButton m_kickButton;

    /// <summary>
    /// Captured when the profile arrives and compared on close to decide whether the local Profile
    /// must be saved.
    /// </summary>
    private string m_originalDisplayName;

    private string m_originalPortrait;


    protected override void OnInit()
    {
        Utils.BindComponent<UIScrollView>(ref m_scroll, "Scroll", transform);
        Utils.BindComponent<UITable>(ref m_table, "Table", transform);

        Utils.BindComponent<PlayerProfilePopupStats>(ref m_stats, "ProfileStats", transform);
        Utils.BindComponent<PlayerProfilePopupClan>(ref m_clan, "ProfileClan", transform);
        Utils.BindComponent<PlayerProfilePopupSoloRaids>(ref m_soloRaids, "ProfileSoloRaids", transform);
        Utils.BindComponent<PlayerProfilePopupTeams>(ref m_teams, "ProfileTeams", transform);
        Utils.BindComponent<PlayerProfilePopupPets>(ref m_pets, "ProfilePets", transform);

        Utils.BindComponent<UIButton>(ref m_promoteButton, "PromoteButton", transform);
        Utils.BindComponent<UIButton>(ref m_demoteButton, "DemoteButton", transform);
        Utils.BindComponent<UIButton>(ref m_kickButton, "KickButton", transform);

        // Each section is initialized once here; later it is only shown or hidden per profile.
        m_stats.Init();
        m_clan.Init();
        m_soloRaids.Init();
        m_teams.Init();
        m_pets.Init();

        // The content stays hidden until IDLE turns it on.
        m_scroll.gameObject.SetActive(false);
    }

    /// <summary>
    /// Raises the show event.
    /// </summary>
    /// <param name="param">Parameter.</param>
    protected override void OnShow(string[] param)
    {
        // Without a non-empty first param, no request is made and the state is left as it was.
        if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
        {
            // "self" in any letter case becomes an empty ID, which the profile request and the
            // isSelf test treat as the local player.
            m_gameSparksID = param[0].ToLower() == "self" ? string.Empty : param[0];
            m_clanID = param.Length > 1 ? param[1] : string.Empty;
            m_wasEdited = false;

            SetState(State.WAITING_FOR_DATA);
            AnalyticsManager.Instance.Report("player-profile-popup-shown");
        }
    }

    /// <summary>
    /// Raises the hide event.
    /// </summary>
    protected override void OnHide()
    {
    }

    /// <summary>
    /// Raises the update event.
    /// </summary>
    protected override void OnUpdate()
    {
        // Uses unscaled time, so the error delay still counts while the time scale is 0.
        m_timer += Time.unscaledDeltaTime;

        switch(m_state)
        {
            // Nothing to do; the profile callback moves the state on.
            case State.WAITING_FOR_DATA:
                {
                    break;
                }

            case State.IDLE:
                {
                    // Escape is handled only in IDLE; it is ignored while waiting or during an
                    // error.
                    if(Input.GetKeyDown(KeyCode.Escape))
                    {
                        if(m_profile != null)
                        {
                            // String comparison by value; a save happens only if the portrait or
                            // display name changed from the values captured on retrieval.
                            if(m_originalPortrait != m_profile.portrait ||
                               m_originalDisplayName != m_profile.displayName)
                            {
                                Profile.Instance.Save();
                            }
                        }

                        if(m_callback != null)
                        {
                            m_callback(!m_wasEdited, null);
                        }

                        TopBar.Instance.Refresh();
                        m_scroll.ResetPosition();

                        // Cleared so a later show cannot see this profile before the new one
                        // arrives.
                        m_profile = null;

                        m_popupManager.Back();

                        EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
                    }

                    break;
                }

            case State.ERROR:
                {
                    // Leaves the error overlay up for three seconds, then closes without saving
                    // and without raising the CloseButton event.
                    if(m_timer >= 3.0f)
                    {
                        MenuErrorOverlay.Instance.Hide();

                        if(m_callback != null)
                        {
                            m_callback(!m_wasEdited, null);
                        }

                        m_scroll.ResetPosition();
                        TopBar.Instance.Refresh();

                        m_profile = null;

                        m_popupManager.Back();
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// Raises the button clicked event.
    /// </summary>
    /// <param name="name">Name.</param>
    protected override void OnButtonClicked(string name)
    {
        switch(name)
        {
            case "CloseButton":
            {
                if(m_profile != null)
                {
                    if(m_originalPortrait != m_profile.portrait ||
                       m_originalDisplayName != m_profile.displayName)
                    {
                        Profile.Instance.Save();
                    }
                }

                if(m_callback != null)
                {
                    m_callback(!m_wasEdited, null);
                }

                m_scroll.ResetPosition();
                TopBar.Instance.Refresh();

                m_profile = null;

                m_popupManager.Back();
                break;
            }

            case "PromoteButton":
            {
                // With no clan manager the click does nothing and the state is unchanged.
                if(GameSparksClanManager.Instance != null)
                {
                    SetState(State.WAITING_FOR_CLAN_MEMBER_STATUS_CHANGE);
                    // Promotes the viewed player to ADMIN; the result arrives in
                    // OnSetUserLevelComplete.
                    GameSparksClanManager.Instance.SetUserLevel(OnSetUserLevelComplete, m_gameSparksID, ClanMember.Role.ADMIN);
                }

                break;
            }

            case "DemoteButton":
            {
                if(GameSparksClanManager.Instance != null)
                {
                    SetState(State.WAITING_FOR_CLAN_MEMBER_STATUS_CHANGE);
                    GameSparksClanManager.Instance.SetUserLevel(OnSetUserLevelComplete, m_gameSparksID, ClanMember.Role.NONE);
                }

                break;
            }

            case "KickButton":
            {
                if(GameSparksClanManager.Instance != null)
                {
                    SetState(State.WAITING_FOR_CLAN_MEMBER_STATUS_CHANGE);
                    GameSparksClanManager.Instance.KickClanMember(OnKickClanMemberComplete, m_gameSparksID);
                }

                break;
            }
        }
    }

    /// <summary>
    /// m_profile is assigned even on failure, so it can be null while in ERROR, and the close paths
    /// check for that.
    /// </summary>
    private void OnProfileRetrieved(bool success, PublicProfile profile)
    {
        m_profile = profile;

        if(profile == null || success == false)
        {
            SetState(State.ERROR);
            return;
        }

        m_originalDisplayName = profile.displayName;
        m_originalPortrait = profile.portrait;

        // Because && binds tighter than ||, this reads as: empty ID, or a present manager whose ID
        // equals the viewed ID.
        bool isSelf = string.IsNullOrEmpty(m_gameSparksID) ||
                      GameSparksManager.instance != null && GameSparksManager.instance.gsid == m_gameSparksID;

        m_stats.Show(isSelf, profile);
        m_soloRaids.Show(isSelf, profile);
        m_pets.Show(isSelf, profile);

        // The teams section is hidden for the local player; for others it is shown with true as
        // its first argument, not isSelf.
        if(isSelf)
        {
            m_teams.Hide();
        }
        else
        {
            m_teams.Show(true, profile);
        }

        // The clan section needs both a clan UUID and a clan display name; if either is empty it
        // is hidden.
        if(profile == null ||
           string.IsNullOrEmpty(profile.clanUUID) ||
           string.IsNullOrEmpty(profile.clanDisplayName))
        {
            m_clan.Hide();
        }
        else
        {
            m_clan.Show(isSelf, profile);
        }

        // Asks the table to lay out again after sections were shown or hidden.
        m_table.repositionNow = true;

        // With no clan ID or no clan manager there is nothing to query, so the buttons are hidden
        // and the popup goes straight to IDLE.
        if(string.IsNullOrEmpty(m_clanID) ||
           GameSparksClanManager.Instance == null)
        {
            m_promoteButton.transform.parent.gameObject.SetActive(false);
            m_demoteButton.transform.parent.gameObject.SetActive(false);
            m_kickButton.transform.parent.gameObject.SetActive(false);

            SetState(State.IDLE);
        }
        else
        {
            GameSparksClanManager.Instance.QueryClan(OnClanQueryComplete, m_clanID);
        }
    }

    private void OnClanQueryComplete(bool success, ClanProperties clan)
    {
        if(success == false || clan == null)
        {
            m_clanProperties = null;
            SetState(State.ERROR);
            return;
        }

        m_clanProperties = clan;

        ClanMember selfClanMember = null;
        ClanMember otherClanMember = null;

        // One pass finds both the viewed member and the local member; when viewing oneself both
        // end up as the same entry, which the check below rejects.
        if(m_clanProperties.members != null)
        {
            for(int i = 0; i < m_clanProperties.members.Length; ++i)
            {
                if(m_clanProperties.members[i].gsid == m_gameSparksID)
                {
                    otherClanMember = m_clanProperties.members[i];
                }

                if(m_clanProperties.members[i].gsid == GameSparksManager.instance.gsid)
                {
                    selfClanMember = m_clanProperties.members[i];
                }
            }
        }

        // Buttons appear only when both players are found in the clan, are different people and the
        // viewer is an admin.
        if(otherClanMember == null || 
           selfClanMember == null ||
           otherClanMember == selfClanMember ||
           selfClanMember.role != ClanMember.Role.ADMIN)
        {
            // Hidden again, although WAITING_FOR_DATA already hid them before this callback.
            m_promoteButton.transform.parent.gameObject.SetActive(false);
            m_demoteButton.transform.parent.gameObject.SetActive(false);
            m_kickButton.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            // Admin targets get the demote button instead of promote.
            if(otherClanMember.role == ClanMember.Role.NONE)
            {
                // A target with any role other than NONE or ADMIN matches neither branch, and the
                // buttons stay hidden as WAITING_FOR_DATA left them.
                m_promoteButton.transform.parent.gameObject.SetActive(true);
                m_demoteButton.transform.parent.gameObject.SetActive(false);
                m_kickButton.transform.parent.gameObject.SetActive(true);
            }
            else if(otherClanMember.role == ClanMember.Role.ADMIN)
            {
                m_promoteButton.transform.parent.gameObject.SetActive(false);
                m_demoteButton.transform.parent.gameObject.SetActive(true);
                m_kickButton.transform.parent.gameObject.SetActive(true);
            }
        }

        SetState(State.IDLE);
    }

    /// <summary>
    /// On success, re-entering WAITING_FOR_DATA reloads the profile and re-queries the clan, so the
    /// buttons reflect the target's new role.
    /// </summary>
    private void OnSetUserLevelComplete(bool success)
    {
        if(success == false)
        {
            m_clanProperties = null;
            SetState(State.ERROR);
            return;
        }

        m_wasEdited = true;
        SetState(State.WAITING_FOR_DATA);
    }

    /// <summary>
    /// Same flow as a role change: on failure enter ERROR, on success mark edited and reload.
    /// </summary>
    private void OnKickClanMemberComplete(bool success)
    {
        if(success == false)
        {
            m_clanProperties = null;
            SetState(State.ERROR);
            return;
        }

        m_wasEdited = true;
        SetState(State.WAITING_FOR_DATA);
    }

    /// <summary>
    /// Each state change resets the timer and sets the overlays and visibility; entering
    /// WAITING_FOR_DATA is what issues the profile request.
    /// </summary>
    private void SetState(State state)
    {
        m_state = state;
        m_timer = 0.0f;

        switch(m_state)
        {
            case State.WAITING_FOR_DATA:
            {
                MenuConnectingOverlay.Instance.Show(null);
                MenuErrorOverlay.Instance.Hide();

                m_promoteButton.transform.parent.gameObject.SetActive(false);
                m_demoteButton.transform.parent.gameObject.SetActive(false);
                m_kickButton.transform.parent.gameObject.SetActive(false);
                m_scroll.gameObject.SetActive(false);

                // With no profile manager no request is sent, and the popup stays waiting with the
                // connecting overlay shown.
                if(GameSparksProfileManager.Instance != null)
                {
                    GameSparksProfileManager.Instance.GetPublicProfile(m_gameSparksID, OnProfileRetrieved);
                }

                break;
            }

            // Shows the connecting overlay and leaves the buttons and content as they are while
            // the clan request runs.
            case State.WAITING_FOR_CLAN_MEMBER_STATUS_CHANGE:
            {
                MenuConnectingOverlay.Instance.Show(null);
                MenuErrorOverlay.Instance.Hide();

                break;
            }

            case State.IDLE:
            {
                MenuConnectingOverlay.Instance.Hide();
                MenuErrorOverlay.Instance.Hide();

                m_scroll.gameObject.SetActive(true);
                break;
            }

            // Hides the content and shows the error overlay; OnUpdate then closes the popup after
            // three seconds.
            case State.ERROR:
            {
                MenuConnectingOverlay.Instance.Hide();
                MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_PLAYER_PROFILE_ERROR_CAPTION"),
                                               StringManager.Instance.GetString("POPUP_PLAYER_PROFILE_ERROR_TEXT"));

                m_scroll.gameObject.SetActive(false);
                break;
            }
        }
    }
}

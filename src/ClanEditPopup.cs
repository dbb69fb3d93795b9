/*
 * Lets the player create a new clan or edit an existing one, collecting name, description, icon,
 * location and required rank into one ClanProperties object that is sent to GameSparksClanManager.
 * OnShow picks the mode from its parameter: "reset" opens a blank create form, and any other value
 * is taken as a clan id that is queried first. SetState drives the flow; each waiting state issues
 * one request, and that request's callback moves to IDLE or ERROR or closes the popup. The inputs
 * and the icon and country sub-popups write straight into m_clanProperties, and RefreshButton
 * enables create or apply only while the name and icon are valid.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class ClanEditPopup : PopupBase
{

    //
    // Constants
    //

    const int MIN_NAME_LENGTH = 4;
    /// <summary>
    /// Required rank is stored one below the shown value, so -1 to 149 in steps of 10 appears as 0
    /// to 150, and stepping past either end wraps to the other end.
    /// </summary>
    const int MIN_RANK = -1;
    const int MAX_RANK = 149;
    const int RANK_STEP = 10;

    static readonly string[] CLAN_MODE_STRING_IDS = new string[]
    {
        "CLAN_MODE_OPEN",
        "CLAN_MODE_CLOSED",
        "CLAN_MODE_INVITE_ONLY"
    };

    //
    // Enums
    //

    enum State
    {

        INITIAL,
        /// <summary>
        /// The three waiting states are left only through the request callbacks, because OnUpdate
        /// does nothing in them.
        /// </summary>
        WAITING_FOR_CLAN_DATA,
        WAITING_FOR_CREATE_RESPONSE,
        WAITING_FOR_EDIT_RESPONSE,

        IDLE,
        ERROR
    }

    enum Mode
    {

        CREATE,
        EDIT
    }

    //
    // Members
    //

    State m_state;
    /// <summary>
    /// Seconds since the last SetState, counted in unscaled time; only the ERROR state reads it, to
    /// close the popup after 3 seconds.
    /// </summary>
    float m_timer;
    Mode m_mode;

    /// <summary>
    /// Clan id taken from OnShow in edit mode and passed to QueryClan.
    /// </summary>
    string m_gameSparksID;
    /// <summary>
    /// Working copy that all input handlers edit in place and that is sent as is with the create or
    /// edit request; it is null after a failed query and after closing through Escape or ERROR.
    /// </summary>
    ClanProperties m_clanProperties;

    GameObject m_contentContainer;

    UILabel m_title;
    UIInput m_nameInput;
    UIInput m_descriptionInput;
    UITexture m_clanIcon;
    UILabel m_locationValueLabel;
    UILabel m_rankValueLabel;
    UILabel m_typeValueLabel;
    UIButton m_applyButton;
    UIButton m_createButton;
    UILabel m_priceLabel;

    //
    // PopupBase Overrides
    //

    protected override void OnInit()
    {

        Utils.BindComponent<UILabel>(ref m_title, "Title", transform);
        Utils.BindGameObject(ref m_contentContainer, "ContentContainer", transform);
        Utils.BindComponent<UIInput>(ref m_nameInput, "NameInput", transform);
        Utils.BindComponent<UIInput>(ref m_descriptionInput, "DescriptionInput", transform);
        Utils.BindComponent<UITexture>(ref m_clanIcon, "ClanIcon", transform);
        Utils.BindComponent<UILabel>(ref m_locationValueLabel, "LocationValueLabel", transform);
        Utils.BindComponent<UILabel>(ref m_rankValueLabel, "RankValueLabel", transform);
        Utils.BindComponent<UIButton>(ref m_applyButton, "ApplyButton", transform);
        Utils.BindComponent<UIButton>(ref m_createButton, "CreateButton", transform);
        // The price label is looked up under the create button rather than under the popup itself.
        Utils.BindComponent<UILabel>(ref m_priceLabel, "PriceLabel", m_createButton.transform);


        m_nameInput.onSubmit.Add(new EventDelegate(OnNameSubmitted));
        // Filters each typed character of the name through OnNameInputValidate.
        m_nameInput.onValidate = OnNameInputValidate;
        m_descriptionInput.onSubmit.Add(new EventDelegate(OnDescriptionSubmitted));
    }

    protected override void OnShow(string[] param)
    {

        // If the parameter array is null or its first entry is empty, nothing is set up, so the
        // popup keeps its previous mode and data.
        if (param != null
            && !string.IsNullOrEmpty(param[0]))
        {

            // The comparison ignores case, so "Reset" also opens a blank create form.
            if (param[0].ToLower() == "reset")
            {

                // The properties must exist before SetMode runs, because create mode writes
                // requiredRank into them.
                m_clanProperties = new ClanProperties();
                m_clanProperties.displayName = string.Empty;
                m_clanProperties.description = string.Empty;
                m_clanProperties.location = string.Empty;
                SetMode(Mode.CREATE);
                SetState(State.IDLE);
            }
            else
            {

                // Any other value is treated as the id of a clan to edit, and its data are fetched
                // before the form is shown.
                m_gameSparksID = param[0];
                SetMode(Mode.EDIT);
                SetState(State.WAITING_FOR_CLAN_DATA);
            }

            AnalyticsManager.Instance.Report("clan-edit-popup-shown");
        }
    }

    protected override void OnHide()
    {
    }

    protected override void OnUpdate()
    {

        // Unscaled time keeps the error timeout running even when the time scale is zero.
        m_timer += Time.unscaledDeltaTime;

        switch (m_state)
        {

            case State.WAITING_FOR_CLAN_DATA:
            {
                break;
            }

            case State.WAITING_FOR_CREATE_RESPONSE:
            {
                break;
            }

            case State.WAITING_FOR_EDIT_RESPONSE:
            {
                break;
            }

            case State.IDLE:
            {

                // Escape acts like the close button but also drops the working properties and
                // raises the close-button event for listeners.
                if (Input.GetKeyDown(KeyCode.Escape) == true)
                {

                    if (m_callback != null)
                    {
                        m_callback(true, null);
                    }

                    m_clanProperties = null;

                    m_popupManager.Back();

                    EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
                }

                break;
            }

            case State.ERROR:
            {

                // After 3 seconds on the error, the popup reports a cancel and goes back.
                if (m_timer >= 3.0f)
                {

                    MenuErrorOverlay.Instance.Hide();

                    if (m_callback != null)
                    {
                        m_callback(true, null);
                    }

                    m_clanProperties = null;

                    m_popupManager.Back();
                }
                break;
            }
        }
    }

    protected override void OnButtonClicked(string name)
    {

        switch (name)
        {

            case "CloseButton":
            {

                if (m_callback != null)
                {
                    m_callback(true, null);
                }

                m_popupManager.Back();
                break;
            }

            case "EditNameButton":
            {
                m_nameInput.isSelected = true;
                break;
            }

            case "EditDescriptionButton":
            {
                m_descriptionInput.isSelected = true;
                break;
            }

            case "BrowseIconsButton":
            {

                // The current icon id is passed so the selection popup can highlight it and scroll
                // to its page.
                PopupManager.Instance.Show("ClanIconSelectionPopup",
                    new PopupBase.ClosedCallback(this.OnClanIconSelectionPopupClosed), m_clanProperties.icon, false);
                break;
            }

            case "NextRankButton":
            {

                // Example: from 149, adding 10 gives 159, which is above 149, so the value wraps
                // to -1 and shows as 0.
                m_clanProperties.requiredRank += RANK_STEP;
                if (m_clanProperties.requiredRank > MAX_RANK)
                {
                    m_clanProperties.requiredRank = MIN_RANK;
                }
                m_rankValueLabel.text = string.Format("{0:n0}", m_clanProperties.requiredRank + 1);
                break;
            }

            case "PrevRankButton":
            {

                // Example: from -1, subtracting 10 gives -11, which is below -1, so the value
                // wraps to 149 and shows as 150.
                m_clanProperties.requiredRank -= RANK_STEP;
                if (m_clanProperties.requiredRank < MIN_RANK)
                {
                    m_clanProperties.requiredRank = MAX_RANK;
                }
                m_rankValueLabel.text = string.Format("{0:n0}", m_clanProperties.requiredRank + 1);
                break;
            }

            case "BrowseLocationButton":
            {

                PopupManager.Instance.Show("ClanCountrySelectionPopup",
                    new PopupBase.ClosedCallback(this.OnClanCountrySelectionPopupClosed), m_clanProperties.location, false);
                break;
            }

            case "ApplyButton":
            {

                // Apply is enabled only while RefreshButton finds the form valid, so the edit
                // request goes out without further checks.
                SetState(State.WAITING_FOR_EDIT_RESPONSE);
                break;
            }

            case "CreateButton":
            {

                // Gold is only compared here; the price is deducted after the server confirms the
                // creation.
                if (Profile.Instance.player.gold >= Config.Instance.GetValue<int>("ClanCreationPrice"))
                {

                    SetState(State.WAITING_FOR_CREATE_RESPONSE);
                }
                else
                {

                    // The no-gold popup receives the shortfall as text; for example, a price of
                    // 500 with 320 gold gives "180".
                    PopupManager.Instance.Show("NoGoldPopup", new PopupBase.ClosedCallback(this.OnNoGoldPopupClosed),
                        (Config.Instance.GetValue<int>("ClanCreationPrice") - Profile.Instance.player.gold).ToString(), false);
                }
                break;
            }
        }
    }

    //
    // Private Methods
    //

    void Refresh()
    {

        // There is nothing to show until properties are created or loaded, and this return also
        // guards every later dereference.
        if (m_clanProperties == null)
        {
            return;
        }

        m_nameInput.defaultText = StringManager.Instance.GetString("POPUP_CLAN_EDIT_NAME_INPUT_TEXT");
        m_nameInput.value = m_clanProperties.displayName;
        m_descriptionInput.defaultText = StringManager.Instance.GetString("POPUP_CLAN_EDIT_DESCRIPTION_INPUT_TEXT");
        m_descriptionInput.value = m_clanProperties.description;
        // An empty icon id hides the icon instead of loading a texture.
        if (string.IsNullOrEmpty(m_clanProperties.icon))
        {
            m_clanIcon.gameObject.SetActive(false);
        }
        else
        {
            m_clanIcon.mainTexture = Utils.GetResource(ClanIcons.GetPath(m_clanProperties.icon), true) as Texture2D;
            m_clanIcon.gameObject.SetActive(true);
        }
        m_rankValueLabel.text = string.Format("{0:n0}", m_clanProperties.requiredRank + 1);
        // An empty location shows the localized default text; otherwise the country code is
        // resolved to a name and upper-cased.
        m_locationValueLabel.text = string.IsNullOrEmpty(m_clanProperties.location) ?
            StringManager.Instance.GetString("CLAN_DEFAULT_LOCATION") : CountryManager.Instance.GetName(m_clanProperties.location).ToUpper();

        RefreshButton();
    }

    void RefreshButton()
    {

        // A clan counts as valid only with a name of at least 4 characters and an icon whose id
        // maps to a non-empty resource path; description, location and rank never affect it.
        bool clanValid = true;
        if (m_clanProperties != null)
        {
            clanValid &= (!string.IsNullOrEmpty(m_clanProperties.displayName) &&
                m_clanProperties.displayName.Length >= MIN_NAME_LENGTH);
            clanValid &= (!string.IsNullOrEmpty(m_clanProperties.icon) &&
                !string.IsNullOrEmpty(ClanIcons.GetPath(m_clanProperties.icon)));
        }
        else
        {
            clanValid = false;
        }

        // Only the button that SetMode made visible is toggled.
        if (m_mode == Mode.CREATE)
        {
            m_createButton.isEnabled = clanValid;
        }
        else
        {
            m_applyButton.isEnabled = clanValid;
        }
    }

    void SetMode(Mode mode)
    {

        m_mode = mode;
        switch (m_mode)
        {

            case Mode.CREATE:
            {
                // New clans start at MIN_RANK, which shows as rank 0.
                m_clanProperties.requiredRank = MIN_RANK;
                m_title.text = StringManager.Instance.GetString("POPUP_CLAN_EDIT_TITLE_CREATE");
                // The creation price comes from config and is shown with group separators.
                m_priceLabel.text = string.Format("{0:n0}", Config.Instance.GetValue<int>("ClanCreationPrice"));
                m_applyButton.gameObject.SetActive(false);
                m_createButton.gameObject.SetActive(true);
                break;
            }

            case Mode.EDIT:
            {
                m_title.text = StringManager.Instance.GetString("POPUP_CLAN_EDIT_TITLE_EDIT");
                m_applyButton.gameObject.SetActive(true);
                m_createButton.gameObject.SetActive(false);
                break;
            }
        }
    }

    //
    // Events
    //

    void OnNameSubmitted()
    {

        m_nameInput.isSelected = false;

        // A name that is too short is not stored; the last accepted name is put back into the
        // field.
        if (m_nameInput.value.Length < MIN_NAME_LENGTH)
        {
            m_nameInput.value = m_clanProperties.displayName;
            RefreshButton();
            return;
        }

        // A name containing bad words is reported to analytics with the rejected text and then
        // reverted in the same way.
        if (BadWordsManager.Instance.ContainsBadWords(m_nameInput.value, true))
        {

            AnalyticsManager.Instance.Report("clan-edit-bad-display-name-submitted", "name",
                m_nameInput.value);

            m_nameInput.value = m_clanProperties.displayName;
            RefreshButton();
            return;
        }

        // Only a name that passes both checks becomes the clan's display name.
        m_clanProperties.displayName = m_nameInput.value;
        RefreshButton();
    }

    void OnDescriptionSubmitted()
    {

        m_descriptionInput.isSelected = false;

        // Remove Emojis
        m_descriptionInput.value = System.Text.RegularExpressions.Regex.Replace(m_descriptionInput.value, @"\p{Cs}", string.Empty);

        // After the surrogate code units are removed (this drops characters outside the Basic
        // Multilingual Plane, such as most emoji), the text is replaced by its sanitized form.
        // Unlike the name, the description is never rejected.
        m_descriptionInput.value = BadWordsManager.Instance.GetSanitized(m_descriptionInput.value);

        m_clanProperties.description = m_descriptionInput.value;
        RefreshButton();
    }

    void OnNoGoldPopupClosed(bool canceled, string[] param)
    {

        // Creation goes ahead only if the popup was not cancelled and the balance now covers the
        // price; otherwise the form stays idle.
        if (canceled == false &&
            Profile.Instance.player.gold >= Config.Instance.GetValue<int>("ClanCreationPrice"))
        {

            SetState(State.WAITING_FOR_CREATE_RESPONSE);
        }
    }

    void OnClanIconSelectionPopupClosed(bool canceled, string[] param)
    {

        if (canceled == false
            && param != null
            && param.Length > 0
            && !string.IsNullOrEmpty(param[0]))
        {

            // The guard above ignores empty or missing ids, so cancelling the icon popup keeps the
            // previous icon.
            m_clanProperties.icon = param[0];
            if (string.IsNullOrEmpty(m_clanProperties.icon))
            {
                m_clanIcon.gameObject.SetActive(false);
            }
            else
            {
                m_clanIcon.mainTexture = Utils.GetResource(ClanIcons.GetPath(m_clanProperties.icon), true) as Texture2D;
                m_clanIcon.gameObject.SetActive(true);
            }
            RefreshButton();
        }
    }

    void OnClanCountrySelectionPopupClosed(bool canceled, string[] param)
    {

        if (canceled == false
            && param != null
            && param.Length > 0)
        {

            // Unlike the icon, an empty location is accepted and shows the default location label.
            m_clanProperties.location = param[0];
            m_locationValueLabel.text = string.IsNullOrEmpty(m_clanProperties.location) ?
                StringManager.Instance.GetString("CLAN_DEFAULT_LOCATION") : CountryManager.Instance.GetName(m_clanProperties.location).ToUpper();
        }
    }

    void OnClanQueryComplete(bool success, ClanProperties clan)
    {

        if (success == false
            || clan == null)
        {

            // A failed query leaves nothing to edit, so the properties are cleared and the error
            // path closes the popup.
            m_clanProperties = null;
            SetState(State.ERROR);
        }
        else
        {

            // The returned object becomes the working copy, and entering IDLE fills the form from
            // it.
            m_clanProperties = clan;
            SetState(State.IDLE);
        }
    }

    void OnCreateClanRequestComplete(bool success, ClanProperties clan)
    {

        if (success == false
            || clan == null)
        {
            // On failure nothing is charged and the form data stay, but ERROR still closes the
            // popup after 3 seconds.
            SetState(State.ERROR);
        }
        else
        {

            // The price is deducted from the local profile and saved only after the server reports
            // success.
            Profile.Instance.player.gold -= Config.Instance.GetValue<int>("ClanCreationPrice");
            Profile.Instance.Save();

            MenuConnectingOverlay.Instance.Hide();
            // This path closes through PopupManager.Close and invokes no m_callback itself, unlike
            // the edit path, and then switches to the clan chat screen.
            PopupManager.Instance.Close();

            MenuManager.Instance.SetScreen("ClanChatScreen", true);
        }
    }

    void OnEditClanRequestComplete(bool success, ClanProperties clan)
    {

        if (success == false
            || clan == null)
        {
            SetState(State.ERROR);
        }
        else
        {

            MenuConnectingOverlay.Instance.Hide();

            if (m_callback != null)
            {
                // A callback that is not cancelled and carries no data tells the caller the edit
                // succeeded.
                m_callback(false, null);
            }

            m_popupManager.Back();
        }
    }

    char OnNameInputValidate(string text, int charIndex, char ch)
    {

        // Only ASCII letters, digits, space, hyphen, exclamation mark and apostrophe are returned
        // unchanged; any other character, including accented letters, yields '\0' instead.
        if (ch >= 'A' && ch <= 'Z') return ch;
        if (ch >= 'a' && ch <= 'z') return ch;
        if (ch >= '0' && ch <= '9') return ch;
        if (ch == ' ' || ch == '-' || ch == '!' || ch == '\'') return ch;

        return '\0';
    }

    //
    // State
    //

    void SetState(State state)
    {

        m_state = state;
        // Resetting the timer here makes the 3-second error timeout count from the moment ERROR is
        // entered.
        m_timer = 0.0f;

        switch (m_state)
        {

            case State.WAITING_FOR_CLAN_DATA:
            {

                MenuConnectingOverlay.Instance.Show(null);
                MenuErrorOverlay.Instance.Hide();
                // The form stays hidden until the clan data arrive and IDLE shows it again.
                m_contentContainer.SetActive(false);

                if (GameSparksClanManager.Instance != null)
                {
                    // The result arrives in OnClanQueryComplete, which moves on to IDLE or ERROR.
                    GameSparksClanManager.Instance.QueryClan(this.OnClanQueryComplete, m_gameSparksID);
                }
                break;
            }

            case State.IDLE:
            {

                // Refresh runs before the container is shown, so the fields already hold the
                // current data when they appear.
                Refresh();
                m_contentContainer.SetActive(true);

                MenuConnectingOverlay.Instance.Hide();
                MenuErrorOverlay.Instance.Hide();
                break;
            }

            case State.WAITING_FOR_CREATE_RESPONSE:
            {

                MenuConnectingOverlay.Instance.Show(null);
                MenuErrorOverlay.Instance.Hide();

                if (GameSparksClanManager.Instance != null)
                {
                    // The reply is handled in OnCreateClanRequestComplete.
                    GameSparksClanManager.Instance.CreateClan(this.OnCreateClanRequestComplete, m_clanProperties);
                }
                break;
            }

            case State.WAITING_FOR_EDIT_RESPONSE:
            {

                MenuConnectingOverlay.Instance.Show(null);
                MenuErrorOverlay.Instance.Hide();

                if (GameSparksClanManager.Instance != null)
                {
                    // The reply is handled in OnEditClanRequestComplete.
                    GameSparksClanManager.Instance.EditClan(this.OnEditClanRequestComplete, m_clanProperties);
                }
                break;
            }

            case State.ERROR:
            {

                MenuConnectingOverlay.Instance.Hide();
                // A generic connection error is shown, and OnUpdate closes the popup 3 seconds
                // later.
                MenuErrorOverlay.Instance.Show(
                        StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_CAPTION"),
                        StringManager.Instance.GetString("GENERAL_CONNECTION_ERROR_TEXT"));
                break;
            }
        }
    }
}

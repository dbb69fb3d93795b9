using UnityEngine;

[SelectionBase]
public class ClanSearchElement : MonoBehaviour {
    // CONSTANT
    private const string PREFAB_PATH = "Prefabs/UI/Clans/ClanSearchElement";

    public delegate void ClickCallback(string gameSparksID);

    // MEMBERS
    private ClickCallback m_clickCallback   = null;
    private string m_gameSparksID           = null;
    private UIButton m_button               = null;
    private UITexture m_icon                = null;
    private UILabel m_nameLabel             = null;
    private UILabel m_capacityLabel         = null;
    private UILabel m_leagueLabel           = null;
    private UILabel m_scoreLabel            = null;

    //------------------------------------------------------------------------//
    // INITIALIZATION METHODS												  //
    //------------------------------------------------------------------------//
    public static ClanSearchElement Create(Transform parent) {
        // Load the prefab and create an instance under the given parent.
        GameObject obj = GameObject.Instantiate<GameObject>(Utils.GetResource(PREFAB_PATH, true) as GameObject);
        // Parent is set after instantiation without keeping world position, so local position and
        // scale are reset to place the element at the parent's origin at unit scale.
        obj.transform.parent        = parent;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale    = Vector3.one;

        // Attach a clan search element to it and initialize it.
        ClanSearchElement playerElement = obj.AddComponent<ClanSearchElement>();
        // Init binds the child widgets and hides the object, so a new element stays invisible
        // until Show is called.
        playerElement.Init();
        return playerElement;
    }

    //------------------------------------------------------------------------//
    // PUBLIC METHODS														  //
    //------------------------------------------------------------------------//
	
    /// <summary>
    /// Display the element with a clan properties.
    /// </summary>
    /// <param name="clan">Clan to be displayed.</param>
    /// <param name="clickCallback">Callback invoked when the element is clicked.</param>
    public void Show(ClanProperties clan, ClickCallback clickCallback) {
        // Callback must be assigned before calling this method
        m_clickCallback = clickCallback;

        // Null clan properties means there is no clan to display
        if (clan == null) {
            // Hide also clears the stored id, so a later click on a reused element cannot report
            // the previous clan.
            Hide();
            return;
        }

        // Store Clan ID
        m_gameSparksID = clan.gsid;

        // Display given clan's information
		m_icon.mainTexture          = Utils.GetResource(ClanIcons.GetPath(clan.icon), true) as Texture2D;
        m_nameLabel.text            = clan.displayName;
        m_capacityLabel.text        = string.Format(StringManager.Instance.GetString("POPUP_CLAN_SEARCH_ELEMENT_CAPACITY"), clan.memberCount, clan.capacity);
        // The league is stored zero-based and shown one-based; league 0 is displayed as "1".
        m_leagueLabel.text          = string.Format("{0} {1}", StringManager.Instance.GetString("POPUP_CLAN_SEARCH_ELEMENT_LEAGUE"), clan.league + 1);
        // The "n0" format adds group separators and no decimals, so 1234567 shows as "1,234,567"
        // in the current culture.
        m_scoreLabel.text           = string.Format("{0:n0}", clan.score);

        // Show button or not depending on if we have a callback or not
        m_button.isEnabled = m_clickCallback != null;

        // Enable element
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Clear the element.
    /// </summary>
    public void Hide() {
        // Clear the stored clan and its icon
        m_gameSparksID = string.Empty;
        // The texture reference is dropped so a hidden element does not keep the clan icon
        // referenced.
        m_icon.mainTexture = null;

        // Toggle off
        gameObject.SetActive(false);
    }

    //------------------------------------------------------------------------//
    // INTERNAL METHODS 	 												  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Initializes this component. Looks for the needed internal components in the prefab.
    /// </summary>
    private void Init() {
        // Find References
        Utils.BindComponent<UIButton>(ref m_button,                     "Button",           transform);
        Utils.BindComponent<UITexture>(ref m_icon,                      "Icon",             transform);
        Utils.BindComponent<UILabel>(ref m_nameLabel,                   "NameLabel",        transform);
        Utils.BindComponent<UILabel>(ref m_capacityLabel,               "CapacityLabel",    transform);
        Utils.BindComponent<UILabel>(ref m_leagueLabel,                 "LeagueLabel",      transform);
        Utils.BindComponent<UILabel>(ref m_scoreLabel,                  "ScoreLabel",       transform);

        // Subscribe to button
        m_button.onClick.Add(new EventDelegate(OnButtonClicked));

        // Clear content
        m_icon.mainTexture = null;
        gameObject.SetActive(false);
    }

    //------------------------------------------------------------------------//
    // LISTENERS 															  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Element's button has been clicked.
    /// </summary>
    private void OnButtonClicked() {
        // Only if we have a callback
        if (m_clickCallback != null) {
            // The id passed is whatever the last Show or Hide stored, an empty string after Hide.
            m_clickCallback(m_gameSparksID);
        }
    }
}

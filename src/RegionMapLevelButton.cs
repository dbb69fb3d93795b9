/*
 * Builds and drives one level button on the region map. Create instantiates the prefab under a
 * parent, adds this component and calls Init. Init fixes the mode from the level's position and
 * boss flag, binds the child objects by name and wires every child UIButton to the click callback.
 * Refresh then shows either the locked icon or one of the three button variants for the player's
 * progress, and Update keeps the current-level highlight in step each frame for unlocked levels.
 */
using UnityEngine;

/// <summary>
/// Button used in the new region map.
/// </summary> 
[SelectionBase]
public class RegionMapLevelButton : MonoBehaviour {
    //------------------------------------------------------------------//
    // CONSTANTS                                                        //
    //------------------------------------------------------------------//
    private const string PREFAB_PATH    = "Prefabs/UI/Region Map/RegionMapLevelButton";
    /// <summary>
    /// Indexed by (int)m_mode in Init, so the entries must stay in the same order as the Mode enum:
    /// NORMAL, MINI_BOSS, BOSS.
    /// </summary>
    private static readonly string[] CURRENT_SPRITE_NAME = new string[] {
        "UI_Region_Map_Button_Current",
        "UI_Region_Map_Button_Mini_Boss_Current",
        "UI_Region_Map_Button_Boss_Current"
    };      
    
    //------------------------------------------------------------------//
    // MEMBERS                                                          //
    //------------------------------------------------------------------//
    private string m_regionID;
    private string m_levelID;
    /// <summary>
    /// Set once in Init; Refresh uses it to choose which button variant to show, and Init uses it
    /// to pick the highlight sprite.
    /// </summary>
    private Mode m_mode;
    /// <summary>
    /// May be null, in which case OnButtonClicked does nothing.
    /// </summary>
    private ClickCallback m_clickCallback;

    // References
    private GameObject m_lockedIcon;
    private GameObject m_unlockedButton;
    private GameObject m_miniBossButton;
    private GameObject m_bossButton;
    private UILabel m_levelNumberLabel;
    private GameObject m_currentContainer;
    private UISprite m_currentHighlight;

    //------------------------------------------------------------------//
    // GETTERS/SETTERS                                                   //
    //------------------------------------------------------------------//
    public string regionID {
        get { return m_regionID; }
    }

    public string levelID {
        get { return m_levelID; }
    }

    //------------------------------------------------------------------//
    // METHODS                                                          //
    //------------------------------------------------------------------//
    /// <summary>
    /// Creates an instance of this class.
    /// </summary>
    /// <returns>The new instance.</returns>
    /// <param name="parent">The parent transform.</param>
    /// <param name="regionID">Region ID.</param>
    /// <param name="levelID">Level ID.</param>
    /// <param name="clickCallback">Called when the button is pressed.</param>
    public static RegionMapLevelButton Create(Transform parent, string regionID, string levelID, ClickCallback clickCallback) {
        // Create a new instance of the prefab
        GameObject prefabObj = Utils.GetResource(PREFAB_PATH, true) as GameObject;
        GameObject levelButtonObj = (GameObject)GameObject.Instantiate(prefabObj);
        // The parent is assigned first so that the zero position and unit scale that follow are
        // relative to that parent.
        levelButtonObj.transform.parent = parent;
        levelButtonObj.transform.localPosition = Vector3.zero;
        levelButtonObj.transform.localScale = Vector3.one;
        levelButtonObj.name = string.Format("{0}", levelID);

        // Get component and initialize
        RegionMapLevelButton levelButtonInstance = levelButtonObj.AddComponent<RegionMapLevelButton>();
        levelButtonInstance.Init(regionID, levelID, clickCallback);

        return levelButtonInstance;
    }

    /// <summary>
    /// Refresh all visuals with current user progression.
    /// </summary>
    public void Refresh() {
        RegionProperties regionProperties = LevelManager.Instance.campaign.regionsByID[m_regionID];
        LevelProperties levelProperties = regionProperties.levelsByID[m_levelID];

        // The level index is zero-based, while the label is one-based: index 0 shows "1" and index
        // 4 shows "5".
        m_levelNumberLabel.text = string.Format("{0}", levelProperties.index + 1);

        ProfileCampaign.Status status = Profile.Instance.campaign.GetLevelStatus(m_regionID, m_levelID);
        // A locked level hides all three variants and the highlight, and shows only the locked
        // icon.
        if (status == ProfileCampaign.Status.LOCKED) {
            // Update visibilities
            m_lockedIcon.SetActive(true);
            m_unlockedButton.SetActive(false);
            m_bossButton.SetActive(false);
            m_miniBossButton.SetActive(false);
            m_currentContainer.SetActive(false);
        } else {
            // Update visibilities
            m_lockedIcon.SetActive(false);

            // For an unlocked level, exactly one of the three variants is active, chosen by the
            // mode fixed in Init.
            switch(m_mode) {
                case Mode.NORMAL: {
                    m_unlockedButton.SetActive(true);
                    m_bossButton.SetActive(false);
                    m_miniBossButton.SetActive(false);
                } break;

                case Mode.BOSS: {
                    m_unlockedButton.SetActive(false);
                    m_bossButton.SetActive(true);
                    m_miniBossButton.SetActive(false);
                } break;

                case Mode.MINI_BOSS: {
                    m_unlockedButton.SetActive(false);
                    m_bossButton.SetActive(false);
                    m_miniBossButton.SetActive(true);
                } break;
            }

            // The highlight appears only on the furthest unlocked level of the furthest unlocked
            // region, and only once the "level-highlighting" gate is open.
            m_currentContainer.SetActive((m_regionID == Profile.Instance.campaign.maxUnlockedRegion)
                && (m_levelID == Profile.Instance.campaign.maxUnlockedLevelInMaxUnlockedRegion)
                && ProgressGateManager.Instance.IsOpen("level-highlighting"));
        }
    }
    /// <summary>
    /// Repeats the highlight check each frame, so it follows progress or gate changes without a new
    /// Refresh. Button variants are not updated here, and locked levels keep whatever Refresh last
    /// set.
    /// </summary>
    public void Update()
    {
        ProfileCampaign.Status status = Profile.Instance.campaign.GetLevelStatus(m_regionID, m_levelID);
        if ( status != ProfileCampaign.Status.LOCKED )
        {
            m_currentContainer.SetActive((m_regionID == Profile.Instance.campaign.maxUnlockedRegion)
                && (m_levelID == Profile.Instance.campaign.maxUnlockedLevelInMaxUnlockedRegion)
                && ProgressGateManager.Instance.IsOpen("level-highlighting"));
        }
    }

    #region callbacks

    /// <summary>
    /// Added to every child UIButton in Init, so a press on any variant reports this button to the
    /// callback.
    /// </summary>
    private void OnButtonClicked() {
        if (m_clickCallback != null) {
            m_clickCallback(this);
        }
    }

    #endregion

    #region internal

    /// <summary>
    /// Internal constructor.
    /// </summary>
    /// <param name="regionID">Region ID.</param>
    /// <param name="levelID">Level ID.</param>
    /// <param name="clickCallback">Called when the button is pressed.</param>
    private void Init(string regionID, string levelID, ClickCallback clickCallback) {
        m_regionID = regionID;
        m_levelID = levelID;
        m_clickCallback = clickCallback;

        // Determine mode
        RegionProperties regionProperties = LevelManager.Instance.campaign.regionsByID[m_regionID];
        LevelProperties levelProperties = regionProperties.levelsByID[m_levelID];
        // The last level of a region is always BOSS, even without its boss flag. For example, with
        // 5 levels, index 4 gives 4 >= 4 and becomes BOSS, a flagged level at index 2 becomes
        // MINI_BOSS, and the rest are NORMAL.
        if (levelProperties.index >= regionProperties.levels.Count - 1) {
            m_mode = Mode.BOSS;
        } else if (levelProperties.boss) {
            m_mode = Mode.MINI_BOSS;
        } else {
            m_mode = Mode.NORMAL;
        }

        // Find external references
        Utils.BindGameObject(ref m_lockedIcon, "LockedIcon", transform);
        Utils.BindGameObject(ref m_unlockedButton, "UnlockedButton", transform);
        Utils.BindGameObject(ref m_miniBossButton, "MiniBossButton", transform);
        Utils.BindGameObject(ref m_bossButton, "BossButton", transform);
        // The number label is a child of the unlocked button, so it is only visible while the
        // NORMAL variant is active.
        Utils.BindComponent<UILabel>(ref m_levelNumberLabel, "LevelNumberLabel", m_unlockedButton.transform);
        Utils.BindGameObject(ref m_currentContainer, "CurrentContainer", transform);
        Utils.BindComponent<UISprite>(ref m_currentHighlight, "CurrentHighlight", m_currentContainer.transform);
        // The highlight sprite matches the variant shape; MakePixelPerfect then resizes the sprite
        // to that image.
        m_currentHighlight.spriteName = CURRENT_SPRITE_NAME[(int)m_mode];
        m_currentHighlight.MakePixelPerfect();

        // Subscribe to events
        UIButton[] uiComponents = GetComponentsInChildren<UIButton>(true);
        for(int i = 0; i < uiComponents.Length; ++i) {
            uiComponents[i].onClick.Add(new EventDelegate(new EventDelegate.Callback(OnButtonClicked)));
        }
    }

    #endregion

    //------------------------------------------------------------------//
    // DELEGATES AND EVENTS                                             //
    //------------------------------------------------------------------//
    public delegate void ClickCallback(RegionMapLevelButton button);

    /// <summary>
    /// The value order is used as an array index into CURRENT_SPRITE_NAME, so reordering it changes
    /// which highlight sprite each mode gets.
    /// </summary>
    private enum Mode {
        NORMAL,
        MINI_BOSS,
        BOSS
    }
}

using UnityEngine;

/// <summary>
/// Team slot element displaying a pet on the base screen.
/// </summary>
[SelectionBase]
public class BaseScreenPetElement : MonoBehaviour {
    //------------------------------------------------------------------------//
    // CONSTANTS															  //
    //------------------------------------------------------------------------//
    // Prefab
    private const string PREFAB_PATH = "Prefabs/UI/General/BaseScreenPetElement";

    // Different animation layer values to try to make the animations not overlap
    // Tests with overlapped layers showed an overlap when layer values are equal, or are
    // close products in a factor of 4... we need 4 overlapping animations, so this avoids the problem
    private static readonly int[] ANIMATION_LAYER_VALUE = new int[] { 740, 720, 730, 750 };

    //------------------------------------------------------------------------//
    // DELEGATES															  //
    //------------------------------------------------------------------------//
    public delegate void ClickCallback(BaseScreenPetElement element);

    //------------------------------------------------------------------------//
    // MEMBERS & PROPERTIES													  //
    //------------------------------------------------------------------------//
    private PetProperties m_petProperties = null;
    /// <summary>
    /// Slot index selects the layer value, the leader mark (slot 0) and flipping (slot 2 and up);
    /// it must be 0 to 3 to index ANIMATION_LAYER_VALUE.
    /// </summary>
    private int m_slotIndex = -1;
    private int m_teamIndex = -1;

    // Animations
    private MenuPetAnimation m_animation = null;
    private ClickCallback m_clickCallback = null;

    // Components
    private UILabel m_levelLabel = null;
    private UISprite[] m_rarityStars = null;
    private UISprite m_elementalIcon = null;
    private UISprite m_introIndicator = null;
    private GameObject m_evolveIndicator = null;
    private UISprite m_leaderIcon = null;
    private GameObject m_statsContainer = null;
    /// <summary>
    /// Collected at init, including those on inactive children.
    /// </summary>
    private UITweener[] m_tweeners = null;

    //------------------------------------------------------------------------//
    // METHODS																  //
    //------------------------------------------------------------------------//

    /// <summary>
    /// Create the configured prefab.
    /// </summary>
    /// <param name="parent">Reference parent transform.</param>
    /// <returns>The newly created instance.</returns>
    /// <param name="_slotIndex">The slot index.</param>
    /// <param name="_teamIndex">The team index the slot belongs to.</param>
    /// <param name="clickCallback">Callback invoked when the pet is clicked.</param>
    public static BaseScreenPetElement Create(Transform parent, int _slotIndex, int _teamIndex, ClickCallback clickCallback) {
        // Create a new game object under the given parent
        GameObject newObj = GameObject.Instantiate<GameObject>(Utils.GetResource(PREFAB_PATH, true) as GameObject);
        newObj.transform.parent = parent;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localScale = Vector3.one;
        // Resets any flip inherited from the prefab; the pet animation alone is flipped later by
        // slot.
        Utils.FlipTransform(newObj.transform, false);

        // Create instance!
        newObj.name = string.Format("TeamElement{0}", _slotIndex);
        BaseScreenPetElement instance = newObj.AddComponent<BaseScreenPetElement>();
        instance.Init(_slotIndex, _teamIndex, clickCallback);
        return instance;
    }

    /// <summary>
    /// Refreshes the element with the pet in its team slot.
    /// </summary>
    public void Refresh() {
        // Obtain the slot designated for this element
        int slotId = Profile.Instance.teams.GetSlotID(m_teamIndex, m_slotIndex);
        ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(slotId);
        // An empty slot still keeps the element active so the empty team position stays visible
        // and clickable.
        if (slot == null) {
            // Not active
            gameObject.SetActive(true);
            m_statsContainer.gameObject.SetActive(false);

            // Clear and disable pet animation
            m_animation.Hide();
            m_elementalIcon.spriteName = string.Empty;
            m_levelLabel.text = string.Empty;
            m_evolveIndicator.SetActive(false);
            m_introIndicator.gameObject.SetActive(false);
            for (int i = 0; i < m_rarityStars.Length; ++i) {
                m_rarityStars[i].gameObject.SetActive(false);
            }
            m_leaderIcon.gameObject.SetActive(false);
        } else {
            // Active
            gameObject.SetActive(true);
            m_statsContainer.gameObject.SetActive(true);

            // Set visual
            m_petProperties = PetManager.Instance.GetProperties(slot.petID);
            // Each of the four slots gets a distinct layer value from the table so the overlapping
            // animations sort apart.
            m_animation.Show(m_petProperties, ANIMATION_LAYER_VALUE[m_slotIndex], 1.55f, slot.IsIntroBonusActive(), false, null);

            // Elemental icon
            m_elementalIcon.spriteName = MenuDefinitions.ELEMENTAL_SPRITES_SMALL[m_petProperties.elementalType];

            // Has intro bonus
            m_introIndicator.gameObject.SetActive(slot.IsIntroBonusActive());

            // Level
            if (slot.level >= m_petProperties.levels.Length - 1) {
                m_levelLabel.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");
                // The evolve mark needs the max level, the open evolve gate and a non-empty
                // evolution target.
                m_evolveIndicator.SetActive(ProgressGateManager.Instance.IsOpen("evolve-pets") && m_petProperties.evolution != null && !string.IsNullOrEmpty(m_petProperties.evolution.evolvesTo));
            } else {
                // Levels are zero-based in the slot and shown one-based.
                m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), slot.level + 1);
                m_evolveIndicator.SetActive(false);
            }

            // Rarity
            for (int i = 0; i < m_rarityStars.Length; ++i) {
                // Stars up to and including the rarity are lit, and stars beyond rarityCap are
                // hidden; rarity 2 with cap 4 shows 5 stars, 3 of them lit.
                m_rarityStars[i].spriteName = (i <= (int)m_petProperties.rarity) ? "UI_Rarity_Big_On" : "UI_Rarity_Big_Off";
                m_rarityStars[i].gameObject.SetActive(i <= (int)m_petProperties.rarityCap);
            }

            // Leader icon
            m_leaderIcon.gameObject.SetActive(m_slotIndex == 0);
        }
    }

    ///
    /// Accessors
    ///
    /// <summary>
    /// The element slot index.
    /// </summary>
    public int slotIndex {
        get { return m_slotIndex; }
    }

    /// <summary>
    /// Gets and sets the team index the element belongs to along the currently selected team.
    /// </summary>
    public int teamIndex {
        get { return m_teamIndex; }
        set { m_teamIndex = value; }
    }

    /// <summary>
    /// Set the click callback.
    /// </summary>
    public ClickCallback clickCallback {
        set { m_clickCallback = value; }
    }

    //------------------------------------------------------------------------//
    // INTERNAL METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Initializes the component.
    /// </summary>
    private void Init(int _slotIndex, int _teamIndex, ClickCallback clickCallback) {
        // Initialize members
        m_slotIndex = _slotIndex;
        m_teamIndex = _teamIndex;
        m_clickCallback = clickCallback;

        // Setup references - note it's a selectable prefab (name doesn't match)
        Utils.BindComponent<MenuPetAnimation>(ref m_animation, "PetAnimation", transform);
        Utils.BindComponent<UILabel>(ref m_levelLabel, "StatsLevelLabel", transform);
        Utils.BindComponent<UISprite>(ref m_elementalIcon, "StatsElementalIcon", transform);
        Utils.BindComponent<UISprite>(ref m_introIndicator, "StatsIntroIndicator", transform);
        Utils.BindComponent<UISprite>(ref m_leaderIcon, "StatsLeaderIcon", transform);
        Utils.BindGameObject(ref m_evolveIndicator, "EvolveIndicator", transform);
        Utils.BindGameObject(ref m_statsContainer, "StatsContainer", transform);

        // Seven stars are bound, so rarityCap values above 6 cannot show more.
        m_rarityStars = new UISprite[7];
        for (int i = 0; i < m_rarityStars.Length; ++i) {
            Utils.BindComponent<UISprite>(ref m_rarityStars[i], string.Format("StatsRarityStar{0}", i), transform);
        }
        m_tweeners = GetComponentsInChildren<UITweener>(true);

        // Flip pet animation?
        if (m_slotIndex >= 2) {
            // Slots 2 and 3 are mirrored, presumably to face the other side; this is set once and
            // never undone if the slot index changes.
            Utils.FlipTransform(m_animation.transform, true);
        }

        // Subscribe to button event
        UIButton button = GetComponentInChildren<UIButton>();
        // Takes the first UIButton found among active children; the prefab must contain one or
        // this throws.
        button.onClick.Add(new EventDelegate(OnPetClicked));
    }


    //------------------------------------------------------------------------//
    // LISTENERS															  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// The pet button has been clicked.
    /// </summary>
    private void OnPetClicked() {
        // Consume button
        if(!TutorialManager.Instance.IsButtonAllowed(gameObject.name)) return;

        // Just notify callback
        if (m_clickCallback != null) {
            m_clickCallback(this);
        }
    }
}

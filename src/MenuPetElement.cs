/*
 * Shows one pet of a team on the main menu, with its animation, level, element, rarity stars and
 * leader badge. Create instantiates the prefab and adds this component, then Init binds the child
 * widgets by name and wires the button and drag object. Refresh resolves team and position to a
 * roster slot and then to pet properties, and either fills the widgets or blanks them for an empty
 * position. Every element subscribes to UICamera's static drag events while enabled and reacts
 * only when the dragged object is its own draggable. During a drag it lifts its animation layer
 * and disables its collider. On release it reports the hovered object to the drag-drop callback
 * and springs back.
 */
using UnityEngine;

/// <summary>
/// Controls the prefab for displaying Main Menu Pets (Equipped Team)
/// </summary>
[SelectionBase]
public class MenuPetElement : MonoBehaviour
{
    public delegate void ClickCallback(MenuPetElement element);
    public delegate void DragDropCallback(MenuPetElement element, GameObject target);

    /// <summary>
    /// Strength passed to SpringPosition.Begin when a released pet returns to its original spot.
    /// </summary>
    private const float DRAG_SPRING_BACK_STRENGTH = 15f;
    /// <summary>
    /// Layer forced onto the animation only for the duration of a drag; OnDragEnd restores the
    /// value saved in m_draggableOriginalLayerValue.
    /// </summary>
    private const int DRAG_ANIMATION_LAYER_VALUE = 9991;
    private const string PREFAB_PATH = "Prefabs/UI/General/MenuPetElement";

    /// <summary>
    /// Indexed by m_slotIndex in Refresh, so a slot index outside 0 to 3 throws there.
    /// </summary>
    private static readonly int[] ANIMATION_LAYER_VALUE = { 740, 720, 730, 750 };

    /// <summary>
    /// Both indices stay -1 until Init copies in the values given to Create.
    /// </summary>
    private int m_slotIndex = -1;
    private int m_teamIndex = -1;
    private PetProperties m_petProperties;
    private MenuPetAnimation m_animation;
    private ClickCallback m_clickCallback;
    private DragDropCallback m_dragDropCallback;

    // Properties from the Prefab
    private GameObject m_draggable;
    /// <summary>
    /// Captured once in Init, before any drag, and used as the spring-back target in OnDragEnd.
    /// </summary>
    private Vector3 m_draggableOriginalPosition;
    /// <summary>
    /// Read back from the animation right after Show in Refresh, so it holds whatever layer Show
    /// applied; OnDragEnd restores it.
    /// </summary>
    private int m_draggableOriginalLayerValue;
    private BoxCollider m_draggableCollider;
    private UILabel m_levelLabel;
    private UISprite[] m_rarityStars;
    private UISprite m_elementalIcon;
    private GameObject m_evolveIndicator;
    private UISprite m_leaderIcon;
    private GameObject m_statsContainer;
    private UITweener[] m_tweeners;

    #region Public accessors

    public int slotIndex { get { return m_slotIndex; } }
    /// <summary>
    /// Setting the team does not redraw; the new team is read only on the next Refresh.
    /// </summary>
    public int teamIndex { get { return m_teamIndex; } set { m_teamIndex = value; } }
    public ClickCallback clickCallback { set { m_clickCallback = value; } }
    public DragDropCallback dragDropCallback { set { m_dragDropCallback = value; } }

    #endregion

    #region Public interface

    /// <summary>
    /// Use this rather than adding the component by hand, because only Init binds the prefab
    /// children and callbacks.
    /// </summary>
    public static MenuPetElement Create(Transform parent, int _slotIndex, int _teamIndex, ClickCallback clickCallback, DragDropCallback dragDropCallback)
    {
        GameObject go = Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        // The name is what OnPetClicked passes to the tutorial gate, so slot 0 is checked as
        // "TeamElement0".
        go.name = string.Format("TeamElement{0}", _slotIndex);

        // AddComponent on an active object runs OnEnable before Init, so the drag handlers can
        // fire while m_draggable is still null; both handlers check for that.
        MenuPetElement element = go.AddComponent<MenuPetElement>();
        element.Init(_slotIndex, _teamIndex, clickCallback, dragDropCallback);
        return element;
    }

    /// <summary>
    /// UICamera's events are static and every element receives every drag, so subscribing here and
    /// unsubscribing in OnDisable keeps disabled or destroyed elements from being called.
    /// </summary>
    public void OnEnable()
    {
        UICamera.onDragStart += OnDragStart;
        UICamera.onDragEnd += OnDragEnd;
    }

    public void OnDisable()
    {
        UICamera.onDragStart -= OnDragStart;
        UICamera.onDragEnd -= OnDragEnd;
    }

    /// <summary>
    /// Two lookups are needed: the team table turns (team, position) into a roster slot ID, and the
    /// roster turns that ID into the slot. A null slot means an empty position. The element stays
    /// active, but its stats, animation, stars and leader badge are hidden.
    /// </summary>
    public void Refresh()
    {
        // Query the profile for the current pet configuration
        int slotID = Profile.Instance.teams.GetSlotID(m_teamIndex, m_slotIndex);
        ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(slotID);
        if (slot == null)
        {
            gameObject.SetActive(true);

            m_statsContainer.gameObject.SetActive(false);

            m_animation.Hide();

            m_elementalIcon.spriteName = string.Empty;

            m_levelLabel.text = string.Empty;

            m_evolveIndicator.SetActive(false);

            for (int i = 0; i < m_rarityStars.Length; ++i)
                m_rarityStars[i].gameObject.SetActive(false);

            m_leaderIcon.gameObject.SetActive(false);
        }
        else

        {
            gameObject.SetActive(true);

            m_statsContainer.gameObject.SetActive(true);

            // Find the properties for this pet
            m_petProperties = PetManager.Instance.GetProperties(slot.petID);

            // Initialize the animation
            m_animation.Show(m_petProperties, ANIMATION_LAYER_VALUE[m_slotIndex], 1.55f, false, true);
            // Saved after Show so that it matches the layer the animation actually uses before any
            // drag raises it.
            m_draggableOriginalLayerValue = m_animation.layerValue;

            // Load the pet stuff from the prefab
            m_elementalIcon.spriteName = MenuPetDefinitions.ELEMENTAL_SPRITES_SMALL[m_petProperties.elementalType];

            // Levels are zero-based. With 10 entries in levels, level 9 shows MAX and level 4
            // shows "5" through the format string. The evolve indicator appears only at max level,
            // with the "evolve-pets" gate open and a non-empty evolvesTo.
            if (slot.level >= m_petProperties.levels.Length - 1)    // Show MAX level
            {
                m_levelLabel.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");
                m_evolveIndicator.SetActive(ProgressGateManager.Instance.IsOpen("evolve-pets") &&
                                            m_petProperties.evolution != null &&
                                            !string.IsNullOrEmpty(m_petProperties.evolution.evolvesTo));
            }
            else
            {
                m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), slot.level + 1);
                m_evolveIndicator.SetActive(false);
            }
            for (int i = 0; i < m_rarityStars.Length; ++i)
            {
                // Star i is lit when i is no greater than rarity and visible when i is no greater
                // than rarityCap. With rarity 2 and cap 4, stars 0 to 2 are lit, 3 and 4 are dim,
                // and 5 and 6 are hidden.
                m_rarityStars[i].spriteName = (i <= (int)m_petProperties.rarity) ?
                                                MenuPetDefinitions.RARITY_STAR_ON_SPRITE :
                                                MenuPetDefinitions.RARITY_STAR_OFF_SPRITE;
                m_rarityStars[i].gameObject.SetActive(i <= (int)m_petProperties.rarityCap);
            }

            // Only position 0 gets the leader badge.
            m_leaderIcon.gameObject.SetActive(m_slotIndex == 0);
        }
    }

    public void PlayAnimation(string id)
    {
        m_animation.Play(id, false);
    }

    #endregion

    #region Private members

    /// <summary>
    /// Runs once from Create. It stores the indices and callbacks, binds the named children and
    /// prepares the button and drag object.
    /// </summary>
    private void Init(int _slotIndex, int _teamIndex, ClickCallback clickCallback, DragDropCallback dragDropCallback)
    {
        m_slotIndex = _slotIndex;
        m_teamIndex = _teamIndex;
        m_clickCallback = clickCallback;
        m_dragDropCallback = dragDropCallback;

        Utils.BindComponent<MenuPetAnimation>(ref m_animation, "PetAnimation", transform);
        Utils.BindComponent<UILabel>(ref m_levelLabel, "StatsLevelLabel", transform);
        Utils.BindComponent<UISprite>(ref m_elementalIcon, "StatsElementalIcon", transform);
        Utils.BindComponent<UISprite>(ref m_leaderIcon, "LeaderIcon", transform);
        Utils.BindGameObject(ref m_evolveIndicator, "EvolveIndicator", transform);
        Utils.BindGameObject(ref m_statsContainer, "StatsContainer", transform);
        // Children are looked up as StatsRarityStar0 through StatsRarityStar6.
        m_rarityStars = new UISprite[MenuPetDefinitions.MAX_RARITY_STARS];
        for (int i = 0; i < m_rarityStars.Length; ++i)
            Utils.BindComponent<UISprite>(ref m_rarityStars[i], string.Format("StatsRarityStar{0}", i), transform);

        m_tweeners = GetComponentsInChildren<UITweener>(true);

        // Flip the animation if this pet is on the bench
        if (m_slotIndex >= 2)
            m_animation.transform.localScale = new Vector3(-m_animation.transform.localScale.x, m_animation.transform.localScale.y, m_animation.transform.localScale.z);

        // Setup the UIButton and UIDraggableObject
        UIButton button = GetComponentInChildren<UIButton>();
        button.onClick.Add(new EventDelegate(OnPetClicked));

        UIDragObject drag = GetComponentInChildren<UIDragObject>();
        m_draggable = drag.gameObject;
        m_draggableOriginalPosition = m_draggable.transform.localPosition;
        m_draggableCollider = m_draggable.GetComponentInChildren<BoxCollider>();
        // Without a drag-drop callback the UIDragObject is switched off, so the pet cannot be
        // dragged at all; clicks still work.
        if (dragDropCallback == null)
            drag.enabled = false;
    }

    private void OnDragStart(GameObject go)
    {
        // Filters the shared drag event down to this element's own draggable, and only while this
        // element is active.
        if (gameObject.activeSelf && m_draggable != null && go == m_draggable)
        {
            // Move this transform on top
            m_animation.layerValue = DRAG_ANIMATION_LAYER_VALUE;

            // Disable the collider temporarily so that we don't detect OnClick callbacks
            m_draggableCollider.enabled = false;
        }
    }

    private void OnDragEnd(GameObject go)
    {
        if (gameObject.activeSelf && m_draggable != null && go == m_draggable)
        {
            // Notify the listeners
            if (m_dragDropCallback != null)
                m_dragDropCallback(this, UICamera.hoveredObject);

            // Spring back the slot
            SpringPosition sp = SpringPosition.Begin(m_draggable, m_draggableOriginalPosition, DRAG_SPRING_BACK_STRENGTH);
            // Lets the spring run on real time, so the pet still returns while the time scale is
            // zero.
            sp.ignoreTimeScale = true;

            // Move this transform back within the panel
            if (m_animation != null && m_animation)
                m_animation.layerValue = m_draggableOriginalLayerValue;

            // Reenable the collider
            m_draggableCollider.enabled = true;
        }
    }

    /// <summary>
    /// The tutorial can block this element by its object name; only when allowed is the click
    /// callback raised.
    /// </summary>
    private void OnPetClicked()
    {
		// Limit user input during the tutorial
		if (TutorialManager.Instance.IsButtonAllowed(gameObject.name) == false)
			return;

        if (m_clickCallback != null)
            m_clickCallback(this);
    }

    #endregion
}

/*
 * Shows one team slot's pet on the creatures screen, with its animation and a small stats block
 * (level, element, rarity stars, intro, evolve and leader markers), and lets the player tap or
 * drag it. Create instantiates the prefab and Init binds widgets and the click and drag handlers.
 * Refresh maps the team slot index to a roster slot each time it runs and draws either an empty or
 * an occupied state. Drag start and end come from static UICamera events, which are subscribed
 * only while enabled and filtered to this element's own draggable. On drop, the drag callback gets
 * the hovered object and the item springs back to its starting position.
 */
using UnityEngine;

[SelectionBase]
public class CreaturesScreenPetElement : MonoBehaviour
{
	#region public members

	public delegate void ClickCallback(CreaturesScreenPetElement element);

	public delegate void DragDropCallback(CreaturesScreenPetElement element, GameObject target);

	#endregion	

	#region private members

	private const float DRAG_SPRING_BACK_STRENGTH = 15.0f;
	/// <summary>
	/// Draw layer given to the pet animation while it is being dragged; the saved layer is restored
	/// on drop.
	/// </summary>
	private const int DRAG_ANIMATION_LAYER_VALUE = 9991;
	/// <summary>
	/// One animation layer per team slot index, so an occupied slot must have an index from 0 to 3.
	/// </summary>
	private static readonly int[] ANIMATION_LAYER_VALUE = new int[] { 740, 720, 730, 750 };
	
	private const string PREFAB_PATH = "Prefabs/UI/General/CreaturesScreenPetElement";

	/// <summary>
	/// Team slot index, not a roster slot ID; -1 until Init sets it.
	/// </summary>
	private int							m_slotIndex = -1;	
	
	private PetProperties				m_petProperties;
	private MenuPetAnimation			m_animation;
	
	private ClickCallback				m_clickCallback;
	private DragDropCallback			m_dragDropCallback;
	
	private UIDragDropItem 				m_draggable;
	private Vector3						m_draggableOriginalPosition;
	/// <summary>
	/// Captured in Refresh after the animation is shown, and restored in OnDragEnd.
	/// </summary>
	private int							m_draggableOriginalLayerValue;
	private BoxCollider					m_draggableCollider;

	private UILabel						m_levelLabel;
	private UISprite[]					m_rarityStars;
	private UISprite					m_elementalIcon;
	private UISprite					m_introIndicator;
	private GameObject					m_evolveIndicator;
	private UISprite					m_leaderIcon;
	
	private GameObject					m_statsContainer;
	private UITweener[]					m_tweeners;

	#endregion
	
	#region public static methods

	/// <summary>
	/// The root's name carries the slot index, for example TeamElement2.
	/// </summary>
	public static CreaturesScreenPetElement Create(Transform parent, int _slotIndex, ClickCallback clickCallback, DragDropCallback dragDropCallback)
	{
		GameObject instance = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		
		instance.transform.parent = parent;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;
		Utils.FlipTransform(instance.transform, false);
		instance.name = string.Format("TeamElement{0}", _slotIndex);
		
		CreaturesScreenPetElement element = instance.AddComponent<CreaturesScreenPetElement>();
		element.Init(_slotIndex, clickCallback, dragDropCallback);
		
		return element;
	}

	#endregion	

	#region public methods

	/// <summary>
	/// UICamera's drag events are static and shared by every element, so each element subscribes
	/// only while enabled and unsubscribes when disabled.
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
	/// async is passed inverted as the last argument to m_animation.Show. A null roster slot draws
	/// the empty state, which hides the stats, animation, stars and leader icon.
	/// </summary>
	public void Refresh(bool async = true)
	{
		int slotID = Profile.Instance.teams.GetSlotID(m_slotIndex);
		ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(slotID);
		if (slot == null)
		{
			// empty
			gameObject.SetActive(true);
			
			m_statsContainer.gameObject.SetActive(false);
			m_animation.Hide();
			
			m_elementalIcon.spriteName = string.Empty;
			
			m_levelLabel.text = string.Empty;
			m_evolveIndicator.SetActive(false);
			
			m_introIndicator.gameObject.SetActive(false);
			
			for (int ii = 0; ii < m_rarityStars.Length; ++ii)
			{
				m_rarityStars[ii].gameObject.SetActive(false);
			}
			
			m_leaderIcon.gameObject.SetActive(false);
		}
		else
		{
			// occupied
			gameObject.SetActive(true);
			m_statsContainer.gameObject.SetActive(true);
			
			m_petProperties = PetManager.Instance.GetProperties(slot.petID);
			m_animation.Show(m_petProperties, ANIMATION_LAYER_VALUE[m_slotIndex], 1.55f, slot.IsIntroBonusActive(), !async);
			m_draggableOriginalLayerValue = m_animation.layerValue;
			
			m_elementalIcon.spriteName = MenuDefinitions.ELEMENTAL_SPRITES_SMALL[m_petProperties.elementalType];
			
			m_introIndicator.gameObject.SetActive(slot.IsIntroBonusActive());
			
			// levels is zero-based, so an index at or past the last entry means max level, as on
			// the profile card.
			if (slot.level >= m_petProperties.levels.Length - 1)
			{
				m_levelLabel.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");

				// The evolve marker needs the evolve-pets gate open and evolution data with a
				// non-empty evolvesTo target.
				m_evolveIndicator.SetActive(ProgressGateManager.Instance.IsOpen("evolve-pets") && m_petProperties.evolution != null && !string.IsNullOrEmpty(m_petProperties.evolution.evolvesTo));
			}
			else
			{
				m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), slot.level + 1);
				
				m_evolveIndicator.SetActive(false);
			}
			
			for (int ii = 0; ii < m_rarityStars.Length; ++ii)
			{
				m_rarityStars[ii].spriteName = (ii <= (int)m_petProperties.rarity) ? "UI_Rarity_Big_On" : "UI_Rarity_Big_Off";
				m_rarityStars[ii].gameObject.SetActive(ii <= (int)m_petProperties.rarityCap);
			}
			
			// Team slot index 0 is the one marked as leader.
			m_leaderIcon.gameObject.SetActive(m_slotIndex == 0);
			
			// Dragging is allowed only once the team-editing gate is open, and the draggable is
			// reset to its parent's origin.
			m_draggable.interactable = ProgressGateManager.Instance.IsOpen("team-editing");
			m_draggable.transform.localPosition = Vector3.zero;
		}
	}
	
	public void PlayAnimation(string id)
	{
		m_animation.Play(id);
	}

	public void ReturnToParent()
	{
		m_draggable.StopDragging();
	}
	
	#endregion

	#region properties

	public int slotIndex
	{
		get
		{
			return m_slotIndex;
		}
	}

	public ClickCallback clickCallback
	{
		set
		{
			m_clickCallback = value;
		}
	}

	public DragDropCallback dragDropCallback
	{
		set
		{
			m_dragDropCallback = value;
		}
	}

	public MenuPetAnimation petAnimation
	{
		get
		{
			return m_animation;
		}
	}

	#endregion

	#region private methods
	
	/// <summary>
	/// Binds widgets by child name and saves the draggable's rest position, which OnDragEnd springs
	/// back to.
	/// </summary>
	private void Init(int slotIndex, ClickCallback clickCallback, DragDropCallback dragDropCallback)
	{
		m_slotIndex = slotIndex;
		m_clickCallback = clickCallback;
		m_dragDropCallback = dragDropCallback;
		
		Utils.BindComponent<MenuPetAnimation>(ref m_animation, "PetAnimation", transform);
		
		Utils.BindComponent<UILabel>(ref m_levelLabel, "StatsLevelLabel", transform);
		Utils.BindComponent<UISprite>(ref m_elementalIcon, "StatsElementalIcon", transform);
		Utils.BindComponent<UISprite>(ref m_introIndicator, "StatsIntroIndicator", transform);
		Utils.BindComponent<UISprite>(ref m_leaderIcon, "LeaderIcon", transform);
		Utils.BindGameObject(ref m_evolveIndicator, "EvolveIndicator", transform);
		
		Utils.BindGameObject(ref m_statsContainer, "StatsContainer", transform);
		m_rarityStars = new UISprite[7];
		for (int ii = 0; ii < m_rarityStars.Length; ++ii)
		{
			Utils.BindComponent<UISprite>(ref m_rarityStars[ii], string.Format("StatsRarityStar{0}", ii), transform);
		}
		
		// Animations
		m_tweeners = GetComponentsInChildren<UITweener>(true);
		
		// Buttons
		Utils.FlipTransform(m_animation.transform, m_slotIndex >= 2);
		
		// Only the first UIButton found under this element is wired to OnPetClicked.
		UIButton button = GetComponentInChildren<UIButton>();
		button.onClick.Add(new EventDelegate(OnPetClicked));
		
		m_draggable = GetComponentInChildren<UIDragDropItem>();
		m_draggableOriginalPosition = m_draggable.transform.localPosition;
		m_draggableCollider = m_draggable.GetComponentInChildren<BoxCollider>();
		m_draggable.restriction = UIDragDropItem.Restriction.None;
		// Without a drag callback the drag component is disabled, so the element can only be
		// tapped.
		if (dragDropCallback == null)
		{
			m_draggable.enabled = false;
		}

	}
	
	private void OnDragStart(GameObject go)
	{
		// Every element receives every drag, so only the drag of this element's own draggable is
		// handled.
		if (gameObject.activeSelf && m_draggable != null && go == m_draggable.gameObject)
		{			
			m_animation.layerValue = DRAG_ANIMATION_LAYER_VALUE;
			m_draggableCollider.enabled = false;
		}
	}
	
	private void OnDragEnd(GameObject go)
	{
		if (gameObject.activeSelf && m_draggable != null && go == m_draggable.gameObject)
		{
			if (m_dragDropCallback != null)
			{
				// Runs before the spring back starts; the target is whatever UICamera reports as
				// hovered when the drag ends.
				m_dragDropCallback(this, UICamera.hoveredObject);
			}
		
			SpringPosition springBack = SpringPosition.Begin(m_draggable.gameObject, m_draggableOriginalPosition, DRAG_SPRING_BACK_STRENGTH);
			springBack.ignoreTimeScale = true;
			
			if (m_animation != null && m_animation)
			{
				m_animation.layerValue = m_draggableOriginalLayerValue;
			}
			
			m_draggableCollider.enabled = true;
		}
	}
	
	private void OnPetClicked()
	{
		if (m_clickCallback != null)
		{
			// Despite its name, this holds the roster slot ID for the team slot, and -1 means the
			// team slot is empty, so the click is ignored.
			int petID = Profile.Instance.teams.GetSlotID(m_slotIndex);
			
			if (petID != -1)
			{
				m_clickCallback(this);
			}
		}
	}
	
	#endregion
}

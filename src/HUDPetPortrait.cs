using UnityEngine;

/// <summary>
/// Pet portrait that scales between 0.82 and 0.9 and fades a highlight in or out as its pet gains
/// or loses focus on the player's turn. Clicking it asks the current pet to arm its special attack.
/// </summary>
public class HUDPetPortrait : MonoBehaviour {
	public const string PREFAB_PATH = "Prefabs/UI/HUD/HUDPetPortrait";	// where to find the prefab associated to the class
	
	public const float UNFOCUSED_SCALE = 0.82f;
	public const float FOCUSED_SCALE = 0.9f;
	
	/// <summary>
	/// Focusing takes 0.35 s and unfocusing 0.2 s.
	/// </summary>
	private const float FOCUSING_DURATION = 0.35f;
	private const float UNFOCUSING_DURATION = 0.2f;
	
	// State-machine
	private enum State
	{
		UNFOCUSED,
		FOCUSING,
		FOCUSED,
		UNFOCUSING,
	}
	private State m_state;

	private float m_timer;
	
	// Data members
	private Pet m_pet;										// Reference to the pet reference character
	private UITexture  m_portrait;							// Raw pet portrait
	private UITexture m_highlight;							// Highlight image, displayed only when when associated pet is the active one in the current game turn
	
	private Rect m_bounds;									// Clickable portrait surface
	private Vector2 m_originalSize;							// Portrait size at scale 1
	private Transform m_manaCounterLocator;					// Seekable component for where the SMP mana bar will be moved
	
	private BoxCollider2D m_collider;						// Portrait collider

	/// <summary>
	/// The size captured in Init, before Activate's MakePixelPerfect, multiplied by the current
	/// scale. A 200 px portrait at 0.82 reports 164.
	/// </summary>
	public float width {get {return m_originalSize.x * transform.localScale.x;}}
	public float height {get {return m_originalSize.y * transform.localScale.y;}}
	
	public Transform manaCounterLocator {get {return m_manaCounterLocator;}}
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Called by HUDManager to initialize portrait components
	/// </summary>
	public void Init() {
		// Grab all required components
		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
		Utils.BindComponent<UITexture>(ref m_highlight, "Highlight", transform);
		
		m_manaCounterLocator = Utils.FindTransform(transform, "ManaCounterLocator", false);
		m_collider = GetComponent<BoxCollider2D>();
		
		// Store portrait size
		m_originalSize = new Vector2(m_portrait.width, m_portrait.height);
	}
	
	/// <summary>
	/// Subscribe to events.
	/// </summary>
	public void OnEnable() {
		// Subscribe to level turn-related events
		EventManager.OnLevelTurnStarted += new EventManager.LevelTurnStartedEventHandler(OnLevelTurnStarted);
		EventManager.OnLevelTurnEnded +=  new EventManager.LevelTurnEndedEventHandler(OnLevelTurnEnded);
	}

	/// <summary>
	/// Unsubscribe from events.
	/// </summary>
	public void OnDisable() {
		// Unsubscribe from level turn-related events
		EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;
		// Removing by method group matches the delegate added in OnEnable.
		EventManager.OnLevelTurnEnded -=  OnLevelTurnEnded;
	}
	/// <summary>
	/// Make this portrait pet-dependent.
	/// </summary>
	/// <param name="pet">Pet character this portrait is associated with.</param>
	public void Activate(Pet pet) {
		// Save pet reference
		m_pet = pet;
		
		// Setup portrait
		m_portrait.mainTexture = Utils.GetTexture(pet.properties.resources.portrait) as Texture2D;
		m_portrait.MakePixelPerfect();
		
		// Initialize the portrait state
		SetState(State.UNFOCUSED);
		
		// Show portrait
		gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Resets and hides the portrait.
	/// </summary>
	public void Deactivate() {
		// Hide porrait
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Update the portrait animation
	/// </summary>
	public void Update () {
		// Timer count to manage delayed/timed transitions
		m_timer += Time.unscaledDeltaTime;
		
		// Update the portrait depending on its current state
		switch (m_state) {
			case State.UNFOCUSED:
				break;
				
			case State.FOCUSING:
				// Transition into focused state
				transform.localScale = Vector3.one * Easing.Apply(
					UNFOCUSED_SCALE,
					FOCUSED_SCALE,
					m_timer,
					FOCUSING_DURATION,
					EasingType.OUT_CUBIC,
					5f);
				// The easing always starts at UNFOCUSED_SCALE, whatever the scale was when
				// FOCUSING began.
				m_highlight.alpha = Easing.Apply(0f, 1f, m_timer, FOCUSING_DURATION, EasingType.OUT_QUADRATIC, 1f);
				
				if (m_timer >= FOCUSING_DURATION) {
					SetState(State.FOCUSED);
				}
				break;
				
			case State.FOCUSED:
				break;
				
			case State.UNFOCUSING:
				// Transition into unfocused state
				transform.localScale = Vector3.one * Easing.Apply(
					FOCUSED_SCALE,
					UNFOCUSED_SCALE,
					m_timer,
					UNFOCUSING_DURATION,
					EasingType.OUT_CUBIC,
					1f);
				m_highlight.alpha = Easing.Apply(1f, 0f, m_timer, UNFOCUSING_DURATION, EasingType.OUT_QUADRATIC, 1f);
				
				if (m_timer >= UNFOCUSING_DURATION) {
					SetState(State.UNFOCUSED);
				}
				break;
		}
	}
	
	//------------------------------------------------------------------------//
	// EVENT HANDLING														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// A new game turn has just started.
	/// </summary>
	/// <param name="level">Level reference.</param>
	/// <param name="side">Turn owner.</param>
	/// <param name="willPetAttack">Whether the pet will attack this turn.</param>
	private void OnLevelTurnStarted(Level level, Character.Side side, bool willPetAttack) {
		// If it's a player turn and the active pet is the one associated to this portrait, start the focusing process, otherwise stop focusing
		if (side == Character.Side.PLAYER && Level.Instance.currentPet == m_pet) {
			// Entering FOCUSING from FOCUSED or UNFOCUSING snaps the scale back to 0.82 before
			// growing again.
			SetState(State.FOCUSING);
		} else if (m_state == State.FOCUSED){
			// Only FOCUSED unfocuses. A portrait still FOCUSING keeps growing and then stays
			// FOCUSED.
			SetState(State.UNFOCUSING);
		}
	}
	
	/// <summary>
	/// Level turn has just ended.
	/// </summary>
	/// <param name="level">Level reference.</param>
	/// <param name="side">Turn owner.</param>
	private void OnLevelTurnEnded(Level level, Character.Side side) {
		// Unfocus only if focused
		if (m_state == State.FOCUSED){
			// A portrait mid-focus is not interrupted here either.
			SetState(State.UNFOCUSING);
		}
	}
	
	/// <summary>
	/// Clicked, arm the special power if it's fully charged
	/// </summary>
	private void OnClick() {
		// Only the pet whose turn it is can be armed. The charge is not checked here.
		if (m_pet != null && Level.Instance.currentPet != null && Level.Instance.currentPet == m_pet) {
			m_pet.ArmSpecialAttack();
		}
	}
	
	//------------------------------------------------------------------------//
	// PRIVATE METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Change state - handle setting default values on state changes
	/// </summary>
	/// <param name="state">New state to be set.</param>
	private void SetState(State state) {
		// State timer must be always reset
		m_state = state;
		m_timer = 0f;
		
		// Counters in intermediate state to make sure that switching to a full state stops playing the numerical intermediate animation
		switch (m_state) {
			case State.UNFOCUSED:
				// Exact end values replace whatever the last eased frame left.
				transform.localScale = Vector3.one * UNFOCUSED_SCALE;
				m_highlight.alpha = 0f;
				break;
				
			case State.FOCUSING:
				// No values are set here. Update applies 0.82 and alpha 0 on the next frame, when
				// the timer is near zero.
				break;
				
			case State.FOCUSED:
				transform.localScale = Vector3.one * FOCUSED_SCALE;
				m_highlight.alpha = 1f;
				break;
				
			case State.UNFOCUSING:
				break;
		}
	}
}

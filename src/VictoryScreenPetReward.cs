/*
 * Drives one pet reward on the victory screen as a small state machine. A capsule slides in,
 * shakes at random intervals, and on request is swapped for a pet portrait that pulses in before
 * the reveal callback fires. Create instantiates the prefab and runs Init, which binds child
 * objects and builds the portrait; the owner then calls Show to pick the slot and capsule, Enter
 * to start the slide-in, and later Reveal or Skip. Update advances a timer in unscaled time and
 * moves between states, while SetState resets that timer and applies each state's one-off visual
 * setup. Clicks on the capsule or portrait are forwarded to the owner's callbacks.
 */
using UnityEngine;

public class VictoryScreenPetReward : MonoBehaviour {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const float		REWARDS_SPACING = 280f;
	private const float		DELAY_DURATION = 0.35f; 
	private const float		SHAKE_INTENSITY = 4f;
	private const float		APPEARING_MAX_SIZE = 1.5f;
	private const string	PREFAB_PATH = "Prefabs/UI/General/VictoryScreenPetReward";
	private const float     SHAKE_INTERVAL_MIN = 1.5f;
	private const float     SHAKE_INTERVAL_MAX = 4f;
	private const string	APPEAR_SOUND_EFFECT = "Sound/Menus/BallAppear";
	private const string	REVEAL_SOUND_EFFECT = "Sound/Menus/BallOpen";
	private static readonly Vector3 IDLE_POSITION = new Vector3(0f, -40f, 0f);
	private static readonly Vector3 INITIAL_POSITION_OFFSET = new Vector3(1000f, 0f, 0f);
	private static readonly Color32 CAPSULE_GLOW_COLOR_STANDARD = new Color32(213, 255, 255, 255);
	private static readonly Color32 CAPSULE_GLOW_COLOR_PREMIUM = new Color32(255, 167, 6, 255);
	
	/// <summary>
	/// Indexed by (int)State, so its entries must stay in the same order and count as the State
	/// enum. A zero marks a state that is left on an event or its own condition rather than on this
	/// timer.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] { 
		0f,									// HIDDEN
		0f,									// ENTERING_DELAY
		0.35f,								// ENTERING
		0f,									// IDLE
		0.5f,								// CAPSULE_SHAKING
		0.5f,								// PORTRAIT_APPEARING
		0f,									// DONE
	};
	
	//------------------------------------------------------------------------//
	// INTERNAL TYPING														  //
	//------------------------------------------------------------------------//
	public delegate void ClickCallback(VictoryScreenPetReward reward);
	public delegate void RevealedCallback(VictoryScreenPetReward reward);

	private enum State
	{
		HIDDEN,
		ENTERING_DELAY,
		ENTERING,
		IDLE,
		CAPSULE_SHAKING,
		PORTRAIT_APPEARING,
		DONE,
	}
	/// <summary>
	/// Pets whose rarity compares at or above this value get the premium capsule and glow colour in
	/// Show.
	/// </summary>
	private Pet.Rarity PREMIUM_PET_THRESHOLD = Pet.Rarity.SUPER;
	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	private State							m_state;
	private float							m_timer;
	private int							m_slotID;
	private bool							m_wasPreviouslyOwned;
	
	/// <summary>
	/// Parent of the capsule textures and glow. It carries the UIButton and is the part that shakes
	/// moves.
	/// </summary>
	private GameObject						m_capsuleContainer;
	private UITexture						m_capsuleStandard;
	private UITexture						m_capsulePremium;
	private UITexture						m_capsuleGlow;
	private MenuRosterPetPortrait			m_portrait;
	
	private ClickCallback					m_capsuleClickCallback;
	private ClickCallback					m_portaitClickCallback;
	private RevealedCallback				m_revealedCallback;

	/// <summary>
	/// Seconds spent in ENTERING_DELAY before sliding in, set by Enter so later items start later.
	/// </summary>
	private float                           m_enteringDelayDuration;
	private Vector3							m_initialPosition;
	private Vector3                         m_idlePosition;
	/// <summary>
	/// Random wait of 1.5 to 4 seconds spent in IDLE before the next shake, rerolled on each entry
	/// to IDLE.
	/// </summary>
	private float                           m_shakeInterval;

	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	public static VictoryScreenPetReward Create(Transform parent, ClickCallback capsuleClickCallback, ClickCallback portraitClickCallback, RevealedCallback revealedCallback) {
		// Instantiate prefab and attach it to the given parent
		GameObject rewardObj = Object.Instantiate( Utils.GetResource(PREFAB_PATH) as GameObject ) as GameObject;
		rewardObj.transform.parent = parent;
		rewardObj.transform.localPosition = Vector3.zero;
		rewardObj.transform.localScale = Vector3.one;
		// The script is added here and then set up by Init, which needs the prefab's child objects
		// to already exist under this object.
		VictoryScreenPetReward scr = rewardObj.AddComponent<VictoryScreenPetReward>();
		
		// Initialize and return
		scr.Init(capsuleClickCallback, portraitClickCallback, revealedCallback);
		return scr;
	}
	
	public void Update() {
		// Unscaled time keeps these animations independent of Time.timeScale, so a timeScale of 0
		// does not freeze them.
		m_timer += Time.unscaledDeltaTime;
		
		switch( m_state ) {
			case State.HIDDEN: break;
			
			case State.ENTERING_DELAY: {
				if (m_timer >= m_enteringDelayDuration) {
					SetState(State.ENTERING);
				}
			} break;
			
			case State.ENTERING: {
				// Eases the whole item from its start 1000 units to the right onto its slot over
				// the 0.35 s ENTERING duration. IDLE later snaps the root exactly onto
				// m_idlePosition.
				transform.localPosition = Easing.Apply(m_initialPosition, m_idlePosition, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				
				// Finished?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// The slide-in ends with one shake instead of going straight to IDLE. The
					// animating property already reports false from here on.
					SetState(State.CAPSULE_SHAKING);
				}
			} break;
			
			case State.IDLE: {
				// If necessary perform a shake
				if (m_timer >= m_shakeInterval) {
					SetState(State.CAPSULE_SHAKING);
				}
			} break;
			
			case State.CAPSULE_SHAKING: {
				// Very simple: disturb position randomly
				m_capsuleContainer.transform.localPosition = Random.insideUnitCircle * SHAKE_INTENSITY;

				// No more duration left?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Drop back to idle
					SetState(State.IDLE);
				}
			} break;
			
			case State.PORTRAIT_APPEARING: {
				// Scales the portrait between 1 and 1.5 over 0.5 s using the BLIP_EARLY pulse,
				// clamped to the duration.
				m_portrait.transform.localScale = Vector3.one * Pulse.Apply(1f, APPEARING_MAX_SIZE, m_timer, STATE_DURATION[(int)m_state], PulseType.BLIP_EARLY, PulseMode.CLAMP);
				
				// No more duration left?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// We're done!
					SetState(State.DONE);
					// The state is set to DONE before the callback, so a listener that checks done
					// on every reward already counts this one.
					if ( m_revealedCallback != null ) {
						m_revealedCallback.Invoke(this);
					}
				}
			} break;				

			case State.DONE: break;
		}
	}
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	public void Show(int slotID, bool wasOwned) {
		// Store reward data
		m_slotID = slotID;
		m_wasPreviouslyOwned = wasOwned;
		// The portrait shows the pet in the same roster slot that slotID reports.
		m_portrait.slotID = slotID;
		ProfileRoster.Slot newSlot = Profile.Instance.roster.GetSlot(m_slotID);
		// A missing slot or a missing properties record falls through to the standard capsule. For
		// example, a rarity equal to SUPER takes the premium branch.
		if(newSlot != null && PetManager.Instance.GetProperties(newSlot.petID) != null && PetManager.Instance.GetProperties(newSlot.petID).rarity >= PREMIUM_PET_THRESHOLD) {
			m_capsulePremium.gameObject.SetActive(true);
			m_capsuleStandard.gameObject.SetActive(false);
			m_capsuleGlow.color = CAPSULE_GLOW_COLOR_PREMIUM;
		}else{
			m_capsulePremium.gameObject.SetActive(false);
			m_capsuleStandard.gameObject.SetActive(true);
			m_capsuleGlow.color = CAPSULE_GLOW_COLOR_STANDARD;
		}
		// IDLE does not touch the root's active flag, so visibility is left to Enter (through
		// ENTERING_DELAY) or Skip (through DONE).
		SetState(State.IDLE);
	}

	public void Hide() {
		// Deactivating the object also stops Unity from calling Update until it is reactivated.
		SetState(State.HIDDEN);
	}
	
	public void Enter(int index, int totalElements) {
		// Compute target idle position
		float offset = (totalElements - 1) * REWARDS_SPACING;
		m_idlePosition = IDLE_POSITION;
		m_idlePosition.x = index * REWARDS_SPACING - offset / 2f;
		m_initialPosition = m_idlePosition + INITIAL_POSITION_OFFSET;

		// Compute entering delay
		m_enteringDelayDuration = index * DELAY_DURATION;
		SetState(State.ENTERING_DELAY);
	}
	
	public void Reveal() {
		// Starts the portrait pulse from whatever state the reward is in. The revealed callback
		// fires once that 0.5 s pulse ends.
		SetState(State.PORTRAIT_APPEARING);
	}
	
	/// <summary>
	/// Jumps straight to the final revealed layout without firing the revealed callback. Only the
	/// idle position is needed, because DONE places the root there.
	/// </summary>
	public void Skip(int index, int totalElements) {
		// Compute target idle position
		float offset = (totalElements - 1) * REWARDS_SPACING;
		m_idlePosition = IDLE_POSITION;
		m_idlePosition.x = index * REWARDS_SPACING - offset / 2f;
		
		SetState(State.DONE);
	}
	
	//------------------------------------------------------------------------//
	// PROPERTIES															  //
	//------------------------------------------------------------------------//
	public bool animating {
		// CAPSULE_SHAKING and IDLE count as not animating. An owner waiting on this therefore sees
		// the slide-in as finished once the closing shake starts.
		get { return m_state == State.ENTERING_DELAY || m_state == State.ENTERING || m_state == State.PORTRAIT_APPEARING; }
	}
	
	public bool done {
		get { return m_state == State.DONE; }
	}
	
	public int slotID {
		get { return m_slotID; }
	}

	public bool wasPreviouslyOwned {
		get { return m_wasPreviouslyOwned; }
	}

	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	private void Init(ClickCallback capsuleClickCallback, ClickCallback portraitClickCallback, RevealedCallback revealedCallback) {
		// Store callbacks
		m_capsuleClickCallback = capsuleClickCallback;
		m_portaitClickCallback = portraitClickCallback;
		m_revealedCallback = revealedCallback;
		
		// Find capsule container and get useful references from there
		Utils.BindGameObject(ref m_capsuleContainer, "CapsuleContainer", transform);
		// The children are bound by name, so the prefab needs CapsuleContainer with
		// CapsuleStandard, CapsulePremium and Glow under it.
		Utils.BindComponent<UITexture>(ref m_capsuleStandard, "CapsuleStandard", m_capsuleContainer.transform);
		Utils.BindComponent<UITexture>(ref m_capsulePremium, "CapsulePremium", m_capsuleContainer.transform);
		Utils.BindComponent<UITexture>(ref m_capsuleGlow, "Glow", m_capsuleContainer.transform);
		UIButton buttonComponent = m_capsuleContainer.GetComponent<UIButton>();
		// The capsule's button is the route to the capsule click callback.
		buttonComponent.onClick.Add( new EventDelegate(OnCapsuleClicked));

		// Portrait container
		m_portrait = MenuRosterPetPortrait.Create(
			transform,
			MenuRosterPetPortrait.SelectionMode.NORMAL,
			MenuRosterPetPortrait.DisplayElement.EVOLVE_INDICATOR
		);
		// Portrait clicks go through OnPortraitClicked, which passes this reward instead of the
		// portrait.
		m_portrait.clickCallback = OnPortraitClicked;

		m_portrait.dragDropCallback = null; // Ignore callback

		// Start with the standard capsule
		m_capsulePremium.gameObject.SetActive(false);
		m_capsuleStandard.gameObject.SetActive(true);
		// Entering IDLE hides the portrait, shows the capsule and rolls the first shake interval.
		SetState(State.IDLE);

	}
	
	private void OnCapsuleClicked() {
		if ( m_capsuleClickCallback != null ) {
			m_capsuleClickCallback.Invoke(this);
		}
	}

	private void OnPortraitClicked( MenuRosterPetPortrait portrait ) {
		if ( m_portaitClickCallback != null ) {
			m_portaitClickCallback.Invoke(this);
		}
	}
	
	private void SetState( State state ) {
		// Aux vars
		int i = 0;
		UITweener[] tweenerList;
		
		m_state = state;
		// Every transition restarts the timer, so each Update case measures time since its own
		// state began.
		m_timer = 0f;
		
		switch( m_state ) {
			case State.HIDDEN: {
				gameObject.SetActive(false);
			} break;
			
			case State.ENTERING_DELAY: {
				// Set initial position
				transform.localPosition = m_initialPosition;

				// Make sure the object is visible (in case it was hidden)
				gameObject.SetActive( true );

				// Make sure tweens start playing from the beginning
				tweenerList = GetComponentsInChildren<UITweener>(true);
				// Passing true includes inactive children, so tweens under hidden objects are
				// rewound as well.
				for( i = 0; i < tweenerList.Length; i++ ) {
					tweenerList[i].ResetToBeginning();
				}
			} break;
			
			case State.ENTERING: {
				Fabric.EventManager.Instance.PostEvent(APPEAR_SOUND_EFFECT, Fabric.EventAction.PlaySound, this.gameObject);
			} break;
			
			case State.IDLE: {
				// Reset position (in case something messed it up)
				transform.localPosition = m_idlePosition;
				
				// Make sure the capsule is visible and reset its position
				m_capsuleContainer.SetActive( true );
				// Clears any offset left by a shake.
				m_capsuleContainer.transform.localPosition = Vector3.zero;
				
				// Make sure the portrait is hidden
				m_portrait.gameObject.SetActive( false );
				
				// New random interval for the next animation
				m_shakeInterval = Random.Range(SHAKE_INTERVAL_MIN, SHAKE_INTERVAL_MAX);
			} break;
			
			case State.CAPSULE_SHAKING: {
			} break;			
			
			case State.PORTRAIT_APPEARING: {
				// Restore portrait's size
				m_portrait.transform.localScale = Vector3.one;
				
				// Make sure the portrait is visible, capsule is hidden
				m_portrait.gameObject.SetActive( true );
				m_capsuleContainer.gameObject.SetActive( false );

				// Fire the open sound
				Fabric.EventManager.Instance.PostEvent(REVEAL_SOUND_EFFECT, Fabric.EventAction.PlaySound, this.gameObject);
			} break;
			
			case State.DONE: {
				// Reset position (in case something messed it up)
				transform.localPosition = m_idlePosition;
				
				// Restore portrait's size
				m_portrait.transform.localScale = Vector3.one;
				
				// Make sure the portrait is visible, capsule is hidden
				m_portrait.gameObject.SetActive( true );
				// Shows the final revealed layout in one step and reactivates the root, which lets
				// Skip work on a hidden reward.
				m_capsuleContainer.gameObject.SetActive( false );
				
				// We're done!
				gameObject.SetActive( true );
			} break;
		}
	}
}

using UnityEngine;

/// <summary>
/// Clicking any child in the Scene view selects this root object instead.
/// </summary>
[SelectionBase]
public class InventoryScreenElement : MonoBehaviour {
	//------------------------------------------------------------------------//
	// DELEGATES															  //
	//------------------------------------------------------------------------//
	public delegate void ClickCallback(InventoryScreenElement element);

	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const string PREFAB_PATH = "Prefabs/UI/General/InventoryScreenElement";

	private enum State {
		IDLE = 0,
		ANIMATING_EFFECT_APPEAR,
		ANIMATING_EFFECT_DISAPPEAR
	}

	/// <summary>
	/// Indexed by (int)State, so entries must stay in enum order; a state whose value reaches past
	/// the array end would throw IndexOutOfRangeException.
	/// </summary>
	private static readonly float[] STATE_DURATION = {
		0f,     // IDLE
		0.25f,  // APPEARING
		0.25f,  // DISAPPEARING
		0.1f,
		0f
	};

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// Internal logic
	private State m_state;
	private float m_timer;
	private string m_itemID;
	private ClickCallback m_clickCallback;

	// Internal references
	private UISprite m_icon;
	private UILabel m_amountLabel;
	private UISprite m_highlight;
	private GameObject m_effectContainer;
	private UISprite m_effectRectangle;
	private UITexture m_effectGlow;


	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	#region Internal
	/// <summary>
	/// Factory method to create a new instance of an element with the given setup.
	/// </summary>
	/// <param name="parent">The transform the new element will be attached to.</param>
	/// <param name="elementID">The id of the item this element is representing.</param>
	public static InventoryScreenElement Create(Transform parent, string elementID, InventoryScreenElement.ClickCallback clickCallback) {
		// Create instance and attach it to target
		GameObject obj = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		// Assigning the parent keeps the world transform, so local position and scale are reset to
		// put the element at the parent's origin at unit size.
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;

		// Set id
		obj.name = string.Format("{0}", elementID);

		// Init script
		InventoryScreenElement script = obj.AddComponent<InventoryScreenElement>();
		// Init binds all child references, so Refresh, Animate and the properties must not be used
		// before it has run.
		script.Init(elementID, clickCallback);

		return script;
	}

	/// <summary>
	/// Resets to IDLE, so calling this mid-animation cuts the effect short and hides it. "n0" adds
	/// group separators and no decimals, e.g. 12345 becomes "12,345" in an English culture.
	/// </summary>
	public void Refresh() {
		// Items amount
		m_amountLabel.text = string.Format("{0:n0}", Profile.Instance.inventory.GetAmount(m_itemID));

		// Set state
		SetState(State.IDLE);
	}

	/// <summary>
	/// Unscaled time lets the effect keep playing even when Time.timeScale is 0, such as in a
	/// paused menu.
	/// </summary>
	public void Update() {
		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// Choose what to do depending on current state
		switch(m_state) {
			case State.IDLE: {
				// We're done, nothing else to be done
			} break;

			// Fades in over 0.25s, then hands over to a 0.25s fade out, so one Animate() lasts
			// about 0.5s in total.
			case State.ANIMATING_EFFECT_APPEAR: {
				// Update glow and rectangle
				m_effectGlow.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				m_effectRectangle.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Check if animation is done - go to next state
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// SetState resets the timer to zero and the alphas to 1, so any overshoot past
					// the duration is dropped.
					SetState(State.ANIMATING_EFFECT_DISAPPEAR);
				}
			} break;

			case State.ANIMATING_EFFECT_DISAPPEAR: {
				// Update glow and rectangle
				m_effectGlow.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				m_effectRectangle.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);

				// Check if animation is done - go to next state
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.IDLE);
				}
			} break;
		}
	}
	#endregion

	#region Public
	/// <summary>
	/// Starts an animation for the element.
	/// </summary>
	public void Animate() {
		// Go to animating state - just glowing right now
		SetState(State.ANIMATING_EFFECT_APPEAR);
	}
	#endregion

	#region Getters/Setters
	public string itemID {
		get { return m_itemID; }
	}

	public bool highlight {
		get { return m_highlight.gameObject.activeSelf; }
		set { m_highlight.gameObject.SetActive(value); }
	}

	/// <summary>
	/// Is this element running an animation?
	/// </summary>
	public bool animating {
		get { return (m_state != State.IDLE); }
	}
	#endregion


	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Initialize the element.
	/// </summary>
	/// <param name="elementID">The id of the item this element is representing.</param>
	private void Init(string elementID, InventoryScreenElement.ClickCallback clickCallback) {
		// Initialize internal vars
		m_itemID = elementID;
		// May be null; OnButtonClicked checks it before calling.
		m_clickCallback = clickCallback;

		// Initialize internal references
		Utils.BindComponent<UISprite>(ref m_icon, "Icon", transform);
		Utils.BindComponent<UILabel>(ref m_amountLabel, "AmountLabel", transform);
		Utils.BindComponent<UISprite>(ref m_highlight, "Highlight", transform);
		Utils.BindGameObject(ref m_effectContainer, "EffectContainer", transform);
		Utils.BindComponent<UITexture>(ref m_effectGlow, "EffectGlow", transform);
		Utils.BindComponent<UISprite>(ref m_effectRectangle, "EffectRectangle", transform);

		// Add link to click event
		UIButton button = GetComponentInChildren<UIButton>();
		// Takes the first UIButton on this object or its children; the prefab must have one or
		// this line throws NullReferenceException.
		button.onClick.Add(new EventDelegate(OnButtonClicked));

		// Update icon sprite
		m_icon.spriteName = EvolutionMaterialManager.Instance.GetProperties(elementID).menuImage;
		
		// Hide highlights
		m_highlight.gameObject.SetActive(false);

		// Set state
		SetState(State.IDLE);
	}

	/// <summary>
	/// The button has been clicked.
	/// </summary>
	private void OnButtonClicked() {
		if(m_clickCallback != null) {
			m_clickCallback(this);
		}
	}

	/// <summary>
	/// Change internal state.
	/// </summary>
	/// <param name="state">New state.</param>
	private void SetState(State state) {
		// Change current state
		m_state = state;
		// Every state change restarts the timer, so each duration counts from entering that state.
		m_timer = 0f;

		// Do some stuff depending on the new state, just in case
		switch(m_state) {
			case State.IDLE: {
				// Hide animation elements
				m_effectContainer.SetActive(false);
			} break;

			// Alphas are zeroed before the container turns on, so the first visible frame never
			// shows alpha left over from an earlier run.
			case State.ANIMATING_EFFECT_APPEAR: {	
				// Initialize target variables
				m_effectGlow.alpha = 0f;
				m_effectRectangle.alpha = 0f;

				// Show animation elements
				m_effectContainer.SetActive(true);
			} break;

			// The container stays active from the appear state, so only the alphas need resetting
			// here.
			case State.ANIMATING_EFFECT_DISAPPEAR: {
				// Initialize target variables
				m_effectGlow.alpha = 1f;
				m_effectRectangle.alpha = 1f;
			} break;
		}
	}
}

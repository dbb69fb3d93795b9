using UnityEngine;

/// <summary>
/// Base abstract class for popup handling.
/// </summary>
[RequireComponent(typeof(UIPanel))]
[SelectionBase]
public abstract class PopupBase : MonoBehaviour
{
	//------------------------------------------------------------------------//
	// DEFINITIONS															  //
	//------------------------------------------------------------------------//
	// Delegates
	/// <summary>
	/// Delegate to be used to notify when a popup is closed.
	/// </summary>
	/// <param name="_canceled">Whether the popup has been closed by the user or the operation has been canceled.</param>
	/// <param name="_param">Optional parameter to be returned.</param>
	public delegate void ClosedCallback(bool _canceled, params string[] _param);

	// Enums
	/// <summary>
	/// All possible display states.
	/// </summary>
	protected enum DisplayState {
		/// <summary>
		/// HIDDEN is the default value of the enum, so a fresh popup starts hidden until Show or
		/// SetDisplayState changes it.
		/// </summary>
		HIDDEN,
		APPEARING,
		SHOWING,
		DISAPPEARING
	};

	/// <summary>
	/// All possible destruction modes.
	/// </summary>
	public enum DestructionMode {
		/// <summary>
		/// ON_QUIT is also what ParseDestructionMode returns for empty or unrecognised input, and
		/// it covers the synonyms "never" and "none".
		/// </summary>
		ON_QUIT,			// Only, ever when exiting the game.
		ON_LEVEL_LOADED,	// Every time a new level has been loaded.
		ON_LEVEL_UNLOADED,	// Just before a level is unloaded.
		ON_HIDE				// Every time the popup is hidden.
	}

	/// <summary>
	/// All possible instantiation modes.
	/// </summary>
	public enum CreationMode {
		/// <summary>
		/// ON_INIT is also what ParseCreationMode returns for empty or unrecognised input, so a
		/// misspelled mode in the data file creates the popup at startup.
		/// </summary>
		ON_INIT,					// As soon as the menu is loaded. Will last until quitting the game or until Destruction Mode is triggered.
		/// <summary>
		/// PopupManager creates these both in Init and in OnLevelUnloadingStarted; CreatePopup
		/// skips an existing instance, so there is never a duplicate.
		/// </summary>
		ON_INIT_OR_LEVEL_UNLOADED,  // As soon as the menu is loaded or right before a level is unloaded. Useful for recycling some popups like Sell Pet Confirmation.
		ON_LEVEL_LOADED,			// Every time a new level has been loaded. Will persist until Destruction Mode is triggered.
		ON_LEVEL_UNLOADED,			// Just before a level is unloaded. Will persist until Destruction Mode is triggered.
		/// <summary>
		/// Created by PopupManager.Show or Back whenever the stored reference is null; no lifecycle
		/// event creates it.
		/// </summary>
		ON_SHOW						// Every time the popup is shown. Useful for popups used isolated on menus (like the daily reward popup, pet levelling in the Roster, etc.)
	}

	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	protected const float APPEAR_ANIMATION_SCALE = 1.01f;
	/// <summary>
	/// Length of the appearing scale pulse in unscaled seconds, so it still runs while the game is
	/// paused or slowed.
	/// </summary>
	protected const float APPEARING_DURATION = 0.25f;
	/// <summary>
	/// With zero, a DISAPPEARING state ends on its first Update tick, since any timer value is at
	/// least 0.
	/// </summary>
	protected const float DISAPPEARING_DURATION = 0f;
	protected const string SHOW_SOUND_ID = "Sound/Menus/PopupOpen";
	protected const string HIDE_SOUND_ID = "Sound/Menus/PopupClose";

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// Display state
	protected DisplayState m_displayState;
	/// <summary>
	/// Reset to zero on every state change and advanced by unscaled time, so it measures seconds
	/// spent in the current state.
	/// </summary>
	protected float m_displayTimer;

	// References
	protected PopupManager m_popupManager;
	protected UIPanel m_panel;

	// Internal logic
	protected ClosedCallback m_callback;
	/// <summary>
	/// Guards OnInit so it runs once per instance even when Init is called again.
	/// </summary>
	protected bool m_initialized;
	protected EventDelegate m_eventDelegate;

	//------------------------------------------------------------------------//
	// ABSTRACT METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Initialize the popup. To be implemented by heirs.
	/// </summary>
	protected abstract void OnInit();

	/// <summary>
	/// The popup is about to be shown. To be implemented by heirs.
	/// </summary>
	/// <param name="_param">Optional string parameter/s passed to the popup.</param>
	protected abstract void OnShow(string[] _param);

	/// <summary>
	/// The popup has been hidden. To be implemented by heirs.
	/// </summary>
	protected abstract void OnHide();

	/// <summary>
	/// Called every frame while the popup is showing. To be implemented by heirs.
	/// </summary>
	protected abstract void OnUpdate();

	/// <summary>
	/// One of the buttons has been clicked. To be implemented by heirs.
	/// </summary>
	/// <param name="_name">The name of the button that has been clicked.</param>
	protected abstract void OnButtonClicked(string _name);

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Called on the first frame.
	/// </summary>
	public virtual void Awake() {
		// Store references for performance
		m_panel = GetComponent<UIPanel>();

		// Create the delegate to catch all the buttons in the popup
		m_eventDelegate = new EventDelegate(this.OnClick);

		// Subscribe to all buttons' events
		UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
		// The inactive children are included so buttons that start hidden are wired too; one
		// shared delegate serves every button, and OnClick tells them apart by name.
		foreach(UIButton button in buttons) {
			// Link delegate for this button's OnClick event
			button.onClick.Add(m_eventDelegate);
		}

		// Get a reference to the popup manager
		m_popupManager = GameObject.FindObjectOfType<PopupManager>();
	}

	/// <summary>
	/// Initialize the popup.
	/// </summary>
	public virtual void Init() {
		// Notify labels a text change is about to happen
		UILabel[] labels = GetComponentsInChildren<UILabel>(true);
		// Labels are marked changed on every Init, not just the first, so text refreshes even when
		// OnInit is skipped.
		foreach(UILabel label in labels) {
			label.MarkAsChanged();
		}

		// Let implementation do it's thing
		if(!m_initialized) OnInit();

		// Save state
		m_initialized = true;
	}

	/// <summary>
	/// Show the popup.
	/// </summary>
	/// <param name="_callback">Function to be called once the popup is closed</param>
	/// <param name="_param">Optional string parameters to be returned on the callback and return the result of the popup</param>
	/// <param name="_immediate">Whether to show the popup instantly (skipping animations) or not.</param>
	public virtual void Show(ClosedCallback _callback = null, string[] _param = null, bool _immediate = false) {
		// Check if there is any new callback
		if(_callback != null) {
			// A null callback keeps the previous one, so PopupManager.Back re-shows a popup with
			// the callback its caller first gave it.
			m_callback = _callback;
		}

		// Always show the top bar when a popup is shown
		TopBar.Instance.currenciesOnTop = false;

		// Have implementation act on the event
		OnShow(_param);

		// Activate popup
		NGUITools.SetActive(this.gameObject, true);

		// Notify manager
		EventManager.RaiseOnPopupShown(this);

		// Audio
		Fabric.EventManager.Instance.PostEvent(showSoundID, Fabric.EventAction.PlaySound, this.gameObject);

		// Program next display state
		if(_immediate) {
			// SHOWING resets scale to one and lets OnUpdate take input on the next frame, skipping
			// the pulse.
			SetDisplayState(DisplayState.SHOWING);
		} else {
			// While APPEARING, OnUpdate is not called, so back-button handling only starts once
			// the pulse is over.
			SetDisplayState(DisplayState.APPEARING);
		}
	}

	/// <summary>
	/// Hide the popup.
	/// </summary>
	/// <param name="_immediate">Whether to hide the popup instantly (skipping animations) or not.</param>
	public virtual void Hide(bool _immediate = false) {
		// Program next display state
		if(_immediate) {
			// Both branches go straight to HIDDEN, so _immediate has no effect and the
			// DISAPPEARING state is never entered from here.
			SetDisplayState(DisplayState.HIDDEN);
		} else {
			SetDisplayState(DisplayState.HIDDEN);
		}
	}

	/// <summary>
	/// NGUI update tick.
	/// </summary>
	public virtual void Update() {
		// Update timer
		m_displayTimer += Time.unscaledDeltaTime;

		// Do things depending on the current state
		switch(m_displayState) {
			case DisplayState.HIDDEN: {
				// Nothing to do!
			} break;

			// Scale pulses between 1 and 1.01 over 0.25 s; the clamp mode holds the end value if
			// the timer overshoots.
			case DisplayState.APPEARING: {
				// Pulse scale
				transform.localScale = Vector3.one * Pulse.Apply(1f, APPEAR_ANIMATION_SCALE, m_displayTimer, APPEARING_DURATION, PulseType.BLIP_EARLY, PulseMode.CLAMP, 1);

					// Check if animation is finished, go to next stage
					if (m_displayTimer >= APPEARING_DURATION) {
						// The timer check comes after the scale is applied, so the final frame
						// still draws the pulse before SHOWING resets scale to one.
						SetDisplayState(DisplayState.SHOWING);
					}
			} break;

			// Subclasses read input in OnUpdate, so it runs only in this state.
			case DisplayState.SHOWING: {
				// User stuff
				OnUpdate();
			} break;

			case DisplayState.DISAPPEARING: {
				// Check if animation is finished, go to next stage
				if(m_displayTimer >= DISAPPEARING_DURATION) {
					SetDisplayState(DisplayState.HIDDEN);
				}
			} break;
		}
	}

	/// <summary>
	/// One of the buttons on the popup has been clicked.
	/// </summary>
	public void OnClick() {
		// UIButton.current is only set while NGUI is dispatching a click, so this relies on
		// OnClick being reached through the delegate added in Awake.
		string btnName = UIButton.current.name;
		OnButtonClicked(btnName);

		// Notify the game
		EventManager.RaiseOnPopupButtonPressed(this, btnName);
	}

	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Set new display state.
	/// </summary>
	/// <param name="_state">Target display state.</param>
	protected void SetDisplayState(DisplayState _state) {
		// Store new state
		m_displayState = _state;
		// Every transition restarts the timer, including a change into the same state.
		m_displayTimer = 0f;

		// Additional one-frame actions
		switch(m_displayState) {
			// OnHide runs before deactivation, and the hidden event is raised after, so listeners
			// see the object already inactive.
			case DisplayState.HIDDEN: {
				// User stuff
				OnHide();

				// Desactivate popup
				NGUITools.SetActive(this.gameObject, false);

				// Notify manager
				EventManager.RaiseOnPopupHidden(this);
			} break;

			// Starting from scale one means a repeat Show does not inherit a half-finished pulse.
			case DisplayState.APPEARING: {
				// Ensure we're sending the popup at its source scale
				transform.localScale = Vector3.one;
			} break;

			case DisplayState.SHOWING: {
				// Ensure the popup is at the target scale
				transform.localScale = Vector3.one;
			} break;

			case DisplayState.DISAPPEARING: {
				// Nothing to do!
			} break;
		}
	}

	/// <summary>
	/// Get the sound ID for the show event.
	/// </summary>
	protected virtual string showSoundID { get {return SHOW_SOUND_ID;} }

	/// <summary>
	/// Get the sound ID for the hide event.
	/// </summary>
	protected virtual string hideSoundID { get {return HIDE_SOUND_ID;} }

	/// <summary>
	/// Check whether a given entry of the parameter array matches a name.
	/// </summary>
	/// <returns><c>true</c>, if param string matches the name <c>false</c> otherwise.</returns>
	/// <param name="_param">String param array.</param>
	/// <param name="_name">Name that will be compared to the parameter.</param>
	/// <param name="_index">Index to be checked on the parameter array.</param>
	/// <param name="_ignoreCase">Whether to ignore case when comparing both strings.</param>
	protected static bool CheckParam(string[] _param, string _name, int _index = 0, bool _ignoreCase = true) {
		// Safety checks
		if(_param == null
		|| _param.Length <= _index
		|| string.IsNullOrEmpty(_name)
		|| string.IsNullOrEmpty(_param[_index])) {
			// Out-of-range index, null array, or empty name or entry all count as no match rather
			// than an exception.
			return false;
		}

		// Compare params
		if(_ignoreCase) {
			// ToLower uses the current culture, so case folding can differ between device locales.
			return _param[_index].ToLower() == _name.ToLower();
		} else {
			return _param[_index] == _name;
		}
	}

	/// <summary>
	/// Converts a string into a creation mode enum value.
	/// </summary>
	/// <returns>The converted value, <see cref="CreationMode.ON_INIT"/> if the input string cannot be recognized (default mode).</returns>
	/// <param name="s">The string to be parsed.</param>
	public static CreationMode ParseCreationMode(string s) {
		// Null check
		if(string.IsNullOrEmpty(s)) {
			return CreationMode.ON_INIT;	// Default mode!
		}

		// Parse it!
		switch(Utils.NormalizedString(s)) {
			// Input passes through Utils.NormalizedString first, so each case lists the spellings
			// accepted from the data file.
			case "init":
			case "oninit": return CreationMode.ON_INIT;
			case "oninitorlevelunloaded":
			case "initorlevelunloaded":
			// "initorunload" is a short alias for the same mode.
			case "initorunload": return CreationMode.ON_INIT_OR_LEVEL_UNLOADED;
			case "levelloaded":
			case "onlevelloaded":
			case "levelstarted":
			case "onlevelstarted": return CreationMode.ON_LEVEL_LOADED;
			case "levelunloaded":
			case "onlevelunloaded":
			case "levelended":
			case "onlevelended": return CreationMode.ON_LEVEL_UNLOADED;
			case "show":
			case "onshow": return CreationMode.ON_SHOW;
		}

		// Default case
		return CreationMode.ON_INIT;
	}

	/// <summary>
	/// Converts a string into a destruction mode enum value.
	/// </summary>
	/// <returns>The converted value, <see cref="DestructionMode.ON_QUIT"/> if the input string cannot be recognized (default mode).</returns>
	/// <param name="s">The string to be parsed.</param>
	public static DestructionMode ParseDestructionMode(string s) {
		// Null check
		if(string.IsNullOrEmpty(s)) {
			return DestructionMode.ON_QUIT;	// Default mode!
		}

		// Parse it!
		switch(Utils.NormalizedString(s)) {
			case "quit":
			case "onquit":
			case "never":
			// "never" and "none" map to ON_QUIT because such popups live until the game exits.
			case "none": return DestructionMode.ON_QUIT;	// Using "never" as a synonim
			case "levelloaded":
			case "onlevelloaded":
			case "levelstarted":
			case "onlevelstarted": return DestructionMode.ON_LEVEL_LOADED;
			case "levelunloaded":
			case "onlevelunloaded":
			case "levelended":
			case "onlevelended": return DestructionMode.ON_LEVEL_UNLOADED;
			case "hide":
			case "onhide": return DestructionMode.ON_HIDE;
		}

		// Default case
		return DestructionMode.ON_QUIT;
	}
}

using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Base class for any menu screen in the game.
/// Main responsabilities:
/// - Manage any event triggered in the menu (user input)
/// - Whenever an event is received, delegate it to the proper manager(s)
/// - If you need any logic to be executed, consider doing it meanwhile any animation is shown, not before 
/// </summary>
[RequireComponent(typeof(UIPanel))]
public abstract class MenuScreen : MonoBehaviour 
{
	//------------------------------------------------------------------//
	// ENUMS															//
	//------------------------------------------------------------------//
	public enum CreationMode {
		/// <summary>
		/// Parsed from the "create" attribute; a missing or unknown value becomes ON_INIT.
		/// </summary>
		ON_INIT = 0,
        ON_INIT_OR_LEVEL_UNLOADED,
		ON_LEVEL_LOADED,
		ON_LEVEL_UNLOADED,
		ON_SHOW
	};

	/// <summary>
	/// Parsed from the "destroy" attribute. ON_QUIT screens are never destroyed by the manager
	/// itself.
	/// </summary>
	public enum DestructionMode {
		ON_QUIT = 0,
		ON_LEVEL_LOADED,
		ON_LEVEL_UNLOADED,
		ON_HIDE
	};


	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// Owner manager
	protected MenuManager m_menuManager;
	
	// References
	protected UIPanel m_panel;

	// Other attributes
	protected bool m_initialized = false;
	/// <summary>
	/// One delegate is shared by all buttons; OnClick finds out which button fired through
	/// UIButton.current.
	/// </summary>
	protected EventDelegate m_eventDelegate;

	
	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Called once upon object creation.
	/// </summary>
	public virtual void Awake() {

	}

	/// <summary>
	/// Initializer.
	/// </summary>
	public virtual void Init() {
		// Get owner manager
		m_menuManager = GameObject.FindObjectOfType<MenuManager>();

		// Get components
		m_panel = GetComponent<UIPanel>();

		// Register all internal events
		m_eventDelegate = new EventDelegate(OnClick);
		// Passing true includes inactive children, so buttons under hidden sub-objects are
		// registered too.
		UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
		for(int i = 0; i < buttons.Length; i++) {
			buttons[i].onClick.Add(m_eventDelegate);
		}

		// Initialize localizable labels
		UILabel[] labels = GetComponentsInChildren<UILabel>(true);
		for(int i = 0; i < labels.Length; i++) {
			// Forces every label, inactive ones included, to rebuild once the screen exists.
			labels[i].MarkAsChanged();
		}

		// If screen hasn't been initialized yet, do the subclass' initialization too
		if(!m_initialized) {
			// OnInit runs only once per instance, even if Init is called again.
			OnInit();
		}
		m_initialized = true;

	}

	//------------------------------------------------------------------//
	// SPECIALIZED METHODS												//
	//------------------------------------------------------------------//
	/// <summary>
	/// Called once at the initialization of the screen.
	/// Use it to initialize any custom value of the screen.
	/// </summary>
	protected abstract void OnInit();

	/// <summary>
	/// Called every time the screen is shown.
	/// Define the custom animations to be played once the screen has been shown.
	/// </summary>
	/// <param name="param">Optional params.</param>
	protected abstract void OnShow(string[] param);

	/// <summary>
	/// Called every time the screen is hidden.
	/// Define the custom animations to be played once the screen has been hidden.
	/// </summary>
	protected abstract void OnHide();


	/// <summary>
	/// Called every time some button is pressed.
	/// </summary>
	/// <param name="name">Name of the pressed button.</param>
	protected abstract void OnButtonClicked(string name);

	//------------------------------------------------------------------//
	// METHODS															//
	//------------------------------------------------------------------//
	/// <summary>
	/// Show the screen.
	/// </summary>
	public virtual void Show(string[] param = null) {
		// Let the subclass do it's thing (define animations, etc.)
		OnShow(param);

        // Enable the panel
        NGUITools.SetActive(gameObject, true);

		// Tell the world the screen has been shown
		EventManager.RaiseOnMenuScreenShown(this);
	}
	
	/// <summary>
	/// Hide the screen.
	/// </summary>
	public virtual void Hide() {
		// Let the subclass do it's thing (define animations, etc.)
		OnHide();

        // Disable the panel
        NGUITools.SetActive(gameObject, false);

		// Tell the world the screen has been hidden
		EventManager.RaiseOnMenuScreenHidden(this);
	}
	
	/// <summary>
	/// A back navigation is being asked for this screen.
	/// </summary>
	/// <returns><c>true</c>, if we want to handle the navigation, <c>false</c> otherwise.</returns>
	public virtual bool OnBackNavigation() {
		// Returning false keeps this screen shown and the stack unchanged, while Back still
		// reports true.
		return true;
	}

	/// <summary>
	/// Generic method called internally when a button in the screen is clicked.
	/// </summary>
	public void OnClick() {
		// UIButton.current is only set while NGUI dispatches a click, so this method is meant to
		// run only from a button's onClick.
		string buttonName = UIButton.current.name;
		
        // Let subclass handle it
		OnButtonClicked(buttonName);

        // Tell the world the button has been pressed
        EventManager.RaiseOnMenuButtonPressed(this, buttonName);
	}
	


	protected virtual bool IsInputEnabled() {
		// Input is enabled only when none of these overlays is blocking it. A missing or destroyed
		// instance tests false and does not block.
		return (!TutorialManager.Instance || !TutorialManager.Instance.blockInput) && (!PopupManager.Instance || !PopupManager.Instance.showing) && (!ConnectionErrorNotification.Instance || !ConnectionErrorNotification.Instance.showing) && (!MenuConnectingOverlay.Instance || !MenuConnectingOverlay.Instance.showing) && (!MenuErrorOverlay.Instance || !MenuErrorOverlay.Instance.showing);
	}

    //------------------------------------------------------------------//
    // UTILS															//
    //------------------------------------------------------------------//    
    /// <summary>
    /// Check whether the indexth param of a list matches the given one.
    /// Will be true only of the given param is not null or empty.
    /// </summary>
    /// <param name="param">List of params to be checked.</param>
    /// <param name="name">Target value to be checked.</param>
    /// <param name="index">Position inside the list of the param to be checked.</param>
    /// <param name="ignoreCase">Whether we want case insensitive comparison.</param>
    protected static bool CheckParam(string[] param, string name, int index = 0, bool ignoreCase = true) {
        // False for a null list, an index past the end, or an empty name or entry, so two empty
        // strings never match.
        if(param == null || param.Length <= index || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(param[index])) {
            return false;
        }
        
        if(ignoreCase) {
            return param[index].ToLower() == name.ToLower();
        }

        return param[index] == name;
    }

    /// <summary>
    /// Parse a string value to a CreationMode value.
    /// </summary>
    /// <param name="s">String to be parsed.</param>
    public static CreationMode ParseCreationMode(string s) {
        // Cancel if string is empty
        if (string.IsNullOrEmpty(s)) return CreationMode.ON_INIT;

        // Depending on normalized string value
        switch(Utils.NormalizedString(s)) {
            // Labels are lowercase with no separators; they match only what Utils.NormalizedString
            // returns.
            case "init":
            case "oninit":
                return CreationMode.ON_INIT;

            case "oninitorlevelunloaded":
            case "initorlevelunloaded":
            case "initorunload":
                return CreationMode.ON_INIT_OR_LEVEL_UNLOADED;

            case "levelloaded":
            case "onlevelloaded":
            case "levelstarted":
            case "onlevelstarted":
                return CreationMode.ON_LEVEL_LOADED;

            case "levelunloaded":
            case "onlevelunloaded":
            case "levelended":
            case "onlevelended":
                return CreationMode.ON_LEVEL_UNLOADED;

            case "show":
            case "onshow":
                return CreationMode.ON_SHOW;

            default:
                // A misspelled mode falls back silently here, so the screen is created at startup.
                return CreationMode.ON_INIT;
        }
    }

    /// <summary>
    /// Parse a string value to a DestructionMode value.
    /// </summary>
    /// <param name="s">String to be parsed.</param>
    public static DestructionMode ParseDestructionMode(string s) {
        // Cancel if string is empty
        if (string.IsNullOrEmpty(s)) return DestructionMode.ON_QUIT;

        // Depending on normalized string value
        switch(Utils.NormalizedString(s)) {
            case "quit":
            case "onquit":
            // "never" and "none" map here because ON_QUIT screens are never destroyed by the
            // manager.
            case "never":
            case "none":
                return DestructionMode.ON_QUIT;

            case "levelloaded":
            case "onlevelloaded":
            case "levelstarted":
            case "onlevelstarted":
                return DestructionMode.ON_LEVEL_LOADED;

            case "levelunloaded":
            case "onlevelunloaded":
            case "levelended":
            case "onlevelended":
                return DestructionMode.ON_LEVEL_UNLOADED;

            case "hide":
            case "onhide":
                return DestructionMode.ON_HIDE;

            default:
                // An unknown mode falls back silently here, so the screen is kept alive.
                return DestructionMode.ON_QUIT;
        }
    }
}

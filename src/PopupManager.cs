using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Central manager handling all popup navigation by spawning new popups, keeping track of the last one opened and handling the back action.
/// The actual popups are completely unknown to the popup manager itself and are driven by the Popups.xml file.
/// </summary>
public class PopupManager : ManagerBase {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const string XML_PATH = "XML/UI/Popups.xml";		// Where to find "popups.xml"
														
	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// References
	private UIPanel m_panel = null;
	/// <summary>
	/// The dim backdrop shared by all popups; Update shows it only while the navigation stack is
	/// non-empty.
	/// </summary>
	private GameObject m_background = null;
	/// <summary>
	/// Parent of every instantiated popup; CreatePopup resets local scale and position relative to
	/// it.
	/// </summary>
	private Transform m_popupContainer = null;

	// Internal logic
	private Dictionary<string, PopupProperties> m_properties = new Dictionary<string, PopupProperties>();
	/// <summary>
	/// Holds a key for every popup in the data file from Init onward; a null value means listed but
	/// not currently instantiated.
	/// </summary>
	private Dictionary<string, PopupBase> m_popups = new Dictionary<string, PopupBase>();
	/// <summary>
	/// Top is the popup on screen; lower entries are the ones Back returns to.
	/// </summary>
	private Stack<string> m_navigationStack = new Stack<string>();

	//------------------------------------------------------------------------//
	// MEMBERS GETTERS/SETTERS												  //
	//------------------------------------------------------------------------//
	// SINGLETON IMPLEMENTATION ////////////////////////////////////
	// Simple implementation
	private static PopupManager m_instance = null;
	/// <summary>
	/// The first manager to wake is kept; later instances do not replace it.
	/// </summary>
	public static PopupManager Instance {
		get { return m_instance; }
	}

	public PopupBase GetCurrentPopup() {
		if(m_navigationStack.Count > 0) {
			// The value can be null if the popup on top was destroyed by a level event while still
			// on the stack.
			return m_popups[m_navigationStack.Peek()];
		} else {
			return null;
		}
	}

	public string currentPopupName {
		get {
			// Empty string rather than null when nothing is showing.
			return m_navigationStack.Count > 0 ? m_navigationStack.Peek() : string.Empty;
		}
	}

	public bool showing {
		get {
			return m_navigationStack.Count > 0;
		}
	}

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Called on first frame.
	/// </summary>
	public void Awake() {
		// Singleton pattern
		if(m_instance == null) {
			m_instance = this;
		}
	}

	/// <summary>
	/// Called when the manager is enabled.
	/// </summary>
	public void OnEnable() {
		// Subscribe to some events
		EventManager.OnLevelLoadingStarted += OnLevelLoadingStarted;
		EventManager.OnLevelUnloadingStarted += OnLevelUnloadingStarted;
	}

	/// <summary>
	/// Called when the manager is disabled.
	/// </summary>
	public void OnDisable() {
		// Unsubscribe from events
		EventManager.OnLevelLoadingStarted -= OnLevelLoadingStarted;
		EventManager.OnLevelUnloadingStarted -= OnLevelUnloadingStarted;
	}

	/// <summary>
	/// Initialize the manager and prepare all the popups.
	/// </summary>
	public override void Init() {
		// Reference to own components
		m_panel = GetComponent<UIPanel>();
		// Init may be called again on the same instance; adding to m_properties would then throw
		// on duplicate names.
		Utils.BindGameObject(ref m_background, "Background", transform);
		Utils.BindTransform(ref m_popupContainer, "PopupsContainer", transform);

		// Load data from the XML file
		XmlDocument xmlDoc;
		try {
			// If the file cannot be loaded Init returns early, m_initialized stays false, and
			// Update never touches the backdrop.
			xmlDoc = Utils.GetXMLDocument(XML_PATH);
		} catch(System.Exception) {
			// Something went wrong, close the system
			return;
		}

		// Each Popups/Popup element becomes one entry; two with the same name make Dictionary.Add
		// throw.
		XmlNodeList popups = xmlDoc.SelectNodes("Popups/Popup");
		foreach(XmlNode p in popups) {
			// Create the new popup
			PopupProperties properties = new PopupProperties(p);
			// An entry whose name attribute is missing is stored under the empty-string key.
			m_properties.Add(properties.name, properties);
			// A null placeholder registers the name, so Show accepts it and creates the popup on
			// first use.
			m_popups.Add(properties.name, null);
		}

		// Hide the dim background
		m_background.SetActive(false);

		// Create all popups that need to persist
		m_panel.alpha = 1f;
		foreach(PopupProperties p in m_properties.Values) {
			if(p.creationMode == PopupBase.CreationMode.ON_INIT || p.creationMode == PopupBase.CreationMode.ON_INIT_OR_LEVEL_UNLOADED) {
				// ON_INIT_OR_LEVEL_UNLOADED popups are created here too, and again on level unload
				// if they were destroyed.
				CreatePopup(p.name);
			}
		}

		// Done!
		m_initialized = true;
	}

	/// <summary>
	/// Global manager tick.
	/// </summary>
	public void Update() {
		// Background visibility handled here
		if(m_initialized) {
			// Checked every frame, so the backdrop follows the stack with no bookkeeping in Show,
			// Back or Close.
			m_background.SetActive(m_navigationStack.Count > 0);
		}
	}

	/// <summary>
	/// Get a specific popup.
	/// </summary>
	/// <returns>The popup reference.</returns>
	/// <param name="_name">The popup's name as defined in the Popups.xml file.</param>
	public PopupBase GetPopup(string _name) {
		// Null check
		if(m_popups.ContainsKey(_name)) {
			// Null for a popup that is listed in the data file but not yet created or already
			// destroyed.
			return m_popups[_name];
		}

		// Default case
		return null;
	}

	/// <summary>
	/// Close all currently opened popups.
	/// </summary>
	public void Close() {
		// Back-track the navigation stack
		while(m_navigationStack.Count > 0) {
			// Check creation flags and force-hide the popup
			// Popup may be null in the edge case of the level being unloaded right after this call because of it's destruction mode
			if(!string.IsNullOrEmpty(m_navigationStack.Peek()) && m_popups.ContainsKey(m_navigationStack.Peek()) && m_popups[m_navigationStack.Peek()] != null) {
				// The name is looked up again after the hide because OnHide or the hidden event
				// can change state.
				m_popups[m_navigationStack.Peek()].Hide(false);
			}

			// Check destruction flags
			if(m_properties[m_navigationStack.Peek()].destructionMode == PopupBase.DestructionMode.ON_HIDE) {
				// Destroy the popup
				DestroyPopup(m_navigationStack.Peek());
			}

			// Do the pop!
			m_navigationStack.Pop();
		}
	}

	/// <summary>
	/// Show a popup.
	/// </summary>
	/// <param name="_name">The popup's name as defined in the Popups.xml file.</param>
	/// <param name="_callback">Function to be called once the popup is closed.</param>
	/// <param name="_param">Optional string parameters to be returned on the callback and return the result of the popup.</param>
	/// <param name="_resetNavigation">If <c>true</c>, discard all previous navigation. Useful when the called popup is the root of a menu.</param>
	public void Show(string _name, PopupBase.ClosedCallback _callback, string[] _param, bool _resetNavigation = false) {
		// Null check
		if(string.IsNullOrEmpty(_name) || !m_popups.ContainsKey(_name)) {
			// Names missing from the data file are ignored silently rather than created.
			return;
		}

		// If the popup does not exist (for instance if it has been destroyed due to DestructionMode.ON_HIDE), create it now
		if(!m_popups.ContainsKey(_name) || m_popups[_name] == null) {
			// Created popups start hidden through CreatePopup, and the Show just below activates
			// them.
			CreatePopup(_name);
		}

		// Push the new popup
		// Hide previous popup, if any
		if(m_navigationStack.Count > 0) {
			// The previous popup is hidden before the new one shows, so only the top of the stack
			// is ever visible.
			if(m_popups[m_navigationStack.Peek()] != null) {
				m_popups[m_navigationStack.Peek()].Hide();
			}

			// Check destruction flags
			if(m_properties[m_navigationStack.Peek()].destructionMode == PopupBase.DestructionMode.ON_HIDE && m_navigationStack.Peek() != _name) {
				// Destroy the popup
				DestroyPopup(m_navigationStack.Peek());
			}
		}

		// Show new popup
		m_popups[_name].Show(_callback, _param);

		// Reset menu if requested
		if(_resetNavigation) {
			// The stack is cleared after the previous popup is hidden, so resetting does not leave
			// it on screen.
			m_navigationStack.Clear();
		}

		// Update navigation
		m_navigationStack.Push(_name);
	}

	/// <summary>
	/// Show a popup.
	/// </summary>
	/// <param name="_name">The popup's name as defined in the Popups.xml file.</param>
	/// <param name="_callback">Function to be called once the popup is closed.</param>
	/// <param name="_param">Optional string parameter to be returned on the callback and return the result of the popup.</param>
	/// <param name="_resetNavigation">If <c>true</c>, discard all previous navigation. Useful when the called popup is the root of a menu.</param>
	public void Show(string _name, PopupBase.ClosedCallback _callback = null, string _param = null, bool _resetNavigation = false) {
		// An empty or null parameter becomes a null array, which popups treat as "no parameter".
		Show(_name, _callback, string.IsNullOrEmpty(_param) ? null : new string[]{ _param }, _resetNavigation);
	}

	/// <summary>
	/// Show a popup.
	/// </summary>
	/// <param name="_name">The popup's name as defined in the Popups.xml file.</param>
	/// <param name="_callback">Function to be called once the popup is closed.</param>
	/// <param name="_resetNavigation">If <c>true</c>, discard all previous navigation. Useful when the called popup is the root of a menu.</param>
	public void Show(string _name, PopupBase.ClosedCallback _callback, bool _resetNavigation) {
		// Calling this with a null callback keeps whatever callback the popup already held.
		Show(_name, _callback, string.Empty, _resetNavigation);
	}

	/// <summary>
	/// Show a popup.
	/// </summary>
	/// <param name="_name">The popup's name as defined in the Popups.xml file.</param>
	/// <param name="_param">Optional string parameter to be returned on the callback and return the result of the popup.</param>
	/// <param name="_resetNavigation">If <c>true</c>, discard all previous navigation. Useful when the called popup is the root of a menu.</param>
	public void Show(string _name, string _param, bool _resetNavigation = false) {
		Show(_name, null, string.IsNullOrEmpty(_param) ? null : new string[]{ _param }, _resetNavigation);
	}

	/// <summary>
	/// Hide the current popup if it's in a hidable state. Will revert to the previous popup, if any.
	/// </summary>
	/// <returns><c>true</c> if there was something to hide, <c>false</c> otherwise.</returns>
	public bool Back() {
		// Check navigation stack
		if(m_navigationStack.Count <= 0) {
			// Returns false with nothing to close, so callers can let the back key fall through to
			// other handling.
			return false;
		}

		// Hide current popup
		if(m_popups[m_navigationStack.Peek()] != null) {
			m_popups[m_navigationStack.Peek()].Hide();
		}

		// Check destruction flags
		if(m_properties[m_navigationStack.Peek()].destructionMode == PopupBase.DestructionMode.ON_HIDE) {
			// Destroy the popup
			DestroyPopup(m_navigationStack.Peek());
		}

		// Pop stack
		m_navigationStack.Pop();

		// Show previous popup (if any!)
		if(m_navigationStack.Count > 0) {
			// If the popup does not exist (for instance if it has been destroyed due to DestructionMode.ON_HIDE), create it now
			if(m_popups[m_navigationStack.Peek()] == null) {
				// The previous popup may have been destroyed while covered, so it is rebuilt
				// before showing.
				CreatePopup(m_navigationStack.Peek());
			}

			// Show it!
			m_popups[m_navigationStack.Peek()].Show();
		}

		// Done!
		return true;
	}

	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Instantiate a popup, set it up and initialize it.
	/// </summary>
	/// <param name="_name">The name of the popup to be created, must be defined in the Popups.xml file.</param>
	private void CreatePopup(string _name) {
		// Null check
		if(string.IsNullOrEmpty(_name) || !m_properties.ContainsKey(_name)) {
			// Names not in the data file are ignored; this also makes a missing prefab entry a
			// no-op rather than a throw.
			return;
		}

		// Don't create the popup again if it already exists
		if(m_popups.ContainsKey(_name) && m_popups[_name] != null) {
			// Makes creation idempotent, which the level load and unload handlers rely on.
			return;
		}

		// Instantiate the popup
		GameObject clone = Resources.Load(m_properties[_name].prefab) as GameObject;
		// Resources.Load returns null when the prefab path is wrong, and instantiating a null
		// object throws.
		clone = GameObject.Instantiate<GameObject>(clone);
		// The object is renamed to the popup key, and RevivePopup reports gameObject.name as the
		// analytics source screen.
		clone.name = _name;

		// Set parent and transformation
		clone.transform.parent = m_popupContainer;
		clone.transform.localScale = Vector3.one;
		clone.transform.localPosition = Vector3.zero;

		// Initialize popup
		PopupBase popup = clone.GetComponent<PopupBase>();
		m_popups[_name] = popup;
		// Init runs before the first Hide so references bound in OnInit exist by the time OnHide
		// is called.
		popup.Init();

		// Disable it until it requires being shown
		popup.Hide(false);
	}

	/// <summary>
	/// Destroy a popup.
	/// </summary>
	/// <param name="_name">The name of the popup to be destroyed, must be defined in the Popups.xml file.</param>
	private void DestroyPopup(string _name) {
		// Null check
		if(string.IsNullOrEmpty(_name) || !m_properties.ContainsKey(_name)) {
			return;
		}

		// Destroy popup if it exists
		if(m_popups.ContainsKey(_name) && m_popups[_name] != null) {
			// Destroy is deferred to the end of the frame, but the entry is cleared now so later
			// calls see it as gone.
			GameObject.Destroy(m_popups[_name].gameObject);
			m_popups[_name] = null;
		}
	}

	/// <summary>
	/// A new level is about to be loaded. Create/Destroy any popup if needed.
	/// </summary>
	private void OnLevelLoadingStarted() {
		// Create/Destroy any popup
		foreach(string name in m_properties.Keys) {
			// Destruction is tested first, so a popup whose destruction and creation modes both
			// match this event is only destroyed.
			if(m_properties[name].destructionMode == PopupBase.DestructionMode.ON_LEVEL_LOADED) {
				DestroyPopup(name);
			} else if(m_properties[name].creationMode == PopupBase.CreationMode.ON_LEVEL_LOADED) {
				CreatePopup(name);
			}
		}
	}

	/// <summary>
	/// Current level is about to be unloaded. Create/Destroy any popup if needed.
	/// </summary>
	private void OnLevelUnloadingStarted() {
		// Create/Destroy any popup
		foreach(string name in m_properties.Keys) {
			// With both modes matching, the popup is destroyed and not recreated in the same pass.
			if(m_properties[name].destructionMode == PopupBase.DestructionMode.ON_LEVEL_UNLOADED) {
				DestroyPopup(name);
			} else if(m_properties[name].creationMode == PopupBase.CreationMode.ON_LEVEL_UNLOADED || m_properties[name].creationMode == PopupBase.CreationMode.ON_INIT_OR_LEVEL_UNLOADED) {
				// Recreates ON_INIT_OR_LEVEL_UNLOADED popups that a level event or an ON_HIDE
				// destruction removed.
				CreatePopup(name);
			}
		}
	}
}

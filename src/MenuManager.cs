using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Owns every menu screen: reads their definitions once in Init, instantiates them under this
/// object, and tracks back navigation with a stack of screen names.
/// </summary>
public class MenuManager : ManagerBase
{
	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	private const string XML_PATH = "XML/UI/MenuScreens.xml";

	// Instance of the current active panels
	private Dictionary<string, MenuScreenProperties> 	m_properties = new Dictionary<string, MenuScreenProperties>();
	/// <summary>
	/// Holds one key per parsed screen from Init onward; a null value means that screen is defined
	/// but not instantiated right now.
	/// </summary>
	private Dictionary<string, MenuScreen> 				m_menuScreens = new Dictionary<string, MenuScreen>();
	/// <summary>
	/// The top entry is the screen being shown. Lower entries may name screens that were destroyed
	/// on hide, so Back recreates them.
	/// </summary>
	private Stack<string> 								m_navigationStack = new Stack<string>();		// Using this instead of directly using the Unity History Manager because of convenience


	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	private static MenuManager m_instance = null;
	public static MenuManager Instance
	{
		get { return m_instance; }
	}

	/// <summary>
	/// Called once upon object creation.
	/// </summary>
	public void Awake() {
		// The first instance wins; a later MenuManager does not replace it.
		if(m_instance == null) {
			m_instance = this;
		}
	}

	public void OnEnable() {
		// Suscribe to external events
		EventManager.OnLevelLoadingStarted		+= OnLevelLoadingStarted;
		EventManager.OnLevelUnloadingStarted	+= OnLevelUnloadingStarted;
	}

	public void OnDisable() {
		// Unsubscribe from external events
		EventManager.OnLevelLoadingStarted		-= OnLevelLoadingStarted;
		EventManager.OnLevelUnloadingStarted	-= OnLevelUnloadingStarted;
	}
	
	/// <summary>
	/// Initializer
	/// </summary>
	public override void Init()
	{
		// Read XML file
		XmlDocument xmlDoc;
		try {
			xmlDoc = Utils.GetXMLDocument(XML_PATH);
		} catch(Exception) {
			// If the XML cannot be read, no screens are registered and m_initialized stays false.
			return;
		}
		
		// Get all menu screen from XML file
		foreach(XmlNode pScreenNode in xmlDoc.SelectNodes("Screens/Screen"))
		{
			// Initialize panel data
			MenuScreenProperties pProperties = new MenuScreenProperties(pScreenNode);

			// Save it (won't instantiate yet)
			m_properties.Add(pProperties.name ,pProperties);
			// A null placeholder, so every defined name is a key. A duplicate name in the XML
			// makes Add throw and stops Init partway.
			m_menuScreens.Add(pProperties.name, null);
		}

		// Additional initialization
		if(TopBar.Instance != null) {
			TopBar.Instance.Init();
		}

        // Instantiate all the ones that are defined to be created at this point
		foreach(MenuScreenProperties pProperties in m_properties.Values) {
            // ON_INIT_OR_LEVEL_UNLOADED screens are also created here, not only on level unload.
            if( pProperties.creationMode == MenuScreen.CreationMode.ON_INIT ||
                pProperties.creationMode == MenuScreen.CreationMode.ON_INIT_OR_LEVEL_UNLOADED
            ) {
                CreateScreen(pProperties.name);
            }
        }

        m_initialized = true;
	}

	/// <summary>
	/// Called once per frame.
	/// </summary>
	public void Update() {
		// Nothing to do
	}
	
	//------------------------------------------------------------------//
	// METHODS															//
	//------------------------------------------------------------------//
	/// <summary>
	/// Get the active menu panel.
	/// </summary>
	/// <returns>The current active menu screen.</returns>
	public MenuScreen GetCurrentScreen() {
		// Returns null when the top screen was destroyed by a level event after it was shown.
		return (m_navigationStack.Count > 0) ? m_menuScreens[m_navigationStack.Peek()] : null;
	}

	public string currentScreenName {
		// Empty string, not null, when nothing has been shown yet.
		get { return (m_navigationStack.Count > 0) ? m_navigationStack.Peek() : string.Empty; }
	}

	/// <summary>
	/// Get a specific menu screen.
	/// </summary>
	/// <returns>The given menu panel.</returns>
	/// <param name="name">Target screen name.</param>
	public MenuScreen GetScreen(string name) {
		// Also returns null for a defined screen that is not instantiated at the moment.
		if(m_menuScreens.ContainsKey(name)) {
			return m_menuScreens[name];
		}

		return null;
	}

	/// <summary>
	/// Change the current screen for a different one.
	/// </summary>
	/// <param name="name">Name of the screen to be displayed.</param>
	/// <param name="param">Optional parameters for the new screen.</param>
	public void SetScreen(string name, string[] param, bool resetNavigation) {
		// Check parameters
		if(string.IsNullOrEmpty(name) || !m_properties.ContainsKey(name)) {
			// Unknown names are ignored silently; the shown screen and the stack stay unchanged.
			return;
		}
		
		// Create the screen if not available
		if(!m_menuScreens.ContainsKey(name) || m_menuScreens[name] == null) {
			// This is the only creation path for ON_SHOW screens, apart from Back.
			CreateScreen(name);
		}

		// Get current screen
		string currentScreen = (m_navigationStack.Count > 0) ? m_navigationStack.Peek() : null;

		// Take current screen out of the UI and desinstantiate if defined
		if(currentScreen != null) {
			// Just hide it
			if(m_menuScreens[currentScreen] != null) {
				m_menuScreens[currentScreen].Hide();
			}

			// Destroy it if defined that way
			if(m_properties[currentScreen].destructionMode == MenuScreen.DestructionMode.ON_HIDE) {
				DestroyScreen(currentScreen);
			}
		}

		// Show new screen
		if(m_menuScreens[name] == null) {
			CreateScreen(name);
		}
		m_menuScreens[name].Show(param);

		// Store new screen
		// Check whether we have to reset navigation or not
		if(resetNavigation) {
			// Cleared after the old screen is hidden, so the old screen is still closed; only its
			// history is dropped.
			m_navigationStack.Clear();
		}
		// Setting the same screen twice pushes it twice, so Back then returns to that same screen.
		m_navigationStack.Push(name);
	}

	public void SetScreen(string name, string param = null, bool resetNavigation = false) {
		// A null or empty param becomes a null array rather than an array holding one empty
		// element.
		SetScreen(name, string.IsNullOrEmpty(param) ? null : new string[]{ param }, resetNavigation);
	}

	public void SetScreen(string name, bool resetNavigation) {
		SetScreen(name, string.Empty, resetNavigation);
	}


	/// <summary>
	/// Go back to previous screen.
	/// </summary>
	public bool Back() {
		// Only if navigation stack contains more than one screen
		if(m_navigationStack.Count > 1) {
			// Call current screen's OnBackNavigation and check if we must do anything
			if(m_menuScreens[m_navigationStack.Peek()] == null || m_menuScreens[m_navigationStack.Peek()].OnBackNavigation()) {
				// Take current screen out of the UI and desinstantiate if defined
				// Just hide it
				if(m_menuScreens[m_navigationStack.Peek()] != null) {
					m_menuScreens[m_navigationStack.Peek()].Hide();
				}
				
				// Destroy it if defined that way
				if(m_properties[m_navigationStack.Peek()].destructionMode == MenuScreen.DestructionMode.ON_HIDE) {
					// Must run before Pop, because Peek still names the screen being left.
					DestroyScreen(m_navigationStack.Peek());
				}
				
				// Remove current screen from navigation stack
				m_navigationStack.Pop();

				// Create the screen if not available
				if(m_menuScreens[m_navigationStack.Peek()] == null) {
					// The previous screen may have been destroyed when it was hidden (ON_HIDE), so
					// it is rebuilt here.
					CreateScreen(m_navigationStack.Peek());
				}

				// Show prev screen
				m_menuScreens[m_navigationStack.Peek()].Show(null);
			}
			
			// Also returns true when the screen refused the back navigation; in that case the
			// stack is left as it was.
			return true;
		}

		// No more back possibilities :(
		return false;
	}

	/// <summary>
	/// Instantiates the given screen.
	/// </summary>
	/// <param name="name">Target screen's name.</param>
	private void CreateScreen(string name) {
		// Check parameters
		if(string.IsNullOrEmpty(name) || !m_properties.ContainsKey(name)) {
			return;
		}
		
		// Do it just if not already instantiated
		if(m_menuScreens.ContainsKey(name) && m_menuScreens[name] != null) {
			// Idempotent: an already instantiated screen is kept, not duplicated.
			return;
		}

		// Instantiate screen prefab and attach it to the manager
		GameObject screenObj = (GameObject)GameObject.Instantiate(
			UnityEngine.Resources.Load( m_properties[name].prefab ) as GameObject
		);
		// Renamed so the object in the hierarchy matches its screen name.
		screenObj.name = name;

		// Reparenting keeps the world transform, so scale and local position are reset to sit the
		// screen at the manager's origin.
		screenObj.transform.parent = transform;
		screenObj.transform.localScale = Vector3.one;
		screenObj.transform.localPosition = Vector3.zero;

		// The prefab must carry a MenuScreen component, or Init below fails on a null reference.
		MenuScreen menuScreen 	= screenObj.GetComponent<MenuScreen>();
		m_menuScreens[name]		= menuScreen;

		// Call screen initialization and hide it
		menuScreen.Init();
		// Hide also runs OnHide and raises the hidden event for every newly created screen.
		menuScreen.Hide();	// Hide it so no Show animation is played
	}

	/// <summary>
	/// Destroys the given screen.
	/// </summary>
	/// <param name="name">Screen name.</param>
	private void DestroyScreen(string name) {
		// Check parameters
		if(string.IsNullOrEmpty(name) || !m_properties.ContainsKey(name)) {
			return;
		}
		
		// Do it just if not already destroyed
		if(m_menuScreens.ContainsKey(name) && m_menuScreens[name] != null) {
			// Destroy only takes effect at the end of the frame, so the slot is cleared now to let
			// CreateScreen build a fresh instance right away.
			GameObject.Destroy(m_menuScreens[name].gameObject);
			m_menuScreens[name] = null;
		}
	}



    /// <summary>
    /// Level is being loaded
    /// </summary>
    private void OnLevelLoadingStarted() {
        // Destroy all screens that must be destroyed on level lodend/started, create the ones that must be created
        foreach(string screenName in m_properties.Keys) {
            // The destruction mode is checked first: a screen destroyed on this event is never
            // created on the same event.
            if(m_properties[screenName].destructionMode == MenuScreen.DestructionMode.ON_LEVEL_LOADED) {
                DestroyScreen(screenName);
            } else if(m_properties[screenName].creationMode == MenuScreen.CreationMode.ON_LEVEL_LOADED) {
                CreateScreen(screenName);
            }
        }
    }

    /// <summary>
    /// Level is being unloaded
    /// </summary>
    private void OnLevelUnloadingStarted() {
        // Destroy all screens that must be destroyed on level lodend/started, create the ones that must be created
        foreach(string screenName in m_properties.Keys) {
            // Same precedence as on level load. ON_INIT_OR_LEVEL_UNLOADED screens are recreated
            // here after a level ends.
            if(m_properties[screenName].destructionMode == MenuScreen.DestructionMode.ON_LEVEL_UNLOADED) {
                DestroyScreen(screenName);
            } else if(
                m_properties[screenName].creationMode == MenuScreen.CreationMode.ON_LEVEL_UNLOADED ||
                m_properties[screenName].creationMode == MenuScreen.CreationMode.ON_INIT_OR_LEVEL_UNLOADED
            ) {
                CreateScreen(screenName);
            }
        }
    }
}

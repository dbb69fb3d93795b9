using UnityEngine;

/// <summary>
/// Clicking any child in the Scene view selects this root object instead.
/// </summary>
[SelectionBase]
public class LanguageSelectionPopupElement : MonoBehaviour {
	//------------------------------------------------------------------------//
	// DELEGATES															  //
	//------------------------------------------------------------------------//
	public delegate void ClickCallback(LanguageSelectionPopupElement element, string languageID);


	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const string PREFAB_PATH = "Prefabs/UI/General/LanguageSelectionPopupElement";



	/// <summary>
	/// SELECTED disables the button, so the entry for that language cannot be clicked.
	/// </summary>
	public enum DisplayMode {
		NORMAL = 0,
		SELECTED,
	}


	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	private ClickCallback m_clickCallback;
	private UIButton m_button;
	private UILabel m_nameLabel;
	private string m_languageID;


	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	#region Internal
	/// <summary>
	/// Factory method to create a new instance of the popup element.
	/// </summary>
	/// <param name="parent">The transform the new element will be attached to.</param>
	public static LanguageSelectionPopupElement Create(Transform parent, string languageID, LanguageSelectionPopupElement.ClickCallback clickCallback) {		
		// Create instance and attach it to target
		GameObject obj = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		// Setting the parent keeps the world transform; the local values are reset so the element
		// sits at the parent's origin at unit scale.
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;

		// Init script
		LanguageSelectionPopupElement script = obj.AddComponent<LanguageSelectionPopupElement>();
		// Init finishes by deactivating the object, so the element stays hidden until Show is
		// called.
		script.Init(languageID, clickCallback);

		return script;
	}

	/// <summary>
	/// Update the element.
	/// </summary>
	public void SetDisplayMode(LanguageSelectionPopupElement.DisplayMode displayMode) {
		// Set button properties
		m_button.isEnabled = displayMode == DisplayMode.NORMAL;
	}

	/// <summary>
	/// Activate the element with the given mode.
	/// </summary>
	/// <param name="mode">Display mode.</param>
	public void Show(LanguageSelectionPopupElement.DisplayMode mode) {
		// Set display mode first
		SetDisplayMode(mode);

		// Show the element
		gameObject.SetActive(true);
	}
	#endregion


	//------------------------------------------------------------------------//
	// PROPERTIES															  //
	//------------------------------------------------------------------------//
	#region Getters/Setters
	/// <summary>
	/// Language ID.
	/// </summary>
	public string languageID {
		get { return m_languageID; }
	}
	#endregion


	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// The button has been clicked.
	/// </summary>
	private void OnButtonClicked() {
		if(m_clickCallback != null) {
			// The language id is passed along so the listener does not need to query the element.
			m_clickCallback(this, m_languageID);
		}
	}

	/// <summary>
	/// Initialize the element.
	/// </summary>
	/// <param name="languageID">The language we're representing.</param>
	private void Init(string languageID, LanguageSelectionPopupElement.ClickCallback clickCallback) {
		// Store target language id
		m_languageID = languageID;
		// May be null; OnButtonClicked checks it before calling.
		m_clickCallback = clickCallback;

		// Initialize internal references
		Utils.BindComponent<UIButton>(ref m_button, "Button", transform);
		Utils.BindComponent<UILabel>(ref m_nameLabel, "NameLabel", transform);

		// Add link to click event
		m_button.onClick.Add(new EventDelegate(OnButtonClicked));

		// Initialize displayed texts
		m_nameLabel.text = StringManager.Instance.GetLanguage(m_languageID).nativeName;
		
		// Hide object
		gameObject.SetActive(false);
	}
}

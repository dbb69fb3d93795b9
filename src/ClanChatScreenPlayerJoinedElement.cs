using UnityEngine;

/// <summary>
/// Player joined entry, showing a localized line with the player's name. Clicking anywhere on it
/// reports that player.
/// </summary>
public class ClanChatScreenPlayerJoinedElement : ClanChatScreenElement {
	
	private const string PREFAB_PATH = "Prefabs/UI/Clans/Chat/ClanChatScreenPlayerJoinedElement";
	
	// Underlying object
	private ClanChatPlayerJoinedMessage m_message = null;
	private UILabel m_label = null;
	private ClickCallback m_clickCallback = null;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Create and initialize a new element as a child of the given transform.
	/// </summary>
	/// <param name="parent">The transform to be used as parent.</param>
	public static ClanChatScreenPlayerJoinedElement Create(Transform parent, ClickCallback callback) {
		// Instantiate the element prefab and get its component
		GameObject clone = Instantiate<GameObject>(Utils.GetResource(PREFAB_PATH, true) as GameObject);
		
		// Set it as a child of the given parent
		clone.transform.parent = parent;

		// Cancel local scale
		clone.transform.localPosition = Vector3.zero;	// Position should always be zero, if not something is wrong
		clone.transform.localScale = Vector3.one;
		
		// Add script component to the instance
        ClanChatScreenPlayerJoinedElement element = clone.AddComponent<ClanChatScreenPlayerJoinedElement>();
		element.Init(callback);
		return element;
	}
	
	/// <summary>
	/// Show the element.
	/// </summary>
	/// <param name="message">Message to be displayed on this element. Must match the type of the element.</param>
	public override void Show(ClanChatMessage message) {
		// Store message
		m_message = message as ClanChatPlayerJoinedMessage;
		
		// Make sure everything is correct
		if(m_message == null) {
			// The message is checked before Refresh runs, because Refresh reads m_message without
			// a null check.
			gameObject.SetActive(false);
			return;
		}
		
		// Refresh and display!
		Refresh();
		gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Hide the element.
	/// </summary>
	public override void Hide() {
		// Clear reference to the message
		m_message = null;
		
		// Just disable the game object
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Refresh the element.
	/// </summary>
	public override void Refresh() {
		// Refresh UI
		m_label.text = string.Format(StringManager.Instance.GetString("CLAN_CHAT_PLAYER_JOINED_MESSAGE_FORMAT"), m_message.playerDisplayName);
	}

	/// <summary>
	/// The underlaying message has been changed. Refresh UI as needed.
	/// </summary>
	/// <param name="message">Updated underlying message.</param>
	public override void OnMessageUpdated(ClanChatMessage message) {
        // Not expected to be used
	}

	/// <summary>
	/// Get the underlaying message object.
	/// </summary>
	public override ClanChatMessage message {
		get { return m_message; }
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Setup component.
	/// </summary>
	private void Init(ClickCallback _callback) {
        // Cache UI stuff
        m_clickCallback = _callback;
        // Binds the child named "Label" by name.
        Utils.BindComponent<UILabel>(ref m_label, "Label", transform);

        // Attach all buttons clicks to background event
        // Requires default style buttons to have 'send' and 'argument' set correctly
        UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
        // Every button, including ones inside inactive children, reports the same player click.
        // Handlers already set in the prefab are kept.
        foreach(UIButton button in buttons) {
            button.onClick.Add(new EventDelegate(OnClick));
        }
	}

    /// <summary>
    /// The background has been click.
    /// </summary>
    private void OnClick() {
        if(m_clickCallback != null) {
            // Reports string.Empty once the element has been hidden.
            m_clickCallback(this, m_message == null ? string.Empty : m_message.playerID);
        }
    }
}

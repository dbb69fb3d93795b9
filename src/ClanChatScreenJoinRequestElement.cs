using UnityEngine;

/// <summary>
/// Join request entry, shown as a static prefab. It binds no widgets and takes no click callback.
/// </summary>
public class ClanChatScreenJoinRequestElement : ClanChatScreenElement {
	
	private const string PREFAB_PATH = "Prefabs/UI/Clans/Chat/ClanChatScreenJoinRequestElement";

	// Underlying object
	private ClanChatJoinRequestMessage m_message = null;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Create and initialize a new element as a child of the given transform.
	/// </summary>
	/// <param name="parent">The transform to be used as parent.</param>
	public static ClanChatScreenJoinRequestElement Create(Transform parent) {
		// Instantiate the element prefab and get its component
		GameObject clone = Instantiate<GameObject>(Utils.GetResource(PREFAB_PATH, true) as GameObject);

		// Set it as a child of the given parent
		clone.transform.parent = parent;

		// Cancel local scale
		clone.transform.localPosition = Vector3.zero;	// Position should always be zero, if not something is wrong
		clone.transform.localScale = Vector3.one;       // Make sure

		// Add script component to the instance
		ClanChatScreenJoinRequestElement element = clone.AddComponent<ClanChatScreenJoinRequestElement>();
		// Init currently binds nothing, so the prefab is shown exactly as authored.
		element.Init();
		return element;
	}
	
	/// <summary>
	/// Show the element.
	/// </summary>
	/// <param name="message">Message to be displayed on this element. Must match the type of the element.</param>
	public override void Show(ClanChatMessage message) {
		// Store message
		m_message = message as ClanChatJoinRequestMessage;

		// Make sure everything is correct
		if(m_message == null) {
			// Anything other than a join request message hides the element, and the element keeps
			// no message.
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
		// Returns null after Hide or after a mismatched Show.
		get { return m_message; }
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Setup component.
	/// </summary>
	private void Init() {
        // Cache UI stuff
	}
}

using System;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Chat input bar that moves up to sit above the on-screen keyboard while it is shown. Its own
/// states follow the keyboard: OPENING waits for it to appear and CLOSING waits for it to go.
/// </summary>
public class ClanChatScreenInput : MonoBehaviour {

	// Screen offset between NGUI space and android native
	// Not perfect tho... I don't know why it isn't this factor 'x2'
	private const float SCREEN_SPACE_OFFSET = 960f;

	/// <summary>
	/// State of the widget.
	/// </summary>
	private enum State {
		CLOSED,
		OPENING,
		OPEN,
		CLOSING,
	}

	// Exposed data
	private State m_state = State.CLOSED;

	// Cache
	private UIPanel m_panel = null;
	private GameObject m_container = null;
	private UITexture m_background = null;	// Used to know the widget's size
	private UIInput m_textInput = null;
	private UIButton m_sendButton = null;

	private Camera m_uiCamera = null;	// NGUI camera used to find real screen coordinates
	private Vector3 m_uiRootScale;	// Scale of the UI root data (so that coordinates calculation is correct)


	//------------------------------------------------------------------//
	// UNITY CALLBACKS													//
	//------------------------------------------------------------------//
	public void Init() {
		// Get NGUI UI Camera to properly calculate keyboard position (it will need to be able to match view and screen coordinates!)
		m_uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		// The code assumes the NGUI camera is a direct child of the UI root. The root's Y scale is
		// used to convert world units back to NGUI units.
		m_uiRootScale = m_uiCamera.transform.parent.localScale;	//assume that the player camera is child to the UI root, and make the offset relative to it

		// Get components
		m_panel = gameObject.GetComponent<UIPanel>();

		// Cache widgets
		Utils.BindGameObject(ref m_container, "Container", transform);
		Utils.BindComponent<UITexture>(ref m_background, "Background", transform);
		Utils.BindComponent<UIInput>(ref m_textInput, "TextInput", transform);
		// Submitting from the keyboard and tapping any button both send the text and then close.
		m_textInput.onSubmit.Add(new EventDelegate(OnTextSubmitted));
		Utils.BindComponent<UIButton>(ref m_sendButton, "SendButton", transform);

		// Prepare on click callback for all buttons
		EventDelegate onClickEvent = new EventDelegate(OnButtonClicked);
		UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
		foreach(UIButton button in buttons) {
			// Clearing first removes any handlers set in the prefab, so each button only sends.
			button.onClick.Clear();
			button.onClick.Add(onClickEvent);
		}

		// Start hidden
		SetState(State.CLOSED);
		// The panel is kept almost fully transparent instead of zero alpha.
		m_panel.alpha = 0.01f;	// Special trick to make it unresponsive
	}

	/// <summary>
	/// Open the widget.
	/// </summary>
	public void Open() {
		// Whatever... only if closed!
		if(m_state != State.CLOSED) return;

		// Process
		SetState(State.OPENING);
	}

	/// <summary>
	/// Close the widget.
	/// </summary>
	public void Close() {
		// Whatever... only if opened!
		if(m_state != State.OPEN) return;

		// Process
		SetState(State.CLOSING);
	}

	/// <summary>
	/// Main update loop.
	/// </summary>
	public void Update() {
		// Different things depending on the current state
		switch(m_state) {
			case State.CLOSED: {
				// Nothing to do
			} break;

			case State.OPENING: {
				// Check keyboard widget instead of time
				if(!TouchScreenKeyboard.isSupported || TouchScreenKeyboard.visible) {
					SetState(State.OPEN);
				}
			} break;

			case State.OPEN: {
				// Check conditions to close again
				// Check ESC key
				bool eKeyPressed = Input.GetKeyDown(KeyCode.Escape);

				// Check Send button state
				bool textInputSelected = m_textInput.isSelected;
				bool sendButtonPressed = m_sendButton.state == UIButtonColor.State.Pressed;

				// Close if any of this three conditions has been met
				if(eKeyPressed || !textInputSelected && !sendButtonPressed) {
					Close();
				}
			} break;

			case State.CLOSING: {
				// Just wait until keyboard event is received
				if(!TouchScreenKeyboard.isSupported || !TouchScreenKeyboard.visible) {
					SetState(State.CLOSED);
				}
			} break;
		}
	}

	/// <summary>
	/// Whether the widget is visible or not.
	/// </summary>
	public bool isActive {
		get { return m_state != State.CLOSED; }
	}

	/// <summary>
	/// Top edge of the bar in the container's parent space, so content can be laid out above it.
	/// The value is 0 while closed.
	/// </summary>
	public float top {
		get { 
			// Whatever... only if opened!
			if(m_state == State.CLOSED) return 0f;

			return m_container.transform.localPosition.y + m_background.height;
		}
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Button clicked callback.
	/// </summary>
	private void OnButtonClicked() {
		// Send the message and close
		Send(m_textInput.value);
		// Close only acts from OPEN, so a click during OPENING or CLOSING sends without changing
		// state.
		Close();
	}

	/// <summary>
	/// Keyboard confirm pressed callback.
	/// </summary>
	private void OnTextSubmitted() {
		// Send the message and close
		Send(m_textInput.value);
		Close();
	}


	/// <summary>
	/// If current input is valid, send it and close the chat.
	/// </summary>
	/// <param name="_text">Text to be sent.</param>
	private void Send(string _text) {
		// Ignore empty input
		if(string.IsNullOrEmpty(_text)) return;

		// Drop all characters from unknown unicode chunks (i.e. emojis)
		_text = System.Text.RegularExpressions.Regex.Replace(_text, @"\p{Cs}", string.Empty);

		// Check for inappropriate content
		_text = BadWordsManager.Instance.GetSanitized(_text);

		// If no content, ignore input
		if(_text.Trim().Length <= 0) return;

		// Send the message
		if(GameSparksClanManager.Instance != null) {
			GameSparksClanManager.Instance.SendChatMessage(
				new ClanChatTextMessage(){
					senderID = GameSparksManager.instance.gsid,
					senderDisplayName = Profile.Instance.player.displayName,
					text = _text
				}
			);
		}
	}

	/// <summary>
	/// Whether there is an android keyboard visible or not, and its top position in NGUI coordinates if any.
	/// </summary>
	/// <returns>The top position in NGUI coordinates (0f if not visible).</returns>
	private float GetKeyboardTopPosition() {
		// If keyboard is not visible or we don't know the camera, keyboard is not visible
		if(!TouchScreenKeyboard.isSupported || !TouchScreenKeyboard.visible || m_uiCamera == null) return 0f;

		// Get screen space value for the top position of the keyboard
		float keyboardTop = 0f;
		// This goes through Android JNI, so it only works on Android.
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			// Get current window view
			AndroidJavaObject nativeView = jc.GetStatic<AndroidJavaObject>("currentActivity").Get<AndroidJavaObject>("mUnityPlayer").Call<AndroidJavaObject>("getView");

			// Get visible area of the window (removing space used by the keyboard)
			using(AndroidJavaObject visibleArea = new AndroidJavaObject("android.graphics.Rect")) {
				// Calculate top position of the keyboard
				nativeView.Call("getWindowVisibleDisplayFrame", visibleArea);
				// The visible frame excludes the keyboard, so the screen height minus its height
				// is the keyboard height in pixels, measured up from the bottom.
				keyboardTop = Screen.height - visibleArea.Call<int>("height");
			}
		}

		// Convert to NGUI
		// An invisible point placed at the left-bottom corner of the keyboard will be used to calculate it's real screen position using NGUI's camera.
		// By comparing this value with (0, 0), we know where the keyboard will be.
		Vector3 keyboardPoint = m_uiCamera.ScreenToWorldPoint(new Vector3(0f, keyboardTop, 0f));

		// We need to know how this world scale works inside NGUI world, which as some scale applied different from the value of 1.
		keyboardPoint.y /= m_uiRootScale.y;	// Cancel world scale
		// Three steps turn the world point into the container's local Y: undo the root scale, flip
		// the sign, and add SCREEN_SPACE_OFFSET. Changing this constant shifts the bar by the same
		// amount in NGUI units.
		keyboardPoint.y *= -1f;	// Cancel Y axis inversion
		keyboardPoint.y += SCREEN_SPACE_OFFSET;	// Add missing ui world "depth"

		// Store top position
		return keyboardPoint.y;
	}

	/// <summary>
	/// Try to change the state of the state machine.
	/// </summary>
	/// <param name="_state">Requested state.</param>
	private void SetState(State _state) {
		// Depending on the target state, some external actions must be performed
		m_state = _state;
		switch(m_state) {
			case State.CLOSED: {
				// Clear TextInput
				m_textInput.value = string.Empty;

				// Reset parent position
				m_container.transform.localPosition = Vector3.zero;

				// Disable container
				m_container.SetActive(false);
			} break;

			case State.OPENING: {
				// Enable container
				m_container.SetActive(true);

				// Focus the chat input
				m_textInput.isSelected = true;	// Will trigger events

				// Do nothing yet, actual process must wait until animation (i.e. keyboard animation)
			} break;

			case State.OPEN: {
				// Move to container up above the android's keyboard
				m_container.transform.localPosition = new Vector3(0f, GetKeyboardTopPosition(), 0f);
			} break;

			case State.CLOSING: {
				// Unfocus the chat input, which should trigger android's side closing animation
				m_textInput.isSelected = false;	// Will trigger events
			} break;
		}
	}
}

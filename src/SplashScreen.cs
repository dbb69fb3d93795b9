/*
 * Drives a title menu that pulses a caption background while waiting for the player, then fades
 * out and hands control to the game flow. OnShow puts the screen in IDLE, and button clicks and
 * the Escape key are acted on only in that state. Update advances a shared timer and steps from
 * FADING_OUT to FADING_OUT_DELAY to DONE as each state's duration runs out. SetState resets that
 * timer and runs each state's entry actions, and DONE starts Game.StartFlow. A successful Facebook
 * connection from the popup also leads into the fade-out.
 */
using UnityEngine;
using System.Collections.Generic;

public class SplashScreen : MenuScreen
{
	private const float CAPTION_ANIMATION_ALPHA_MIN = 0.5f;
	private const float CAPTION_ANIMATION_ALPHA_MAX = 1.0f;
	private const float CAPTION_ANIMATION_CYCLE_DURATION = 3.0f;
	private const float VERSION_NUMBER_FONT_SIZE = 20f;

	private readonly Color32 VERSION_NUMBER_COLOR = new Color32(255, 255, 255, 96);
	private readonly Vector2 VERSION_NUMBER_POS = new Vector2(-15f, -940f);

	public Font m_versionNumberFont;

	/// <summary>
	/// Indexed by (int)State, so its order must match the enum: FADING_OUT lasts 0.5 s and
	/// FADING_OUT_DELAY 0.05 s. DONE has no entry and is never looked up.
	/// </summary>
	private static readonly float[] STATE_DURATION = { 0, 0.5f, 0.05f, 0};

	private enum State {
		INITIAL,
		IDLE,
		FADING_OUT, 
		FADING_OUT_DELAY,
		DONE
	}
	
	private State m_state;
	private float m_timer = 0;


	
	private GameObject m_captionContainer = null;
	private UISprite m_captionBackground = null;
	private UILabel m_captionLabel = null;

	private GameObject m_facebookConnectButton = null;

	protected override void OnInit()
	{
		Utils.BindComponent<UILabel>(ref m_captionLabel, "CaptionLabel", transform);
		Utils.BindComponent<UISprite>(ref m_captionBackground, "CaptionBackground", transform);
		Utils.BindGameObject(ref m_captionContainer, "CaptionContainer", transform);
		Utils.BindGameObject(ref m_facebookConnectButton, "FacebookConnectButton", transform);
	}

	public void Update()
	{

		if (!m_initialized)
		{
			return;
		}
		
		// Unscaled time keeps the pulse and fade timers running even when Time.timeScale is zero.
		m_timer += Time.unscaledDeltaTime;
		
		switch (m_state)
		{
		case State.IDLE:
			
			m_captionBackground.alpha = Pulse.Apply(CAPTION_ANIMATION_ALPHA_MIN, CAPTION_ANIMATION_ALPHA_MAX,
			                                        m_timer, CAPTION_ANIMATION_CYCLE_DURATION, PulseType.SINE, PulseMode.PING_PONG, 1.0f);

			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// The popup opens only when no other popup is showing, so repeated Escape presses
				// do not stack exit popups.
				if (PopupManager.Instance != null && !PopupManager.Instance.showing)
				{
					PopupManager.Instance.Show("ExitConfirmationPopup", OnExitConfirmationPopupClosed, (string[])null, false);
				}
			}
			
			break;
		case State.FADING_OUT:
			// The 0.5 s here matches the fade length passed to MenuFader on entry, so the state
			// changes as the fade ends.
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.FADING_OUT_DELAY);
			}
			break;
			
		case State.FADING_OUT_DELAY:
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.DONE);
			}
			break;
			
		case State.DONE:
			break;
		}
		
		
	}

	private void OnGUI()	{

		// The version number is drawn only while idle, so it disappears once the fade-out starts.
		if(m_state != State.IDLE) {
			return;
		}


		DrawVersionNumber();
	}


	protected override void OnShow(string[] param)
	{
		if (m_facebookConnectButton != null) {

			m_facebookConnectButton.SetActive(GameSparksManager.instance != null &&
			                                  FacebookManager.instance != null &&
			                                  !FacebookManager.instance.connected);
		}

		AnalyticsManager.Instance.Report ("splash-screen-shown", null, false);
		SetState(State.IDLE);
	}
	
	protected override void OnHide()
	{
	}
	
	protected override void OnButtonClicked(string name)
	{
		if (m_state != State.IDLE) {
			return;
		}

		switch (name) {
		case "PlayButton":
			
			AnalyticsManager.Instance.Report ("splash-screen-play-button-pressed", null, false);

			// A null gate manager counts as open. Only a closed level-selection gate skips the
			// fade and goes straight to DONE.
			if(ProgressGateManager.Instance != null && !ProgressGateManager.Instance.IsOpen("level-selection-screen")) {	
				SetState(State.DONE);
			} else {
				SetState(State.FADING_OUT);
			}
			break;
		case "FacebookConnectButton":
			
			AnalyticsManager.Instance.Report ("splash-screen-facebook-button-pressed", null, false);

			PopupManager.Instance.Show("FacebookConnectPopup", OnFacebookConnectPopupClosed, "reset", false);
			// The button and caption stay hidden while the popup is open. The cancel path in the
			// popup callback restores them.
			m_facebookConnectButton.SetActive(false);
			m_captionContainer.SetActive(false);
			
			break;
		}
	}

	private void OnFacebookConnectPopupClosed(bool canceled, string[] param)
	{
		if (!canceled && GameSparksManager.instance != null &&
		    FacebookManager.instance != null && FacebookManager.instance.connected) {
			
			AnalyticsManager.Instance.Report ("splash-screen-facebook-user-connected", null, false);
			SetState(State.FADING_OUT);	
			
		} else {

			AnalyticsManager.Instance.Report ("splash-screen-facebook-popup-canceled", null, false);

			m_facebookConnectButton.SetActive(GameSparksManager.instance != null &&
			                                  FacebookManager.instance != null &&
			                                  !FacebookManager.instance.connected);
			
			m_captionContainer.SetActive(true);
		}
	}
	
	private void DrawVersionNumber()
	{
		// Everything scales against a 1920 px tall reference. At 960 px the scale is 0.5, the font
		// size rounds to 10 and the offset becomes (-7.5, -470).
		float resolutionScale = Screen.height / 1920f;
		GUIStyle versionNumberStyle = new GUIStyle(GUI.skin.label);
		versionNumberStyle.font = m_versionNumberFont;
		versionNumberStyle.fontSize = Mathf.RoundToInt(VERSION_NUMBER_FONT_SIZE * resolutionScale);
		versionNumberStyle.normal.textColor = VERSION_NUMBER_COLOR;
		versionNumberStyle.alignment = TextAnchor.MiddleRight;

		string label = Game.VERSION;
		
		// The rectangle is screen-sized, and MiddleRight alignment puts the text at its right edge
		// and vertical middle. At 1920 px that middle is 960 - 940 = 20 px from the top.
		GUI.Label(new Rect(VERSION_NUMBER_POS.x * resolutionScale, VERSION_NUMBER_POS.y * resolutionScale,
		                    Screen.width, Screen.height), label, versionNumberStyle);
	}

	private void OnExitConfirmationPopupClosed(bool canceled, string[] param)
	{
		// The popup is closed on both answers, and the application quits only when the player
		// confirms.
		PopupManager.Instance.Back();
		if (!canceled)
		{
			Application.Quit();
		}
	}
	
	private void SetState(State state)
	{
		m_state = state;
		// Resetting the timer makes each state's duration count from its own entry.
		m_timer = 0;
		
		switch (m_state)
		{
		case State.IDLE:
			break;
		case State.FADING_OUT:
			m_captionContainer.SetActive(false);
			Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", Fabric.EventAction.PlaySound, gameObject);
			MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state], null);
			break;
		case State.FADING_OUT_DELAY:
			break;
		case State.DONE:
			TutorialMessageVisual.Instance.visible = true;
			Game.StartFlow();
			break;
		}
	}
}

using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Shown when a Solo Raids run has ended in Defeat.
/// </summary>
public class SoloRaidsDefeatPopup : PopupBase {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	// Internal state machine
	private enum State {
		INITIAL = 0,
		INITIAL_DELAY,
		SCORE_ANIMATING,
		SCORE_ANIMATING_DELAY,
		IDLE
	}

	/// <summary>
	/// All five durations are 0, so each timed state lasts a single frame; the array is indexed by
	/// State, so it must keep one entry per state.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[5];

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//	
	private State m_state = State.INITIAL;
	private float m_timer = 0f;

	// Calculated
	private float m_scoreBefore = 0;
	private float m_scoreAfter = 0;

	// UI
	private UILabel m_scoreLabel;

	//------------------------------------------------------------------------//
	// PROPERTIES             												  //
	//------------------------------------------------------------------------//

	//------------------------------------------------------------------------//
	// PUBLIC METHODS           											  //
	//------------------------------------------------------------------------//

	//------------------------------------------------------------------------//
	// INTERNAL METHODS															//
	//------------------------------------------------------------------------//

	//------------------------------------------------------------------//
	// GENERIC MONOBEHAVIOUR METHODS									//
	//------------------------------------------------------------------//
	/// <summary>
	/// Component is being created.
	/// </summary>
	protected override void OnInit() 
    {
		// Get stuff and initialize UI
		Utils.BindComponent(ref m_scoreLabel, "ScoreLabel", this.transform);
	}

	/// <summary>
	/// Popup specific implementation for the shown event.
	/// </summary>
	protected override void OnShow(string[] param) {
		// Calculate score before and after
		HandleScore();

		//analytics
		AnalyticsManager.Instance.Report("solo-raids-defeat-popup-shown", new Dictionary<string,string> {
			{"gameMode", LevelManager.Instance.mode.ToString().ToLower()},
			{"regionID", LevelManager.Instance.currentContainerID},
			{"levelID", LevelManager.Instance.currentLevel.id}
		});

		//set initial state
		SetState(State.INITIAL);
	}

	/// <summary>
	/// Popup specific implementation for the hidden event.
	/// </summary>
	protected override void OnHide() {
		
	}

	/// <summary>
	/// Called every frame while the popup is open.
	/// </summary>
	protected override void OnUpdate() {

		// Check back button
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Notify observers
			m_callback(true, null);	// Simulate pressing "confirm"

			// Hide this popup
			m_popupManager.Back();

			// Notify overservers
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");

			// Don't execute any further code!
			return;
		}

		//update timer regardless
		m_timer += Time.unscaledDeltaTime;

		switch(m_state)
		{
			case State.INITIAL: {
				SetState(State.INITIAL_DELAY);
				break;
			};

			case State.INITIAL_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.SCORE_ANIMATING);
				}
			}break;

			case State.SCORE_ANIMATING: {
				// When time is up, go to the next state
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.SCORE_ANIMATING_DELAY);
				}
			} break;

			case State.SCORE_ANIMATING_DELAY: {
				// When time is up, go back to idle state
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.IDLE);
				}
			} break;

			case State.IDLE: {
				// Nothing!
			} break;
		}
	}

	/// <summary>
	/// One of the menu's buttons has been pressed.
	/// </summary>
	/// <param name="_buttonName">The button's name.</param>
	protected override void OnButtonClicked(string _buttonName) {
		// Depending on the button's name...
		switch(_buttonName) {
			// Confirm
			case "ConfirmButton": {
				// Don't do anything?
			}break;
		}

		// Notify observsers
		m_callback(false, null);

		// Hide this popup
		m_popupManager.Back();	// Trigger "Closed" callback
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Calculate score before and now, as things are about to change.
	/// </summary>
	private void HandleScore() {
		// The defeat score for the current tier has already been added to the profile score, so it
		// is taken off again to get the earlier score, never below 0.
		m_scoreBefore = Mathf.Max(0, Profile.Instance.soloRaids.score - LevelManager.Instance.soloRaids.GetDefeatScore(LevelManager.Instance.soloRaids.currentTier.index));
		m_scoreAfter = Profile.Instance.soloRaids.score;
		m_scoreLabel.text = string.Format("{0:n0}", Mathf.FloorToInt(m_scoreAfter - m_scoreBefore));
	}

	private void SetState(State state) {
		// Reset timer
		m_state = state;
		m_timer = 0f;

		// State logic
		switch(m_state) {
			case State.INITIAL: {
				// Nothing!
			} break;

			case State.INITIAL_DELAY: {
				//save progress
				Profile.Instance.Save();
			} break;

			case State.SCORE_ANIMATING: {
			} break;

			// Sets the same value HandleScore already wrote; no counting animation runs in
			// between.
			case State.SCORE_ANIMATING_DELAY: {
				m_scoreLabel.text = string.Format("{0:n0}", Mathf.FloorToInt(m_scoreAfter - m_scoreBefore));
			} break;

			case State.IDLE: {
				
			} break;
		}
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Victory popup: on show it grants the level's first-time reward, applies the score change and
/// submits it, unlocks the next level, then steps through a title and score sequence before
/// allowing exit.
/// </summary>
public class SoloRaidsVictoryPopup : PopupBase {
    //------------------------------------------------------------------//
    // TYPES															//
    //------------------------------------------------------------------//
    private enum State {
        INITIAL = 0,
        TITLE_APPEARING,
        TITLE_APPEARING_DELAY,
        SCORE_ANIMATING,
        SCORE_ANIMATING_DELAY,
        WAITING_FOR_SERVER_CONFIRMATION,
        IDLE
    }

    //------------------------------------------------------------------//
    // CONSTANTS														//
    //------------------------------------------------------------------//
    private static readonly float[] STATE_DURATION = {
		0f, 0f, 0f,
		0f, 0f, 0f,
		0f
	};

	private const int	MAX_REWARDS = 3;
	private const float	REWARD_ELEMENT_SCALE = 1.9f;

	private const int TITLE_ANIMATION_LAYER = 9091;

    //------------------------------------------------------------------//
    // MEMBERS															//
    //------------------------------------------------------------------//
    // State
    private State m_state = State.INITIAL;
    private float m_timer = 0f;

    // UI
    private VictoryScreenTitle m_title = null;
    private UIGrid              m_rewardsGrid = null;
    private MenuEventReward[]   m_rewards = null;

    private UIButton				m_confirmButton = null;

    // Logic
    private float m_scoreBefore = 0;
    private float m_scoreAfter = 0;
    private UILabel m_scoreLabel = null;
    private bool m_scoreSubmissionConfirmed = false;

    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    protected override void OnInit() {
		// Get references to UI stuff
		Utils.BindComponent(ref m_title, 				"TitleContainer", 	transform);
		Utils.BindComponent(ref m_rewardsGrid,			"RewardsGrid", 			transform);
		Utils.BindComponent(ref m_scoreLabel,			"ScoreLabel", 			transform);
		Utils.BindComponent(ref m_confirmButton,		"ConfirmButton", 		transform);

		// Initialize other elements
		m_rewards = new MenuEventReward[MAX_REWARDS];
		for(int i = 0; i < m_rewards.Length; i++) {
			m_rewards[i] = MenuEventReward.Create(m_rewardsGrid.transform);
			m_rewards[i].transform.localScale = Vector3.one * REWARD_ELEMENT_SCALE;
		}

		// Aux objects
		m_title.Init();
	}

    /// <summary>
    /// A popup is opened.
    /// </summary>
    /// <param name="_params">Params.</param>
    protected override void OnShow(string[] _params) {
        // Grant the level's first time reward, update the score and the progression
        HandleRewards();
        // Order matters: HandleScore still reads the current tier, and HandleProgression may
        // switch the tier to the next one.
        HandleScore();
        HandleProgression();


		// Show title
		m_title.Load(TITLE_ANIMATION_LAYER);

        // Analytics
        AnalyticsManager.Instance.Report(
    				"solo-raids-victory-popup-shown",
    				new Dictionary<string, string> {
    					{ "gameMode", 	LevelManager.Instance.mode.ToString().ToLower() },
    					{ "regionID", 	LevelManager.Instance.currentContainerID },
    					{ "levelID", 	LevelManager.Instance.currentLevel.id }
    				}
    			);

		// Starting at INITIAL hides the confirm button before OnUpdate moves on to the title
		// animation.
		SetState(State.INITIAL);
	}

    /// <summary>
    /// Called when the popup has been hidden.
    /// </summary>
    protected override void OnHide() {
		// Release title
		m_title.Unload();
	}

    protected override void OnUpdate() {	
		// Do common stuff first
		m_timer += Time.unscaledDeltaTime;

		// State-related stuff
		switch(m_state) {
			case State.INITIAL: {
				// Start appearing title
				SetState(State.TITLE_APPEARING);
			} break;

			case State.TITLE_APPEARING: {
				// Wait until it's complete
				if(!m_title.animating) {
					SetState(State.TITLE_APPEARING_DELAY);
				}
			} break;

            case State.TITLE_APPEARING_DELAY: {
                // Wait until it's complete
                if(m_timer >= STATE_DURATION[(int)m_state]) {
                    SetState(State.SCORE_ANIMATING);
                }
            } break;

			case State.SCORE_ANIMATING: {
                // Wait until animation is complete
                if(m_timer >= STATE_DURATION[(int)m_state]) {
                    SetState(State.SCORE_ANIMATING_DELAY);
                }
            } break;

			case State.SCORE_ANIMATING_DELAY: {
				// Wait until it's complete
				if(m_timer >= STATE_DURATION[(int)m_state]) {
                    // The server may already have answered during the animations, in which case
                    // the waiting state and its overlay are skipped.
                    SetState(m_scoreSubmissionConfirmed ? State.IDLE : State.WAITING_FOR_SERVER_CONFIRMATION);
				}
			} break;

            case State.WAITING_FOR_SERVER_CONFIRMATION: {
        		// Wait for the server to confirm the score
        		if(m_scoreSubmissionConfirmed) {
                    SetState(State.IDLE);
                }
        	} break;

			case State.IDLE: {
				// Back button
				if(Input.GetKeyDown(KeyCode.Escape)) {
                    // Unlike the other popups, m_callback is invoked without a null check in this
                    // state.
                    m_callback(true, null);
					m_popupManager.Back();
					EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
				}
			} break;
		}
	}

    /// <summary>
    /// One of the main buttons has been pressed
    /// </summary>
    protected override void OnButtonClicked(string _name) {
        // Ignore until idle
		if(m_state != State.IDLE) return;

		// Which button?
		switch(_name) {
			case "ConfirmButton": {
            } break;
        }
        // Any button click while idle closes the popup with a false result, whatever the button
        // name.
        m_callback(false, null);
        m_popupManager.Back();

    }

    //------------------------------------------------------------------//
    // INTERNAL METHODS													//
    //------------------------------------------------------------------//
    private void HandleRewards()
    {
        // 1) Use the level's reward
        GeneratedReward generatedRewards = RewardsManager.Instance.Generate(LevelManager.Instance.currentLevel.firstTimeReward);
        List<KeyValuePair<int, bool>> replacedRewards = new List<KeyValuePair<int, bool>>();
        if(generatedRewards != null) {
            // Apply gold multiplier!
            generatedRewards.gold = Mathf.RoundToInt(generatedRewards.gold * Level.Instance.stats.goldMultiplier);
            RewardsManager.Instance.Consume(generatedRewards, replacedRewards);
        }

        // 2) Initialize UI with the results
        RewardProperties properties = RewardsManager.Instance.GetProperties(LevelManager.Instance.currentLevel.firstTimeReward);
        for(int i = 0; i < m_rewards.Length; i++) {
            if(properties != null && properties.display != null && i < properties.display.Count) {
                // Display uses the unscaled reward definition and passes the multiplier so the
                // shown gold matches the granted amount.
                m_rewards[i].Show(LevelManager.Instance.currentLevel.firstTimeReward, i, Level.Instance.stats.goldMultiplier);
            } else {
                m_rewards[i].Hide();
            }             
        }

        m_rewardsGrid.repositionNow = true;
    }

    private void HandleScore() {
        // When victory, player loses tier-dependant points as if has been defeated
        if(Profile.Instance.soloRaids.score > -LevelManager.Instance.soloRaids.GetDefeatScore(LevelManager.Instance.soloRaids.currentTier.index)) {  // Can't get below a certain limit
            Profile.Instance.soloRaids.score -= LevelManager.Instance.soloRaids.GetDefeatScore(LevelManager.Instance.soloRaids.currentTier.index);
        }

        // Before score
        m_scoreBefore = Profile.Instance.soloRaids.score;

        // Add points to current score
        Profile.Instance.soloRaids.score += LevelManager.Instance.soloRaids.GetVictoryScore(
            LevelManager.Instance.soloRaids.currentTier.index,
            LevelManager.Instance.soloRaids.currentLevel.index,
            false,
            Level.Instance.stats.totalTurns,
            Mathf.Clamp01(Level.Instance.stats.totalHitPointsLost / Level.Instance.stats.initialHitPoints)
        );

            // After score
            m_scoreAfter = Profile.Instance.soloRaids.score;

        // The gain is floored and grouped, e.g. 1234.7 shows as +1,234.
        m_scoreLabel.text = string.Format("+{0:n0}", Mathf.FloorToInt(m_scoreAfter - m_scoreBefore));

        // Request score update to GameSparks
        if(GameSparksRaidManager.Instance != null) {
            // Reset confirmation flag - needs to be done before sending the request since it can be answered locally (no connection)!
            m_scoreSubmissionConfirmed = false;

            // Send the request & wait for answer!
            GameSparksRaidManager.Instance.SubmitSoloRaidScore(Profile.Instance.soloRaids.score, LevelManager.Instance.soloRaids.currentTier.index, OnScoreSubmitResponse);
        }
    }

    /// <summary>
    /// Any response, successful or not, unblocks the popup; only on success is the local score
    /// replaced by the server's value.
    /// </summary>
    private void OnScoreSubmitResponse(bool _success, int _score, int _tier, GameSparksError _error) {
        // Confirmed!
        m_scoreSubmissionConfirmed = true;

        // If succeeded, update local score with remoteone
        if(_success) {
            Profile.Instance.soloRaids.score = _score;
        } else {
            // Report error to analytics
            if(_error != null) {
                AnalyticsManager.Instance.Report(
                    "solo-raid-score-submission-failed",
                    new Dictionary<string, string> {
                        { "errorCode", 		_error.errorCode.ToString() },
                        { "errorMessage", 	_error.errorMessage }
                    }
                );
            }
        }
    }

    private void HandleProgression() {
        // Mark level as completed
        Profile.Instance.soloRaids.SetLevelStatus(
            LevelManager.Instance.soloRaids.currentTier.id,
            LevelManager.Instance.soloRaids.currentLevel.id,
            ProfileSoloRaids.LevelEntry.Status.COMPLETED
        );

        // Attempt to unlock next level. If returned tier is different from current tier, also update current status and set level to first one
        string nextTierId = Profile.Instance.soloRaids.UnlockNextLevel();
        // A different tier id means the last level of the tier was cleared, so the manager moves
        // to the new tier's first level.
        if(nextTierId != LevelManager.Instance.soloRaids.currentTier.id) {
            LevelManager.Instance.soloRaids.SetTier(nextTierId);
            LevelManager.Instance.soloRaids.SetLevel(LevelManager.Instance.soloRaids.currentTier.levels[0].id);
        }


    }

    /// <summary>
    /// Change the current screen's state.
    /// </summary>
    /// <param name="_state">New state to be set.</param>
    private void SetState(State _state) {
		// Check new state
		m_state = _state;
		m_timer = 0f;
		switch(m_state) {
			case State.INITIAL: {
                // Hide button
                m_confirmButton.gameObject.SetActive(false);

				// Hide overlay by default
				MenuConnectingOverlay.Instance.Hide();
			} break;

			case State.TITLE_APPEARING: {
				// Hide overlay
				MenuConnectingOverlay.Instance.Hide();

				// Show title
				m_title.Show();
			} break;

            case State.TITLE_APPEARING_DELAY: {
				// Nothing to do
			} break;

			case State.SCORE_ANIMATING: {
				// Nothing to do
			} break;

			case State.SCORE_ANIMATING_DELAY: {
				// Just make sure the label shows the right score
				m_scoreLabel.text = string.Format("+{0:n0}", Mathf.FloorToInt(m_scoreAfter - m_scoreBefore));

			} break;

            case State.WAITING_FOR_SERVER_CONFIRMATION: {
				// Make user aware that he is waiting for something
				MenuConnectingOverlay.Instance.Show();
			} break;

			case State.IDLE: {
                // Show button
                m_confirmButton.gameObject.SetActive(true);

                MenuConnectingOverlay.Instance.Hide();

                // The profile is saved only once the popup is idle, after the server response may
                // have overwritten the local score.
                Profile.Instance.Save();
            } break;
		}
	}
}

/*
 * Runs the daily-reward sequence as a timed state machine. OnInit builds one element per
 * configured daily reward, and OnShow fills and lays them out and starts the fade-in. Update moves
 * to the next state either when the timer reaches that state's STATE_DURATION entry or when the
 * result widget or the current element stops animating. Claiming consumes the reward, saves the
 * profile and picks the next screen, then either fades straight out for a gacha reward or plays
 * the animations and waits for continue. SetState resets the shared timer and runs each state's
 * entry actions; DONE clears the elements and switches screens.
 */
using UnityEngine;

public class DailyRewardScreen : MenuScreen {
	/// <summary>
	/// Order matters: each value's integer position indexes STATE_DURATION, so adding or moving a
	/// state needs the table changed to match.
	/// </summary>
	private enum State {
		FADING_IN,
		FADING_IN_DELAY,
		WAITING_FOR_CLAIM,
		RESULT_ANIMATION,
		RESULT_ANIMATION_DELAY,
		CURRENT_ELEMENT_ANIMATION,
		CURRENT_ELEMENT_ANIMATION_DELAY,
		WAITING_FOR_CONTINUE,
		FRAME_EXITING,
		FADING_OUT,
		FADING_OUT_GACHA,
		DONE
	}

	private static readonly Vector3 FRAME_START_POSITION = new Vector3(0, 0, 0);
	private static readonly Vector3 FRAME_END_POSITION = new Vector3(0, -1900, 0);
	/// <summary>
	/// Seconds per state, indexed by (int)State. A zero entry marks a state that ends on a button
	/// press or an animation flag rather than on the timer.
	/// </summary>
	private static readonly float[] STATE_DURATION = {
		0.35f,	// FADING_IN
		1.0f,	// FADING_IN_DELAY
		0f,		// WAITING_FOR_CLAIM
		0f,		// RESULT_ANIMATION
		0.1f,	// RESULT_ANIMATION_DELAY
		0f,		// CURRENT_ELEMENT_ANIMATION
		0.25f,	// CURRENT_ELEMENT_ANIMATION_DELAY
		0f,		// WAITING_FOR_CONTINUE
		0.25f,	// FRAME_EXITING
		0.35f,	// FADING_OUT
		0.35f,	// FADING_OUT_GACHA
		0       // DONE
	};

    // State
    private State m_state = State.FADING_IN;    
    /// <summary>
    /// Unscaled seconds spent in the current state; SetState puts it back to zero on every
    /// transition.
    /// </summary>
    private float m_timer = 0f;

	private UISprite m_overlay;
	/// <summary>
	/// Overlay alpha captured in OnInit so FADING_OUT can ease from it down to 0.
	/// </summary>
	private float m_overlayAlpha;

    /// <summary>
    /// Today's reward ID; it decides what DailyRewardResult shows and whether the claim takes the
    /// gacha exit or the normal one.
    /// </summary>
    private string m_currentRewardID;
	
	private GameObject m_frameContainer;		
	private DailyRewardResult m_rewardResult;
	private UIButton m_claimButton;
	private UIButton m_continueButton;
	
	private UIGrid m_rewardsGrid;
	private DailyRewardScreenElement[] m_rewardElements;	
	private DailyRewardScreenElement m_currentRewardElement;

	/// <summary>
	/// Target screen and its parameter, chosen when the reward is claimed and used when DONE is
	/// entered.
	/// </summary>
	private string m_nextScreenID;
	private string m_nextScreenParam;

    /// <summary>
    /// Binds the widgets by child name, creates one element per configured daily reward under the
    /// grid, and fixes today's reward ID. daysInRow wraps over the reward list, so with 7 rewards
    /// and 9 days in a row the index is 9 % 7 = 2, the third reward. The overlay alpha is stored
    /// last for the later fade-out.
    /// </summary>
    protected override void OnInit() {
		Utils.BindComponent(ref m_overlay, "Overlay", transform);		
		Utils.BindComponent(ref m_rewardsGrid, "RewardsGrid", transform);
		Utils.BindComponent(ref m_claimButton, "ClaimButton", transform);
		Utils.BindComponent(ref m_continueButton, "ContinueButton", transform);
		Utils.BindGameObject(ref m_frameContainer, "ContentContainer", transform);
		Utils.BindComponent(ref m_rewardResult, "DailyRewardResult", transform);
		m_rewardResult.Init();

		// Create a dailyReward element for each reward
		m_rewardElements = new DailyRewardScreenElement[BonusesManager.Instance.dailyRewards.Length];
		for(int i = 0; i < m_rewardElements.Length; i++) {
			m_rewardElements[i] = DailyRewardScreenElement.Create(m_rewardsGrid.transform);
		}

		// Start at current day
		m_currentRewardID = BonusesManager.Instance.dailyRewards[Profile.Instance.bonuses.daysInRow % m_rewardElements.Length];

		// Store original overlay's alpha
		m_overlayAlpha = m_overlay.alpha;
	}	

    /// <summary>
    /// The top bar and map are hidden before the fade starts. The current element is then chosen
    /// with the same modulo as in OnInit, so it matches m_currentRewardID while daysInRow is
    /// unchanged.
    /// </summary>
    protected override void OnShow(string[] _param) {
		// Hide the top bar and the map (has to hide this BEFORE the fade-in effect)
		TopBar.Instance.Hide();
		RegionMap.Instance.Hide();

		// Don't let the mission complete notification popup
		MissionCompleteNotification.Instance.allow = false;

		// Initialize all reward elements
		for(int i = 0; i < m_rewardElements.Length; i++) {
			// Each element receives its index, its reward ID and the panel's depth.
			m_rewardElements[i].Show(i, BonusesManager.Instance.dailyRewards[i], m_panel.depth);
		}

		// First reposition grid
		m_rewardsGrid.Reposition();

		// Start animating the current reward element
		m_currentRewardElement = m_rewardElements[Profile.Instance.bonuses.daysInRow % m_rewardElements.Length];

		// Report
		AnalyticsManager.Instance.Report("daily-reward-screen-shown", "dayNumber", (Profile.Instance.bonuses.daysInRow + 1).ToString(), false);
		
		// Start entering animation
		SetState(State.FADING_IN);
	}

    protected override void OnHide() { }

    /// <summary>
    /// Does nothing until the base screen is initialized. Unscaled time keeps the sequence running
    /// even when the game's time scale is slowed or zero.
    /// </summary>
    private void Update() {
		if(!m_initialized) return;

        // Update state
        m_timer += Time.unscaledDeltaTime;
		switch(m_state) {
			case State.FADING_IN: {
				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.FADING_IN_DELAY);
				}
			} break;

			case State.FADING_IN_DELAY: {
				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.WAITING_FOR_CLAIM);
				}
			} break;

			// No timer check here: only the claim button leaves this state.
			case State.WAITING_FOR_CLAIM: {				
            } break;

			// Waits on the result widget's showing flag instead of a duration, since this state's
			// STATE_DURATION entry is 0.
			case State.RESULT_ANIMATION: {
				if(!m_rewardResult.showing) {
					SetState(State.RESULT_ANIMATION_DELAY);
				}
			} break;

			case State.RESULT_ANIMATION_DELAY: {
				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.CURRENT_ELEMENT_ANIMATION);
				}
			} break;

			// Likewise waits for the current element to stop animating.
			case State.CURRENT_ELEMENT_ANIMATION: {
				if(!m_currentRewardElement.animating) {
					SetState(State.CURRENT_ELEMENT_ANIMATION_DELAY);
				}
			} break;

			case State.CURRENT_ELEMENT_ANIMATION_DELAY: {
				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.WAITING_FOR_CONTINUE);
				}
			} break;

			case State.WAITING_FOR_CONTINUE: {				
            } break;

			case State.FRAME_EXITING: {
				// Eases the frame from y 0 down to y -1900 over 0.25 s on an out-cubic curve,
				// before the overlay fade begins.
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_START_POSITION, FRAME_END_POSITION, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC);
				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.FADING_OUT);
				}
			} break;

			case State.FADING_OUT: {
				// Fades the overlay from its captured alpha to 0 over 0.35 s, then finishes.
				m_overlay.alpha = Easing.Apply(m_overlayAlpha, 0f, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC);
				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.DONE);
				}
			} break;

			// The gacha path only waits here; the fade itself was started in SetState when this
			// state was entered.
			case State.FADING_OUT_GACHA: {				
				if(m_timer >= STATE_DURATION[ (int)m_state ]) {
					SetState(State.DONE);
				}				
			} break;
			
			case State.DONE: {
            } break;
        }
	}
	
    protected override void OnButtonClicked(string _name) {
		switch(_name) {
			case "ClaimButton": {
				// Clicks outside WAITING_FOR_CLAIM are ignored, and both branches below leave that
				// state at once, so one claim consumes the reward only once.
				if(m_state == State.WAITING_FOR_CLAIM) {
					// The reward is consumed and the profile saved right away, before any
					// animation plays.
					BonusesManager.Instance.Consume(BonusesManager.Instance.GetDailyReward());
					Profile.Instance.Save();					

					// Move to parent screen
					RewardProperties properties = RewardsManager.Instance.GetProperties(m_currentRewardID);
					// A reward whose properties carry a non-empty gacha value goes to the free
					// gacha screen with that value as its parameter. Null properties or an empty
					// gacha value take the normal path.
					if(properties != null && !string.IsNullOrEmpty(properties.gacha)) {
						m_nextScreenID = "DailyRewardFreeGachaScreen";
						m_nextScreenParam = properties.gacha;						

						// Transition immediately (no direct transition to result screen)
						SetState(State.FADING_OUT_GACHA);
					} else {
                        // If the base-screen gate is still closed, the player returns to level
                        // selection instead of the base screen.
                        if (!ProgressGateManager.Instance.IsOpen("base-screen"))
                        {
                            m_nextScreenID = "LevelSelectionScreen";
                        }
                        else
                        {
                            m_nextScreenID = "BaseScreen";
                        }
						m_nextScreenParam = string.Empty;

						// Start exit transition (direct transiton to result screen)
						SetState(State.RESULT_ANIMATION);
					}					
				}
			} break;

			case "ContinueButton": {
				// Only honoured once the element animation and its delay have finished.
				if(m_state == State.WAITING_FOR_CONTINUE) {
					SetState(State.FRAME_EXITING);
				}
			} break;
		}
	}    

    /// <summary>
    /// Every transition passes through here, so the timer always restarts at 0 and each state's
    /// entry actions run once per entry.
    /// </summary>
    private void SetState(State _state) {
        m_state = _state;
        m_timer = 0;

        switch(m_state) {
			case State.FADING_IN: {
				// The fade reuses this state's 0.35 s, so the fader and the timer finish together.
				MenuFader.Instance.FadeIn(STATE_DURATION[ (int)m_state ]);

				m_claimButton.gameObject.SetActive(true);
				m_continueButton.gameObject.SetActive(false);
			} break;

			case State.FADING_IN_DELAY: {				
			} break;

			case State.WAITING_FOR_CLAIM: {
            } break;

			case State.RESULT_ANIMATION: {
				// Both buttons stay hidden while the result and element animations play.
				m_claimButton.gameObject.SetActive(false);
				m_continueButton.gameObject.SetActive(false);
				m_rewardResult.Show(m_currentRewardID);
			} break;

			case State.RESULT_ANIMATION_DELAY: {				
			} break;

			case State.CURRENT_ELEMENT_ANIMATION: {
				m_currentRewardElement.Animate();
			} break;

			case State.CURRENT_ELEMENT_ANIMATION_DELAY: {
			} break;


			case State.WAITING_FOR_CONTINUE: {
				m_claimButton.gameObject.SetActive(false);
				m_continueButton.gameObject.SetActive(true);
			} break;

			case State.FADING_OUT: {				
			} break;

			case State.FADING_OUT_GACHA: {
				// The fader runs for the same 0.35 s that the state waits.
				MenuFader.Instance.FadeOut(STATE_DURATION[ (int)m_state ]);				
			} break;
			
			case State.DONE: {	
				// Clear grid
				NGUITools.DestroyChildren(m_rewardsGrid.transform);
				m_currentRewardElement = null;
				m_rewardElements = null;
				
				// Go to parent screen
				MenuManager.Instance.SetScreen(m_nextScreenID, m_nextScreenParam, true);
			} break;
        }
    }    
}

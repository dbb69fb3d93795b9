using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Popup that lets the player claim the current day of a daily reward streak; a reward carrying a
/// gacha ID fades out and hands that ID to the caller instead of playing the claim animation.
/// </summary>
public class DailyRewardsPopup : PopupBase
{
	#region Consts
	private const string CLAIM_SOUND_EFFECT 			= "Sound/Menus/ClaimReward";
	private const string BUTTON_APPEAR_SOUND_EFFECT		= "Sound/Menus/ButtonAppear";
	#endregion

	#region Internal
	/// <summary>
	/// Order must match STATE_DURATION, which is indexed by (int)State.
	/// </summary>
	enum State
	{
		IDLE,
		WAITING_FOR_CLAIM,
		RESULT_ANIMATION,
		RESULT_ANIMATION_DELAY,
		CURRENT_ELEMENT_ANIMATION,
		CURRENT_ELEMENT_ANIMATION_DELAY,
		WAITING_FOR_CONTINUE,
		FREE_GACHA_FADING_OUT,
		DONE
	}
	#endregion

	#region Members
	private State m_state;
	private float m_timer;
	private string m_currentRewardID;
	private DailyRewardResult m_rewardResult;
	private string m_freeGachaID;

	// UI
	private UIButton m_claimButton;
	private UIButton m_continueButton;
	private UIGrid m_rewardsGrid;
	private DailyRewardScreenElement[] m_rewardElements;
	private DailyRewardScreenElement m_currentRewardElement;
	#endregion

	// Use this for initialization
	protected override void OnInit() {
		// Find UI items
		Utils.BindComponent<UIGrid>(ref m_rewardsGrid, "RewardsGrid", transform);
		Utils.BindComponent<UIButton>(ref m_claimButton, "ClaimButton", transform);
		Utils.BindComponent<UIButton>(ref m_continueButton, "ContinueButton", transform);
		Utils.BindComponent<DailyRewardResult>(ref m_rewardResult, "DailyRewardResult", transform);

		// Initialize the reward result element
		m_rewardResult.Init();

		// Initialize the reward grid
		m_rewardElements = new DailyRewardScreenElement[BonusesManager.Instance.dailyRewards.Length];
		// One element per entry in dailyRewards; OnShow relies on the two arrays having the same
		// length.
		for (int i = 0; i < m_rewardElements.Length; ++i) {
			m_rewardElements[i] = DailyRewardScreenElement.Create(m_rewardsGrid.transform);
		}
	}
	
	// Called when the popup is shown
	protected override void OnShow(string[] param) {
		// Rewards
		for (int i = 0; i < m_rewardElements.Length; ++i) {
			m_rewardElements[i].Show(i, BonusesManager.Instance.dailyRewards[i], m_panel.depth);
		}
		m_rewardsGrid.Reposition();

		m_freeGachaID = string.Empty;
		// The element index and the reward ID both wrap with modulo.
		m_currentRewardElement = m_rewardElements[Profile.Instance.bonuses.daysInRow % m_rewardElements.Length];
		m_currentRewardID = BonusesManager.Instance.dailyRewards[Profile.Instance.bonuses.daysInRow % m_rewardElements.Length];

		// Analytics
		AnalyticsManager.Instance.Report("daily-reward-popup-shown", new Dictionary<string, string> {
			{"dayNumber", (Profile.Instance.bonuses.daysInRow + 1).ToString() },
			{"rewardAvailable", BonusesManager.Instance.IsRewardAvailable().ToString() }
		});

		// Show the appropriate button based on whether the reward is available or not
		if(BonusesManager.Instance.IsRewardAvailable()) {
			// If the reward is not available yet, IDLE polls every frame and moves to
			// WAITING_FOR_CLAIM once it becomes available.
			SetState(State.WAITING_FOR_CLAIM);
		} else {
			SetState(State.IDLE);
		}
	}
	
	// Called when the popup gets hidden
	protected override void OnHide() {

	}

	// Called every frame
	protected override void OnUpdate() {
		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// State specific logic
		switch(m_state) {
			case State.IDLE: {
				// Close the popup?
				if(Input.GetKeyDown(KeyCode.Escape)) {
					// Yeah, take the easy way out
					SetState(State.DONE);
				} 

				// Time to get reward? (ie. player finished screen transition?)
				else if(BonusesManager.Instance.IsRewardAvailable()) {
					// Refresh all elements to make sure that states are up to date
					for(int i = 0; i < m_rewardElements.Length; ++i) {
						// Elements are refreshed before switching so their claimed or available
						// look matches the newly available reward.
						m_rewardElements[i].Refresh();
					}

					// Next state
					SetState(State.WAITING_FOR_CLAIM);
				}
			} break;

			case State.WAITING_FOR_CLAIM: {
				// Idle until player clicks the claim button
			} break;

			case State.RESULT_ANIMATION: {
				// Wait until the animation hides (ie. has finished)
				if(!m_rewardResult.showing) {
					// The result panel reports showing as false once its animation has finished,
					// which starts the short 0.1 s pause.
					SetState(State.RESULT_ANIMATION_DELAY);
				}
			} break;

			case State.RESULT_ANIMATION_DELAY: {
				// Delay is over, proceed
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.CURRENT_ELEMENT_ANIMATION);
				}
			} break;

			case State.CURRENT_ELEMENT_ANIMATION: {
				// Wait until animation finishes
				if(!m_currentRewardElement.animating) {
					SetState(State.CURRENT_ELEMENT_ANIMATION_DELAY);
				}
			} break;

			case State.CURRENT_ELEMENT_ANIMATION_DELAY: {
				// Delay is over, proceed
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.WAITING_FOR_CONTINUE);
				}
			} break;

			case State.WAITING_FOR_CONTINUE: {
				// Idle until player clicks the continue button
			} break;

			case State.FREE_GACHA_FADING_OUT: {
				// Delay is over, anonuce that we're done!
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					if(m_callback != null) {
						// Callback gets canceled = false and the gacha ID as its only parameter so
						// the parent popup can open the gacha game.
						m_callback(false, new string[]{m_freeGachaID});
					}

					// Close the popup
					m_popupManager.Back();
				}
			} break;

			case State.DONE: {
				// We're already out!
			} break;
		}
	}
	
	// Called when a button in the popup is clicked
	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "ClaimButton": {
				// Sound
				Fabric.EventManager.Instance.PostEvent(CLAIM_SOUND_EFFECT, gameObject);

				// The check stops a second click or a click in another state from consuming the
				// reward twice.
				if(m_state == State.WAITING_FOR_CLAIM) {
					// Claim daily reward
					BonusesManager.Instance.Consume(BonusesManager.Instance.GetDailyReward());

					// Save profile
					Profile.Instance.Save();

					// Is it a direct gacha reward?
					RewardProperties reward = RewardsManager.Instance.GetProperties(m_currentRewardID);
					// A null reward or empty gacha falls back to the regular claim animation.
					if(reward != null && !string.IsNullOrEmpty(reward.gacha)) {
						// Let's just fade out and let the parent popup open the gacha game
						m_freeGachaID = reward.gacha;
						SetState(State.FREE_GACHA_FADING_OUT);
					} else {
						// Play the claim animation
						SetState(State.RESULT_ANIMATION);
					}
				}
			} break;

			case "ContinueButton":
			case "CloseButton": {
				// End the sequence and let user move on to the game
				SetState(State.DONE);
			} break;
		}
	}

	/// <summary>
	/// Change popup state.
	/// </summary>
	/// <param name="state">The new popup state.</param>
	private void SetState(State state) {
		// Change state
		m_state = state;
		// Every state starts its own timer from zero; the delay states compare it against
		// STATE_DURATION.
		m_timer = 0f;

		// State specific logic
		switch(m_state) {
			case State.IDLE: {
				// Claim button is not visible in this state
				m_claimButton.gameObject.SetActive(false);

				// Continue button is available in this state
				m_continueButton.gameObject.SetActive(true);

				// Sound
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, gameObject);
			} break;

			case State.WAITING_FOR_CLAIM: {
				// Claim button is only visible during this state
				m_claimButton.gameObject.SetActive(true);

				// Continue button is never visible in this state
				m_continueButton.gameObject.SetActive(false);
			} break;

			case State.RESULT_ANIMATION: {
				// Buttons are never active in this state
				m_claimButton.gameObject.SetActive(false);
				m_continueButton.gameObject.SetActive(false);

				// Animate the corresponding reward
				m_rewardResult.Show(m_currentRewardID);
			} break;

			case State.RESULT_ANIMATION_DELAY: {
				// Nothing to do
			} break;

			case State.CURRENT_ELEMENT_ANIMATION: {
				// Claim reward on screen
				m_currentRewardElement.Animate();
			} break;

			case State.CURRENT_ELEMENT_ANIMATION_DELAY: {
				// Nothing to do
			} break;

			case State.WAITING_FOR_CONTINUE: {
				// Claim button is never visible in this state
				m_claimButton.gameObject.SetActive(false);

				// Continue button is available in this state
				m_continueButton.gameObject.SetActive(true);

				// Sound
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, gameObject);
			} break;

			case State.FREE_GACHA_FADING_OUT: {
				// Sound
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", gameObject);

				// Performs fade out.
				MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state]);
			} break;

			case State.DONE: {
				// Let the caller know we're done here
				if(m_callback != null) {
					// DONE reports canceled = true, the same as closing without claiming.
					m_callback(true);
				}

				// Close the popup
				m_popupManager.Back();
			} break;
		}
	}

	/// <summary>
	/// Durations of each state.
	/// </summary>
	private static readonly float[] STATE_DURATION = {
		0f,		// IDLE
		0f,		// WAITING_FOR_CLAIM
		0f,		// RESULT_ANIMATION
		0.1f,	// RESULT_ANIMATION_DELAY
		0f,		// CURRENT_ELEMENT_ANIMATION
		0.25f,	// CURRENT_ELEMENT_ANIMATION_DELAY
		0f,		// WAITING_FOR_CONTINUE
		0.35f,	// FREE_GACHA_FADING_OUT
		0f		// DONE
	};
}

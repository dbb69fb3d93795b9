using System;
using UnityEngine;

[SelectionBase]
public class DailyRewardScreenElement : MonoBehaviour {
	// Constants
	private static readonly Color32 FRAME_COLOR_PAST = new Color32(82, 82, 82, 255);
	private static readonly Color32 FRAME_COLOR_PRESENT_READY = new Color32(0, 255, 163, 255);
	private static readonly Color32 FRAME_COLOR_PRESENT_NOT_READY = new Color32(255, 255, 255, 255);
	private static readonly Color32 FRAME_COLOR_FUTURE = new Color32(145, 33, 91, 255);

	private static readonly Color32 TEXT_COLOR_PAST = new Color32(182, 182, 182, 255);
	private static readonly Color32 TEXT_COLOR_PRESENT_READY = new Color32(255, 255, 255, 255);
	private static readonly Color32 TEXT_COLOR_FUTURE = new Color32(255, 255, 255, 255);

	private static readonly Color32 TEXT_SHADOW_COLOR_PAST = new Color32(31, 31, 31, 255);
	private static readonly Color32 TEXT_SHADOW_COLOR_PRESENT_READY = new Color32(0, 0, 0, 255);
	private static readonly Color32 TEXT_SHADOW_COLOR_FUTURE = new Color32(0, 0, 0, 255);

	/// <summary>
	/// Indexed by (int)State, so entries must stay in enum order and grow with it. Only ANIMATING
	/// has a length: 0.5 seconds of unscaled time.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] { 0f, 0f, 0f, 0f, 0.5f, 0f };

	private const string FRAME_SPRITE_NORMAL = "UI_Inner_Frame_Normal";
	private const string FRAME_SPRITE_GACHA = "UI_Inner_Frame_Gold";

	private const float CHECKMARK_SCALE_START = 2f;
	private const float CHECKMARK_SCALE_END = 0.5f;

	private const int PANEL_STARTING_RENDER_QUEUE = 3101;
	private const int PANEL_SORTING_ORDER = 9932;

	private enum State  {
		PAST,
		PRESENT_NOT_READY,
		PRESENT_READY,
		FUTURE,
		ANIMATING,
		DONE
	}

	// Exposed members
	private const string PREFAB_PATH = "Prefabs/UI/General/DailyRewardScreenElement";
	/// <summary>
	/// Loads the prefab from Resources and adds this component at runtime. Init must run before
	/// Show, because Show writes to the bound labels.
	/// </summary>
	public static DailyRewardScreenElement Create(Transform parent) {
		// Create a new prefab instance and attach the controller component
		GameObject newInstance = GameObject.Instantiate<GameObject>(
			Utils.GetResource(PREFAB_PATH, true) as GameObject
		);

		// Attach to the parent transform
		newInstance.transform.parent = parent;
		// Setting transform.parent keeps the world transform, so local position and scale are
		// reset to sit exactly on the parent.
		newInstance.transform.localPosition = Vector3.zero;
		newInstance.transform.localScale = Vector3.one;

		// Attach the script
		DailyRewardScreenElement ret = newInstance.AddComponent<DailyRewardScreenElement>();
		ret.Init();

		// Done!
		return ret;
	}

	/// <summary>
	/// Must be called before Refresh or Animate: Refresh reads m_dayIndex, and the FUTURE state
	/// dereferences m_reward.
	/// </summary>
	public void Show(int index, string rewardID, int basePanelDepth) {
		// Store reward info
		m_dayIndex = index;
		// index is zero-based; day 0 shows as "1".
		m_caption.text = string.Format(StringManager.Instance.GetString("POPUP_DAILY_REWARD_DAY_CAPTION"), index + 1);
		m_rewardVisual.Show(rewardID, 0);

		// Store some layout info
		m_basePanelDepth = basePanelDepth;

		// Fill in dynamic state
		m_reward = RewardsManager.Instance.GetProperties(rewardID);
		Refresh();

		// Show!
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void Refresh() {
		// daysInRow is compared against the zero-based index. With daysInRow = 3, days 0-2 are
		// past, day 3 is today and days 4+ are upcoming.
		if(m_dayIndex < Profile.Instance.bonuses.daysInRow) {
			SetState(State.PAST);
		} else if(m_dayIndex == Profile.Instance.bonuses.daysInRow) {
			SetState(BonusesManager.Instance.IsRewardAvailable() ? State.PRESENT_READY : State.PRESENT_NOT_READY);
		} else {
			SetState(State.FUTURE);
		}
	}

	/// <summary>
	/// Does not check the current state. The animation blends from the ready colors and reuses the
	/// ready state's frame and effect, so it is meant to follow PRESENT_READY. DONE persists until
	/// the next Refresh or Show.
	/// </summary>
	public void Animate() {
		SetState(State.ANIMATING);
	}
	public bool animating {
		get { return m_state == State.ANIMATING; }
	}


	// Internal
	private State m_state;
	/// <summary>
	/// Reset to zero on every SetState. It accumulates unscaled time, so the countdown and
	/// animation run even when Time.timeScale is 0.
	/// </summary>
	private float m_timer;

	// Params
	private int m_dayIndex;
	private RewardProperties m_reward;

	// UI
	private UIPanel m_panel;
	private UISprite m_frame;
	private UISprite m_header;
	private UILabel m_caption;
	private UILabel m_timerLabel;
	private GameObject m_effect;
	private UISprite m_checkmark;
	private GameObject m_currentDayContainer;
	private UILabel m_currentDayCaption;
	private Transform m_rewardLocator;
	private MenuDailyReward m_rewardVisual;

	// Layout control
	private int m_basePanelDepth;


	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	private void Update() {
		// Update state machine timer
		m_timer += Time.unscaledDeltaTime;

		// Different actions based on state
		switch(m_state) {
			// The other states do nothing
			case State.PRESENT_NOT_READY:
				// Update timer label
				TimeSpan timeToNext = BonusesManager.Instance.timeToNext;
				// Redrawn every frame while waiting. For example, 1h 5m 9s shows "1:05:09".
				m_timerLabel.text = string.Format("{0}:{1:00}:{2:00}", timeToNext.Hours, timeToNext.Minutes, timeToNext.Seconds);
				break;

			case State.ANIMATING: {
				// Fade out checkmark effect and frame
				m_frame.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Revert colors
				m_header.color = Easing.Apply(FRAME_COLOR_PRESENT_READY, FRAME_COLOR_PAST, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				m_caption.color = Easing.Apply(TEXT_COLOR_PRESENT_READY, TEXT_COLOR_PAST, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				m_caption.effectColor = Easing.Apply(TEXT_SHADOW_COLOR_PRESENT_READY, TEXT_SHADOW_COLOR_PAST, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Scale down fx
				m_effect.transform.localScale = Vector3.one * Easing.Apply(1f, 0.001f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Scale in and out checkmark behind background (change to past presentation in the end)
				m_checkmark.transform.localScale = Vector3.one * Pulse.Apply(CHECKMARK_SCALE_END, CHECKMARK_SCALE_START, m_timer, STATE_DURATION[(int)m_state], PulseType.SINE, PulseMode.CLAMP);

				// End?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Fires on the first frame the timer reaches 0.5s, so the final frame may
					// overshoot.
					SetState(State.DONE);
				}
			}break;
		}
	}
	
	private void Init() {
		Utils.BindComponent<UISprite>(ref m_frame, "Frame", transform);
		Utils.BindComponent<UISprite>(ref m_header, "Header", transform);
		Utils.BindComponent<UILabel>(ref m_caption, "Caption", transform);
		Utils.BindComponent<UILabel>(ref m_timerLabel, "Timer", transform);
		Utils.BindTransform(ref m_rewardLocator, "RewardLocator", transform);
		Utils.BindGameObject(ref m_effect, "Effect", transform);
		Utils.BindComponent<UISprite>(ref m_checkmark, "Checkmark", transform);
		Utils.BindGameObject(ref m_currentDayContainer, "CurrentDayContainer", transform);
		Utils.BindComponent<UILabel>(ref m_currentDayCaption, "CurrentDayCaption", transform);

		m_rewardVisual = MenuDailyReward.Create(m_rewardLocator);
	}
	
	private void SetState(State state) {
		// Initialize new state
		m_state = state;
		m_timer = 0f;

		switch(m_state) {
			case State.PAST: {
				// Remove unused panel component
				if(m_panel != null) {
					// Without its own panel, the element is drawn by the enclosing panel again.
					// Only PAST, PRESENT_NOT_READY and FUTURE remove it; ANIMATING and DONE keep
					// the ready state's panel.
					GameObject.Destroy(m_panel);
					m_panel = null;
				}

				// Background's inner frame
				m_frame.gameObject.SetActive(false);

				// Background's header
				m_header.color = FRAME_COLOR_PAST;

				// Caption
				m_caption.color = TEXT_COLOR_PAST;
				m_caption.effectColor = TEXT_SHADOW_COLOR_PAST;
				m_caption.gameObject.SetActive(true);

				// Hide rewards details (stars & particles)
				m_effect.SetActive(false);

				// Checkmark
				m_checkmark.gameObject.SetActive(true);

				// Countdown
				m_timerLabel.gameObject.SetActive(false);

				// Hide quick access buttons
				m_currentDayContainer.gameObject.SetActive(false);
			}break;

			case State.PRESENT_NOT_READY: {
				// Remove unused panel component
				if(m_panel != null) {
					GameObject.Destroy(m_panel);
					m_panel = null;
				}

				// Background's inner frame
				m_frame.gameObject.SetActive(false);

				// Background's header
				m_header.color = FRAME_COLOR_PRESENT_NOT_READY;

				// Caption
				m_caption.gameObject.SetActive(false);

				// Hide rewards details (stars & particles)
				m_effect.SetActive(false);

				// Checkmark
				m_checkmark.gameObject.SetActive(false);

				// Countdown
				m_timerLabel.gameObject.SetActive(true);

				// Show quick access buttons
				m_currentDayContainer.gameObject.SetActive(true);
				m_currentDayCaption.text = (m_dayIndex + 1).ToString();
			}break;

			case State.PRESENT_READY: {
				// allow panel to be add
				if(m_panel == null) {
					// Reused if still present, so repeated refreshes never stack panels.
					m_panel = gameObject.AddComponent<UIPanel>();
				}
				// One above the base depth so the highlighted day draws over its neighbours.
				m_panel.depth = m_basePanelDepth + 1;

				// Enable batch mode to force the drawcall ordering to be less sensitive to Z value
				m_panel.renderQueue = UIPanel.RenderQueue.StartAt;
				m_panel.startingRenderQueue = PANEL_STARTING_RENDER_QUEUE;
				m_panel.sortingOrder = PANEL_SORTING_ORDER;

				// Show faded out, just so we can trigger the reward fade-in effects inside the component
				m_rewardVisual.gameObject.SetActive(false);

				// Background's inner frame
				m_rewardVisual.gameObject.SetActive(true);
				m_frame.color = FRAME_COLOR_PRESENT_READY;
				m_frame.spriteName = FRAME_SPRITE_NORMAL;
				m_frame.gameObject.SetActive(true);

				// Background's header
				m_header.color = FRAME_COLOR_PRESENT_READY;

				// Caption
				m_caption.color = TEXT_COLOR_PRESENT_READY;
				m_caption.effectColor = TEXT_SHADOW_COLOR_PRESENT_READY;
				m_caption.gameObject.SetActive(true);

				// Show rewards details (stars & particles)
				m_effect.SetActive(true);

				// Checkmark
				m_checkmark.gameObject.SetActive(false);

				// Countdown
				m_timerLabel.gameObject.SetActive(false);

				// Hide quick access buttons
				m_currentDayContainer.gameObject.SetActive(false);
			}break;

			case State.FUTURE: {
				// Remove unused panel component
				if(m_panel != null) {
					GameObject.Destroy(m_panel);
					m_panel = null;
				}

				// Background's frame
				if(!string.IsNullOrEmpty(m_reward.gacha)) {
					m_frame.color = Color.white;
					m_frame.spriteName = FRAME_SPRITE_GACHA;
					m_frame.gameObject.SetActive(true);
				} else {
					m_frame.gameObject.SetActive(false);
				}

				// Background's header
				m_header.color = FRAME_COLOR_FUTURE;

				// Caption
				m_caption.color = TEXT_COLOR_FUTURE;
				m_caption.effectColor = TEXT_SHADOW_COLOR_FUTURE;
				m_caption.gameObject.SetActive(true);

				// Hide rewards details (stars & particles)
				m_effect.SetActive(false);

				// Checkmark
				m_checkmark.gameObject.SetActive(false);

				// Countdown
				m_timerLabel.gameObject.SetActive(false);

				// Hide quick access buttons
				m_currentDayContainer.gameObject.SetActive(false);
			}break;

			case State.ANIMATING: {
				// Initialize checkmark
				m_checkmark.transform.localScale = Vector3.one * CHECKMARK_SCALE_END;
				m_checkmark.gameObject.SetActive(true);
			}break;

			case State.DONE: {
				// Keep checkmark and use the same colors as the days in the past
				m_frame.gameObject.SetActive(false);
				m_header.color = FRAME_COLOR_PAST;
				m_caption.color = TEXT_COLOR_PAST;
				m_caption.effectColor = TEXT_SHADOW_COLOR_PAST;
				m_caption.gameObject.SetActive(true);
				m_effect.SetActive(false);
				m_checkmark.transform.localScale = Vector3.one * CHECKMARK_SCALE_END;
				m_checkmark.gameObject.SetActive(true);
			}break;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using Fabric;
using UnityEngine;

/// <summary>
/// Screen that appear every time the player ranks up.
/// </summary>
public class RankUpScreen : MenuScreen {
	/// <summary>
	/// This is the horizontal distance between neighbouring reward centers, used to center the
	/// reward row.
	/// </summary>
	private const float REWARDS_SPACING = 300f;				// Pixels

	// Animation scales
	private const float TITLE_APPEAR_ANIMATION_SCALE = 4f;
	/// <summary>
	/// Scales named *_APPEAR_ANIMATION_SCALE or *_APPEARING_ANIMATION_SCALE are start values that
	/// ease down to 1. BADGE_APPEARING_ANIMATION_SCALE is instead the peak the badge grows to
	/// before shrinking back to 1.
	/// </summary>
	private const float FRAME_APPEAR_ANIMATION_SCALE = 1.01f;
	private const float THIN_RAY_APPEAR_ANIMATION_SCALE = 1.5f;
	private const float REWARD_APPEARING_ANIMATION_SCALE = 3f;
	private const float BADGE_APPEARING_ANIMATION_SCALE = 2f;
	private const float STAMINA_APPEARING_ANIMATION_SCALE = 4f;

	// Animation vectors
	private static readonly Vector3 GOLD_POSITION_NO_REWARDS = new Vector3(0f, 130f, 0f);
	private static readonly Vector3 GOLD_POSITION = new Vector3(0f, 372f, 0f);
	private static readonly Vector3 STAMINA_POSITION_NO_REWARDS = new Vector3(0f, -10f, 0f);
	private static readonly Vector3 STAMINA_POSITION = new Vector3(0f, -124f, 0f);

	/// <summary>
	/// The order of these values must match STATE_DURATION, which is indexed by (int)m_state.
	/// Adding, removing or reordering a state without editing that array gives every later state
	/// the wrong duration.
	/// </summary>
	private enum State {
		INITIAL = 0,				// Just initialized
        FADING_IN,                  // Fading animation
		FADING_IN_DELAY,			// Interval
		THICK_RAYS_APPEARING,		// Thick animation
		THICK_RAYS_APPEARING_DELAY,	// interval
		TITLE_APPEARING,			// Title animation
		TITLE_APPEARING_DELAY,      // Interval
		BADGE_GROWING,				// Badge animation
		BADGE_SHRINKING,			// Animation
		BADGE_BACKGROUND_GLOW_APPEARING,			// Badge animation
		PULSE_RAYS_APPEARING,		// Animation
		PULSE_RAYS_APPEARING_DELAY,	// Interval
		FRAME_APPEARING,			// Animation
		FRAME_APPEARING_DELAY,      // Interval
		GOLD_ANIMATION,				// Animation
		GOLD_ANIMATION_DELAY,		// Interval
		REWARD_ANIMATION,			// Animation
		REWARD_ANIMATION_INTERVAL,	// Interval
		REWARD_ANIMATION_DELAY,		// Interval
		STAMINA_ANIMATION,			// Animation
		STAMINA_ANIMATION_DELAY,	// Interval
		IDLE,						// Waiting for button events
        FADING_OUT,                 // Fading animation
		DONE,						// Done with everything
	};

	// Animation duration: depends on the different states.
	private static readonly float[] STATE_DURATION = new float[] {
		0f,		// INITIAL
		0.15f,	// FADING_IN
        0f,     // FADING_IN_DELAY
		0.5f,	// THICK_RAYS_APPEARING
		0.150f,	// THICK_RAYS_APPEARING_DELAY
		0.25f,	// TITLE_APPEARING
		0.15f,	// TITLE_APPEARING_DELAY
		0.15f,	// BADGE_GROWING
		0.25f,	// BADGE_SHRINKING
		0.150f,	// BADGE_BACKGROUND_GLOW_APPEARING
		0.25f,	// PULSE_RAYS_APPEARING
		0.15f,	// PULSE_RAYS_APPEARING_DELAY
		0.35f,	// FRAME_APPEARING
		0.25f,  // FRAME_APPEARING_DELAY
		0.75f,	// GOLD_ANIMATION
		0.5f,	// GOLD_ANIMATION_DELAY
		0.35f,	// REWARD_ANIMATION
		0.1f,	// REWARD_ANIMATION_INTERVAL
		0.25f,	// REWARD_ANIMATION_DELAY
		0.25f,	// STAMNINA_ANIMATION
		0.25f,	// STAMINA_ANIMATION_DELAY
		0f,		// IDLE
        0.25f,  // FADING_OUT
        0f,     // DONE
	};

	protected const string SOUND_ID = "Sound/Music/Stinger/VictoryRankUp";
	private const string BUTTON_APPEAR_SOUND_EFFECT = "Sound/Menus/ButtonAppear";

	// Internal
	private State m_state;
	private float m_timer;

	// References
	private UILabel m_titleLabel;
	private UITexture[] m_thickRays;
	private UITexture[] m_thinRays;
	private UITexture[] m_pulseRays;
	private GameObject m_badgeContainer;
	private UITexture m_badgeIconEffect;
	private UILabel m_currentRankLabel;
	private GameObject m_badgeBackgroundGlow;
	private GameObject m_frame;
	private GameObject m_frameBackgroundLarge;
	private GameObject m_frameBackgroundSmall;
	private GameObject m_goldContainer;
	private UILabel m_goldValueLabel;
	private int m_goldAwarded;
	private GameObject m_rewardContainer;   // Parent of rewards
	private GameObject m_rewardStaminaCap;
	private GameObject m_rewardReviveCap;
	private GameObject m_rewardRosterSize;
	private UILabel m_rewardStaminaCapValueLabel;
	private UILabel m_rewardReviveCapValueLabel;
	private UILabel m_rewardRosterSizeValueLabel;
	private List<GameObject> m_animatingRewards;
	private int m_animatingRewardIndex;
	private GameObject m_staminaContainer;
	private UIButton m_continueButton;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Called after the singleton instance is created.
	/// </summary>
	protected override void OnInit() {
		// Get reference to some components
		Utils.BindComponent<UILabel>(ref m_titleLabel, "TitleLabel", transform);
		Utils.BindGameObject(ref m_badgeContainer, "BadgeContainer", transform);
		Utils.BindComponent<UITexture>(ref m_badgeIconEffect, "BadgeIconEffect", m_badgeContainer.transform);
		Utils.BindGameObject(ref m_badgeBackgroundGlow, "BadgeBackgroundGlow", m_badgeContainer.transform);
		Utils.BindComponent<UILabel>(ref m_currentRankLabel, "CurrentRankLabel", m_badgeContainer.transform);
		Utils.BindGameObject(ref m_frame, "Frame", transform);
		Utils.BindGameObject(ref m_frameBackgroundLarge, "FrameBackgroundLarge", m_frame.transform);
		Utils.BindGameObject(ref m_frameBackgroundSmall, "FrameBackgroundSmall", m_frame.transform);
		Utils.BindGameObject(ref m_goldContainer, "GoldContainer", m_frame.transform);
		Utils.BindComponent<UILabel>(ref m_goldValueLabel, "GoldValueLabel", m_goldContainer.transform);
		Utils.BindGameObject(ref m_rewardContainer, "RewardsContainer", m_frame.transform);
		Utils.BindGameObject(ref m_rewardStaminaCap, "RewardStaminaCap", m_rewardContainer.transform);
		Utils.BindGameObject(ref m_rewardReviveCap, "RewardReviveCap", m_rewardContainer.transform);
		Utils.BindGameObject(ref m_rewardRosterSize, "RewardRosterSize", m_rewardContainer.transform);
		Utils.BindComponent<UILabel>(ref m_rewardStaminaCapValueLabel, "ValueLabel", m_rewardStaminaCap.transform);
		Utils.BindComponent<UILabel>(ref m_rewardReviveCapValueLabel, "ValueLabel", m_rewardReviveCap.transform);
		Utils.BindComponent<UILabel>(ref m_rewardRosterSizeValueLabel, "ValueLabel", m_rewardRosterSize.transform);
		Utils.BindGameObject(ref m_staminaContainer, "StaminaContainer", m_frame.transform);
		Utils.BindComponent<UIButton>(ref m_continueButton, "ContinueButton", transform);

		// Get ray arrays
		GameObject obj = Utils.FindGameObject(transform, "RaysThick", false);
		m_thickRays = obj.GetComponentsInChildren<UITexture>();
		obj = Utils.FindGameObject(transform, "RaysThin", false);
		m_thinRays = obj.GetComponentsInChildren<UITexture>();
		obj = Utils.FindGameObject(transform, "RaysPulse", false);
		m_pulseRays = obj.GetComponentsInChildren<UITexture>();
	}

	/// <summary>
	/// Open this screen. Will check whether the player actually ranked-up
	/// or not to show the corresponding menu.
	/// </summary>
	protected override void OnShow(string[] param) {
		// Parameters:
		//   [0] - Number of the previous rank
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			// We have our rank! Get data from model
			int currentRank = Int32.Parse(param[0], System.Globalization.CultureInfo.InvariantCulture);
			// The parameter is the previous rank's index, and the new rank is always the next one.
			// For example, "4" compares ranks[4] with ranks[5]. Without a parameter, Refresh is
			// skipped and the labels and rewards from the last showing stay as they were.
			Refresh(currentRank, currentRank + 1);
		}

		// Launch animation
		SetState(State.INITIAL);
	}

	/// <summary>
	/// Called after the menu has been hidden. 
	/// </summary>
	protected override void OnHide() { }

	/// <summary>
	/// A button with a given name has been pressed.
	/// </summary>
	/// <param name="_name">The name of the button.</param>
	protected override void OnButtonClicked(string _name) {
		// If we're not in IDLE don't let interact with buttons
		if(m_state != State.IDLE) { 
			// Buttons are ignored until IDLE, so the continue button cannot trigger the fade-out
			// while the sequence is still playing.
			return;
		}

		switch(_name) {
			case "ContinueButton": SetState(State.FADING_OUT); break;
		}
	}

	/// <summary>
	/// Update method called every frame by Unity's engine.
	/// </summary>
	public void Update() {		
		// m_initialized is checked first so that the bound references used below are not touched
		// before OnInit has run.
		if(!m_initialized) { return; }	// Don't do anything until initialized!

		// Increment timer
		m_timer += Time.unscaledDeltaTime;	// Using unscaled delta time so it also works when the game is paused

		// Check whether the animation must be skipped
		if(CheckSkip()) {
			// A skip jumps straight to IDLE, whose SetState branch snaps every element to its
			// final scale, alpha and visibility. It does not matter which step was interrupted.
			SetState(State.IDLE);
			return;
		}

		// Do different stuff depending on current state
		switch(m_state) {
			// INITIAL lasts exactly one frame. Its SetState branch has already hidden everything
			// before fading starts.
			case State.INITIAL: SetState(State.FADING_IN); break;
            // Each check compares against the timer that SetState reset to zero on entry. A
            // duration of 0 therefore advances on the next frame.
            case State.FADING_IN: if(m_timer >= STATE_DURATION[(int)m_state]) { SetState(State.FADING_IN_DELAY); } break;
            case State.FADING_IN_DELAY: if(m_timer >= STATE_DURATION[(int)m_state]) { SetState(State.THICK_RAYS_APPEARING); } break;
            case State.THICK_RAYS_APPEARING: {
				// Scale intermediate rays
				for(int i = 0; i < m_thickRays.Length; i++) {
					// OUT_BACK overshoots past 1 before settling. The start value is 0.001 rather
					// than 0 to avoid a zero scale.
					m_thickRays[i].transform.localScale = Vector3.one * Easing.Apply(0.001f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_BACK, 2f);
				}

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.THICK_RAYS_APPEARING_DELAY);
				}
			} break;

			case State.THICK_RAYS_APPEARING_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.TITLE_APPEARING);
				}
			} break;
			
			case State.TITLE_APPEARING: {
				// Scale the label
				m_titleLabel.transform.localScale = Vector3.one * Easing.Apply(TITLE_APPEAR_ANIMATION_SCALE, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.TITLE_APPEARING_DELAY);
				}
			} break;

			case State.TITLE_APPEARING_DELAY: {
				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.BADGE_GROWING);
				}
			} break;

			case State.BADGE_GROWING: {
				// Scale the badge
				m_badgeContainer.transform.localScale = Vector3.one * Easing.Apply(0.001f, BADGE_APPEARING_ANIMATION_SCALE, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.BADGE_SHRINKING);
				}
			} break;

			case State.BADGE_SHRINKING: {
				// Scale the badge
				m_badgeContainer.transform.localScale = Vector3.one * Easing.Apply(BADGE_APPEARING_ANIMATION_SCALE, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.BADGE_BACKGROUND_GLOW_APPEARING);
				}
			} break;

			case State.BADGE_BACKGROUND_GLOW_APPEARING: {
				// Show badge's background with animation
				m_badgeIconEffect.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.LINEAR);
				// The icon effect fades out while the glow grows, over the same duration.
				m_badgeBackgroundGlow.transform.localScale = Vector3.one * Easing.Apply(0.001f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_BACK);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.PULSE_RAYS_APPEARING);
				}
			} break;

			case State.PULSE_RAYS_APPEARING: {
				// Scale pulse rays parent
				m_pulseRays[0].transform.parent.localScale = new Vector3(1f, Easing.Apply(0.001f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC), 1f);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.PULSE_RAYS_APPEARING_DELAY);
				}
			} break;

			case State.PULSE_RAYS_APPEARING_DELAY: {
				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FRAME_APPEARING);
				}
			} break;

			case State.FRAME_APPEARING: {
				// Scale the frame
				m_frame.transform.localScale = Vector3.one * Easing.Apply(0.001f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_BACK);

				// Scale the thin rays
				for(int i = 0; i < m_thinRays.Length; i++) {
					m_thinRays[i].transform.localScale = Vector3.one * Easing.Apply(THIN_RAY_APPEAR_ANIMATION_SCALE, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				}

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FRAME_APPEARING_DELAY);
				}
			} break;

			case State.FRAME_APPEARING_DELAY: {
				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.GOLD_ANIMATION);
				}
			} break;

			case State.GOLD_ANIMATION: {
				// Count up the awarded gold
				m_goldValueLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(Easing.Apply(0, m_goldAwarded, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_EXPONENTIAL)));

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.GOLD_ANIMATION_DELAY);
				}
			} break;

			case State.GOLD_ANIMATION_DELAY: {
				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// With no rewards, the sequence jumps straight to the stamina step.
					// REWARD_ANIMATION would index an empty list.
					if(m_animatingRewards != null && m_animatingRewards.Count > 0) {
						SetState(State.REWARD_ANIMATION);
					} else {
						SetState(State.STAMINA_ANIMATION);
					}
				}
			} break;

			case State.REWARD_ANIMATION: {
				// Show reward animation
				m_animatingRewards[m_animatingRewardIndex].transform.localScale = Vector3.one * Easing.Apply(REWARD_APPEARING_ANIMATION_SCALE, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// After the last reward, the sequence moves on. Otherwise the interval state
					// advances m_animatingRewardIndex and loops back to REWARD_ANIMATION.
					if(m_animatingRewardIndex >= m_animatingRewards.Count - 1) {
						SetState(State.REWARD_ANIMATION_DELAY);
					} else {
						SetState(State.REWARD_ANIMATION_INTERVAL);
					}
				}
			} break;

			case State.REWARD_ANIMATION_INTERVAL: {
				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// The index is advanced here, before re-entering REWARD_ANIMATION, because
					// SetState(REWARD_ANIMATION) activates the reward at the current index.
					m_animatingRewardIndex++;
					SetState(State.REWARD_ANIMATION);
				}
			} break;

			case State.REWARD_ANIMATION_DELAY: {
				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.STAMINA_ANIMATION);
				}
			} break;

			case State.STAMINA_ANIMATION: {
				// Show stamina container with animation
				m_staminaContainer.transform.localScale = Vector3.one * Easing.Apply(STAMINA_APPEARING_ANIMATION_SCALE, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Change state?
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.STAMINA_ANIMATION_DELAY);
				}
				} break;

				case State.STAMINA_ANIMATION_DELAY:
					// Change state?
					if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.IDLE);
				}
				break;

			case State.IDLE:
				// Nothing to do!
				break;

            case State.FADING_OUT: {
                // The screen stays in FADING_OUT until MenuFader reports it has finished
                // animating, and only then leaves.
                if(!MenuFader.Instance.animating) {
                    SetState(State.DONE);
                }
            } break;

			case State.DONE:
				// Nothing to do!
				break;
		}
	}

	/// <summary>
	/// Setup all the UI components based on the given rank info.
	/// </summary>
	/// <param name="_previousRank">Index of the previous rank.</param>
	/// <param name="_currentRank">Index of the new rank.</param>
	private void Refresh(int _previousRank, int _currentRank) {
		// Create rewards array
		m_animatingRewards = new List<GameObject>();

		// Static
		// Gold & rank label
		m_goldAwarded = PlayerRankManager.Instance.ranks[_currentRank].gold;
		// Rank indices are zero-based but shown one-based, so index 5 is displayed as "6".
		m_currentRankLabel.text = string.Format("{0}", _currentRank + 1);
		m_goldValueLabel.text = "0";

		// Animated stuff
		int staminaCapDiff = PlayerRankManager.Instance.ranks[_currentRank].staminaCap - PlayerRankManager.Instance.ranks[_previousRank].staminaCap;
		int reviveCapDiff = PlayerRankManager.Instance.ranks[_currentRank].reviveCap - PlayerRankManager.Instance.ranks[_previousRank].reviveCap;
		int rosterCapacityDiff = PlayerRankManager.Instance.ranks[_currentRank].rosterCapacity - PlayerRankManager.Instance.ranks[_previousRank].rosterCapacity;
		// The frame is only needed here when at least one cap increased. SetState(INITIAL) hides
		// it again right after, and FRAME_APPEARING shows it regardless.
		m_frame.SetActive(staminaCapDiff > 0 || reviveCapDiff > 0 || rosterCapacityDiff > 0);

		// Stamina cap
		if(staminaCapDiff > 0) {
			m_rewardStaminaCapValueLabel.text = string.Format("{0:n0}", PlayerRankManager.Instance.ranks[_currentRank].staminaCap);
			m_animatingRewards.Add(m_rewardStaminaCap);
		}
		// Each reward starts hidden even when it applies. REWARD_ANIMATION reveals the ones in
		// m_animatingRewards one at a time, and rewards not in the list stay hidden.
		m_rewardStaminaCap.SetActive(false);

		// Revive cap
		if(reviveCapDiff > 0) {
			m_rewardReviveCapValueLabel.text = string.Format("{0:n0}", PlayerRankManager.Instance.ranks[_currentRank].reviveCap);
			m_animatingRewards.Add(m_rewardReviveCap);
		}
		m_rewardReviveCap.SetActive(false);

		// Roster Size
		if(rosterCapacityDiff > 0){
			m_rewardRosterSizeValueLabel.text = string.Format("{0:n0}", PlayerRankManager.Instance.ranks[_currentRank].rosterCapacity);
			m_animatingRewards.Add(m_rewardRosterSize);
        }
        m_rewardRosterSize.SetActive(false);

		// Add rewards
		if(m_animatingRewards.Count > 0) {
			// This centers the visible rewards around x = 0. With 3 rewards, totalWidth is 600, so
			// they sit at -300, 0 and 300. With 2 rewards they sit at -150 and 150. A single
			// reward sits at 0.
			float totalWidth = (m_animatingRewards.Count - 1) * REWARDS_SPACING;
			for(int i = 0; i < m_animatingRewards.Count; i++) {
				Vector3 pos = m_animatingRewards[i].transform.localPosition;
				pos.x = i * REWARDS_SPACING - totalWidth / 2f;
				m_animatingRewards[i].transform.localPosition = pos;
			}
		}

		// Decide positions and sizes based on visible stuff
		// Rewards or no rewards
		if(m_animatingRewards.Count > 0) {
			// With rewards, the larger background is used and gold and stamina are pushed apart to
			// make room for the reward row between them.
			m_frameBackgroundLarge.SetActive(true);
			m_frameBackgroundSmall.SetActive(false);
			m_goldContainer.transform.localPosition = GOLD_POSITION;
			m_staminaContainer.transform.localPosition = STAMINA_POSITION;
		} else {
            m_frameBackgroundLarge.SetActive(false);
            m_frameBackgroundSmall.SetActive(true);
            m_goldContainer.transform.localPosition = GOLD_POSITION_NO_REWARDS;
			m_staminaContainer.transform.localPosition = STAMINA_POSITION_NO_REWARDS;
		}
	}

	/// <summary>
	/// Check whether the user has requested to skip the animation.
	/// </summary>
	/// <returns>Whether the user has requested to skip the animation.</returns>
	private bool CheckSkip() {
		// Don't allow skip during certain states
		if((Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButton(0)) && m_state != State.FADING_IN && m_state != State.FADING_OUT && m_state != State.IDLE) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Change the current state.
	/// </summary>
	/// <param name="_state">New state.</param>
	private void SetState(State _state) {
		// Maintain state
		m_state = _state;

		// Reset timer
		m_timer = 0f;

		// Do different stuff depending on current state
		switch(m_state) {
			case State.INITIAL: {
				// Reset
				m_titleLabel.gameObject.SetActive(false);
				m_badgeContainer.SetActive(false);
				m_frame.SetActive(false);
				// The reward container is visible from the start only when rewards exist. The
				// individual rewards inside it stay hidden until revealed.
				m_rewardContainer.SetActive(m_animatingRewards != null && m_animatingRewards.Count > 0);
				m_staminaContainer.SetActive(false);
				m_continueButton.gameObject.SetActive(false);

				// Reset reward index
				m_animatingRewardIndex = 0;

				// Disable rays
				for(int i = 0; i < m_thickRays.Length; i++) {
					m_thickRays[i].gameObject.SetActive(false);
				}
				for(int i = 0; i < m_thinRays.Length; i++) {
					m_thinRays[i].gameObject.SetActive(false);
				}
				for(int i = 0; i < m_pulseRays.Length; i++) {
					m_pulseRays[i].gameObject.SetActive(false);
				}
			} break;

            // Fade in popup
            case State.FADING_IN: {
                MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
                // The stinger starts together with the fade-in, once per showing.
                Fabric.EventManager.Instance.PostEvent(SOUND_ID, EventAction.PlaySound);
            } break;

			case State.THICK_RAYS_APPEARING: {
				// Enable intermediate rays
				for(int i = 0; i < m_thickRays.Length; i++) {
					// The rays are set to their start scale before being activated, so they never
					// show for a frame at their old scale.
					m_thickRays[i].transform.localScale = Vector3.one * 0.001f;
					m_thickRays[i].gameObject.SetActive(true);
				}
			} break;

			case State.THICK_RAYS_APPEARING_DELAY: {
				// Indicate rays have finished scaling
				for(int i = 0; i < m_thickRays.Length; i++) {
					// The last animated frame can stop short of the end value, so the scale is
					// snapped to exactly 1 here. The delay states below do the same for the title
					// and stamina container.
					m_thickRays[i].transform.localScale = Vector3.one;
				}
			} break;

			case State.TITLE_APPEARING: {
				// Launch vo
				Fabric.EventManager.Instance.PostEvent("Sound/VO/RankUp", EventAction.PlaySound, gameObject);

				// Show title label, ready to scale
				m_titleLabel.transform.localScale = Vector3.one * TITLE_APPEAR_ANIMATION_SCALE;
				m_titleLabel.gameObject.SetActive(true);
			} break;

			case State.TITLE_APPEARING_DELAY: {
				// Rever title label scaling
				m_titleLabel.transform.localScale = Vector3.one;
			} break;

			case State.BADGE_GROWING: {
				// Show badge with scaling animation
				// Reset badge bg
				m_badgeContainer.transform.localScale = Vector3.one * 0.001f;  // Avoid 0
				// The badge is reset here so that replaying the screen starts with the icon effect
				// fully visible and the glow hidden.
				m_badgeIconEffect.alpha = 1f;
				m_badgeBackgroundGlow.SetActive(false);
				m_badgeContainer.SetActive(true);
			} break;

			case State.BADGE_SHRINKING: {
				// Reset badge container
				m_badgeContainer.transform.localScale = Vector3.one * BADGE_APPEARING_ANIMATION_SCALE;
			} break;

			case State.BADGE_BACKGROUND_GLOW_APPEARING: {
				// Reset badge container
				m_badgeContainer.transform.localScale = Vector3.one;

				// Show badge bg, asume container is already shown
				m_badgeBackgroundGlow.transform.localScale = Vector3.one * 0.001f;
				m_badgeBackgroundGlow.SetActive(true);
			} break;
			
			case State.PULSE_RAYS_APPEARING: {
				// Hide badge image
				m_badgeIconEffect.alpha = 0f;

				// Reset badge bg container
				m_badgeBackgroundGlow.transform.localScale = Vector3.one;

				// Show pulse rays
				for(int i = 0; i < m_pulseRays.Length; i++) {
					m_pulseRays[i].gameObject.SetActive(true);
				}
			} break;

			case State.FRAME_APPEARING: {
				// Scale thin rays
				for(int i = 0; i < m_thinRays.Length; i++) {
					m_thinRays[i].transform.localScale = Vector3.one * THIN_RAY_APPEAR_ANIMATION_SCALE;
					m_thinRays[i].gameObject.SetActive(true);
				}

				// Scale pulse rays parent
				m_pulseRays[0].transform.parent.localScale = Vector3.one;

				// Show frame
				m_frame.transform.localScale = Vector3.one * 0.001f;
				m_frame.SetActive(true);
				} break;

				case State.FRAME_APPEARING_DELAY:
					break;

				case State.GOLD_ANIMATION: {
			} break;

			case State.GOLD_ANIMATION_DELAY: {
				// Set final count
				m_goldValueLabel.text = string.Format("{0:n0}", m_goldAwarded);
			} break;
			
			case State.REWARD_ANIMATION: {
				// Play sfx
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/FeatureUnlocked", EventAction.PlaySound);

				// Show next reward
				m_animatingRewards[m_animatingRewardIndex].SetActive(true);
			} break;

			case State.REWARD_ANIMATION_INTERVAL:
				break;

			case State.REWARD_ANIMATION_DELAY:
				break;

			case State.STAMINA_ANIMATION: {
				// Show stamina container with animation
				m_staminaContainer.SetActive(true);
				// The container is activated and its scale set in the same step, so its scale is
				// set before the next frame is drawn and it never shows at its old size.
				m_staminaContainer.transform.localScale = Vector3.one * STAMINA_APPEARING_ANIMATION_SCALE;
			} break;

			case State.STAMINA_ANIMATION_DELAY: {
				// Rever stamina container scaling
				m_staminaContainer.transform.localScale = Vector3.one;
			} break;

			case State.IDLE: {
				// Hide MenuFader (if still visible)
				MenuFader.Instance.Hide();

				// Set all the animated values to their final values
				for(int i = 0; i < m_thickRays.Length; i++) {
					m_thickRays[i].transform.localScale = Vector3.one;
					m_thickRays[i].gameObject.SetActive(true);
				}

				for(int i = 0; i < m_thinRays.Length; i++) {
					m_thinRays[i].transform.localScale = Vector3.one;
					m_thinRays[i].gameObject.SetActive(true);
				}

				for(int i = 0; i < m_pulseRays.Length; i++) {
					// Pulse ray alpha is forced to 1 so that the final layout does not depend on a
					// value left from earlier.
					m_pulseRays[i].alpha = 1f;
					m_pulseRays[i].gameObject.SetActive(true);
				}
				m_pulseRays[0].transform.parent.localScale = Vector3.one;

				m_titleLabel.transform.localScale = Vector3.one;
				m_titleLabel.gameObject.SetActive(true);

				m_badgeContainer.SetActive(true);
				m_badgeContainer.transform.localScale = Vector3.one;
				// The final badge state has the icon effect fully transparent, matching what
				// PULSE_RAYS_APPEARING sets.
				m_badgeIconEffect.alpha = 0f;
				m_badgeBackgroundGlow.SetActive(true);
				m_badgeBackgroundGlow.transform.localScale = Vector3.one;

				m_frame.SetActive(true);
				m_frame.transform.localScale = Vector3.one;

				m_goldValueLabel.text = string.Format("{0:n0}", m_goldAwarded);

				// Rewards are shown only when there are some, so a rank-up without cap increases
				// keeps the reward row hidden.
				if(m_animatingRewards != null && m_animatingRewards.Count > 0) {
					m_rewardContainer.SetActive(true);
					for(int i = 0; i < m_animatingRewards.Count; i++) {
						m_animatingRewards[i].gameObject.SetActive(true);
						m_animatingRewards[i].transform.localScale = Vector3.one;
					}
				}

				m_staminaContainer.SetActive(true);
				m_staminaContainer.transform.localScale = Vector3.one;

				// Play sfx
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, EventAction.PlaySound, gameObject);

				m_continueButton.gameObject.SetActive(true);
			} break;

            case State.FADING_OUT: {

                // Play sfx
                Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", EventAction.PlaySound, gameObject);

                // Fade out popup
                MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state]);
            } break;

			case State.DONE: {
				// Go back to previous menu
				m_menuManager.Back();
			} break;
		}
	}
}

/*
 * Animates the victory screen's reward panel: it counts the gold award up, fills the XP bar toward
 * the player's new total and, for each rank gained, fades the menu out, opens the rank-up screen,
 * fades back in and refills the bar for the next rank. Init binds the labels and the fill, Reset
 * or SetProgress load the numbers, and Show and Hide start the entry and exit sequences while the
 * owner polls animating and done. Update advances a state machine one step per frame from an
 * unscaled timer, and SetState runs each state's entry work and zeroes that timer.
 */
using UnityEngine;

public class VictoryScreenProgressSlide : VictoryScreenSlide {
	
	private const string GOLD_FILL_SOUND_EVENT_ID = "Sound/Menus/MoneyCalculate";
	private const string XP_FILL_SOUND_EVENT_ID = "Sound/Menus/XPCalculate";

	private enum State {
		INITIAL,
		ENTERING,
		ENTERING_DELAY,
		ANIMATION_DELAY,
		TALLYING_GOLD,
		TALLYING_GOLD_DELAY,
		TALLYING_XP,
		TALLYING_XP_DELAY,
		RANK_UP_FADING_OUT,
		RANK_UP_SHOWING,
		RANK_UP_FADING_IN,
		RANK_UP_FADING_IN_DELAY,
		IDLE,
		EXITING,
		EXITING_DELAY,
		DONE
	};

	private static readonly Vector3 INITIAL_POSITION = new Vector3(1500f, 0f, 0f);
	private static readonly Vector3 IDLE_POSITION = Vector3.zero;
	private static readonly Vector3 FINAL_POSITION = new Vector3(-1500f, 0f, 0f);
	/// <summary>
	/// Seconds each state lasts, indexed by (int)State, so the entries must stay in the same order
	/// as the enum. A zero entry marks a state that either waits for an outside call or moves on at
	/// once.
	/// </summary>
	private static readonly float[] STATE_DURATION = {
		0f,		// INITIAL
		0.25f,	// ENTERING
		0.25f,	// ENTERING_DELAY
		0.35f,	// ANIMATION_DELAY
		0.75f,	// TALLYING_GOLD
		0.5f,	// TALLYING_GOLD_DELAY
		0.75f,	// TALLYING_XP
		0.35f,	// TALLYING_XP_DELAY
		0.25f,	// RANK_UP_FADING_OUT
		0f,		// RANK_UP_SHOWING
		0.25f,	// RANK_UP_FADING_IN
		0.35f,	// RANK_UP_FADING_IN_DELAY
		0f,		// IDLE
		0.25f,	// EXITING
		0.1f,	// EXITING_DELAY
		0f		// DONE
	};

	private State m_state;
	private float m_timer;

	private int m_goldAwarded;
	private int m_initialXP;
	private int m_initialRank;
	private int m_finalXP;
	private int m_finalRank;
	/// <summary>
	/// Bounds of the current XP tally. While a rank-up is still ahead, the end value is the
	/// displayed rank's full requirement, so the bar fills completely before the rank-up.
	/// </summary>
	private int m_xpAnimationStartValue;
	private int m_xpAnimationEndValue;
	/// <summary>
	/// Rank index shown on the bar. It starts at the initial rank and goes up by one on each
	/// rank-up, and the label shows it plus one.
	/// </summary>
	private int m_currentDisplayedRank;

	// UI elements
	private UILabel		m_goldRewardLabel;
	private UILabel		m_xpValueLabel;
	private UILabel		m_xpRankLabel;
	private UITexture	m_xpFill;

	#region implemented abstract members of VictoryScreenSlide
	public override void Init() {
		Utils.BindComponent(ref m_goldRewardLabel,	"GoldValueLabel",	this.transform);
		Utils.BindComponent(ref m_xpValueLabel,		"XPValueLabel",		this.transform);
		Utils.BindComponent(ref m_xpRankLabel,		"XPRankLabel",		this.transform);
		Utils.BindComponent(ref m_xpFill,			"XPFill",			this.transform);

		SetState(State.INITIAL);
	}

	/// <summary>
	/// Loads the player's current rank and XP from the profile and clears the gold. The final rank
	/// and XP are set only by SetProgress, so the tally targets come from there.
	/// </summary>
	public override void Reset() {
		m_goldAwarded = 0;
		m_initialRank = Profile.Instance.player.rank;
		m_initialXP = Profile.Instance.player.xp;

		SetState(State.INITIAL);
	}

	/// <summary>
	/// Takes the rank and XP from before the reward and reads the updated totals from the profile
	/// as the final values, then draws the bar in its starting state. Example: initial rank 2 with
	/// 300 XP, ranks[2].xp of 1000 and final rank 3 give a first tally from 300 to 1000, a fill of
	/// 0.3 and a rank label of 3.
	/// </summary>
	public void SetProgress(int initialRank, int initialXP, GeneratedReward reward) {
		m_goldAwarded = (reward == null) ? 0 : reward.gold;
		m_initialXP = initialXP;
		m_initialRank = initialRank;
		m_finalXP = Profile.Instance.player.xp;
		m_finalRank = Profile.Instance.player.rank;

		m_currentDisplayedRank = initialRank;
		m_xpAnimationStartValue = initialXP;
		m_xpAnimationEndValue = (m_finalRank > m_currentDisplayedRank) ? PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp : m_finalXP;
		
		// Set initial values
		m_goldRewardLabel.text = "0";
		m_xpRankLabel.text = string.Format("{0}", m_initialRank + 1);
		
		// At or past the last rank index the bar is drawn full with only the last rank's XP, and
		// ANIMATION_DELAY then skips the XP tally.
		if (m_currentDisplayedRank >= PlayerRankManager.Instance.ranks.Length - 1) {
			m_xpFill.fillAmount = 1.0f;
			m_xpValueLabel.text = string.Format("{0:n0}", PlayerRankManager.Instance.ranks[PlayerRankManager.Instance.ranks.Length - 1].xp);
		} else {
			m_xpFill.fillAmount = (float) m_xpAnimationStartValue / (float) PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp;
			m_xpValueLabel.text = string.Format("{0:n0}/{1:n0}", m_xpAnimationStartValue, PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp);
		}
	}

	public override void Show() {
		// In solo raids INITIAL left the panel inactive and off to the right, so it slides in
		// first. In other modes INITIAL already placed it at the idle position, so only the short
		// delay runs.
		SetState((LevelManager.Instance.mode == LevelManager.Mode.SOLO_RAID) ? State.ENTERING : State.ANIMATION_DELAY);
	}

	public override void Hide() {
		SetState(State.EXITING);
	}

	public override bool shouldShow {
		get { return true; }
	}

	public override bool animating {
		// True in every state except IDLE, including INITIAL and DONE.
		get { return m_state != State.IDLE; }
	}

	public override bool done {
		get { return m_state == State.DONE; }
	}
	#endregion

	void Update() {
		// Unscaled time keeps the sequence running when Time.timeScale is zero.
		m_timer += Time.unscaledDeltaTime;
		switch (m_state) {
			case State.INITIAL: {} break;
			case State.ENTERING: {
				this.transform.localPosition = Easing.Apply(
					INITIAL_POSITION,
					IDLE_POSITION,
					m_timer,
					STATE_DURATION[(int)m_state],
					EasingType.OUT_CUBIC);
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.ENTERING_DELAY);
			} break;

			case State.ENTERING_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.ANIMATION_DELAY);
			} break;

			case State.ANIMATION_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Gold is tallied only when some was awarded. Otherwise the sequence goes
					// straight to the XP tally, or to IDLE when the rank is already the last
					// index.
					if (m_goldAwarded > 0) {
						SetState(State.TALLYING_GOLD);
					} else if (m_currentDisplayedRank >= PlayerRankManager.Instance.ranks.Length - 1) {
						SetState(State.IDLE);
					} else {
						SetState(State.TALLYING_XP);
					}
				}
			} break;

			case State.TALLYING_GOLD: {
				// Tallying gold reward
				m_goldRewardLabel.text = string.Format("{0:n0}", 
					Mathf.RoundToInt(
						Easing.Apply(
						0,
						(float) m_goldAwarded, 
						m_timer,
						STATE_DURATION[(int) m_state],
						EasingType.OUT_EXPONENTIAL)
					)
				);
				// Skipping or timing out writes the exact award, since the rounded eased value may
				// stop short of it.
				if(m_timer >= STATE_DURATION[(int)m_state] || Skip()) {
					// Show final values
					m_goldRewardLabel.text = string.Format("{0:n0}", m_goldAwarded);

					SetState(State.TALLYING_GOLD_DELAY);
				}
			} break;

			case State.TALLYING_GOLD_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state] || Skip()) {
					if (m_currentDisplayedRank >= PlayerRankManager.Instance.ranks.Length - 1) {
						SetState(State.IDLE);
					} else {
						SetState(State.TALLYING_XP);
					}
				}
			} break;

			case State.TALLYING_XP: {
				// Tally XP progress
				float xpToDisplay = Easing.Apply(
					m_xpAnimationStartValue, 
					m_xpAnimationEndValue, 
					m_timer, 
					STATE_DURATION[(int) m_state],
					EasingType.LINEAR);
				// The fill is the eased XP divided by the displayed rank's requirement, so a tally
				// that ends at that requirement reaches 1.0.
				m_xpFill.fillAmount = (float) xpToDisplay / (float) PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp;
				m_xpValueLabel.text = string.Format("{0:n0}/{1:n0}", Mathf.RoundToInt(xpToDisplay), PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp);

				if (m_timer >= STATE_DURATION[(int)m_state] || Skip()) {
					// Set final values
					m_xpFill.fillAmount = (float) m_xpAnimationEndValue / (float) PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp;
					m_xpValueLabel.text = string.Format("{0:n0}/{1:n0}", m_xpAnimationEndValue, PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp);

					SetState(State.TALLYING_XP_DELAY);
				}
			} break;

			case State.TALLYING_XP_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state] || Skip()) {
					// Another rank-up remains while the displayed rank index is below the final
					// one. Each pass through the fade states raises the index by one, so gaining
					// two ranks runs two fade cycles and three XP tallies.
					if (m_currentDisplayedRank < m_finalRank) {
						SetState(State.RANK_UP_FADING_OUT);
					} else {
						SetState(State.IDLE);
					}
				}
			} break;

			case State.RANK_UP_FADING_OUT: {
				// The fade states have no skip check, so the fader always gets its full duration.
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.RANK_UP_SHOWING);
			} break;

			// SetState has already opened the rank-up screen when this state was entered, so the
			// next frame moves on to the fade-in.
			case State.RANK_UP_SHOWING: {
				// This state is a stub to allow the RankUpScreen to show while everything is invisible
				SetState(State.RANK_UP_FADING_IN);
			} break;

			case State.RANK_UP_FADING_IN: {
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.RANK_UP_FADING_IN_DELAY);
			} break;

			case State.RANK_UP_FADING_IN_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state] || Skip()) {
					// Once the last rank index is reached the bar stays full and no further tally
					// runs.
					if (m_currentDisplayedRank >= PlayerRankManager.Instance.ranks.Length - 1) {
						SetState(State.IDLE);
					} else {
						SetState(State.TALLYING_XP);
					}
				}
			} break;

			case State.IDLE: {} break;
			case State.EXITING: {
				this.transform.localPosition = Easing.Apply(
					IDLE_POSITION,
					FINAL_POSITION,
					m_timer,
					STATE_DURATION[(int)m_state],
					EasingType.OUT_CUBIC);
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.EXITING_DELAY);
			} break;

			case State.EXITING_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.DONE);
			} break;

			case State.DONE: {} break;
		}
	}

	/// <summary>
	/// True on any key press this frame, any touch, the left mouse button being held, or Escape
	/// being pressed.
	/// </summary>
	private bool Skip() { return (
		Input.anyKeyDown ||
		Input.touchCount > 0 ||
		Input.GetMouseButton(0) ||
		Input.GetKeyDown(KeyCode.Escape)
	); }

	private void SetState(State state) {
		m_state = state;
		// Zeroing the timer gives each state a fresh clock, which Update compares with
		// STATE_DURATION.
		m_timer = 0;
		switch(m_state) {
			case State.INITIAL: {
				if (LevelManager.Instance.mode == LevelManager.Mode.SOLO_RAID) {
					// An inactive object gets no Update calls, so in solo raids the panel waits
					// here until Show activates it.
					gameObject.SetActive(false);
					this.transform.localPosition = INITIAL_POSITION;
				} else {
					gameObject.SetActive(true);
					this.transform.localPosition = IDLE_POSITION;
				}
			} break;
			case State.ENTERING: {
				gameObject.SetActive(true);
				this.transform.localPosition = INITIAL_POSITION;
			} break;
			case State.ENTERING_DELAY: {
				gameObject.SetActive(true);
				this.transform.localPosition = IDLE_POSITION;
			} break;
			case State.ANIMATION_DELAY: {
				gameObject.SetActive(true);
				this.transform.localPosition = IDLE_POSITION;
			} break;
			case State.TALLYING_GOLD: {
				// Play gold fill sound
				Fabric.EventManager.Instance.PostEvent(GOLD_FILL_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, this.gameObject);
			} break;
			case State.TALLYING_GOLD_DELAY: {
				// Stop gold fill sound
				Fabric.EventManager.Instance.PostEvent(GOLD_FILL_SOUND_EVENT_ID, Fabric.EventAction.StopSound, this.gameObject);
			} break;
			case State.TALLYING_XP: {
				// Play XP fill sound
				Fabric.EventManager.Instance.PostEvent(XP_FILL_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, this.gameObject);
			} break;
			case State.TALLYING_XP_DELAY: {
				// Stop XP fill sound
				Fabric.EventManager.Instance.PostEvent(XP_FILL_SOUND_EVENT_ID, Fabric.EventAction.StopSound, this.gameObject);
			} break;
			case State.RANK_UP_FADING_OUT: {
				// Play fade out sound
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", Fabric.EventAction.PlaySound, this.gameObject);
				// The fade uses this state's own duration, so the screen is fully faded when
				// Update moves on.
				MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state]);
			} break;
			case State.RANK_UP_SHOWING: {
				// Passes the rank index from before the increment in RANK_UP_FADING_IN, as a
				// string, to the rank-up screen.
				MenuManager.Instance.SetScreen("RankUpScreen", m_currentDisplayedRank.ToString(), false);
			} break;
			case State.RANK_UP_FADING_IN: {
				MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
				// Moves to the next rank and restarts the bar from zero. The end value is the next
				// rank's full requirement if more rank-ups follow, and the final XP otherwise.
				// Continuing the example, rank index 3 with 200 final XP tallies from 0 to 200 and
				// shows rank 4.
				m_currentDisplayedRank++;
				m_xpAnimationStartValue = 0;
				m_xpAnimationEndValue = (m_finalRank > m_currentDisplayedRank) ? PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp : m_finalXP;

				m_xpRankLabel.text = string.Format("{0}", m_currentDisplayedRank + 1);

				if (m_currentDisplayedRank >= PlayerRankManager.Instance.ranks.Length - 1) {
					m_xpFill.fillAmount = 1.0f;
					m_xpValueLabel.text = string.Format("{0:n0}", PlayerRankManager.Instance.ranks[PlayerRankManager.Instance.ranks.Length - 1].xp);
				} else {
					m_xpFill.fillAmount = (float) m_xpAnimationStartValue / (float) PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp;
					m_xpValueLabel.text = string.Format("{0:n0}/{1:n0}", m_xpAnimationStartValue, PlayerRankManager.Instance.ranks[m_currentDisplayedRank].xp);
				}
			} break;
			case State.RANK_UP_FADING_IN_DELAY: {
			} break;
			case State.IDLE: {
				// Show final values
				m_goldRewardLabel.text = string.Format("{0:n0}", m_goldAwarded);

				// Stop OP mashing sounds
				Fabric.EventManager.Instance.PostEvent(GOLD_FILL_SOUND_EVENT_ID, Fabric.EventAction.StopSound, this.gameObject);
				Fabric.EventManager.Instance.PostEvent(XP_FILL_SOUND_EVENT_ID, Fabric.EventAction.StopSound, this.gameObject);
			} break;
			case State.EXITING: {
			} break;
			case State.EXITING_DELAY: {
				// Snaps to the exact end position, since the last eased frame may stop short of
				// it.
				this.transform.localPosition = FINAL_POSITION;
			} break;
			case State.DONE: {
				// Deactivating also stops Update, so DONE holds until Reset or Show sets another
				// state.
				gameObject.SetActive(false);
			} break;
		}
	}
}

/*
 * Counts the level score up on a victory screen slide that is shown only in solo raids. Show waits
 * briefly, fades the title in, eases the score label from zero to the awarded score and rests in
 * IDLE. Hide fades the title out and slides the panel off to the left until DONE deactivates it.
 * Update advances the state machine on an unscaled timer, and SetState handles each state's entry
 * work, including starting and stopping the tally sound.
 */
using UnityEngine;

public class VictoryScreenScoreSlide : VictoryScreenSlide {
	
	private const string SCORE_FILL_SOUND_EVENT_ID = "Sound/Menus/MoneyCalculate";

	private enum State {
		INITIAL,
		TITLE_APPEARING,
		TITLE_APPEARING_DELAY,
		ANIMATION_DELAY,
		TALLYING_SCORE,
		TALLYING_SCORE_DELAY,
		IDLE,
		TITLE_DISAPPEARING,
		TITLE_DISAPPEARING_DELAY,
		EXITING,
		EXITING_DELAY,
		DONE
	};

	private static readonly Vector3 IDLE_POSITION = Vector3.zero;
	private static readonly Vector3 FINAL_POSITION = new Vector3(-1500f, 0f, 0f);
	/// <summary>
	/// Indexed by (int)State, so the entries follow the enum order, not the order the states run
	/// in.
	/// </summary>
	private static readonly float[] STATE_DURATION = {
		0f,		// INITIAL
		0.35f,	// TITLE_APPEARING
		0.25f,	// TITLE_APPEARING_DELAY
		0.1f,	// ANIMATION_DELAY
		0.75f,	// TALLYING_SCORE
		0.5f,	// TALLYING_SCORE_DELAY
		0f,		// IDLE
		0.25f,	// TITLE_DISAPPEARING
		0.1f,	// TITLE_DISAPPEARING_DELAY
		0.25f,	// EXITING
		0.1f,	// EXITING_DELAY
		0f,		// DONE
	};

	private State m_state;
	private float m_timer;

	/// <summary>
	/// Read on every frame of the tally, so SetScore has to be called before TALLYING_SCORE starts
	/// for the count to reach the right total.
	/// </summary>
	private int m_scoreAwarded;

	// UI elements
	private UILabel		m_titleLabel;
	private UILabel		m_scoreLabel;

	#region implemented abstract members of VictoryScreenSlide
	public override void Init() {
		Utils.BindComponent(ref m_scoreLabel,		"ScoreLabel",				this.transform);
		Utils.BindComponent(ref m_titleLabel,		"ScoreSlideTitleLabel",		this.transform);

		SetState(State.INITIAL);
	}

	/// <summary>
	/// INITIAL clears the labels and activates the object. Outside solo raids the object is then
	/// deactivated again, since shouldShow is false there.
	/// </summary>
	public override void Reset() {
		SetState(State.INITIAL);

		if (LevelManager.Instance.mode != LevelManager.Mode.SOLO_RAID) {
			gameObject.SetActive(false);
		}
	}

	public void SetScore(int score) {
		m_scoreAwarded = score;
	}

	public override void Show() {
		// No slide-in state exists. INITIAL already placed the panel at the idle position, so
		// showing begins with a short delay.
		SetState(State.ANIMATION_DELAY);
	}

	public override void Hide() {
		SetState(State.TITLE_DISAPPEARING);
	}

	public override bool shouldShow {
		get { return (LevelManager.Instance.mode == LevelManager.Mode.SOLO_RAID); }
	}

	public override bool animating {
		get { return m_state != State.IDLE; }
	}

	public override bool done {
		get { return m_state == State.DONE; }
	}
	#endregion

	void Update() {
		// Unscaled time keeps the tally moving while the game's time scale is zero.
		m_timer += Time.unscaledDeltaTime;
		switch (m_state) {
			case State.INITIAL: {} break;
			case State.ANIMATION_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.TITLE_APPEARING);
			} break;

			case State.TITLE_APPEARING: {
				m_titleLabel.alpha = Easing.Apply(
					0.0f,
					1.0f,
					m_timer,
					STATE_DURATION[(int)m_state],
					EasingType.IN_QUADRATIC);

				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.TITLE_APPEARING_DELAY);
			} break;

			case State.TITLE_APPEARING_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.TALLYING_SCORE);
			} break;

			case State.TALLYING_SCORE: {
				// Tallying score
				m_scoreLabel.text = string.Format("{0:n0}", 
					Mathf.RoundToInt(
						Easing.Apply(
						0,
						(float) m_scoreAwarded, 
						m_timer,
						STATE_DURATION[(int) m_state],
						EasingType.OUT_EXPONENTIAL)
					)
				);
				// Skipping or timing out writes the exact score, since the rounded eased value may
				// not have reached it.
				if(m_timer >= STATE_DURATION[(int)m_state] || Skip()) {
					// Show final values
					m_scoreLabel.text = string.Format("{0:n0}", m_scoreAwarded);

					SetState(State.TALLYING_SCORE_DELAY);
				}
			} break;

			case State.TALLYING_SCORE_DELAY: {
				// Skip is checked here as well, so input that is still held carries straight
				// through the delay.
				if(m_timer >= STATE_DURATION[(int)m_state] || Skip()) {
					SetState(State.IDLE);
				}
			} break;

			case State.IDLE: {} break;
			case State.TITLE_DISAPPEARING: {
				m_titleLabel.alpha = Easing.Apply(
					1.0f,
					0.0f,
					m_timer,
					STATE_DURATION[(int)m_state],
					EasingType.OUT_QUADRATIC);
				
				// Only Hide leads here, and the title fade has no skip check, so it always runs
				// its full duration.
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.TITLE_DISAPPEARING_DELAY);
			} break;

			case State.TITLE_DISAPPEARING_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) SetState(State.EXITING);
			} break;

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

	private bool Skip() { return (
		Input.anyKeyDown ||
		Input.touchCount > 0 ||
		Input.GetMouseButton(0) ||
		Input.GetKeyDown(KeyCode.Escape)
	); }

	private void SetState(State state) {
		m_state = state;
		m_timer = 0;
		switch(m_state) {
			case State.INITIAL: {
				m_scoreLabel.text = "0";
				// The title starts transparent so that TITLE_APPEARING can fade it in.
				m_titleLabel.alpha = 0;
				gameObject.SetActive(true);
				this.transform.localPosition = IDLE_POSITION;
			} break;
			case State.ANIMATION_DELAY: {
				gameObject.SetActive(true);
				this.transform.localPosition = IDLE_POSITION;
			} break;
			case State.TITLE_APPEARING: {
				m_titleLabel.alpha = 0;
			} break;
			case State.TITLE_APPEARING_DELAY: {
				// Forced to full opacity because the last eased frame may stop just below it.
				m_titleLabel.alpha = 1.0f;
			} break;
			case State.TALLYING_SCORE: {
				// Play score fill sound
				Fabric.EventManager.Instance.PostEvent(SCORE_FILL_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, this.gameObject);
			} break;
			case State.TALLYING_SCORE_DELAY: {
				// Stop score fill sound
				Fabric.EventManager.Instance.PostEvent(SCORE_FILL_SOUND_EVENT_ID, Fabric.EventAction.StopSound, this.gameObject);
			} break;
			case State.IDLE: {
				// Show final values
				m_scoreLabel.text = string.Format("{0:n0}", m_scoreAwarded);

				// Stop OP mashing sounds
				Fabric.EventManager.Instance.PostEvent(SCORE_FILL_SOUND_EVENT_ID, Fabric.EventAction.StopSound, this.gameObject);
			} break;
			case State.TITLE_DISAPPEARING: {
			} break;
			case State.TITLE_DISAPPEARING_DELAY: {
				m_titleLabel.alpha = 0.0f;
			} break;
			case State.EXITING: {
			} break;
			case State.EXITING_DELAY: {
				// Snaps to the exact end position in case the slide's last frame stopped short.
				this.transform.localPosition = FINAL_POSITION;
			} break;
			case State.DONE: {
				// Deactivating also stops Update, so the slide stays DONE until another state is
				// set.
				gameObject.SetActive(false);
			} break;
		}
	}
}

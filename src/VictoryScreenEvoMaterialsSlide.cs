/*
 * Runs a victory-screen slide that shows up to three evolution-material rewards under a title.
 * SetReward assigns icons and sets the count; Show then fades the title in, pauses, lets the
 * rewards enter in a stagger, pauses again and rests in IDLE. Hide runs the reverse: the title
 * fades out, the rewards exit, and the slide ends in DONE, deactivated. A touch, mouse press or
 * Escape during the appearing and entering steps jumps straight to IDLE. The shouldShow, animating
 * and done properties report this progress to the caller.
 */
using UnityEngine;

public class VictoryScreenEvoMaterialsSlide : VictoryScreenSlide
{
	private enum State
	{
		INITIAL,
		TITLE_APPEARING,
		TITLE_APPEARING_DELAY,
		ENTERING,
		ENTERING_DELAY,
		IDLE,
		TITLE_DISAPPEARING,
		TITLE_DISAPPEARING_DELAY,
		EXITING,
		EXITING_DELAY,
		DONE
	}

	/// <summary>
	/// Indexed by (int)State. Title fades last 0.25 seconds, the following pauses 0.1, and the
	/// pauses after the rewards move 0.25. ENTERING and EXITING are 0 because they wait on the
	/// rewards rather than on time.
	/// </summary>
	private static readonly float[] STATE_DURATION = { 0.0f, 0.25f, 0.1f, 0.0f, 0.25f, 0.0f, 0.25f, 0.1f, 0.0f, 0.25f, 0.0f };

	private const int MAX_REWARDS = 3;

	private State m_state = State.INITIAL;
	private float m_timer = 0.0f;
	private UILabel m_titleLabel;
	private VictoryScreenEvoMaterialReward[] m_rewards;
	private int m_evoMaterialCount;

	public override void Init()
	{	
		m_rewards = new VictoryScreenEvoMaterialReward[MAX_REWARDS];

		for (int i = 0; i < m_rewards.Length; ++i)
		{
			m_rewards[i] = VictoryScreenEvoMaterialReward.Create(transform);
		}

		Utils.BindComponent<UILabel>(ref m_titleLabel, "EvoMaterialSlideTitleLabel", transform);
		
		SetState(State.INITIAL);
	}

	public override void Reset()
	{		
		m_evoMaterialCount = 0;

		for (int i = 0; i < m_rewards.Length; ++i)
		{
			m_rewards[i].Hide();	
		}

		SetState(State.INITIAL);
	}

	public void SetReward (GeneratedReward reward){
		m_evoMaterialCount = 0;

		for (int i = 0; i < m_rewards.Length; ++i)
		{
			m_rewards[i].Hide();	
		}

		// A null reward leaves the count at 0, so shouldShow is false.
		if(reward == null)
			return;

		if(reward.evolutionMaterials != null){
			for(int i = 0; i < reward.evolutionMaterials.Length; i++){
				// Only the first MAX_REWARDS materials get icons; any extra are ignored, so
				// m_evoMaterialCount never exceeds 3.
				if(i < m_rewards.Length){
					m_rewards[i].Show(reward.evolutionMaterials[i]);
					// Show only activates the icon child. The reward object itself stays inactive
					// until Enter or Skip activates it.
					m_rewards[i].gameObject.SetActive(false); //Hidden until we actually need it so no flashing happens.
					m_evoMaterialCount++;
				}
			}
		}
	}

	public override void Show()
	{
		SetState(State.TITLE_APPEARING);
	}

	public override void Hide()
	{
		SetState(State.TITLE_DISAPPEARING);
	}

	public override bool shouldShow
	{
		get { return m_evoMaterialCount > 0; }
	}

	public override bool animating
	{
		get {
			// This is true in every state but IDLE, including INITIAL and DONE.
			return m_state != State.IDLE;
		}
	}

	public override bool done
	{
		get { return m_state == State.DONE; }
	}

	private void Update()
	{
		m_timer += Time.unscaledDeltaTime;

		// The skip is checked before the state switch, and the return stops the skipped state's
		// step from also running this frame.
		if (CheckSkip())
		{
			SetState(State.IDLE);
			return;
		}

		switch (m_state)
		{
			case State.INITIAL:
				// do nothing;
				break;

			case State.TITLE_APPEARING:
				m_titleLabel.alpha = Easing.Apply(0.0f, 1.0f, m_timer, STATE_DURATION[(int) m_state], EasingType.IN_QUADRATIC, 1.0f);
				
				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.TITLE_APPEARING_DELAY);
				}
				
				break;

			case State.TITLE_APPEARING_DELAY:
				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.ENTERING);
				}

				break;

			case State.ENTERING:
				bool animating = false;

				// Only the filled rewards are polled. With a count of 0, ENTERING moves on at the
				// next Update.
				for (int i = 0; i < m_evoMaterialCount; ++i)
				{
					animating |= m_rewards[i].animating;
				}

				if (!animating)
				{
					SetState(State.ENTERING_DELAY);
				}
				
				break;

			case State.ENTERING_DELAY:
				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.IDLE);
				}

				break;

			case State.IDLE:
				// do nothing
				break;

			case State.TITLE_DISAPPEARING:
				m_titleLabel.alpha = Easing.Apply(1.0f, 0.0f, m_timer, STATE_DURATION[(int) m_state], EasingType.OUT_QUADRATIC, 1.0f);
				
				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.TITLE_DISAPPEARING_DELAY);
				}
				
				break;

			case State.TITLE_DISAPPEARING_DELAY:
				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.EXITING);
				}

				break;

			case State.EXITING:
				bool exiting = false;

				for (int i = 0; i < m_evoMaterialCount; ++i)
				{
					exiting |= m_rewards[i].animating;
				}

				if (!exiting)
				{
					SetState(State.EXITING_DELAY);
				}
				
				break;

			case State.EXITING_DELAY:
				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.DONE);
				}

				break;

			case State.DONE:
				// do nothing 
				break;
		}
	}

	private bool CheckSkip()
	{
		// Touch and the mouse button count for every frame they are held, but Escape counts only
		// on the frame it is pressed.
		if (Input.touchCount > 0 || Input.GetMouseButton(0) || Input.GetKeyDown(KeyCode.Escape))
		{
			// A skip is allowed only during TITLE_APPEARING, TITLE_APPEARING_DELAY, ENTERING and
			// ENTERING_DELAY. Nothing skips the exit sequence.
			return (m_state != State.INITIAL && 
					m_state != State.IDLE && 
					m_state != State.TITLE_DISAPPEARING && m_state != State.TITLE_DISAPPEARING_DELAY && 
					m_state != State.EXITING && m_state != State.EXITING_DELAY && 
					m_state != State.DONE);
		}

		return false;
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
			case State.INITIAL:
				gameObject.SetActive(false);

				m_titleLabel.alpha = 0.0f;

				break;

			case State.TITLE_APPEARING:
				m_titleLabel.alpha = 0.0f;

				gameObject.SetActive(true);
				break;

			case State.TITLE_APPEARING_DELAY:
				m_titleLabel.alpha = 1.0f;
				break;

			case State.ENTERING:
				gameObject.SetActive(true);

				for (int i = 0; i < m_evoMaterialCount; ++i)
				{
					// Passing the index and total lets each reward centre itself and stagger its
					// own delay.
					m_rewards[i].Enter(i, m_evoMaterialCount);
				}
				
				break;

			case State.ENTERING_DELAY:
				// do nothing
				break;

			case State.IDLE:
				m_titleLabel.alpha = 1.0f;
				
				for (int i = 0; i < m_evoMaterialCount; ++i)
				{
					// Skip places every filled reward at rest, whatever point its entry had
					// reached, so a skip leaves the slide in a finished state.
					m_rewards[i].Skip(i, m_evoMaterialCount);
				}

				gameObject.SetActive(true);

				break;

			case State.TITLE_DISAPPEARING:
				// do nothing
				break;

			case State.TITLE_DISAPPEARING_DELAY:
				m_titleLabel.alpha = 0.0f;

				break;

			case State.EXITING:
				for (int i = 0; i < m_evoMaterialCount; ++i)
				{				
					m_rewards[i].Exit();
				}
				
				break;

			case State.EXITING_DELAY:
				// do nothing
				break;

			case State.DONE:
				// Once deactivated, the slide gets no Update calls, so it stays in DONE until Show
				// or Reset.
				gameObject.SetActive(false);
				break;
		}
	}
}

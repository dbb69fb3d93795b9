/*
 * Slides a wave counter down into view when each non-boss wave starts and back up when the wave
 * ends. The event handlers pick the state. Update eases transform.localPosition between y 86
 * (hidden) and y -42 (shown) over 0.5 s, with out-cubic easing on the way in and in-cubic on the
 * way out. The label reads Level.Instance as one-based "current/total".
 */
using UnityEngine;

public class HUDWaveCounter : MonoBehaviour
{
	protected enum State
	{
		HIDDEN,
		APPEARING,
		SHOWING,
		DISAPPEARING
	}

	private const float APPEARING_DURATION = 0.5f;
	private const float DISAPPEARING_DURATION = 0.5f;

	private static readonly Vector3 HIDDEN_POSITION = new Vector3(0.0f, 86.0f, 0.0f);
	private static readonly Vector3 SHOWING_POSITION = new Vector3(0.0f, -42.0f, 0.0f);

	private State m_state = State.HIDDEN;
	private float m_timer = 0.0f;

	private UILabel m_counterLabel;

	// UNITY INTERFACE

	public void Awake()
	{
		Utils.BindComponent<UILabel>(ref m_counterLabel, "CounterLabel", transform);
	}

	public void Start() { }

	public void OnEnable()
	{
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelWaveStarted += OnLevelWaveStarted;
		EventManager.OnLevelWaveEnded += OnLevelWaveEnded;
	}

	public void OnDisable()
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnLevelWaveStarted -= OnLevelWaveStarted;
		EventManager.OnLevelWaveEnded -= OnLevelWaveEnded;
	}

	public void Update()
	{
		m_timer += Time.unscaledDeltaTime;
		switch (m_state)
		{
		case State.HIDDEN:
			break;
		case State.APPEARING:
			// Rewritten every frame while appearing. The zero-based wave index is shown one-based:
			// index 0 of 5 waves reads "1/5".
			m_counterLabel.text = string.Format("{0}/{1}", Level.Instance.currentWave + 1, Level.Instance.totalWaves);
			transform.localPosition = Easing.Apply(HIDDEN_POSITION, SHOWING_POSITION, m_timer, APPEARING_DURATION, EasingType.OUT_CUBIC);

			if (m_timer >= APPEARING_DURATION)
			{
				SetState(State.SHOWING);
			}
			break;
		case State.SHOWING:
			break;
		case State.DISAPPEARING:
			transform.localPosition = Easing.Apply(SHOWING_POSITION, HIDDEN_POSITION, m_timer, DISAPPEARING_DURATION, EasingType.IN_CUBIC);

			if (m_timer >= DISAPPEARING_DURATION)
			{
				SetState(State.HIDDEN);
			}
			break;
		}
	}

	// PRIVATE

	private void OnLevelStarted(Level level)
	{
		// Presets "1/total" from the event's level before any wave starts.
		m_counterLabel.text = string.Format("{0}/{1}", 1, level.totalWaves);
		SetState(State.HIDDEN);
	}

	private void OnLevelWaveStarted(Level level, int index, bool boss)
	{
		// Boss waves keep the counter hidden.
		if (!boss)
		{
			SetState(State.APPEARING);
		}
	}

	private void OnLevelWaveEnded(Level level, int index)
	{
		// Only a fully shown counter retracts. If the wave ends while the counter is still
		// appearing, it finishes appearing and stays shown.
		if (m_state == State.SHOWING)
		{
			SetState(State.DISAPPEARING);
		}
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
		case State.HIDDEN:
			transform.localPosition = HIDDEN_POSITION;
			break;
		case State.APPEARING:
			m_counterLabel.text = string.Format("{0}/{1}", Level.Instance.currentWave + 1, Level.Instance.totalWaves);
			transform.localPosition = HIDDEN_POSITION;
			break;
		case State.SHOWING:
			m_counterLabel.text = string.Format("{0}/{1}", Level.Instance.currentWave + 1, Level.Instance.totalWaves);
			transform.localPosition = SHOWING_POSITION;
			break;
		// Position is left where SHOWING put it; Update eases it from SHOWING_POSITION.
		case State.DISAPPEARING:
			break;
		}
	}
}

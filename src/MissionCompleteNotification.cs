/*
 * Queues each completed mission and shows the missions one at a time as a banner that slides down
 * from above. Update runs a state machine timed with unscaled time, so it keeps moving when the
 * time scale is zero. A queued mission leaves HIDDEN only while allow is set and the missions
 * progress gate is open. It then waits, slides in, stays, slides out and returns to HIDDEN for the
 * next one. Clicking the banner while it is fully shown skips straight to sliding out.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows a sliding banner announcing each completed mission
/// </summary>
public class MissionCompleteNotification : MonoBehaviour
{
	private enum State
	{
		HIDDEN,
		APPEARING_DELAY,
		APPEARING,
		SHOWING,
		DISAPPEARING,
		DISAPPEARING_DELAY
	}

	private static readonly Vector3 HIDDEN_POSITION = new Vector3(0.0f, 960.0f, 0.0f);
	private static readonly Vector3 SHOWING_POSITION = new Vector3(0.0f, 557.0f, 0.0f);
	/// <summary>
	/// Indexed by (int)State, so its order must match the enum. For example SHOWING, value 3, lasts
	/// 2.0 seconds, and one banner takes about 0.25 + 0.5 + 2.0 + 0.5 = 3.25 seconds.
	/// </summary>
	private static readonly float[] STATE_DURATION = { 0.0f, 0.25f, 0.5f, 2.0f, 0.5f, 0.0f };

	private State m_state;
	private float m_timer = 0.0f;
	/// <summary>
	/// Starts false, so missions only queue up until allow is set.
	/// </summary>
	private bool m_allow = false;   // USE THIS TO PREVENT NOTIFICATIONS WHILE ON HOME SCREEN

	private Queue<Mission> m_pendingNotifications;

	private GameObject m_messageContainer;
	private UILabel m_missionNameLabel;

	private static MissionCompleteNotification m_instance;
	public static MissionCompleteNotification Instance
	{
		get { return m_instance; }
	}

	public void Awake()
	{
		if (m_instance == null)
		{
			m_instance = this;
			Init();
		}
	}

	public void Start()
	{
	}

	public void OnEnable()
	{
		EventManager.OnMissionCompleted += OnMissionCompleted;
	}

	public void OnDisable()
	{
		EventManager.OnMissionCompleted -= OnMissionCompleted;
	}

	public void Update()
	{
        m_timer += UnityEngine.Time.unscaledDeltaTime;

        switch(m_state)
		{
			case State.HIDDEN:
				// While blocked, missions stay in the queue in completion order and are shown
				// later.
				if (m_allow && m_pendingNotifications.Count > 0 && ProgressGateManager.Instance.IsOpen("missions"))
				{
					Mission mission = m_pendingNotifications.Dequeue();
					m_missionNameLabel.text = StringManager.Instance.GetString(mission.titleStringId);
					SetState(State.APPEARING_DELAY);
				}
				break;
			case State.APPEARING_DELAY:
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.APPEARING);
				}
				break;
			case State.APPEARING:
				// The timer can pass the duration on the last frame. SetState(SHOWING) then places
				// the banner exactly at SHOWING_POSITION.
				m_messageContainer.transform.localPosition = Easing.Apply(HIDDEN_POSITION, SHOWING_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.SHOWING);
				}
				break;
			case State.SHOWING:
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.DISAPPEARING);
				}
				break;
			case State.DISAPPEARING:
				m_messageContainer.transform.localPosition = Easing.Apply(SHOWING_POSITION, HIDDEN_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.DISAPPEARING_DELAY);
				}
				break;
			case State.DISAPPEARING_DELAY:
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.HIDDEN);
				}
				break;
		}
	}

	public bool allow
	{
		get { return m_allow; }
		set { m_allow = value; }
	}

	private void Init()
	{
		m_pendingNotifications = new Queue<Mission>();

		Utils.BindGameObject(ref m_messageContainer, "MessageContainer", transform);
		Utils.BindComponent<UILabel>(ref m_missionNameLabel, "MissionNameLabel", transform);

		// Takes the first UIButton found in the children, so the prefab must contain one.
		UIButton button = GetComponentInChildren<UIButton>();
		button.onClick.Add(new EventDelegate(OnNotificationClicked));

		SetState(State.HIDDEN);
	}

	private void OnMissionCompleted(Mission mission)
	{
		if (mission != null)
		{
			m_pendingNotifications.Enqueue(mission);
		}
	}

	private void OnNotificationClicked()
	{
		// Only allow clicking if visible
		if (m_state == State.SHOWING)
		{
			SetState(State.DISAPPEARING);
		}
	}

	/// <summary>
	/// Every transition resets the timer, so each state's duration counts from its own start.
	/// </summary>
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
			case State.HIDDEN:
				m_messageContainer.transform.localPosition = HIDDEN_POSITION;
				m_messageContainer.SetActive(false);
				break;
			case State.APPEARING_DELAY:
				break;
			case State.APPEARING:
				// The banner is moved to the hidden position before it is activated, so the
				// slide-in begins off screen.
				m_messageContainer.transform.localPosition = HIDDEN_POSITION;
				m_messageContainer.SetActive(true);
				break;
			case State.SHOWING:
				m_messageContainer.transform.localPosition = SHOWING_POSITION;
				break;
			case State.DISAPPEARING:
				break;
			case State.DISAPPEARING_DELAY:
				m_messageContainer.transform.localPosition = HIDDEN_POSITION;
				m_messageContainer.SetActive(false);
				break;
		}
	}
}

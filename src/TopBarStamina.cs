/*
 * Shows current stamina over the cap and a countdown to the next recharge. Update calls Refresh
 * when stamina changes and otherwise ticks the timer. The timer is rewritten at most once per
 * second of real time. While enabled, profile load events also trigger Refresh.
 */
using UnityEngine;


public class TopBarStamina : MonoBehaviour {
	private const float TIMER_UPDATE_INTERVAL = 1.0f;

	private UILabel m_label;
	private int m_displayedValue;
	private GameObject m_timerContainer;
	private UILabel m_timerLabel;
	/// <summary>
	/// Starts at -1 so that the first timer update normally passes the interval check immediately.
	/// </summary>
	private float m_timerLastUpdate = -1.0f;

	public void Init()
	{
		Utils.BindComponent<UILabel>(ref m_label, "Label", transform);
		Utils.BindGameObject(ref m_timerContainer, "TimerContainer", transform);
		Utils.BindComponent<UILabel>(ref m_timerLabel, "TimerLabel", m_timerContainer.transform);
	}

	public void Refresh()
	{
		if (m_timerContainer == null || m_label == null)
		{
			return;
		}

		m_displayedValue = Profile.Instance.stamina.currentStamina;
		m_label.text = string.Format("{0}/{1}", m_displayedValue, Profile.Instance.player.staminaCap);
		UpdateTimer();
	}

	public void OnEnable()
	{
        EventManager.OnProfileLoaded += Refresh;
    }

	public void OnDisable()
    {
        EventManager.OnProfileLoaded -= Refresh;
    }

	public void Update()
	{
		if (Profile.Instance.stamina.currentStamina != m_displayedValue)
		{
			Refresh();
		}
		else
		{
			UpdateTimer();
		}
	}

	private void UpdateTimer()
	{
		if (m_timerContainer == null)
		{
			return;
		}

		if (Time.realtimeSinceStartup - m_timerLastUpdate > TIMER_UPDATE_INTERVAL)
		{
			m_timerLastUpdate = Time.realtimeSinceStartup;
			// The remaining time is floored to whole seconds; e.g. 125.7 gives 125, shown as
			// "2:05". Zero or less hides the timer instead.
			int seconds = Mathf.FloorToInt(StaminaManager.Instance.timeToNextRecharge);
			if (seconds <= 0)
			{
				m_timerContainer.SetActive(false);
			}
			else
			{
				m_timerLabel.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
				m_timerContainer.SetActive(true);
			}
		}
	}
}

/*
 * Each frame writes the time left until the expiration date, measured against the online time
 * manager's clock, into the first child label. Depending on how much time remains, it picks a
 * days, hours or minutes format string.
 */
using UnityEngine;

public class PetIntroTimer : MonoBehaviour {
	#region MEMBERS VAR --------------------------------------------------

	public System.DateTime expirationDate { set { m_expirationDate = value; } }

	private System.DateTime 	m_expirationDate;
	private UILabel				m_label;

	#endregion

	#region UNITY EVENTS -------------------------------------------------

	public void Awake() {
		// Takes the first UILabel among the children, including inactive ones.
		m_label = GetComponentsInChildren<UILabel>(true)[0];
	}

	public void Update() {
		// Fail silently if label or string manager not found
		if(m_label == null || !StringManager.Instance.initialized) return;

		System.TimeSpan remaining = (m_expirationDate - OnlineTimeManager.Instance.GetTime());

		// For example, 1 day 3 hours left uses the days string with 1, 3 and the minutes; 45
		// minutes 20 seconds left uses the minutes string with 45 and 20. An expired timer reuses
		// the minutes string with zeros.
		if(remaining.TotalSeconds <= 0) {
			m_label.text = string.Format(StringManager.Instance.GetString("GENERAL_INTRO_BONUS_TIME_REMAINING_MINUTES"), 0, 0, 0);
		} else if(remaining.TotalDays >= 1) {
			m_label.text = string.Format(StringManager.Instance.GetString("GENERAL_INTRO_BONUS_TIME_REMAINING_DAYS"), remaining.Days, remaining.Hours, remaining.Minutes);
		} else if(remaining.TotalHours >= 1) {
			m_label.text = string.Format(StringManager.Instance.GetString("GENERAL_INTRO_BONUS_TIME_REMAINING_HOURS"), remaining.Hours, remaining.Minutes);
		} else {
			m_label.text = string.Format(StringManager.Instance.GetString("GENERAL_INTRO_BONUS_TIME_REMAINING_MINUTES"), remaining.Minutes, remaining.Seconds);
		}
	}

	#endregion
}

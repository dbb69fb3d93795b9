/*
 * Shows the player's gold in a child label. After Init, each frame compares the profile's gold
 * with the value last shown and rewrites the label only when they differ.
 */
using UnityEngine;


public class TopBarGold : MonoBehaviour {
	private UILabel m_label;
	private int m_displayedValue;
	private bool m_initialized;
	
	public void Init()
	{
		Utils.BindComponent<UILabel>(ref m_label, "Label", transform);
		m_initialized = true;
	}

	public void Refresh()
	{
		if (m_label == null)
		{
			return;
		}

		m_displayedValue = Profile.Instance.player.gold;
		m_label.text = Utils.CurrencyString(m_displayedValue);
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	public void Update()
	{
		if (!m_initialized)
		{
			return;
		}

		if (Profile.Instance.player.gold != m_displayedValue)
		{
			Refresh();
		}
	}
}

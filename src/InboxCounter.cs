using UnityEngine;

/// <summary>
/// Shows the count of received gifts plus claimable system messages, capped at 99 on screen.
/// </summary>
public class InboxCounter : MonoBehaviour 
{
	private const float REFRESH_INTERVAL = 30f;

	private GameObject m_container;
	private UILabel m_label;
	private float m_lastRefresh;

	private int m_receivedGiftsCount;

	public void Awake()
	{
		// Get references
		Utils.BindGameObject(ref m_container, "Container", transform);
		Utils.BindComponent(ref m_label, "InboxCounterLabel", transform);
		// Starting the timer here delays the first timed refresh by 30 s; OnEnable covers the
		// first display.
		m_lastRefresh = Time.realtimeSinceStartup;

		// Default state is hidden!
		m_container.SetActive(false);
	}

	public void Start()
	{
	}

	public void OnEnable()
	{
		if(GameSparksFacebookGiftManager.Instance != null) {
			// Gift counts arrive asynchronously and only refresh on each enable; the 30 s refresh
			// reuses the last count.
			GameSparksFacebookGiftManager.Instance.GetRecieved( OnGotReceivedList );
		}
		else
		{
			Refresh();
		}

		EventManager.OnPopupShown += OnPopupShown;
		// Subscribed on enable and removed on disable so a disabled counter gets no popup
		// callbacks.
		EventManager.OnPopupHidden += OnPopupHidden;
	}

	public void OnDisable()
	{
		EventManager.OnPopupShown -= OnPopupShown;
		EventManager.OnPopupHidden -= OnPopupHidden;
	}

	// Update is called once per frame
	public void Update () 
	{
		if(Time.realtimeSinceStartup - m_lastRefresh >= REFRESH_INTERVAL)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Refresh this instance.
	/// </summary>
	void Refresh()
	{
		// Ignore until system messages manager has been initialized
		if(SystemMessageManager.Instance == null || !SystemMessageManager.Instance.initialized)
		{
			return;
		}

		// Ignore if references are missing
		if(m_container == null || m_label == null)
		{
			return;
		}

		// Reset timer
		m_lastRefresh = Time.realtimeSinceStartup;

		// Count how many messages we have that haven't yet been claimed
		int messagesCount = m_receivedGiftsCount;
		if(SystemMessageManager.Instance.messages != null)
		{
			foreach(SystemMessageProperties message in SystemMessageManager.Instance.messages)
			{
				if(Profile.Instance.systemMessages.GetMessageStatus(message.id) != ProfileSystemMessages.Status.CLAIMED
				&& OnlineTimeManager.Instance.GetTime() >= message.startDate
				&& OnlineTimeManager.Instance.GetTime() < message.endDate)
				{
					messagesCount++;
				}
			}
		}

		// Refresh counter
		if(messagesCount > 0)
		{
			m_label.text = Mathf.Min(99, messagesCount).ToString();
			m_container.SetActive(true);
		}
		else
		{
			m_container.SetActive(false);
		}
	}

	private void OnPopupShown(PopupBase popup)
	{
		// Trigger counter refresh if the one shown is the inbox popup
		if(popup != null && !string.IsNullOrEmpty(popup.name) && popup.name.ToLower().Contains("inbox"))
		{
			Refresh();
		}
	}

	private void OnPopupHidden(PopupBase popup)
	{
		// Trigger counter refresh if the one hidden is the inbox popup
		if(popup != null && !string.IsNullOrEmpty(popup.name) && popup.name.ToLower().Contains("inbox"))
		{
			Refresh();
		}
	}

	void OnGotReceivedList( bool success, FacebookGift[] gifts ) {

		m_receivedGiftsCount = 0;

		if( success && gifts != null) {
			for( int i = 0; i < gifts.Length; i++ ) {
				FacebookGift gift = gifts[i];

				// Gifts without a sender are left out of the count.
				if( gift != null && gift.sender != null ) {
					m_receivedGiftsCount++;
				}
			}
		}

		Refresh();
	}
}

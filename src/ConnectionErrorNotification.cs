/*
 * Keeps a connection-lost message in step with profile save results. The first instance to wake
 * becomes the shared Instance and hides its message container, and while enabled it listens to the
 * save events. A save error shows the message and a later successful save hides it. Each of these
 * two changes also flips the menu warning indicator's monitor flag and reports one analytics
 * event.
 */
using UnityEngine;


/// <summary>
/// Shows a popup covering the game to show connection to server has been lost
/// </summary>
public class ConnectionErrorNotification : MonoBehaviour
{
	private GameObject m_messageContainer;

	private static ConnectionErrorNotification m_instance;
	public static ConnectionErrorNotification Instance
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
        // Only the instance that won Awake subscribes, so a second copy never reacts to save
        // events.
        if (m_instance != this) return;
        EventManager.OnProfileSaved += OnProfileSaved;
        EventManager.OnProfileSaveError += OnProfileSaveError;
    }

	public void OnDisable()
	{
        EventManager.OnProfileSaved -= OnProfileSaved;
        EventManager.OnProfileSaveError -= OnProfileSaveError;
    }

	private void Init()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.alpha = 1.0f;
		}

		Utils.BindGameObject(ref m_messageContainer, "MessageContainer", transform);
		m_messageContainer.SetActive(false);
	}

	public bool showing
	{
		get { return m_messageContainer.activeSelf; }
	}

	private void OnProfileSaved()
	{
		// The indicator and analytics change only when the message goes from shown to hidden, so
		// repeated successful saves report nothing.
		if (m_messageContainer.activeSelf)
		{
			if (MenuConnectivityWarningIndicator.Instance != null)
			{
				MenuConnectivityWarningIndicator.Instance.monitor = true;
			}
			AnalyticsManager.Instance.Report("connection-failed-notification-reconnection-success");
		}

		m_messageContainer.SetActive(false);
	}
	
	private void OnProfileSaveError()
	{
		if (!m_messageContainer.activeSelf)
		{
			if (MenuConnectivityWarningIndicator.Instance != null)
			{
				MenuConnectivityWarningIndicator.Instance.monitor = false;
			}
			AnalyticsManager.Instance.Report("connection-failed-notification-shown");
		}

		m_messageContainer.SetActive(true);
	}
}

// Stand-in for Prime31's Etcetera plugin for Android (Prime31): local notifications, kept in a list here as there is no device to show them.
using System.Collections.Generic;

namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		public long secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;
		public int requestCode;

		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow;
			this.title = title;
			this.subtitle = subtitle;
			this.tickerText = tickerText;
		}
	}

	public static class EtceteraAndroid
	{
		private static List<AndroidNotificationConfiguration> m_scheduled = new List<AndroidNotificationConfiguration>();
		private static int m_lastRequestCode;

		/// <summary>The notifications scheduled and not cancelled.</summary>
		public static IList<AndroidNotificationConfiguration> scheduledNotifications
		{
			get { return m_scheduled.AsReadOnly(); }
		}

		/// <summary>Schedules the notification and returns its id, for cancelNotification.</summary>
		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			config.requestCode = ++m_lastRequestCode;
			m_scheduled.Add(config);
			return config.requestCode;
		}

		public static void cancelNotification(int requestCode)
		{
			m_scheduled.RemoveAll(config => config.requestCode == requestCode);
		}

		public static void cancelAllNotifications()
		{
			m_scheduled.Clear();
		}
	}
}

/*
 * Tracks one Android local notification for the solo-raid cycle. It is scheduled when the app
 * pauses or quits and cancelled at startup and on resume, so the player is reminded only while
 * away. The ID returned by EtceteraAndroid is kept in PlayerPrefs. That stored ID stops a second
 * raid notification from being scheduled and lets a later session cancel exactly that
 * notification. ScheduleNotification moves any fire time outside the configured hour window to the
 * window's opening hour.
 */
using Prime31;
using System;
using UnityEngine;

public class LocalNotificationsManager : ManagerBase {
    private const int DAY_IN_SECONDS = 86400;
    private const int NOTIFICATION_TIME_OFFSET = 60; // seconds

    /// <summary>
    /// PlayerPrefs key for the ID of the scheduled raid notification. The key's presence alone
    /// means a notification is pending.
    /// </summary>
    private const string ANDROID_ID_KEY_IN_PLAYER_PREFS = "Android local notification ID";

    private static LocalNotificationsManager m_instance = null;
    /// <summary>
    /// Set to true only by AskForPermissions, so AskForPermissionsIfNeeded acts once per instance.
    /// </summary>
    private bool m_isPermissionsAsked = false;

    #region Accessors
    public static LocalNotificationsManager Instance {
        get { return m_instance; }
    }
    #endregion

    #region ManagerBase Implementation
    public void Awake() {
        m_instance = this;
    }

    public override void Init() {
        if (Profile.Instance.settings.localNotifications) {
            AskForPermissions();
        }
        // Cancelling at startup clears whatever the previous session scheduled when it paused or
        // quit.
        CancelAllNotifications();
    }
    #endregion

    public void ScheduleNotificationForNextRaid() {
        // Requires notifications to be enabled, raid data to be loaded, and a rank no more than
        // one below SoloRaidsRequiredPlayerRank. If that config value is missing, its default of 0
        // lets every rank through.
        if (!Profile.Instance.settings.localNotifications || !LevelManager.Instance.initialized || Profile.Instance.player.rank + 1 < Config.Instance.GetValue("SoloRaidsRequiredPlayerRank", 0)) {
            return;
        }

        // Check if there is already a notification for raid
        if (PlayerPrefs.HasKey(ANDROID_ID_KEY_IN_PLAYER_PREFS)) {
            return;
        }

        DateTime cycleEndDate = LevelManager.Instance.soloRaids.endDate;
        TimeSpan timeRemainingForEnd = cycleEndDate - OnlineTimeManager.Instance.GetTime();
        int secondsForEvent = Mathf.FloorToInt((float)timeRemainingForEnd.TotalSeconds);
        int androidNotificationId = -1;

        string notificationTitle = StringManager.Instance.GetString("SOLO_RAIDS_NOTIFICATION_TITLE");
        string notificationSubtitle = StringManager.Instance.GetString("SOLO_RAIDS_NOTIFICATION_SUBTITLE");
        string notificationMessage = StringManager.Instance.GetString("SOLO_RAIDS_NOTIFICATION_MESSAGE");

        secondsForEvent += NOTIFICATION_TIME_OFFSET;

        // If we are in a Intermission, don't add a notification for next raid
        if (LevelManager.Instance.soloRaids.cycleState == SoloRaidState.State.INTERMISSION) {
        } else {
            // With under a day left, the reminder fires one day plus 60 seconds after the cycle
            // end. Otherwise it fires 60 seconds after the next midnight from OnlineTimeManager.
            // For example, 5 hours left gives 5 h + 24 h + 60 s, and 30 hours left gives next
            // midnight + 60 s.
            if(timeRemainingForEnd.TotalDays < 1) {
                // If this raid is on the last day, start notification on next cycle
                secondsForEvent += DAY_IN_SECONDS;
            } else {
                cycleEndDate = OnlineTimeManager.Instance.NextMidnight();
                timeRemainingForEnd = cycleEndDate - OnlineTimeManager.Instance.GetTime();
                secondsForEvent = Mathf.FloorToInt((float)timeRemainingForEnd.TotalSeconds);
                secondsForEvent += NOTIFICATION_TIME_OFFSET;
            }
        }

        // If the cycle end has already passed, the count is zero or negative, and nothing is
        // scheduled or stored.
        if(secondsForEvent > 0) {
            androidNotificationId = ScheduleNotification(secondsForEvent, notificationTitle, notificationSubtitle, notificationMessage);
            PlayerPrefs.SetInt(ANDROID_ID_KEY_IN_PLAYER_PREFS, androidNotificationId);
        }
    }
    public int ScheduleNotification(int secondsFromNow, string title, string subtitle, string message=null) {
        int id = -1;
        // The event time comes from the device clock, not OnlineTimeManager, so the hour window is
        // checked in the player's local time.
        var eventDate = DateTime.Now + TimeSpan.FromSeconds(secondsFromNow);

        // Re-schedule if too soon or too late 
        if(eventDate.Hour > Config.Instance.GetValue("LocalNotificationHourMax", 0) || eventDate.Hour < Config.Instance.GetValue("LocalNotificationHourMin", 0)) {
            // A time that is too late moves to the next day's opening hour, and one that is too
            // early moves to the same day's. With min 9 and max 21, 22:30 becomes 09:00 tomorrow,
            // 06:15 becomes 09:00 today, and 21:40 stays because only hours above max move. If
            // both config values are missing, both default to 0, so any hour after midnight moves
            // to 00:00 the next day.
            if(eventDate.Hour > Config.Instance.GetValue("LocalNotificationHourMax", 0)) {
                eventDate = eventDate.AddDays(1);
            }
            eventDate = new DateTime(eventDate.Year, eventDate.Month, eventDate.Day, Config.Instance.GetValue("LocalNotificationHourMin", 0), 0, 0, DateTimeKind.Local);
            secondsFromNow = Mathf.RoundToInt((float)(eventDate - DateTime.Now).TotalSeconds);
        }
        var notificationConfig = new AndroidNotificationConfiguration(secondsFromNow, title, subtitle, message);
        id = EtceteraAndroid.scheduleNotification(notificationConfig);
        return id;
    }
    /// <summary>
    /// With a stored ID, only that notification is cancelled. Without one, every pending
    /// notification from the app is cleared.
    /// </summary>
    public void CancelAllNotifications() {
        // First, check for deleting the notification previously set
        if (PlayerPrefs.HasKey(ANDROID_ID_KEY_IN_PLAYER_PREFS)) {
            int id = PlayerPrefs.GetInt(ANDROID_ID_KEY_IN_PLAYER_PREFS);

            EtceteraAndroid.cancelNotification(id);
            PlayerPrefs.DeleteKey(ANDROID_ID_KEY_IN_PLAYER_PREFS);
        } else {
            // If no id, clean all notifications
            EtceteraAndroid.cancelAllNotifications();
        }

        if (PlayerPrefs.HasKey(ANDROID_ID_KEY_IN_PLAYER_PREFS)) {
            PlayerPrefs.DeleteKey(ANDROID_ID_KEY_IN_PLAYER_PREFS);
        }
    }
    public void AskForPermissionsIfNeeded() {
        if (m_isPermissionsAsked) {
            return;
        }
        AskForPermissions();
    }

    #region Application Events
    public void OnApplicationPause(bool isPaused) {
        if (isPaused) {
            ScheduleNotificationForNextRaid();
        } else {
            CancelAllNotifications();
        }
    }

    public void OnApplicationQuit() {
        ScheduleNotificationForNextRaid();
    }
    #endregion

    private void AskForPermissions() {
        m_isPermissionsAsked = true;
    }


}

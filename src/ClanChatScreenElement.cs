using System;
using UnityEngine;

/// <summary>
/// Base class for all chat screens.
/// </summary>
public abstract class ClanChatScreenElement : MonoBehaviour
{
	/// <summary>
	/// userID is the player the clicked element refers to. Elements pass string.Empty when they
	/// have no message to read it from.
	/// </summary>
	public delegate void ClickCallback(ClanChatScreenElement element, string userID);
	/// <summary>
	/// Raised when an element changes its own visibility, so the owner can re-lay out the list.
	/// </summary>
	public delegate void RefreshLayoutCallback(ClanChatScreenElement element);

    /// <summary>
    /// Show the element.
    /// </summary>
    /// <param name="message">Message to be displayed on this element. Must match the type of the element.</param>
    abstract public void Show(ClanChatMessage message);

    /// <summary>
    /// Hide the element.
    /// </summary>
    abstract public void Hide();

    /// <summary>
    /// Refresh the element.
    /// </summary>
    abstract public void Refresh();

    /// <summary>
    /// The underlaying message has been changed. Refresh UI as needed.
    /// </summary>
	/// <param name="message">Updated underlying message.</param>
    abstract public void OnMessageUpdated(ClanChatMessage message);

    /// <summary>
    /// Get the underlaying message object.
    /// </summary>
    abstract public ClanChatMessage message
    {
        get;
    }
    
	/// <summary>
	/// Elapsed time is measured against the online clock, not the device clock, so a wrong device
	/// time does not shift the label. A timestamp in the future gives a negative span and falls
	/// into the "now" branch.
	/// </summary>
	protected static string GetTimestampString(DateTime timestamp) {
		TimeSpan time = OnlineTimeManager.Instance.GetTime() - timestamp;

		// Each branch only applies once all earlier ones have failed, so the bands are [0,1) min,
		// [1,2) min, [2,60) min, [1,2) h, [2,24) h, [1,2) days, then 2+ days. Example: 150 minutes
		// gives TotalHours 2.5, shown as 2 hours.
		if(time.TotalMinutes < 1) {
			// Less than a minute ago
			return StringManager.Instance.GetString("CLAN_CHAT_TIMESTAMP_NOW");
		} else if(time.TotalMinutes < 2) {
			// Less than 2 minutes ago: "1 minute ago"
			return string.Format(StringManager.Instance.GetString("CLAN_CHAT_TIMESTAMP_SINGLE_MINUTE"), (int)(time.TotalMinutes));
		} else if(time.TotalHours < 1) {
			// Less than an hour ago: "X minutes ago"
			return string.Format(StringManager.Instance.GetString("CLAN_CHAT_TIMESTAMP_MINUTES"), (int)(time.TotalMinutes));
		} else if(time.TotalHours < 2) {
			// Less than 2 hours ago: "1 hour ago"
			return string.Format(StringManager.Instance.GetString("CLAN_CHAT_TIMESTAMP_SINGLE_HOUR"), (int)(time.TotalHours));
		} else if(time.TotalDays < 1) {
			// Less than a day ago: "X hours ago"
			return string.Format(StringManager.Instance.GetString("CLAN_CHAT_TIMESTAMP_HOURS"), (int)(time.TotalHours));
		} else if(time.TotalDays < 2) {
			// Less than 2 day ago: "1 day ago"
			return string.Format(StringManager.Instance.GetString("CLAN_CHAT_TIMESTAMP_SINGLE_DAY"), (int)(time.TotalDays));
		} else {
			// 2+ days: "2 day ago"
			return string.Format(StringManager.Instance.GetString("CLAN_CHAT_TIMESTAMP_DAYS"), (int)(time.TotalDays));
		}
	}
}

using UnityEngine;
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;

/// <summary>
/// Profile section for App Rating flow.
/// </summary>
public class ProfileAppRating : ProfileEntryBase {

    // Data
    private DateTime m_lastSeenDate;    // Timestamp [in server time] of the last time the popup was shown
    /// <summary>
    /// Empty when the player has never rated.
    /// </summary>
    private string m_lastRatedVersion;  // Last version the user applied the rating on
    
    /// <summary>
    /// Constructor for this entry.
    /// </summary>
	public ProfileAppRating() {
        m_key = "appRating";
    }

    /// <summary>
    /// Reset the entry.
    /// </summary>
    public override void Reset() {
        m_lastSeenDate = DateTime.MinValue;
        m_lastRatedVersion = string.Empty;
    }

    /// <summary>
    /// Loads from GSData content.
    /// </summary>
    /// <param name="data">Gs data.</param>
    /// <param name="version">Version number of the data chunk, in case it requires backwards compatibility loading.</param>
    public override void Load(GSData data, int version) {
        // A missing date loads as DateTime.MinValue, which matches the reset value.
        m_lastSeenDate = data.GetDateUTC("lastSeenDate") ?? DateTime.MinValue;
        // Cleared first so that a document with no "lastRatedVersion" key does not keep a stale
        // value from before.
        m_lastRatedVersion = string.Empty;
        if(data.ContainsKey("lastRatedVersion")) {
            m_lastRatedVersion = data.GetString("lastRatedVersion");
        }
    }

    /// <summary>
    /// Generate a GSData object with your data.
    /// </summary>
    /// <returns>GSData with all the relevant entry information.</returns>
    public override GSData Save() {
        GSRequestData data = new GSRequestData();
        // MinValue is written as is when the popup was never shown.
        data.AddDateUTC("lastSeenDate", m_lastSeenDate);
        data.AddString("lastRatedVersion", m_lastRatedVersion);
        return data;
    }

    // Getters/Setters
    public DateTime lastSeenDate {
        get { return m_lastSeenDate; }
        set { m_lastSeenDate = value; }
    }

    public string lastRatedVersion {
        get { return m_lastRatedVersion; }
        set { m_lastRatedVersion = value; }
    }
}

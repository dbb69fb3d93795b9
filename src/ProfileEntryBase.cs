using UnityEngine;
using GameSparks.Core;

/// <summary>
/// Represents a single entry (or section) in the local user profile.
/// </summary>
public abstract class ProfileEntryBase {
    /// <summary>
    /// Every subclass must set a unique key in its constructor; it is used as the section name on
    /// the server.
    /// </summary>
    protected string m_key = string.Empty;
    public string key {
        get { return m_key; }
    }

    public ProfileEntryBase() { }

    /// <summary>
    /// Must restore defaults for every field; FromGSData relies on it for sections that are missing
    /// or fail to load.
    /// </summary>
    public virtual void Reset() { }

    public abstract void Load(GSData data, int version);

    public abstract GSData Save();
}

/*
 * Holds profile-wide bookkeeping: a profile format number, the session count, the language, paying
 * and Facebook flags, the session number of the last purchase, and creation and modification
 * times. Reset sets first-run values. Load overwrites only the fields whose keys appear in the
 * data, so fields missing there keep whatever values they had before the call. Save writes every
 * field under a fixed key and stamps the modified time before writing.
 */
using UnityEngine;
using GameSparks.Core;
using System;

public class ProfileMeta : ProfileEntryBase
{
    int m_profileVersion;
    int m_sessions;
    bool m_isPayingUser;
    int m_lastPurchaseSessionNumber;
    bool m_isFBUser;
    string m_language;
    DateTime m_createdTimestamp;
    DateTime m_modifiedTimestamp;

	public ProfileMeta() : base()
	{
		m_key = "meta";
	}

	public override void Reset()
	{
        m_profileVersion = 1;
        m_sessions = 0;
        m_language = string.Empty;
        m_createdTimestamp = DateTime.UtcNow;
        m_modifiedTimestamp = DateTime.UtcNow;
        m_isPayingUser = false;
        // Starts at -1, one below the session count's starting value of 0.
        m_lastPurchaseSessionNumber = -1;
        m_isFBUser = false;
	}

	public override void Load (GSData data, int version)
	{
		// Keys not listed in the switch are ignored.
		foreach (var item in data.BaseData)
        {
			switch (item.Key)
            {
                case "language":
                    m_language = data.GetString(item.Key);
                    break;
                case "sessions":
                    m_sessions = data.GetInt(item.Key).Value;
                    break;
                // The format number is stored under the key "profile", which Save also uses. It is
                // not stored as "profileVersion".
                case "profile":
					m_profileVersion = data.GetInt(item.Key).Value;
					break;
				case "created":
					m_createdTimestamp = GameSparksTimeFix.GetDateUTC(data, item.Key).Value;
					break;
				case "modified":
					m_modifiedTimestamp = GameSparksTimeFix.GetDateUTC(data, item.Key).Value;
					break;
                case "isPayingUser":
                    m_isPayingUser = data.GetBoolean(item.Key).Value;
                    break;
                case "isFBUser":
                    m_isFBUser = data.GetBoolean(item.Key).Value;
                    break;
                case "lastPurchaseSessionNumber":
                    m_lastPurchaseSessionNumber = data.GetInt(item.Key).Value;
                    break;
			}
		}
	}

	public override GSData Save ()
	{
		// The modified time is set to the current UTC time on every Save. modifiedTimestamp
		// therefore reports the last save, not the last change to a field.
		m_modifiedTimestamp = DateTime.UtcNow;
		var data = new GSRequestData ();
		data.AddNumber ("profile", m_profileVersion);
        data.AddNumber("sessions", m_sessions);
        data.AddString ("language", m_language);
		GameSparksTimeFix.AddDateUTC(data, "created", m_createdTimestamp);
		GameSparksTimeFix.AddDateUTC(data, "modified", m_modifiedTimestamp);
        data.AddBoolean("isPayingUser", m_isPayingUser);
        data.AddBoolean("isFBUser", m_isFBUser);
        data.AddNumber("lastPurchaseSessionNumber", m_lastPurchaseSessionNumber);

		return data;
	}

    public int profileVersion
    {
        get { return m_profileVersion;    }
        set { m_profileVersion = value;    }
    }

    public int sessions
    {
        get { return m_sessions; }
        set { m_sessions = value;    }
    }

    public string language
    {
        get { return m_language; }
        set { m_language = value;   }
    }

    /// <summary>
    /// Creation and modification times have no setters. Only Reset, Load and Save change them.
    /// </summary>
    public DateTime createdTimestamp 
    {
        get { return m_createdTimestamp; }
    }
    
    public DateTime modifiedTimestamp
    {
        get { return m_modifiedTimestamp; }
    }

    public bool isPayingUser
    {
        get { return m_isPayingUser; }
        set { m_isPayingUser = value; }
    }

    public bool isFBUser
    {
        get { return m_isFBUser; }
        set { m_isFBUser = value; }
    }

    public int lastPurchaseSessionNumber
    {
        get { return m_lastPurchaseSessionNumber; }
        set { m_lastPurchaseSessionNumber = value; }
    }
}

/*
 * Holds the audio volumes and two notification flags, loading and saving them as four named
 * GameSparks values. Volumes stay within 0..1 on load and in both setters, and Load forces local
 * notifications off unless they have been requested.
 */
using GameSparks.Core;
using UnityEngine;

//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
public class ProfileSettings : ProfileEntryBase
{
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	private float m_musicVolume;
	private float m_effectsVolume;
	/// <summary>
	/// Load clears this unless m_notificationsRequested is true; the setter does not check that
	/// flag.
	/// </summary>
	private bool m_localNotifications;
	private bool m_notificationsRequested;

	//----------------------------------------------------------------------------------------------------
	public ProfileSettings()
	{
		m_key = "settings";
	}

	//----------------------------------------------------------------------------------------------------
	public override void Reset()
	{
		// New profiles start at full volume with notifications off and not yet requested.
		m_musicVolume = 1f;
		m_effectsVolume = 1f;
		m_localNotifications = false;
		m_notificationsRequested = false;
	}

	//----------------------------------------------------------------------------------------------------
	public override void Load(GSData data, int version)
	{
		// A missing value loads as 0, muted, unlike Reset's 1; a stored 1.4 loads as 1.
		m_musicVolume = Mathf.Clamp01(data.GetFloat("music") ?? 0f);
		m_effectsVolume = Mathf.Clamp01(data.GetFloat("effects") ?? 0f);
		// Missing flags load as false.
		m_localNotifications = (data.GetBoolean("localNotifications") ?? false);
		m_notificationsRequested = (data.GetBoolean("notificationsRequested") ?? false);

		// It should not be possible to have notifications enabled when the user has not given permission
		if (!m_notificationsRequested) m_localNotifications = false;
	}

	//----------------------------------------------------------------------------------------------------
	public override GSData Save()
	{
		GSRequestData data = new GSRequestData();

		data.AddNumber("music", m_musicVolume);
		data.AddNumber("effects", m_effectsVolume);
		data.AddBoolean("localNotifications", m_localNotifications);
		data.AddBoolean("notificationsRequested", m_notificationsRequested);

		return data;
	}

	//----------------------------------------------------------------------------------------------------
	public float musicVolume
	{
		get
		{
			return m_musicVolume;
		}
		set
		{
			// Clamped, so 1.5 stores 1 and -0.2 stores 0.
			m_musicVolume = Mathf.Clamp01(value);
		}
	}

	//----------------------------------------------------------------------------------------------------
	public float effectsVolume
	{
		get
		{
			return m_effectsVolume;
		}
		set
		{
			m_effectsVolume = Mathf.Clamp01(value);
		}
	}

	//----------------------------------------------------------------------------------------------------
	public bool localNotifications
	{
		get
		{
			return m_localNotifications;
		}
		set
		{
			// Stored as given; the requested check applies only in Load.
			m_localNotifications = value;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public bool notificationsRequested
	{
		get
		{
			return m_notificationsRequested;
		}
		set
		{
			m_notificationsRequested = value;
		}
	}
}

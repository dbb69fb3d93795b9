/*
 * Keeps, for each id, the last time a free activation was used, and moves that map to and from a
 * GameSparks object whose keys are the ids and whose values are dates. Reset or Load builds the
 * map. The getters and setters treat a missing map, an empty id or an unknown id as "no record".
 */
using UnityEngine;
using System.Collections.Generic;
using GameSparks.Core;
using System;

public class ProfileGacha : ProfileEntryBase
{
    private Dictionary<string, DateTime> m_activationTimestamps;
    public ProfileGacha()
    {
        m_key = "gacha";
    }

    public override void Reset()
    {
        m_activationTimestamps = new Dictionary<string,DateTime> ();
    }

    public override void Load (GSData data, int version)
    {
        m_activationTimestamps = new Dictionary<string,DateTime> ();

        // Each top-level key in the data becomes an id. The key check keeps the first value if a
        // key repeats.
        foreach (var item in data.BaseData) {
            if(!m_activationTimestamps.ContainsKey(item.Key))
                m_activationTimestamps.Add (item.Key, GameSparksTimeFix.GetDateUTC(data, item.Key).Value);
        }
    }

    public override GSData Save ()
    {
        var data = new GSRequestData();
        if (m_activationTimestamps == null)
            m_activationTimestamps = new Dictionary<string, DateTime>();
        foreach (var item in m_activationTimestamps) {
            GameSparksTimeFix.AddDateUTC(data, item.Key, item.Value);
        }
        return data;

    }

    public DateTime GetLastFreeActivation(string id)
    {
        // DateTime.MinValue means "never activated", so any real timestamp compares later than it.
        if (string.IsNullOrEmpty (id) || m_activationTimestamps == null || !m_activationTimestamps.ContainsKey(id))
            return DateTime.MinValue;

        return m_activationTimestamps [id];
    }

    public void SetLastFreeActivation(string id)
    {
        // Stamps the record with OnlineTimeManager's time instead of a time supplied by the
        // caller.
        SetLastFreeActivation (id, OnlineTimeManager.Instance.GetTime ());
    }

    public void SetLastFreeActivation(string id, DateTime timestamp)
    {
        if (string.IsNullOrEmpty (id) || m_activationTimestamps == null)
            return;
        
        // The indexer adds a new id or overwrites an existing one, so only the latest time is
        // kept.
        m_activationTimestamps [id] = timestamp;
    }


}

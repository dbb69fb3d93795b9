/*
 * Records, per gift id, when that gift was last given, and persists the record as a GameSparks
 * object of id-to-date entries. An id is eligible when it is non-empty and was either never given
 * or given at least one full day ago by the online clock.
 */
using UnityEngine;
using GameSparks.Core;
using System;
using System.Collections.Generic;

public class ProfileGifting : ProfileEntryBase
{
    private Dictionary<string, DateTime> m_givenGifts;

    public ProfileGifting()
    {
        m_key = "gifting";
    }

    public override void Reset()
    {
        m_givenGifts = new Dictionary<string, DateTime>();
    }
    //id list where id string is key eg. lootboxtoken_0 -> "2015-12-01t00:01:23z"

    public override void Load (GSData data, int version)
    {
        m_givenGifts = new Dictionary<string, DateTime> ();

        foreach (var item in data.BaseData) {
            m_givenGifts.Add (item.Key, GameSparksTimeFix.GetDateUTC(data, item.Key).Value);
        }
    }

    public override GSData Save ()
    {
        var data = new GSRequestData ();
        foreach (var item in m_givenGifts) {
            GameSparksTimeFix.AddDateUTC(data, item.Key, item.Value);
        }
        return data;
    }

    public DateTime GetGivenGiftDate(string id)
    {
        // Empty or unknown ids return DateTime.MinValue, the same "no record" value that
        // ProfileGacha uses.
        if (!string.IsNullOrEmpty (id) && m_givenGifts.ContainsKey (id))
            return m_givenGifts [id];

        return DateTime.MinValue;
    }

    public bool IsEligible(string id)
    {
        if (string.IsNullOrEmpty (id))
            return false;

        if(m_givenGifts.ContainsKey(id))
        {
            // This needs 24 hours to pass, not a new calendar day. For a gift given at 10:00,
            // TotalDays at 09:59 the next day is about 0.999, so the result is false; at 10:00 it
            // is true.
            return ((OnlineTimeManager.Instance.GetTime() - m_givenGifts[id]).TotalDays >= 1.0d);
        }

        return true;
    }

    public void SetGivenGiftDate(string id, DateTime date)
    {
        if (string.IsNullOrEmpty (id))
            return;

        // Adds or overwrites, so the last date set replaces any earlier one.
        if (!m_givenGifts.ContainsKey (id))
            m_givenGifts.Add (id, date);
        else
        {
            m_givenGifts [id] = date;
        }
    }

}

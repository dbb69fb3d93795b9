/*
 * Keeps the player's current stamina count and the time of the next recharge, and converts both to
 * and from a GameSparks data object stored under the key "stamina". Reset sets stamina from the
 * config value "ProfileStaminaInitialValue", passing 10 as the fallback to the lookup. Load reads
 * only the two known keys from the stored data, and Save writes both back under the same names.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using CodeStage.AntiCheat.ObscuredTypes;
using GameSparks.Core;

/// <summary>
/// Entry of the Profile dealing with the user's stamina info.
/// </summary>
[System.Serializable]
public class ProfileStamina : ProfileEntryBase {

    //------------------------------------------------
    // ATTRIBUTES
    //------------------------------------------------
    // Data
    ObscuredInt m_currentStamina;
    DateTime m_nextRechargeTimestamp;

    //------------------------------------------------
    // GETTERS & SETTERS
    //------------------------------------------------
    public int currentStamina {
        get { return m_currentStamina; }
        // Negative values are clamped, so setting -3 stores 0; the value is kept in an ObscuredInt
        // and converts implicitly to and from int.
        set { m_currentStamina = Mathf.Max(value, 0); }
    }

    public DateTime nextRechargeTimestamp
    {
        get { return m_nextRechargeTimestamp; }
        set { m_nextRechargeTimestamp = value; }
    }

	

	//------------------------------------------------
    // METHODS
    //------------------------------------------------
	/// <summary>
	/// Constructor. 
	/// </summary>
	public ProfileStamina() {
		m_key = "stamina";
	}

	public override void Reset() {
		m_currentStamina = Config.Instance.GetValue<int>("ProfileStaminaInitialValue", 10);
		m_nextRechargeTimestamp = DateTime.MinValue;
    }

    //---------------------------------------------------------------
    // Load & Save methods
    //---------------------------------------------------------------
    public override void Load(GSData data, int version) {
		// Only keys present in the data are applied, so a field missing from the stored object
		// keeps whatever value it had before this call.
		foreach (KeyValuePair<string, object> entry in data.BaseData)
        {
            switch (entry.Key)
            {
                //---------------------------------------------------
                case "currentStamina":
                    m_currentStamina = (int)data.GetInt(entry.Key);
                    break;
                //---------------------------------------------------
                case "nextRechargeTime":
                    // The date is read through GameSparksTimeFix, and Save writes it through the
                    // same helper, so both directions use one format under the key
                    // "nextRechargeTime".
                    m_nextRechargeTimestamp = GameSparksTimeFix.GetDateUTC(data, entry.Key).Value;
                    break;
                //---------------------------------------------------

                default:
                    // Ignore unknown fields!
                    break;
            }
        }
    }

    public override GSData Save()
    {

        GSRequestData gsData = GameSparksTimeFix.AddDateUTC(
            new GSRequestData().AddNumber("currentStamina", (int)m_currentStamina),
            "nextRechargeTime", m_nextRechargeTimestamp);

		return gsData;
	}

}

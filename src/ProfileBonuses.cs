/*
 * Keeps the daily bonus state as the profile section "bonuses": when the next reward is due and
 * two day counters. Reset sets defaults, and Load and Save read and write the same three keys.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using UnityEngine;

public class ProfileBonuses : ProfileEntryBase {

	// Data
	DateTime m_nextRewardTimestamp;	// When's the next bonus gonna be available
	int m_totalDays;				// How many days has this bonus been claimed
	int m_daysInRow;				// How many days in row has the bonus be claimed

	public ProfileBonuses() {
		m_key = "bonuses";
	}

	public override void Reset() {
		// DateTime.MaxValue means no reward time is set yet, so any real time compares earlier
		// than it.
		m_nextRewardTimestamp = DateTime.MaxValue;
		m_totalDays = 0;
		m_daysInRow = 0;
	}

	public override void Load(GSData data, int version) {
		foreach(KeyValuePair<string, object> pair in data.BaseData) {
			switch(pair.Key) {
				// Only keys present in the data are applied, so absent keys keep the values set
				// before Load. A getter that returns null here makes .Value throw.
				case "nextReward": 	m_nextRewardTimestamp = data.GetDateUTC(pair.Key).Value; break;
				case "totalDays": 	m_totalDays = data.GetInt(pair.Key).Value; break;
				case "daysInRow": 	m_daysInRow = data.GetInt(pair.Key).Value; break;
			}
		}
	}

	public override GSData Save() {
		GSRequestData data = new GSRequestData()
		                         .AddDateUTC("nextReward", m_nextRewardTimestamp)
		                         .AddNumber("totalDays", m_totalDays)
		                         .AddNumber("daysInRow", m_daysInRow);

		return data;
	}


	// PROPERTIES
	public int totalDays { 
		get { return m_totalDays; } 
		set { m_totalDays = value; }
	}

	public int daysInRow { 
		get { return m_daysInRow; }
		set { m_daysInRow = value; }
	}

	public DateTime nextRewardTimestamp { 
		get { return m_nextRewardTimestamp; }
		set { m_nextRewardTimestamp = value; }
	}
}

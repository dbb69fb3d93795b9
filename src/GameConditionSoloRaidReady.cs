/*
 * Polls whether solo raids are open to the player. The player's rank plus one must meet the
 * configured required rank, the raid must be in its cycle state, and more than the given hours
 * must remain before it ends.
 */
using System;
using System.Xml;
using UnityEngine;

public class GameConditionSoloRaidReady : GameConditionBase
{
	private TimeSpan m_timeLeft;

	public GameConditionSoloRaidReady(XmlNode xml) : base(xml) 
	{
		// The value is read as hours and defaults to 1.
		m_timeLeft = TimeSpan.FromHours(XMLHelper.GetAttributeFloat(xml, "timeLeft", 1));
	}

	public override string GetTypeString() {
		return "soloraidready";
	}

	public override bool IsMatched()
	{	
		// The checks short-circuit, so a null singleton yields false before it is dereferenced.
		// Because rank is compared plus one, a requirement of 5 passes at rank 4.
		bool soloRaidsCondition = 		Profile.Instance != null 
										&& Config.Instance != null 
										&& (Profile.Instance.player.rank + 1) >= Config.Instance.GetValue<int>("SoloRaidsRequiredPlayerRank", 0)
										&& LevelManager.Instance != null
										&& LevelManager.Instance.soloRaids != null
										&& LevelManager.Instance.soloRaids.cycleState == SoloRaidState.State.CYCLE
										&& LevelManager.Instance.soloRaids.endDate - OnlineTimeManager.Instance.GetTime() > m_timeLeft;
		return soloRaidsCondition;
	}
}

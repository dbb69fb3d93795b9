using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Singleton. The first Awake claims Instance and later instances only log a warning. Instance is
/// null until some Awake has run.
/// </summary>
public class BonusesManager : ManagerBase
{
	// Singleton
	private static BonusesManager m_instance = null;
	public static BonusesManager Instance
	{
		get
		{
			return m_instance;
		}
	}

	// Wake
	public void Awake()
	{
		// Make sure we don't have any other instance
		if(m_instance == null)
		{
			// Store our singleton instance
			m_instance = this;
		} 
		
		else
		{
			Debug.LogWarning("Multiple instances of BonusesManager found");
		}
	}

	#region Setup
	// Attach to global events
	void OnEnable() {
		// Subscribe here and unsubscribe in OnDisable so a disabled manager gets no gate events
		// and is not kept referenced by EventManager.
		EventManager.OnProgressGateChanged += OnProgressGateChanged;
	}

	// Detach from global events
	void OnDisable() 
	{
		EventManager.OnProgressGateChanged -= OnProgressGateChanged;
	}
	#endregion
	
	//------------------------------------------------
	private const string PATH = "XML/Bonuses.xml";
	//------------------------------------------------
	private string[] m_dailyRewards;
	//------------------------------------------------
	public override void Init()
	{
		try
		{
			XmlDocument xmlDoc = Utils.GetXMLDocument(PATH);

			int index = 0;
			// The array is sized from the node count and filled in document order. That order is
			// the streak order used by GetDailyReward. If loading throws, m_dailyRewards keeps its
			// previous value, which is null on first Init.
			m_dailyRewards = new string[xmlDoc.SelectNodes("DailyRewards/DailyReward").Count];
			foreach(XmlNode node in xmlDoc.SelectNodes("DailyRewards/DailyReward"))
			{
				string rewardID = XMLHelper.GetAttributeString(node, "rewardId", string.Empty);
				m_dailyRewards[index++] = rewardID;
			}
		}

		catch(Exception e)
		{
			Debug.LogWarning(string.Format("Failed to load bonuses definitions from '{0}' ({1})", PATH, e.Message));
		}
	}
	//------------------------------------------------
	public bool IsRewardAvailable()
	{
		// The gate check comes first, then the online-time check, so the profile timestamp is
		// compared only against a ready server time.
		if(!ProgressGateManager.Instance.IsOpen("daily-bonus"))
			return false;
	 
		// Make sure online time is ready
		if(!OnlineTimeManager.Instance.ready)
			return false;

		// If the current time is greater than or equal to the next reward
		// one, we're good to go!
        return OnlineTimeManager.Instance.GetTime() >= Profile.Instance.bonuses.nextRewardTimestamp;
	}
	//------------------------------------------------
	public GeneratedReward GetDailyReward()
	{
		if(!IsRewardAvailable())
			return null;
		
		// The streak picks the reward by index modulo the list length. With 7 rewards and
		// daysInRow 9, index 2 is used.
		return RewardsManager.Instance.Generate(m_dailyRewards[Profile.Instance.bonuses.daysInRow % m_dailyRewards.Length]);
	}
    //------------------------------------------------
    public void Consume(GeneratedReward reward)
	{
		// Consume reward
		RewardsManager.Instance.Consume(reward, null);
		
		// Increase streak in the most ugly possible way
		if(Profile.Instance.bonuses.daysInRow >= (m_dailyRewards.Length - 1))
		{
			// After the last reward the streak wraps to 0, keeping daysInRow within 0..Length-1.
			// With 7 rewards, claiming at day 6 resets it to 0.
			Profile.Instance.bonuses.daysInRow = 0;
		}

		else
		{
			Profile.Instance.bonuses.daysInRow ++;
		}

		// Increase number of days with rewards consumed
		Profile.Instance.bonuses.totalDays ++;

		// Compute next midnight's timestamp
		Profile.Instance.bonuses.nextRewardTimestamp = OnlineTimeManager.Instance.NextMidnight();

		// Throw event
		EventManager.RaiseOnDailyBonusConsumed(Profile.Instance.bonuses.totalDays);
	    // dayNumber reports daysInRow after it has already been advanced or wrapped above.
	    AnalyticsManager.Instance.Report("daily-reward-claimed", new Dictionary<string, string>
	    {
	        { "dayNumber", Profile.Instance.bonuses.daysInRow.ToString() },
	        { "rewardID", reward.id }
	    }, false);
	}
	//------------------------------------------------
	public string[] dailyRewards
	{
		get { return m_dailyRewards; }
	}
	//------------------------------------------------
	public TimeSpan timeToNext
	{
		// Clamped at zero so the remaining time is never negative once the reward is due.
		get 
		{
			// Compare current online time with the next reward's timestamp
            return OnlineTimeManager.Instance.GetTime() >= Profile.Instance.bonuses.nextRewardTimestamp
				? TimeSpan.Zero
                : Profile.Instance.bonuses.nextRewardTimestamp - OnlineTimeManager.Instance.GetTime();
		}
	}
	//------------------------------------------------
	private void OnProgressGateChanged(string gate) {
		// Only if we're talking about the daily bonus gate
		if(gate == "daily-bonus") {
			// Open gate appeared
			if(ProgressGateManager.Instance.IsOpen("daily-bonus")) 
			{
				// Update timestamp stored in the profile. Doesn't matter if we're showing a reward or not.
                Profile.Instance.bonuses.nextRewardTimestamp = OnlineTimeManager.Instance.NextMidnight();
            }
		}
	}
	//------------------------------------------------
}

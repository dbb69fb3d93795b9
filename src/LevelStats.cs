using UnityEngine;

/// <summary>
/// Plain holder for one level's results. Setters accept any value unchecked, negatives included,
/// and Reset restores every field to its starting value.
/// </summary>
public class LevelStats 
{
	// Fields
	bool	m_victory = false;				// is player victorious?
	bool	m_wasComplete = true;			// was game completed without resetting?
	int		m_revives = 0;					// number of revives used
	bool	m_freeReviveUsed = false;		// is free revive used? (Free revive costs no gold)
	float	m_goldMultiplier = 1f;			// multiplier for gold collected
	float	m_goldCollected = 0f;			// total gold collected
	float	m_totalDamage = 0f;				// total damage dealt
	float	m_initialHitPoints;				// player hit points when player became active (does not include extra lives)
	float	m_totalHitPointsLost;			// total hit points lost
	int		m_totalTurns = 0;				// number of turns used
	float	m_duration = 0f;				// duration of game in seconds

	// Constructor
	public LevelStats()
	{
		// The constructor goes through Reset, so a new object and a reset one start the same. A
		// field added later must be cleared in Reset too.
		this.Reset();
	}

	// Reset is called to reset the statistics. It is used both inside the constructor as well as going to the next level.
	public void Reset()
	{
		m_victory = false;
		// Starts true, not false. A level counts as completed without resetting until something
		// sets this to false.
		m_wasComplete = true;
		m_revives = 0;
		m_freeReviveUsed = false;
		// 1 is the neutral multiplier: 50 gold times 1 stays 50, while 0 would wipe it out.
		m_goldMultiplier = 1f;
		m_goldCollected = 0f;
		m_totalDamage = 0f;
		m_totalTurns = 0;
		m_duration = 0f;
		m_initialHitPoints = 0f;
		m_totalHitPointsLost = 0f;
	}

	// Properties
	public bool victory					{ 	get { return m_victory; } 					set { m_victory = value; } }					// is player victorious?
	public bool wasComplete				{ 	get { return m_wasComplete; } 				set { m_wasComplete = value; } }				// was game completed without resetting?
	public int revives					{ 	get { return m_revives; } 					set { m_revives = value; } }					// number of revives used
	public bool freeReviveUsed			{ 	get { return m_freeReviveUsed; } 			set { m_freeReviveUsed = value; } }				// is free revive used? (Free revive costs no gold)
	public float goldMultiplier			{ 	get { return m_goldMultiplier; }			set { m_goldMultiplier = value; }	}			// multiplier for gold collected
	public float goldCollected			{ 	get { return m_goldCollected; } 			set { m_goldCollected = value; } }				// total gold collected
	public float totalDamage			{ 	get { return m_totalDamage; } 				set { m_totalDamage = value; }	}				// total damage dealt
	public int totalTurns				{ 	get { return m_totalTurns; } 				set { m_totalTurns = value; }	}				// number of turns used
	public float initialHitPoints		{ 	get { return m_initialHitPoints; } 			set { m_initialHitPoints = value; }	}			// hit points player started with
	public float totalHitPointsLost		{ 	get { return m_totalHitPointsLost; } 		set { m_totalHitPointsLost = value; }	}		// hit points lost during game
	public float	duration			{ 	get { return m_duration; } 					set { m_duration = value; }	}				// duration of game in seconds
}

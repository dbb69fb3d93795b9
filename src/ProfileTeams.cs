/*
 * Keeps six teams of four slot IDs each, plus the index of the current team, and converts them to
 * and from GSData. Load clears everything through Reset, fills slots from a "teams" object keyed
 * "0" to "5", then may move the current index off an empty or invalid team. Save writes every team
 * as exactly four numbers. The overloads without a team index act on m_currentTeamIndex.
 * IsInCurrentTeam, GetIndexInTeam and Count index the array with it unchecked, so they rely on it
 * lying in 0 to 5.
 */
using System.Collections.Generic;

using UnityEngine;

using GameSparks.Core;

public class ProfileTeams : ProfileEntryBase
{
	public const int MAX_TEAMS = 6;

	private int m_currentTeamIndex;
	/// <summary>
	/// Entries stay null until Reset creates them, so Reset (called by Load) has to run before any
	/// accessor touches a team.
	/// </summary>
	private Team[] m_teams = new Team[MAX_TEAMS];

	public ProfileTeams()
	{
		m_key = "teams";
	}

	public override void Reset()
	{
		m_currentTeamIndex = 0;

		for( int i = 0; i < MAX_TEAMS; ++i )
		{
			// Existing Team objects are kept and only reset, so references handed out earlier
			// through currentTeam stay attached to this profile.
			if( m_teams[i] == null )
			{
				m_teams[i] = new Team();
			}

			m_teams[i].Reset();
		}
	}

	public override void Load( GSData data, int version )
	{
		Reset();

		var entries = data.BaseData;

		foreach( var entry in entries )
		{
			// Lowercasing the key makes the switch match stored keys in any letter case.
			string name = entry.Key.ToLower();

			switch( name )
			{
				case "current":
					{
						m_currentTeamIndex = data.GetInt( name ).Value;
					}
					break;
				case "teams":
					{
						GSData teams = data.GetGSData( name );
						int teamCount = teams.BaseData.Count;

						// Team keys are the decimal index strings that Save writes. Teams past
						// index 5 are dropped, and each team keeps at most its first four IDs. For
						// example, a stored list of six IDs fills slots 0 to 3, and a list of two
						// leaves slots 2 and 3 at their reset values.
						for( int i = 0; i < teamCount; ++i )
						{
							if( i >= MAX_TEAMS )
							{
								break;
							}

							List<int> team = teams.GetIntList( i.ToString() );
							int teamSize = team.Count;

							for( int j = 0; j < teamSize; ++j )
							{
								if( j >= 4 )
								{
									break;
								}

								m_teams[i].SetSlotID( j, team[j] );
							}
						}

						// If the current team is empty or not valid, the index moves to the first
						// team that is non-empty or valid. If no team passes, the index is left
						// unchanged.
						if( IsTeamEmpty( m_currentTeamIndex ) || !IsTeamValid( m_currentTeamIndex ) )
						{
							for( int i = 0; i < MAX_TEAMS; ++i )
							{
								if( !IsTeamEmpty( i ) || IsTeamValid( i ) )
								{
									m_currentTeamIndex = i;
									break;
								}
							}
						}
					}
					break;
			}
		}

		return;
	}

	public override GSData Save()
	{
		GSRequestData data = new GSRequestData();

		// Save always writes all six teams with four slots each, so Load can read every one of
		// them back.
		data.AddNumber( "current", m_currentTeamIndex );

		GSRequestData teams = new GSRequestData();

		for( int i = 0; i < MAX_TEAMS; ++i )
		{
			List<int> slots = new List<int>();

			for( int j = 0; j < 4; ++j )
			{
				slots.Add( m_teams[i].GetSlotID( j ) );
			}

			// The key format gives "0" to "5", which matches i.ToString() in Load.
			teams.AddNumberList( string.Format( "{0}", i ), slots );
		}

		data.AddObject( "teams", teams );

		return data;
	}

	public Team currentTeam
	{
		get
		{
			// Returns null for an out-of-range index instead of throwing, unlike Count and
			// IsInCurrentTeam.
			if( m_teams == null || m_currentTeamIndex < 0 || m_currentTeamIndex >= m_teams.Length )
			{
				return null;
			}
			else
			{
				return m_teams[m_currentTeamIndex];
			}
		}
	}

	public int GetSlotID( int teamIndex, int slotIndex )
	{
		// An out-of-range team gives -1, the same value GetTotalEquippedPets treats as an empty
		// slot.
		if( teamIndex < 0 || teamIndex >= MAX_TEAMS )
		{
			return -1;
		}

		return m_teams[teamIndex].GetSlotID(slotIndex);
	}

	public int GetSlotID( int slotIndex )
	{
		return GetSlotID( m_currentTeamIndex, slotIndex );
	}

	public void SetSlotID( int teamIndex, int slotIndex, int slotID )
	{
		if( teamIndex < 0 || teamIndex >= MAX_TEAMS )
		{
			return;
		}

		m_teams[teamIndex].SetSlotID( slotIndex, slotID );
	}

	public void SetSlotID( int slotIndex, int slotID )
	{
		SetSlotID( m_currentTeamIndex, slotIndex, slotID );
	}

	public bool IsInTeam( int slotID )
	{
		for( int i = 0; i < MAX_TEAMS; ++i )
		{
			if( m_teams[i].Contains( slotID ) )
			{
				return true;
			}
		}

		return false;
	}

	public bool IsInCurrentTeam( int slotID )
	{
		return m_teams[m_currentTeamIndex].Contains( slotID );
	}

	public int GetIndexInTeam( int slotID )
	{
		return m_teams[m_currentTeamIndex].GetIndex( slotID );
	}

	public void Swap( int teamIndex, int index1, int index2 )
	{
		if( teamIndex < 0 || teamIndex >= MAX_TEAMS )
		{
			return;
		}

		m_teams[teamIndex].Swap( index1, index2 );
	}

	public void Swap( int index1, int index2 )
	{
		Swap( m_currentTeamIndex, index1, index2 );
	}

	public int Count
	{
		get { return m_teams[m_currentTeamIndex].Count; }
	}

	public int currentTeamIndex
	{
		get { return m_currentTeamIndex; }
		set
		{
			// Writes are clamped into 0 to 5, so 9 becomes 5 and -2 becomes 0.
			m_currentTeamIndex = Mathf.Clamp( value, 0, MAX_TEAMS - 1 );
		}
	}

	/// <summary>
	/// Counts distinct non-empty slot IDs across all teams. An ID placed in teams 0 and 3 is
	/// counted once, because the HashSet keeps only one copy.
	/// </summary>
	public int GetTotalEquippedPets()
	{
		var totalEquippedPets = new HashSet<int>();

		for( int i = 0; i < MAX_TEAMS; i++ )
		{
			for( int j = 0; j < 4; j++ )
			{
				if( m_teams[i].GetSlotID(j) != -1 )
				{
					totalEquippedPets.Add( m_teams[i].GetSlotID(j));
				}

			}
		}

		return totalEquippedPets.Count;
	}

	public float GetTotalHitPoints( int teamIndex = -1 )
	{
		// The default of -1 means the current team. Any other negative or too-large index returns
		// 0.
		if( teamIndex == -1 )
		{
			teamIndex = m_currentTeamIndex;
		}

		if( teamIndex < 0 || teamIndex >= MAX_TEAMS )
		{
			return 0f;
		}

		return m_teams[teamIndex].GetTotalHitPoints();
	}

	public float GetPowerRating( int teamIndex = -1 )
	{
		if( teamIndex == -1 )
		{
			teamIndex = m_currentTeamIndex;
		}

		if( teamIndex < 0 || teamIndex >= MAX_TEAMS )
		{
			return 0f;
		}

		return m_teams[teamIndex].GetPowerRating();
	}

	/// <summary>
	/// Each team must be either completely full or completely empty. For example, if team 2 has
	/// three filled slots, the method returns false with invalidIndex 2. If every team is empty, it
	/// returns false with invalidIndex 0. Otherwise it returns true with invalidIndex -1.
	/// </summary>
	public bool AreTeamsValid( ref int invalidIndex )
	{
		invalidIndex = -1;

		bool empty = true;

		for( int i = 0; i < MAX_TEAMS; ++i )
		{
			int count = 0;

			for( int j = 0; j < 4; ++j )
			{
				if( m_teams[i][j] != -1 )
				{
					++count;
					empty = false;
				}
			}

			if( count > 0 && count < 4 )
			{
				invalidIndex = i;
				return false;
			}
		}

		if (empty)
		{
			invalidIndex = 0;
			return false;
		}

		return true;
	}

	public bool IsTeamValid( int index )
	{
		if( index < 0 || index >= MAX_TEAMS )
		{
			return false;
		}

		return m_teams[index].IsValid();
	}

	public bool IsTeamEmpty( int index )
	{
		if( index < 0 || index >= MAX_TEAMS )
		{
			return true;
		}

		return m_teams[index].IsEmpty();
	}

	public int GetFirstValidTeamIndex()
	{
		for( int i = 0; i < MAX_TEAMS; i++ )
		{
			if( IsTeamValid( i ) && !IsTeamEmpty(i) )
			{
				return i;
			}
		}

		// When no team qualifies, this returns 0, which is also a real team index, so callers
		// can't tell that case apart from team 0 being the first match.
		return 0;
	}

	public int GetFullTeamCount()
	{
		int teamCount = 0;

		for( int i = 0; i < MAX_TEAMS; i++ )
		{
			// A team counts only when it is both valid and non-empty.
			if( IsTeamValid( i ) && !IsTeamEmpty(i) )
			{
				teamCount++;
			}
		}

		return teamCount;
	}
}

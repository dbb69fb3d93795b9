/*
 * Maps tutorial sequence IDs to a status and stores each one as a lowercase status name under the
 * profile key "tutorials". Load rebuilds the dictionary from every stored entry, parsing the names
 * without regard to case, so the lowercase strings that Save writes read back as enum values.
 */
using UnityEngine;
using System.Collections.Generic;
using GameSparks.Core;

public class ProfileTutorials : ProfileEntryBase
{
	/// <summary>
	/// This is null until Reset or Load runs. IDs that were never stored report NONE.
	/// </summary>
	public Dictionary<string, Status> m_sequences;

	public enum Status
	{
		NONE,
		ACTIVE,
		COMPLETE,
	}

	public ProfileTutorials()
	{
		m_key = "tutorials";
	}

	public override void Reset()
	{
		m_sequences = new Dictionary<string, Status>();
	}

	public override void Load( GSData data, int version )
	{
		m_sequences = new Dictionary<string, Status>();

		var entries = data.BaseData;

		foreach( var entry in entries )
		{
			m_sequences.Add( entry.Key, (Status)System.Enum.Parse( typeof(Status), data.GetString( entry.Key ), true ) );
		}
	}

	public override GSData Save()
	{
		GSRequestData data = new GSRequestData();

		foreach( var entry in m_sequences )
		{
			data.AddString( entry.Key, entry.Value.ToString().ToLower() );
		}

		return data;
	}

	public Status GetStatus( string id )
	{
		if( m_sequences.ContainsKey( id ) )
		{
			return m_sequences[ id ];
		}

		return Status.NONE;
	}

	public void SetStatus( string id, Status status )
	{
		// The indexer adds a new ID or overwrites an existing one, so it never fails on
		// duplicates.
		m_sequences[ id ] = status;
	}
}

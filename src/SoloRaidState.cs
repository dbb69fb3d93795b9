/*
 * Reads a solo raid's state, dates and counters from a response's scriptData. The GSData
 * constructor first applies the defaults from ConstructDefault. It overwrites them only when both
 * the raid and state objects are present.
 */
using System;
using GameSparks.Core;

public class SoloRaidState {
	
	#region Types
	
	public enum State {
		NOT_STARTED,
		CYCLE,
		INTERMISSION,
		ENDED
	}
	
	public State state { get; private set; }
	public DateTime startTime { get; private set; }
	public DateTime firstDayTime { get; private set; }
	public DateTime intermissionTime { get; private set; }
	public DateTime endTime { get; private set; }
	
	public bool started { get; private set; }
	public bool intermission { get; private set; }
	public bool ended { get; private set; }
	
	public int cycle { get; private set; }
	public int day { get; private set; }
	
	#endregion
	
	#region Constructors
	
	public SoloRaidState() {
		ConstructDefault();
	}
	
	public SoloRaidState( GSData data ) {
		ConstructDefault();
		var data_script = data.GetGSData("scriptData");
		if (data_script != null) {
			var data_raid = data_script.GetGSData("raid");
			var data_state = data_script.GetGSData("state");
			if (data_raid != null && data_state != null) {
				// Dates are read as UTC, and a missing or unreadable date becomes the default
				// DateTime.
				startTime = data_state.GetDateUTC("startTime").GetValueOrDefault();
				firstDayTime = data_state.GetDateUTC("firstDayTime").GetValueOrDefault();
				intermissionTime = data_state.GetDateUTC("intermissionTime").GetValueOrDefault();
				endTime = data_state.GetDateUTC("endTime").GetValueOrDefault();
				started = data_state.GetBoolean("started").GetValueOrDefault();
				intermission = data_state.GetBoolean("intermission").GetValueOrDefault();
				ended = data_state.GetBoolean("ended").GetValueOrDefault();
				day = data_state.GetInt("day").GetValueOrDefault();
				cycle = data_raid.GetInt("cycle").GetValueOrDefault();
				
				// Flags are checked in priority order: ended beats intermission, which beats
				// started. So started and intermission both true gives INTERMISSION.
				if (ended) {
					state = State.ENDED;
				} else if (intermission) {
					state = State.INTERMISSION;
				} else if (started) {
					state = State.CYCLE;
				} else {
					state = State.NOT_STARTED;
				}
			}
		}
	}
	
	private void ConstructDefault() {
		// The default state is INTERMISSION even though every flag is false, and it stays so when
		// raid or state data is missing.
		state = State.INTERMISSION;
		startTime = new DateTime();
		firstDayTime = new DateTime();
		intermissionTime = new DateTime();
		endTime = new DateTime();
		started = false;
		intermission = false;
		ended = false;
		cycle = 0;
		day = 0;
	}
	
	#endregion
	
}

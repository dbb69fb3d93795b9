using System.Collections.Generic;

using UnityEngine;

using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

/// <summary>
/// Same pattern as the other managers: one pending callback per request kind, replaced by a newer
/// call and cleared before it is invoked.
/// </summary>
public class GameSparksClanLeaderboardManager : MonoBehaviour {

	//------------

	public delegate void GetClanLeaderboardsCallback(bool success, ClanLeaderboard leaderboard);
	public delegate void GetClanScoreCallback(bool success, ClanLeaderboardEntry score);

	//------------

	GetClanLeaderboardsCallback m_getClanLeaderboardCallback;
	GetClanScoreCallback m_getClanScoreCallback;

	//------------

	static GameSparksClanLeaderboardManager m_instance = null;

	/// <summary>
	/// Refers to the first manager whose Awake ran. Later copies leave it unchanged.
	/// </summary>
	public static GameSparksClanLeaderboardManager Instance {
		get {
			return m_instance;
		}
	}

	//------------

	public void Awake()
	{
		if(m_instance == null)
		{
			m_instance = this;
		}
	}

	//------------

	/// <summary>Get the score for your clan for the CURRENT GLOBAL leaderboard.</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	public void GetCurrentGlobalClanLeaderboard(GetClanLeaderboardsCallback callback) {
	}

	/// <summary>Get the score for your clan for the CURRENT LOCAL leaderboard.</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	public void GetCurrentLocalClanLeaderboard(GetClanLeaderboardsCallback callback) {
	}

	/// <summary>Get the score for your clan for the PREVIOUS GLOBAL leaderboard.</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	public void GetPreviousGlobalClanLeaderboard(GetClanLeaderboardsCallback callback) {
	}

	/// <summary>Get the leaderboard for the specified cycle(and 'optional' cycle type).</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	/// <param name="cycle">The cycle to get the score for.</param>
	public void GetClanLeaderboard(GetClanLeaderboardsCallback callback, int cycle) {
		// Replaces any leaderboard callback still waiting for a response.
		m_getClanLeaderboardCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("ClanScore_GetLeaderboard");
		req.SetEventAttribute ("cycle", cycle);

		GameSparksRequestManager.instance.SendRequest (req, OnGetClanLeaderboard);
	}

	/// <summary>Get the clan score for the specified cycle.</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	/// <param name="cycle">The cycle to get the score for.</param>
	/// <param name="teamId">The specific clan to get the score for. 'null' indicates to use the player's clan.</param>
	public void GetClanScore(GetClanScoreCallback callback, int cycle, string teamId) {
		// Replaces any score callback still waiting for a response.
		m_getClanScoreCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("ClanScore_GetScore");
		req.SetEventAttribute ("cycle", cycle);
		req.SetEventAttribute("clan", teamId);

		GameSparksRequestManager.instance.SendRequest (req, OnGetClanScore);
	}

	//------------

	void OnGetClanLeaderboard(GameSparksError error, LogEventResponse resp) {
		bool success = !error.isError;
		ClanLeaderboard leaderboard = null;
		// The leaderboard is only built on success with script data. Otherwise the callback
		// receives null.
		if(success && resp.ScriptData != null) {
			List<GSData> gsdata = resp.ScriptData.GetGSDataList("result");
			leaderboard = new ClanLeaderboard(gsdata);
		}

		if(m_getClanLeaderboardCallback != null) {
			// Cleared before invoking so the callback can issue a new leaderboard request of its
			// own.
			GetClanLeaderboardsCallback callback = m_getClanLeaderboardCallback;
			m_getClanLeaderboardCallback = null;
			callback(success, leaderboard);
		}
	}

	void OnGetClanScore(GameSparksError error, LogEventResponse resp) {
		bool success = !error.isError;
		ClanLeaderboardEntry score = null;
		// The score stays null on failure or when the response carries no script data.
		if(success && resp.ScriptData != null) {
			GSData gsdata = resp.ScriptData.GetGSData("result");
			score = new ClanLeaderboardEntry(gsdata);
		}

		if(m_getClanScoreCallback != null) {
			GetClanScoreCallback callback = m_getClanScoreCallback;
			m_getClanScoreCallback = null;
			callback(success, score);
		}
	}
}

/*
 * Wraps clan operations (querying, suggesting, creating, editing, joining, leaving, searching,
 * kicking and setting member roles) as GameSparks LogEventRequest events, and turns each
 * response's script data into ClanProperties or plain flags. Each request method stores its
 * delegate in a dedicated field and sends through GameSparksRequestManager. The matching On…
 * handler works out success from the error, builds the result, clears the field and only then
 * invokes the delegate. Chat calls are forwarded to a GameSparksClanChatManager created in Awake.
 */
using System.Collections.Generic;

using UnityEngine;

using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class GameSparksClanManager : MonoBehaviour {

	//------------

	public delegate void CanJoinClanCallback(bool success, bool canJoin);
	/// <summary>
	/// Shared by QueryPlayerClan and QueryClan; clan is null whenever no clan was read from the
	/// response.
	/// </summary>
	public delegate void QueryClanCallback(bool success, ClanProperties clan);
	public delegate void QuerySuggestedClansCallback(bool success, ClanProperties[] suggested);
	public delegate void CreateClanCallback(bool success, ClanProperties clan);
	public delegate void EditClanCallback(bool success,  ClanProperties clan);
	public delegate void JoinClanCallback(bool success, ClanProperties clan);
	/// <summary>
	/// The leave, kick and set-level callbacks carry only the success flag, and their handlers do
	/// not read any script data.
	/// </summary>
	public delegate void LeaveClanCallback(bool success);
	public delegate void SearchCallback(bool success, ClanProperties[] results);
	public delegate void KickClanMemberCallback(bool success);
	public delegate void SetUserLevelCallback(bool success);

	//------------

	CanJoinClanCallback m_canJoinClanCallback;

	/// <summary>
	/// The player-clan query and the specific-clan query keep separate fields, so one of each can
	/// be pending without either replacing the other's delegate.
	/// </summary>
	QueryClanCallback m_queryPlayerClanCallback;
	QueryClanCallback m_queryClanCallback;

	QuerySuggestedClansCallback m_querySuggestedCallback;

	CreateClanCallback m_createClanCallback;
	EditClanCallback m_editClanCallback;

	JoinClanCallback m_joinClanCallback;
	LeaveClanCallback m_leaveClanCallback;

	SearchCallback m_searchCallback;

	KickClanMemberCallback m_kickClanMemberCallback;
	SetUserLevelCallback m_setUserLevelCallback;

	/// <summary>
	/// Created in Awake for every instance, including ones that do not become Instance; EnterChat,
	/// ExitChat and SendChatMessage forward to it.
	/// </summary>
	GameSparksClanChatManager m_chatManager;

	static GameSparksClanManager m_instance;

	//------------

	public static GameSparksClanManager Instance {
		get {
			return m_instance;
		}
	}

	public void Awake()
	{
		// Only the first instance to wake is published through Instance; later ones keep running
		// but are not reachable through the property.
		if(m_instance == null)
		{
			m_instance = this;
		}

		m_chatManager = new GameSparksClanChatManager();
	}

	//------------

	/// <summary>Check if someone can join a clan.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	/// <param name="id">The id of the clan.</param>
	public void CanJoinClan(CanJoinClanCallback callback, string id) {
		m_canJoinClanCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Get");
		req.SetEventAttribute ("teamId", id);
		// listMembers 0 asks Clan_Get for the clan without its member list; OnCanJoinClan uses
		// only memberCount, capacity, mode and requiredRank.
		req.SetEventAttribute ("listMembers", 0);

		GameSparksRequestManager.instance.SendRequest (req, OnCanJoinClan);
	}

	/// <summary>Query the player's clan, if they have one.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	public void QueryPlayerClan(QueryClanCallback callback) {
		m_queryPlayerClanCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Get");
		// This call differs from QueryClan only in sending an empty teamId where QueryClan sends
		// an id; both ask for the member list with listMembers 1.
		req.SetEventAttribute ("teamId", string.Empty);
		req.SetEventAttribute ("listMembers", 1);

		GameSparksRequestManager.instance.SendRequest (req, OnQueryPlayerClan);
	}

	/// <summary>Query a specific clan.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	/// <param name="id">The id of the clan.</param>
	public void QueryClan(QueryClanCallback callback, string id) {
		m_queryClanCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Get");
		req.SetEventAttribute ("teamId", id);
		req.SetEventAttribute ("listMembers", 1);

		GameSparksRequestManager.instance.SendRequest (req, OnQueryClan);
	}

	/// <summary>Query a number of suggested clans for the player.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	public void QuerySuggestedClans(QuerySuggestedClansCallback callback) {
		m_querySuggestedCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Suggest");

		GameSparksRequestManager.instance.SendRequest (req, OnQuerySuggestedClans);
	}

	/// <summary>Create a clan.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	/// <param name="clan">The clan information.</param>
	public void CreateClan(CreateClanCallback callback, ClanProperties clan) {
		m_createClanCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Create");
		req.SetEventAttribute ("name", clan.displayName);
		req.SetEventAttribute ("description", clan.description);
		req.SetEventAttribute ("icon", clan.icon);
		req.SetEventAttribute ("location", clan.location);
		// mode is sent as the integer value of its enum, not its name; EditClan sends the same six
		// attributes under the same keys.
		req.SetEventAttribute ("mode", (int)clan.mode);
		req.SetEventAttribute ("requiredRank", clan.requiredRank);

		GameSparksRequestManager.instance.SendRequest (req, OnCreateClan);
	}

	/// <summary>Edit a clan.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	/// <param name="clan">The new version of the clan's information.</param>
	public void EditClan(EditClanCallback callback, ClanProperties clan) {
		m_editClanCallback = callback;

	    LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Edit");
		req.SetEventAttribute ("name", clan.displayName);
		req.SetEventAttribute ("description", clan.description);
		req.SetEventAttribute ("icon", clan.icon);
		req.SetEventAttribute ("location", clan.location);
		req.SetEventAttribute ("mode", (int)clan.mode);
		req.SetEventAttribute ("requiredRank", clan.requiredRank);

		GameSparksRequestManager.instance.SendRequest (req, OnEditClan);
	}	

	/// <summary>Try to join our new clan!</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	/// <param name="id">The clan id.</param>
	public void JoinClan(JoinClanCallback callback, string id) {
		m_joinClanCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Join");
		req.SetEventAttribute ("teamId", id);

		GameSparksRequestManager.instance.SendRequest (req, OnJoinClan);
	}

	/// <summary>Leave your clan.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	public void LeaveClan(LeaveClanCallback callback) {
		m_leaveClanCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Leave");

		GameSparksRequestManager.instance.SendRequest (req, OnLeaveClan);
	}

	/// <summary>Search for clans.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	/// <param name="searchString">The string to search with.</param>
	public void Search(SearchCallback callback, string searchString) {
		m_searchCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Search");
		req.SetEventAttribute ("searchString", searchString);
		req.SetEventAttribute ("listMembers", 0);

		GameSparksRequestManager.instance.SendRequest (req, OnSearch);
	}

	/// <summary>Kick a member from the clan.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	/// <param name="memberId">The player's id.</param>
	public void KickClanMember(KickClanMemberCallback callback, string memberId) {
		m_kickClanMemberCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_Kick");
		// The member is identified by userId; SetUserLevel sends the same key plus the role as an
		// integer.
		req.SetEventAttribute ("userId", memberId);

		GameSparksRequestManager.instance.SendRequest (req, OnKickClanMember);
	}

	/// <summary>Set a member's user level.</summary>
	/// <param name="callback">The delegate to alert of success or failure.</param>
	/// <param name="memberId">The player's id.</param>
	/// <param name="role">The role they should play in the clan.</param>
	public void SetUserLevel(SetUserLevelCallback callback, string memberId, ClanMember.Role role) {
		m_setUserLevelCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("Clan_SetUserLevel");
		req.SetEventAttribute ("userId", memberId);
		req.SetEventAttribute ("role", (int)role);

		GameSparksRequestManager.instance.SendRequest (req, OnSetUserLevel);
	}

	public void EnterChat(GameSparksClanChatManager.ClanChatCallback newMessageCallback, GameSparksClanChatManager.ClanChatCallback messageUpdatedCallback, string teamId) {
		// Chat calls pass straight through to the chat manager, and this class keeps no chat state
		// of its own.
		m_chatManager.EnterChat(newMessageCallback, messageUpdatedCallback, teamId);
	}

	public void ExitChat() {
		m_chatManager.ExitChat();
	}

	public void SendChatMessage(ClanChatMessage message) {
		m_chatManager.SendChatMessage(message);
	}

	//------------

	void OnCanJoinClan(GameSparksError errors, LogEventResponse resp) {
		bool success = !errors.isError;
		bool can_join = false;
		if(success) {
			// canJoin starts true on success, and each of three independent checks can turn it
			// off: a full clan (memberCount 30 against capacity 30 gives false), INVITE_ONLY mode,
			// or a player rank below requiredRank (rank 4 against 5 gives false). On failure it
			// stays false.
			can_join = true;

			ClanProperties clan = new ClanProperties(resp.ScriptData.GetGSData("clan"));
			if(clan.memberCount >= clan.capacity) {
				can_join = false;
			}
			if(clan.mode == Clan.Mode.INVITE_ONLY) {
				can_join = false;
			}
			// The rank compared here comes from the locally held Profile, not from this response.
			if(Profile.Instance.player.rank < clan.requiredRank) {
				can_join = false;
			}
		}

		if(m_canJoinClanCallback != null) {
			CanJoinClanCallback callback = m_canJoinClanCallback;
			// Clearing the field before invoking lets the delegate start another CanJoinClan
			// without its new callback being cleared afterwards; every handler in this class
			// follows the same order.
			m_canJoinClanCallback = null;
			callback(success, can_join);
		}
	}

	void OnQueryPlayerClan(GameSparksError errors, LogEventResponse resp) {
		ClanProperties clan = null;

		// An error whose errorCode is -1 still counts as success but leaves clan null, so callers
		// get (true, null) in that case and get a clan only when there was no error at all.
		bool success = !errors.isError || errors.errorCode == -1;
		if(!errors.isError) {
			clan = new ClanProperties(resp.ScriptData.GetGSData("clan"));
		}

		if(m_queryPlayerClanCallback != null) {
			QueryClanCallback callback = m_queryPlayerClanCallback;
			m_queryPlayerClanCallback = null;
			callback(success, clan);
		}
	}

	void OnQueryClan(GameSparksError errors, LogEventResponse resp) {
		ClanProperties clan = null;

		bool success = !errors.isError;
		if(success) {
			clan = new ClanProperties(resp.ScriptData.GetGSData("clan"));
		}

		if(m_queryClanCallback != null) {
			QueryClanCallback callback = m_queryClanCallback;
			m_queryClanCallback = null;
			callback(success, clan);
		}
	}

	void OnQuerySuggestedClans(GameSparksError errors, LogEventResponse resp) {
		// Starting from an empty array means a failed call yields (false, empty array), never
		// null; each entry under clans becomes one ClanProperties, in response order.
		ClanProperties[] clans = new ClanProperties[0];

		bool success = !errors.isError;
		if(success) {
			List<ClanProperties> results = new List<ClanProperties>();
			List<GSData> gs_teams = resp.ScriptData.GetGSDataList("clans");
			foreach(GSData gs_team in gs_teams) {
				ClanProperties clan = new ClanProperties(gs_team);
				results.Add(clan);
			}
			clans = results.ToArray();
		}

		if(m_querySuggestedCallback != null) {
			QuerySuggestedClansCallback callback = m_querySuggestedCallback;
			m_querySuggestedCallback = null;
			callback(success, clans);
		}
	}

	void OnCreateClan(GameSparksError errors, LogEventResponse resp) {
		ClanProperties clan = null;

		bool success = !errors.isError;
		if(success) {
			// The created clan is read from the result key, while the other handlers that build
			// one ClanProperties read it from clan.
			clan = new ClanProperties(resp.ScriptData.GetGSData("result"));
		}

		if(m_createClanCallback != null) {
			CreateClanCallback callback = m_createClanCallback;
			m_createClanCallback = null;
			callback(success, clan);
		}
	}

	void OnEditClan(GameSparksError errors, LogEventResponse resp) {
		ClanProperties clan = null;

		bool success = !errors.isError;
		if(success) {
			clan = new ClanProperties(resp.ScriptData.GetGSData("clan"));
		}

		if(m_editClanCallback != null) {
			EditClanCallback callback = m_editClanCallback;
			m_editClanCallback = null;
			callback(success, clan);
		}
	}

	void OnJoinClan(GameSparksError errors, LogEventResponse resp) {
		ClanProperties clan = null;

		// join_result defaults to 0 and GetInt returns a nullable int; when ScriptData is missing,
		// or result comes back null, no clan is built.
		int? join_result = 0;
		if(resp.ScriptData != null) {
			join_result = resp.ScriptData.GetInt("result");
		}

		bool success = !errors.isError;
		// A clan is built only when the call succeeded and result equals 1; for example a
		// successful response with result 0 gives the delegate (true, null), so callers must check
		// clan as well as success.
		if(success && join_result != null && join_result == 1) {
			clan = new ClanProperties(resp.ScriptData.GetGSData("clan"));
		}

		if(m_joinClanCallback != null) {
			JoinClanCallback callback = m_joinClanCallback;
			m_joinClanCallback = null;
			callback(success, clan);
		}
	}

	void OnLeaveClan(GameSparksError errors, LogEventResponse resp) {
		bool success = !errors.isError;

		if(m_leaveClanCallback != null) {
			LeaveClanCallback callback = m_leaveClanCallback;
			m_leaveClanCallback = null;
			callback(success);
		}
	}

	void OnSearch(GameSparksError errors, LogEventResponse resp) {
		// Built the same way as in OnQuerySuggestedClans, so a failed search also yields an empty
		// array rather than null.
		ClanProperties[] clans = new ClanProperties[0];

		bool success = !errors.isError;
		if(success) {
			List<ClanProperties> results = new List<ClanProperties>();
			List<GSData> gs_teams = resp.ScriptData.GetGSDataList("clans");
			foreach(GSData gs_team in gs_teams) {
				ClanProperties clan = new ClanProperties(gs_team);
				results.Add(clan);
			}
			clans = results.ToArray();
		}

		if(m_searchCallback != null) {
			SearchCallback callback = m_searchCallback;
			m_searchCallback = null;
			callback(success, clans);
		}
	}

	void OnKickClanMember(GameSparksError errors, LogEventResponse resp) {
		bool success = !errors.isError;

		if(m_kickClanMemberCallback != null) {
			KickClanMemberCallback callback = m_kickClanMemberCallback;
			m_kickClanMemberCallback = null;
			callback(success);
		}
	}
	
	void OnSetUserLevel(GameSparksError errors, LogEventResponse resp) {
		bool success = !errors.isError;

		if(m_setUserLevelCallback != null) {
			SetUserLevelCallback callback = m_setUserLevelCallback;
			m_setUserLevelCallback = null;
			callback(success);
		}
	}
}

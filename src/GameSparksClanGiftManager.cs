/*
 * Sends clan gift requests, contributions, fulfilled-request queries and claim marks to GameSparks
 * as LogEventRequest events, and turns the script data of each response back into ClanGiftRequest
 * objects. Each of the four request methods stores its delegate in a field of its own and sends
 * through GameSparksRequestManager. The matching On… handler reads the response, clears that field
 * and then calls the stored delegate. A second call of the same kind made before the response
 * arrives replaces the stored delegate. While the component is enabled, incoming ScriptMessages
 * are also checked for clan chat gift messages that report one of this player's requests as
 * fulfilled, and those go to the handler set through SetRequesutFulfilledHandler.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class GameSparksClanGiftManager : MonoBehaviour {

	//------------

	public delegate void SendRequestCallback(bool success, ClanGiftRequest request);
	public delegate void ContributeCallback(bool success, ClanGiftRequest request);
	public delegate void GetFulfilledRequestsCallback(bool success, ClanGiftRequest[] requests);
	public delegate void SetClaimedCallback(bool success, ClanGiftRequest request);
	public delegate void RequestFulfilledCallback(ClanGiftRequest request);

	//------------

	SendRequestCallback m_sendRequestCallback;
	ContributeCallback m_contributeCallback;
	GetFulfilledRequestsCallback m_getFulfilledCallback;
	SetClaimedCallback m_setClaimedCallback;
	/// <summary>
	/// Unlike the other four fields, this one is not cleared after use: it stays set until it is
	/// replaced, and while it is null OnScriptMessage ignores every message.
	/// </summary>
	RequestFulfilledCallback m_requestFulfilledCallback;

	//------------

	static GameSparksClanGiftManager m_instance;

	public static GameSparksClanGiftManager Instance {
		get {
			return m_instance;
		}
	}

	//------------

	public void Awake()
	{
		// Only the first instance to run Awake is published through Instance; later instances keep
		// running but cannot be reached through the property.
		if(m_instance == null)
		{
			m_instance = this;
		}
	}

	void OnEnable() {
		// The subscription here is paired with the removal in OnDisable, so a disabled manager
		// gets no script messages and re-enabling it does not add a second handler.
		ScriptMessage.Listener += OnScriptMessage;
	}

	void OnDisable() {
		ScriptMessage.Listener -= OnScriptMessage;
	}

	//------------

	/// <summary>Set the delegate to inform when one of the player's gift requests has been fulfilled.</summary>
	/// <param name="callback">The delegate to inform.</param>
	public void SetRequesutFulfilledHandler(RequestFulfilledCallback callback) {
		m_requestFulfilledCallback = callback;
	}

	/// <summary>Send a gift request to the clan.</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	/// <param name="request">The gift request.</param>
	public void SendGiftRequest(SendRequestCallback callback, ClanGiftRequest request) {
		m_sendRequestCallback = callback;

		GSRequestData data = new GSRequestData();
		// The requested gift and the contribution are nested as GSData objects, and the end date
		// is added under endDate through GameSparksTimeFix.
		data.Add("gift", request.requestedGift.ToGSData());
		data.Add("contribution", request.contribution.ToGSData());
		data.Add("maxContribution", request.maxContributionCount);
		data.Add("goldReward", request.contributionGoldReward);
		GameSparksTimeFix.AddDateUTC(data, "endDate", request.endDate);

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("ClanGift_Request");
		// Every field travels inside one nested attribute named request rather than as separate
		// event attributes.
		req.SetEventAttribute ("request", data);

		GameSparksRequestManager.instance.SendRequest (req, OnSendGiftRequest);
	}

	/// <summary>Contribute to a clan member's gift request.</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	/// <param name="id">The id of the gift request.</param>
	public void ContributeToGiftRequest(ContributeCallback callback, string id) {
		m_contributeCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("ClanGift_Contribute");
		req.SetEventAttribute ("id", id);

		GameSparksRequestManager.instance.SendRequest (req, OnContributeToGiftRequest);
	}

	/// <summary>Get the player's fulfilled gift requests.</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	public void GetFullfilledRequests(GetFulfilledRequestsCallback callback) {
		m_getFulfilledCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("ClanGift_GetFulfilled");

		GameSparksRequestManager.instance.SendRequest (req, OnGetFulfilledRequest);
	}

	/// <summary>Mark a gift request as claimed.</summary>
	/// <param name="callback">The delegate to inform of the response.</param>
	/// <param name="id">The id of the gift request.</param>
	public void SetClaimed(SetClaimedCallback callback, string id) {
		m_setClaimedCallback = callback;

		LogEventRequest req = new LogEventRequest ();
		req.SetEventKey ("ClanGift_SetClaimed");
		req.SetEventAttribute ("id", id);

		GameSparksRequestManager.instance.SendRequest (req, OnSetClaimed);
	}

	//------------

	void OnScriptMessage(ScriptMessage message) {
		// Without a handler, or before the player's gsid is known, no message can be delivered or
		// matched, so it is dropped before any of its data is parsed.
		if(m_requestFulfilledCallback == null) {
			return;
		}
		if(GameSparksManager.instance == null || string.IsNullOrEmpty(GameSparksManager.instance.gsid)) {
			return;
		}

		if(!message.HasErrors && message.Data != null) {
			string extype = message.Data.GetString("extype");
			if(!string.IsNullOrEmpty(extype) && extype == "msgTypeClanChatEx") {
				ClanChatMessage chatMessage = GameSparksExtendedMessages.GetExtendedClanChatMessage(message.Data);
				if(chatMessage.type == ClanChatMessage.Type.GIFT_REQUEST) {
					ClanChatGiftRequestMessage giftMessage = chatMessage as ClanChatGiftRequestMessage;
					// Only fulfilled requests owned by this player pass; for example a
					// GIFT_REQUEST message whose request is FULFILLED but whose playerID differs
					// from gsid is ignored.
					if(giftMessage.request.status == ClanGiftRequest.Status.FULFILLED && giftMessage.request.playerID == GameSparksManager.instance.gsid) {
						m_requestFulfilledCallback(giftMessage.request);
					}
				}
			}
		}
	}

	void OnSendGiftRequest(GameSparksError errors, LogEventResponse resp) {
		// success reflects only the error object, so it can be true while request stays null when
		// ScriptData is missing or has no request key.
		bool success = !errors.isError;
		ClanGiftRequest request = null;
		if(success && resp.ScriptData != null && resp.ScriptData.ContainsKey("request")) {
			request = new ClanGiftRequest(resp.ScriptData.GetGSData("request"));
		}

		if(m_sendRequestCallback != null) {
			// The field is cleared before the delegate runs, so the delegate may start another
			// SendGiftRequest without this handler wiping its new callback; the other handlers use
			// the same order.
			SendRequestCallback callback = m_sendRequestCallback;
			m_sendRequestCallback = null;
			callback(success, request);
		}
	}

	void OnContributeToGiftRequest(GameSparksError errors, LogEventResponse resp) {
		bool success = !errors.isError;
		ClanGiftRequest request = null;
		if(success && resp.ScriptData != null && resp.ScriptData.ContainsKey("request")) {
			request = new ClanGiftRequest(resp.ScriptData.GetGSData("request"));
		}

		if(m_contributeCallback != null) {
			ContributeCallback callback = m_contributeCallback;
			m_contributeCallback = null;
			callback(success, request);
		}
	}

	void OnGetFulfilledRequest(GameSparksError errors, LogEventResponse resp) {
		bool success = !errors.isError;
		// The list starts empty, so a failed call still hands the delegate an empty array rather
		// than null; each entry under result becomes one ClanGiftRequest, in the order returned.
		List<ClanGiftRequest> requests = new List<ClanGiftRequest>();
		if(success && resp.ScriptData != null) {
			List<GSData> gsdata = resp.ScriptData.GetGSDataList("result");
			for(int i = 0; i < gsdata.Count; i++) {
				ClanGiftRequest request = new ClanGiftRequest(gsdata[i]);
				requests.Add(request);
			}
		}

		if(m_getFulfilledCallback != null) {
			GetFulfilledRequestsCallback callback = m_getFulfilledCallback;
			m_getFulfilledCallback = null;
			callback(success, requests.ToArray());
		}
	}

	void OnSetClaimed(GameSparksError errors, LogEventResponse resp) {
		bool success = !errors.isError;
		ClanGiftRequest request = null;
		if(success && resp.ScriptData != null && resp.ScriptData.ContainsKey("request")) {
			request = new ClanGiftRequest(resp.ScriptData.GetGSData("request"));
		}

		if(m_setClaimedCallback != null) {
			SetClaimedCallback callback = m_setClaimedCallback;
			m_setClaimedCallback = null;
			callback(success, request);
		}
	}
}

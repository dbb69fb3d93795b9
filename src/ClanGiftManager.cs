using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

using GameSparks.Core;

/// <summary>
/// Singleton that runs guild gift requests as a small state machine: one online call at a time,
/// queued contributions sent from IDLE, and claims of fulfilled requests handled in arrival order.
/// </summary>
public class ClanGiftManager : ManagerBase
{
	/// <summary>
	/// Event handler invoked after trying to claim the rewards from the last fulfilled request.
	/// </summary>
	public delegate void ClaimCallback(bool success, ClanGiftRequest request);

	/// <summary>
	/// The ClanGift manager status.
	/// </summary>
	private enum State
	{
		INITIAL,
		RETRIEVING_FULFILLED_REQUESTS,
		IDLE,
		CONTRIBUTING_TO_GIFT,
		CLAIMING
	}
	
	private const string XML_PATH = "XML/ClanGifts.xml";

	/// <summary>
	/// Every transition goes through SetState, which also starts the online call that belongs to
	/// the new state.
	/// </summary>
	private State m_state;
	private float m_timer;

	private List<ClanGiftRequestProperties> m_properties;
	private Dictionary<string, ClanGiftRequestProperties> m_propertiesByID;

	/// <summary>
	/// The head of this queue is the contribution being sent; it stays queued until its response
	/// arrives, so IsContributionInProgress still sees it.
	/// </summary>
	private Queue<ClanGiftRequest> m_contributionQueue;
	/// <summary>
	/// The head is the request that GetFulfilled returns and that the next claim acts on.
	/// </summary>
	private Queue<ClanGiftRequest> m_fulfilledQueue;

	private ClaimCallback m_claimCallback;
	
	private static ClanGiftManager m_instance;
	public static ClanGiftManager Instance
	{
		get { return m_instance; }
	}

	public void Awake()
	{
		// A second instance destroys its own object and keeps the first one as Instance.
		if (m_instance != null)
		{
			Destroy(gameObject);
			return;
		} 
		
		m_instance = this;
	}

	public override void Init()
	{
		m_properties = new List<ClanGiftRequestProperties>();
		m_propertiesByID = new Dictionary<string, ClanGiftRequestProperties>();
		m_contributionQueue = new Queue<ClanGiftRequest>();
		m_fulfilledQueue = new Queue<ClanGiftRequest>();

		XmlDocument doc = null;
		try
		{
			doc = Utils.GetXMLDocument(XML_PATH);
		}
		catch (Exception)
		{
			//Handled in Manager class
			return;
		}
		
		XmlNodeList root = doc.SelectNodes("ClanGiftRequests/ClanGiftRequest");		
		foreach (XmlNode node in root)
		{
			ClanGiftRequestProperties properties = new ClanGiftRequestProperties(node);
			// Entries with an empty id and repeated ids are skipped, so the first entry for an id
			// wins and the list and the dictionary hold the same items.
			if (!string.IsNullOrEmpty(properties.id) && !m_propertiesByID.ContainsKey(properties.id))
			{
				m_properties.Add(properties);
				m_propertiesByID.Add(properties.id, properties);
			}
		}

		m_initialized = true;

        // Without the online service there is nothing to retrieve, so the manager goes straight to
        // IDLE.
        if (GameSparksClanGiftManager.Instance != null)
        {
            SetState(State.RETRIEVING_FULFILLED_REQUESTS);
        }
        else
        {
            SetState(State.IDLE);
        }
	}

	public void Update()
	{
		m_timer += Time.unscaledDeltaTime;
		switch (m_state)
		{
		case State.INITIAL:
		case State.RETRIEVING_FULFILLED_REQUESTS:
			break;

		case State.IDLE:
			// Only IDLE starts a contribution, which keeps one contribution and the claim from
			// running at the same time.
			if (m_contributionQueue.Count > 0 && m_contributionQueue.Peek() != null && GameSparksClanGiftManager.Instance != null)
			{
				SetState(State.CONTRIBUTING_TO_GIFT);
			}
			break;

		case State.CONTRIBUTING_TO_GIFT:
		case State.CLAIMING:
			break;
		}
	}

	/// <summary>
	/// Returns the request properties.
	/// </summary>
	/// <value>The gift request properties.</value>
	public List<ClanGiftRequestProperties> giftRequestProperties
	{
		get { return m_properties; }
	}

	/// <summary>
	/// Returns the request properties by the specified ID.
	/// </summary>
	/// <returns>The gift request properties.</returns>
	/// <param name="id">The request ID.</param>
	public ClanGiftRequestProperties GetGiftRequestProperties(string id)
	{
		if (!string.IsNullOrEmpty(id) && m_propertiesByID != null && m_propertiesByID.ContainsKey(id))
		{
			return m_propertiesByID[id];
		}
		return null;
	}

	/// <summary>
	/// Generates a new request instance based on the specified properties.
	/// </summary>
	/// <returns>The new request instance.</returns>
	/// <param name="id">Request ID.</param>
	public ClanGiftRequest GenerateRequest(string id)
	{
		ClanGiftRequestProperties props = GetGiftRequestProperties(id);
		if (props == null)
		{
			return null;
		}

		ClanGiftRequest request = new ClanGiftRequest();

		// Copy values
		request.requestedGift = new ClanGift(props.requestedGift);
		request.contributionGoldReward = props.contributionGoldReward;
		request.maxContributionCount = props.maxContributionCount;
        // The end date is the online time plus the configured duration in hours; a config value of
        // 1.5 gives 90 minutes, and a missing key gives 0, which ends the request at once.
        request.endDate = OnlineTimeManager.Instance.GetTime() + TimeSpan.FromHours(Config.Instance.GetValue<float>("ClanGiftRequestDuration", 0f));

        if (props.contribution != null)
        {
            request.contribution = new ClanGift(props.contribution);
        }
        else
        {
            // If no explicit contribution found in XML file, use requested gift instead
            request.contribution = new ClanGift(props.requestedGift);
        }

		return request;
	}

	/// <summary>
	/// Checks whether the current contribution request can be contributed to.
	/// </summary>
	/// <param name="req">Contribution request.</param>
	/// <returns><c>true</c>, if contribution can be done, <c>false</c> otherwise.</returns>
	public bool CanContribute(ClanGiftRequest req)
	{
		if (req == null || req.requestedGift == null || req.status != ClanGiftRequest.Status.OPEN)
		{
			return false;
		}

		ProfileClanGifting.RequestEntry entry = Profile.Instance.clanGifting.GetContribution(req.id);
		// This counts only the local player's own contributions to this request, as kept in the
		// profile.
		if (entry != null && entry.contributionCount >= req.maxContributionCount)
		{
			// Max contribution count reached
			return false;
		}

		if (req.requestedGift.type == ClanGift.Type.EVOLUTION_MATERIAL)
		{
			// Check whether player has the required amount material(s).
			int amount = Profile.Instance.inventory.GetAmount(req.requestedGift.param);
			// When no contribution is set, one unit is needed.
			int contribution = req.contribution == null ? 1 : req.contribution.amount;
			if (amount < contribution)
			{
				// Not enough to contribute.
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Contributes to the specified clan gift.
	/// </summary>
	/// <param name="req">Request.</param>
	public void Contribute(ClanGiftRequest req)
	{
		// This only queues the request; the inventory is charged later in ContributeInternal, so
		// CanContribute is checked when it is queued and again when it is sent.
		if(!m_initialized || req == null || req.requestedGift == null || GameSparksClanGiftManager.Instance == null || !CanContribute(req))
		{
			return;
		}

		m_contributionQueue.Enqueue(req);
		return;
	}

	/// <summary>
	/// Returns the last fulfilled request.
	/// </summary>
	/// <returns>The fulfilled request.</returns>
	public ClanGiftRequest GetFulfilled()
	{
		if (m_fulfilledQueue == null || m_fulfilledQueue.Count <= 0)
		{
			return null;
		}

		return m_fulfilledQueue.Peek();
	}

	/// <summary>
	/// Claims the last fulfilled request, if any.
	/// </summary>
	/// <param name="claimCallback">Claim callback.</param>
	public void ClaimFulfilled(ClaimCallback claimCallback)
	{
		// A claim is refused while any other step runs, because it shares the single online-call
		// slot.
		if(m_state != State.IDLE)
		{
			if (claimCallback != null)
			{
				claimCallback(false, null);
			}
			return;
		}
		
		if (m_fulfilledQueue == null || m_fulfilledQueue.Count <= 0 || m_fulfilledQueue.Peek() == null)
		{
			if (claimCallback != null)
			{
				claimCallback(false, null);
			}
			return;
		}
		
		// The callback is stored until OnGiftClaimed runs, and the CLAIMING state keeps it from
		// being replaced.
		m_claimCallback = claimCallback;
		SetState(State.CLAIMING);
	}

	/// <summary>
	/// Checks whether a contribution to a gift request is currently in progress.
	/// </summary>
	/// <returns><c>true</c>, if contribution is in progress, <c>false</c> otherwise.</returns>
	/// <param name="req">Request.</param>
	public bool IsContributionInProgress(ClanGiftRequest req)
	{
		if (!m_initialized || m_contributionQueue == null || m_contributionQueue.Count <= 0 || req == null)
		{
			return false;
		}

		foreach (ClanGiftRequest contribution in m_contributionQueue)
		{
			if (contribution.id == req.id)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Does a contribution to a gift request.
	/// </summary>
	private void ContributeInternal()
	{
		// Material and the counter are taken and saved before the online call, and
		// OnContributeResponse gives them back if the call fails.
		ClanGiftRequest req = m_contributionQueue.Peek();
		if (!CanContribute(req))
		{
			m_contributionQueue.Dequeue();
			SetState(State.IDLE);
			return;
		}

		// Reduce material from inventory, if required
		if (req.requestedGift.type == ClanGift.Type.EVOLUTION_MATERIAL)
		{
			int amount = Profile.Instance.inventory.GetAmount(req.requestedGift.param);
			int contribution = req.contribution == null ? 1 : req.contribution.amount;
			Profile.Instance.inventory.SetAmount(req.requestedGift.param, amount - contribution);
		}

		// Increase local counter
		ProfileClanGifting.RequestEntry entry = Profile.Instance.clanGifting.GetContribution(req.id);
		int contributionCount = entry == null ? 0 : entry.contributionCount;
		Profile.Instance.clanGifting.SetContribution(req.id, req.endDate, contributionCount + 1);
		Profile.Instance.Save();

		// Execute request
		GameSparksClanGiftManager.Instance.ContributeToGiftRequest(OnContributeResponse, req.id);
	}


    /// <summary>
    /// Raises the contribute response event.
    /// </summary>
    /// <param name="success">If set to <c>true</c> success.</param>
    /// <param name="request">Request.</param>
    private void OnContributeResponse(bool success, ClanGiftRequest request)
	{
		// This always dequeues the head, whatever the outcome, on the assumption that responses
		// arrive in the order the calls were made.
		ClanGiftRequest req = m_contributionQueue.Dequeue();
		
		if (success)
		{
			// Add reward
			if (req != null)
			{
				Profile.Instance.player.gold +=  req.contributionGoldReward;
			}
		}
		else
		{
			// Rollback (manually)
			if (req != null)
			{
				if (req.requestedGift.type == ClanGift.Type.EVOLUTION_MATERIAL)
				{
					// Give material back to inventory, if required
					int amount = Profile.Instance.inventory.GetAmount(req.requestedGift.param);
					int contribution = req.contribution == null ? 1 : req.contribution.amount;
					Profile.Instance.inventory.SetAmount(req.requestedGift.param, amount + contribution);
				}

				// Roll back local counter
				ProfileClanGifting.RequestEntry entry = Profile.Instance.clanGifting.GetContribution(req.id);
				int contributionCount = entry == null ? 0 : entry.contributionCount;
				// The counter is kept from going below zero if the entry was removed in the
				// meantime.
				Profile.Instance.clanGifting.SetContribution(req.id, req.endDate, Mathf.Max(0, contributionCount - 1));
			}
		}

		// Save & continue
		Profile.Instance.Save();
		SetState(State.IDLE);
	}

	/// <summary>
	/// Callback for the fulfilled gift requests retrieval.
	/// </summary>
	/// <param name="success">If set to <c>true</c>, operation was successful.</param>
	/// <param name="requests">Retrieved requests.</param>
	void OnFulfilledRequestsRetrieved(bool success, ClanGiftRequest[] requests)
	{
		if (success)
		{
			if (requests != null && requests.Length > 0)
			{
				for (int i = 0; i < requests.Length; i++)
				{
					if (requests[i] != null)
					{
						m_fulfilledQueue.Enqueue(requests[i]);
					}
				}
			}
		}

        // Hook up event handler
        GameSparksClanGiftManager.Instance.SetRequesutFulfilledHandler(OnRequestFulfilled);

		SetState(State.IDLE);
	}

	/// <summary>
	/// Callback for a single request fulfillment.
	/// </summary>
	/// <param name="request">Request.</param>
	void OnRequestFulfilled(ClanGiftRequest request)
	{
		// Contains compares references, so the same request arriving as a separate object would be
		// queued twice.
		if (request != null && !m_fulfilledQueue.Contains(request))
		{
			m_fulfilledQueue.Enqueue(request);
		}
	}

	/// <summary>
	/// Callback for when a gift was claimed.
	/// </summary>
	/// <param name="success">If set to <c>true</c> success.</param>
	void OnGiftClaimed(bool success, ClanGiftRequest request)
	{
		if (success)
		{
			// The head is dequeued only on success; on failure it stays at the head so the claim
			// can be retried.
			ClanGiftRequest req = m_fulfilledQueue.Dequeue();
			if (req != null && req.requestedGift != null)
			{
				// Add gift to profile
				switch (req.requestedGift.type)
				{
				case ClanGift.Type.GACHA_TOKEN:
					// Any gift type other than these two grants nothing, but it is still reported
					// and removed from the queue.
					Profile.Instance.player.gachaTokens += req.requestedGift.amount;
					break;

				case ClanGift.Type.EVOLUTION_MATERIAL:
					Profile.Instance.inventory.Add(req.requestedGift.param, req.requestedGift.amount);
					break;
				}

				// Report claim
				AnalyticsManager.Instance.Report(
					"clan-gift-claimed",
					new Dictionary<string, string> {
						{ "type", req.requestedGift.type.ToString().ToLower() },
						{ "param", req.requestedGift.param },
						{ "amount", req.requestedGift.amount.ToString() },
						{ "timeLeft", (req.endDate - OnlineTimeManager.Instance.GetTime()).TotalHours.ToString("0.00") },
						{ "contributorCount", req.contributors == null ? "0" : req.contributors.Count.ToString() }
					},
					false
				);
			}

			Profile.Instance.Save();

			// Invoke callback
			if (m_claimCallback != null)
			{
				// The callback field is cleared before the call, so a callback that claims again
				// can store a new callback.
				ClaimCallback cb = m_claimCallback;
				m_claimCallback = null;
				cb(true, req);
			}
		}
		else
		{
			// Invoke callback
			if (m_claimCallback != null)
			{
				ClaimCallback cb = m_claimCallback;
				m_claimCallback = null;
				cb(false, m_fulfilledQueue.Peek());  // Peek() instead of Dequeue() is intentional
			}
		}

		SetState(State.IDLE);
	}

	/// <summary>
	/// Sets the current state of the clan gift manager.
	/// </summary>
	/// <param name="state">State.</param>
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0;

		switch (m_state)
		{
		case State.INITIAL:
		case State.IDLE:
			break;

		case State.RETRIEVING_FULFILLED_REQUESTS:
			if (GameSparksClanGiftManager.Instance != null)
			{
				GameSparksClanGiftManager.Instance.GetFullfilledRequests(OnFulfilledRequestsRetrieved);
			}
			break;

		case State.CONTRIBUTING_TO_GIFT:
			ContributeInternal();
			break;

		case State.CLAIMING:
			if (GameSparksClanGiftManager.Instance != null)
			{
				// Callers reach CLAIMING only after ClaimFulfilled has checked that the queue head
				// is not null.
				GameSparksClanGiftManager.Instance.SetClaimed(OnGiftClaimed, m_fulfilledQueue.Peek().id);
			}
			break;
		}
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;

public class ProfileClanGifting : ProfileEntryBase {

    public class RequestEntry {
        /// <summary>
        /// The defaults make a blank entry: null id, DateTime's default value and zero count.
        /// </summary>
        public RequestEntry(string _id = null, DateTime _endDate = new DateTime(), int _contributionCount = 0) {
            id = _id;
            endDate = _endDate;
            contributionCount = _contributionCount;
        }

        public RequestEntry(GSData data) {
            // A null argument leaves every property at its default value.
            if (data != null) {
                this.id = data.GetString("id");
                this.endDate = data.GetDateUTC("endDate") ?? DateTime.MinValue;
                this.contributionCount = data.GetInt("contributionCount") ?? 0;
            }
        }

        public string id {
            get;
            set;
        }

        public DateTime endDate {
            get;
            set;
        }

        public int contributionCount {
            get;
            set;
        }

        public GSData ToGSData() {
            return new GSRequestData()
                .AddString("id", id)
                .AddDateUTC("endDate", endDate)
                .AddNumber("contributionCount", contributionCount);
        }
    }

    // Data
    private RequestEntry m_request;
    /// <summary>
    /// Keys are request ids. Only non-empty, unique ids are kept when loading.
    /// </summary>
    private Dictionary<string, RequestEntry> m_contributions;   // Requests to this clan that we took part in

    public ProfileClanGifting() {
        m_key = "clanGifting";
    }

    /// <summary>
    /// Reset the entry.
    /// </summary>
    public override void Reset() {
        // Uses an empty id rather than null so that AddString writes a value.
        m_request = new RequestEntry(string.Empty, default(DateTime), 0);
        m_contributions = new Dictionary<string, RequestEntry>();
    }

    /// <summary>
    /// Loads from GSData content.
    /// </summary>
    /// <param name="data">Gs data.</param>
    /// <param name="version">Version number of the data chunk, in case it requires backwards compatibility loading.</param>
    public override void Load(GSData data, int version) {
        // Gifting request data
        m_request = new RequestEntry(data.GetGSData("request"));

        // Gifting contribution data
        m_contributions = new Dictionary<string, RequestEntry>();
        // A missing "contributions" list would throw, and FromGSData then resets the section.
        foreach(GSData contributionData in data.GetGSDataList("contributions")) {
            RequestEntry entry = new RequestEntry(contributionData);
            if(!string.IsNullOrEmpty(entry.id) && !m_contributions.ContainsKey(entry.id)) {
                m_contributions.Add(entry.id, entry);
            }
        }
    }

    /// <summary>
    /// Generate a GSData object with your data.
    /// </summary>
    /// <returns>GSData with all the relevant entry information.</returns>
    public override GSData Save() {
        // Remove requests that have already expired
        Compact();

        // Save all data
        GSRequestData data = new GSRequestData();

        // Request
        data.AddObject("request", m_request.ToGSData());

        // Contributions
        List<GSData> contribList = new List<GSData>();
        foreach(RequestEntry entry in m_contributions.Values) {
            contribList.Add(entry.ToGSData());
        }
        data.AddObjectList("contributions", contribList);

        // Done!
        return data;
    }

    /// <summary>
    /// Returns the gift request made by the player.
    /// </summary>
    /// <returns>The request.</returns>
    public RequestEntry GetRequest() {
        return m_request;
    }

    /// <summary>
    /// Set the request by the player.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="endDate">End date.</param>
    public void SetRequest(string id, DateTime endDate) {
        if(m_request == null) {
            m_request = new RequestEntry(id, endDate, 0);
        } else {
            m_request.id = id;
            m_request.endDate = endDate;
        }
    }

    /// <summary>
    /// Retrieve a specific gifting contribution entry, given its id.
    /// </summary>
    /// <returns>The contribution.</returns>
    /// <param name="id">Id of the request we want to retrieve.</param>
    public RequestEntry GetContribution(string id) {
        if(string.IsNullOrEmpty(id) || !m_contributions.ContainsKey(id)) return null;
        return m_contributions[id];
    }

    /// <summary>
    /// Set a gifting contribution to the request as sent by another user and completed by this player.
    /// </summary>
    /// <param name="id">ID of the request.</param>
    /// <param name="endDate">End date (sent along the request so no need to query the request data again).</param>
    /// <param name="count">Count of the contribution (can be updated).</param>
    public void SetContribution(string id, DateTime endDate, int count) {
        // Error check
        if(string.IsNullOrEmpty(id)) return;

        // Create entry?
        if(!m_contributions.ContainsKey(id)) {
            // A new entry is created with blank values and then filled in below.
            m_contributions.Add(id, new RequestEntry(id, default(DateTime), 0));
        }

        // Update data
        m_contributions[id].endDate = endDate;
        m_contributions[id].contributionCount = count;
    }

    /// <summary>
    /// Compact the data to remove entries that don't matter anymore.
    /// Purges the data saved so it doesn't get too cluttered with things that don't matter.
    /// </summary>
    private void Compact() {
        // Pruning is skipped until server time is available, so expired entries may be saved until
        // then.
        if(OnlineTimeManager.Instance == null || !OnlineTimeManager.Instance.ready) return;
        if(m_contributions == null) return;
        DateTime now = OnlineTimeManager.Instance.GetTime();

        // Traverse all stored contributions
        List<string> toRemove = new List<string>();
        foreach(RequestEntry entry in m_contributions.Values) {
            if (entry != null && entry.endDate < now) {
                toRemove.Add(entry.id);
            }
        }

        // Now remove the marked ones
        foreach(string id in toRemove) {
            // Removed in a second pass because changing the dictionary while looping over it would
            // throw.
            if(!string.IsNullOrEmpty(id) && m_contributions.ContainsKey(id)) {
                m_contributions.Remove(id);
            }
        }
    }
}

using System;
using System.Collections.Generic;

using GameSparks.Core;

/// <summary>
/// Contains data for a single clan gift request.
/// </summary>
public class ClanGiftRequest
{
	/// <summary>
	/// Status of the request.
	/// </summary>
	public enum Status
	{
		/// <summary>
		/// The numbers match the integer status that the online service sends.
		/// </summary>
		OPEN = 0,
		FULFILLED = 1,
		CLAMIED = 2,
		EXPIRED = 3,
		CLOSED = 4
	}

	/// <summary>
	/// Gets or sets the ID of this instance.
	/// </summary>
	/// <value>The ID.</value>
	public string id { get; set; }
	
	/// <summary>
	/// Gets or sets the status of this request.
	/// </summary>
	/// <value>The status.</value>
	public Status status { get; set; }

	/// <summary>
	/// Gets or sets the progress.
	/// </summary>
	/// <value>The progress.</value>
	public int progress { get; set; }

	/// <summary>
	/// Gets or sets the ID of the player who created this request.
	/// </summary>
	/// <value>The player ID.</value>
	public string playerID { get; set; }

	/// <summary>
	/// Gets or sets the display name of the player who created this request.
	/// </summary>
	/// <value>The name of the player display.</value>
	public string playerDisplayName { get; set; }

	/// <summary>
	/// Gets or sets the gift requested by players.
	/// </summary>
	/// <value>The requeted gift.</value>
	public ClanGift requestedGift { get; set; }

    /// <summary>
    /// Gets or sets the contribution.
    /// </summary>
    /// <value>The contribution.</value>
    public ClanGift contribution { get; set; }

	/// <summary>
	/// Gets or sets the maximum contribution count.
	/// </summary>
	/// <value>The maximum contribution count.</value>
	public int maxContributionCount { get; set; }

	/// <summary>
	/// Gets or sets the gold reward for each contribution.
	/// </summary>
	/// <value>The contribution gold reward.</value>
	public int contributionGoldReward { get; set; }

	/// <summary>
	/// Gets or sets the end date.
	/// </summary>
	/// <value>The end date.</value>
	public DateTime endDate { get; set; }

    /// <summary>
    /// Gets or sets the contributors.
    /// </summary>
    /// <value>The contributors.</value>
    public List<Contributor> contributors { get; set; }
    
	/// <summary>
	/// Default constructor
	/// </summary>
	public ClanGiftRequest()
	{
	}
	
	/// <summary>
	/// Initializes a new instance of <see cref="ClanGiftRequest"/> with the specified GameSparks data.
	/// </summary>
	/// <param name="data">A GameSparks data container with the request data.</param>
	public ClanGiftRequest(GSData data)
	{
		// The id comes from the nested "_id" object's "$oid" field; if "_id" is missing this
		// throws.
		id = data.GetGSData("_id").GetString("$oid");
		
		// Fields missing from the data fall back to 0, which is OPEN for the status.
		status = (Status)(data.GetInt("status") ?? 0);
		progress = data.GetInt("progress") ?? 0;
		playerID = data.GetString("pid");
		playerDisplayName = data.GetString("pname");
		requestedGift = new ClanGift(data.GetGSData("gift"));
		// A contribution is always created here, even when the data has none, so CanContribute
		// never uses its one-unit fallback for requests loaded from the service.
		contribution = new ClanGift(data.GetGSData("contribution"));
		maxContributionCount = data.GetInt("maxContribution") ?? 0;
		contributionGoldReward = data.GetInt("contributionReward") ?? 0;
        // A missing end date becomes DateTime's default value, so an open request without one is
        // marked expired below.
        endDate = GameSparksTimeFix.GetDateUTC(data, "endDate") ?? new DateTime();

		contributors = new List<Contributor>();
		List<GSData> contributorData = data.GetGSDataList("contributors");
		// This expects the "contributors" list to be present and does not check it for null.
		for (int i = 0; i < contributorData.Count; i++)
		{
			Contributor contributor = new Contributor(contributorData[i]);
			contributors.Add(contributor);
		}

		// Mark open requests past their end date as expired
		if (status == Status.OPEN && OnlineTimeManager.Instance.GetTime() >= endDate)
		{
			status = Status.EXPIRED;
		}
	}
	
    /// <summary>
    /// One guild member's total contributions to a request.
    /// </summary>
    public class Contributor
    {
		/// <summary>
		/// Gets or sets the ID of the player who contributed.
		/// </summary>
		/// <value>The player ID.</value>
        public string playerID { get; set; }

		/// <summary>
		/// Gets or sets the display name of the player who contributed.
		/// </summary>
		/// <value>The name of the player display.</value>
        public string playerDisplayName { get; set; }

		/// <summary>
		/// Gets or sets the contribution count.
		/// </summary>
		/// <value>The contribution count.</value>
        public int contributionCount { get; set; }

		public Contributor() { }

        public Contributor(GSData data)
        {
            playerID = data.GetString("id");
            playerDisplayName = data.GetString("name");
            contributionCount = data.GetInt("count") ?? 0;
        }
    }
}

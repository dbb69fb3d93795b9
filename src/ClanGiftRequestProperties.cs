using System.Xml;

/// <summary>
/// Contains all the available parameters of a single gift that can be requested.
/// </summary>
public class ClanGiftRequestProperties {

	private string m_id;
	private ClanGift m_requestedGift;
	private ClanGift m_contribution;
	private int m_maxContributionCount;
	private int m_contributionGoldReward;
	private int m_requiredRank;

	/// <summary>
	/// Initializes this object with the specified XML node.
	/// </summary>
	/// <param name="xml">The XML node containing the request properties.</param>
	public ClanGiftRequestProperties(XmlNode xml)
	{
		// Attributes of the request node
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
		// If the attribute is missing, one contribution per player is allowed.
		m_maxContributionCount = XMLHelper.GetAttributeInt(xml, "maxContributionCount", 1);
		m_contributionGoldReward = XMLHelper.GetAttributeInt(xml, "contributionGoldReward", 0);
		m_requiredRank = XMLHelper.GetAttributeInt(xml, "requiredRank", 0);
		// The rank from the data file is lowered by one here, so a requiredRank of 3 is stored as
		// 2, and a missing attribute gives -1.
		m_requiredRank--;

		// <RequestedGift> tags
		XmlNode gift = xml.SelectSingleNode("RequestedGift");
		// requestedGift can be null; GenerateRequest then copies an empty gift whose fields all
		// have default values.
		if (gift != null)
		{
			m_requestedGift = new ClanGift(gift);
		}
		else
		{
			m_requestedGift = null;
		}

		XmlNode contribution = xml.SelectSingleNode("Contribution");
		if (contribution != null)
		{
			m_contribution = new ClanGift(contribution);
		}
		else
		{
			m_contribution = null;
		}
	}

	public string id { get { return m_id; } }
	public ClanGift requestedGift { get { return m_requestedGift; } }
	public ClanGift contribution { get { return m_contribution; } }
	public int maxContributionCount { get { return m_maxContributionCount; } }
	public int contributionGoldReward { get { return m_contributionGoldReward; } }
	public int requiredRank { get { return m_requiredRank; } }
}

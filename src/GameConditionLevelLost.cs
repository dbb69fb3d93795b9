/*
 * Becomes matched when a level is lost in the configured mode and the region and level filters
 * fit. An optional minimum loss count is checked against the profile. It listens to
 * EventManager.OnLevelLost, reads the current position from LevelManager.Instance and reads loss
 * totals from the mode's section of Profile.Instance.
 */
using System.Xml;

public class GameConditionLevelLost : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private LevelManager.Mode m_mode;
	/// <summary>
	/// Empty matches any region, event or tier.
	/// </summary>
	private string m_regionID = string.Empty;
	/// <summary>
	/// Empty matches any level.
	/// </summary>
	private string m_levelID = string.Empty;
	/// <summary>
	/// Minimum loseCount required; zero or less skips the profile test.
	/// </summary>
	private int  m_count;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionLevelLost( XmlNode xml ) : base( xml ) {
		// Mode Attribute
		m_mode = LevelManager.ParseMode(XMLHelper.GetAttributeString(xml, "mode", "campaign"));

		// RegionID Attribute
		m_regionID = XMLHelper.GetAttributeString( xml, "regionID", string.Empty );

		// LevelID Attribute
		m_levelID = XMLHelper.GetAttributeString( xml, "levelID", string.Empty );

		// Count Attribute
		m_count = 0;
	} // GameConditionLevelLost

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "levellost";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		// Must be undone by ReleaseListeners, since a delegate left subscribed keeps this
		// condition reacting to losses.
		EventManager.OnLevelLost += OnLevelLost;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnLevelLost -= OnLevelLost;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnLevelLost( Level level ) {
		// Mode
		if (LevelManager.Instance.mode == m_mode) {
			// Ignored unless LevelManager is in m_mode; modes without a case do nothing.
			switch (m_mode) {
				case LevelManager.Mode.CAMPAIGN:
					if (m_regionID == LevelManager.Instance.campaign.currentRegion.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.campaign.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							// The entry is looked up by the current ids, not by the filters, so
							// with empty filters it reads whichever level was just lost.
							ProfileCampaign.LevelEntry entry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
							// Example: with count 2, an entry with loseCount 1 gives false and
							// loseCount 2 gives true. The value is reassigned on each qualifying
							// loss, so a missing entry makes it false.
							m_matched = m_count <= 0 || (entry != null && entry.loseCount >= m_count);
						}
					}
					break;
				case LevelManager.Mode.SCHEDULED_EVENT:
					if (m_regionID == LevelManager.Instance.scheduledEvents.currentEvent.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.scheduledEvents.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							// Scheduled events use the event id where campaigns use the region id.
							ProfileScheduledEvents.LevelEntry entry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
							m_matched = m_count <= 0 || (entry != null && entry.loseCount >= m_count);
						}
					}
					break;
				case LevelManager.Mode.SOLO_RAID:
					if (m_regionID == LevelManager.Instance.soloRaids.currentTier.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.soloRaids.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							// Solo raids use the tier id in place of a region id.
							ProfileSoloRaids.LevelEntry entry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
							m_matched = m_count <= 0 || (entry != null && entry.loseCount >= m_count);
						}
					}
					break;
			}
		}
	} // OnLevelLost
} // GameConditionLevelLost

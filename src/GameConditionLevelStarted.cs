/*
 * Becomes matched when a level starts in the configured mode, filtered by optional region and
 * level ids. With a positive count, it matches only once the profile's startCount for that level
 * reaches it. It listens to EventManager.OnLevelStarted, takes the current position from
 * LevelManager.Instance and takes start totals from Profile.Instance.
 */
using System.Xml;

public class GameConditionLevelStarted : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private LevelManager.Mode m_mode;
	/// <summary>
	/// Empty accepts any region, event or tier.
	/// </summary>
	private string m_regionID = string.Empty;
	/// <summary>
	/// Empty accepts any level.
	/// </summary>
	private string m_levelID = string.Empty;
	/// <summary>
	/// Minimum startCount; zero or less means any qualifying start is enough.
	/// </summary>
	private int  m_count;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionLevelStarted( XmlNode xml ) : base( xml ) {
		// Mode Attribute
		m_mode = LevelManager.ParseMode(XMLHelper.GetAttributeString(xml, "mode", "campaign"));

		// RegionID Attribute
		m_regionID = XMLHelper.GetAttributeString( xml, "regionID", string.Empty );

		// LevelID Attribute
		m_levelID = XMLHelper.GetAttributeString( xml, "levelID", string.Empty );

		// Count Attribute
		m_count = 0;
	} // GameConditionLevelStarted

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "levelstarted";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		// Balanced by ReleaseListeners; registering twice would call the handler twice per start.
		EventManager.OnLevelStarted += OnLevelStarted;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnLevelStarted -= OnLevelStarted;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnLevelStarted( Level level ) {
		// Mode
		if (LevelManager.Instance.mode == m_mode) {
			// Nothing happens unless the running mode is m_mode; modes without a case are skipped.
			switch (m_mode) {
				case LevelManager.Mode.CAMPAIGN:
					// Each filter passes when it equals the current id or when it is empty.
					if (m_regionID == LevelManager.Instance.campaign.currentRegion.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.campaign.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							ProfileCampaign.LevelEntry entry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
							// Example: with count 2, startCount 2 gives true and 1 gives false. A
							// null entry gives false unless the count is zero or less.
							m_matched = m_count <= 0 || (entry != null && entry.startCount >= m_count);
						}
					}
					break;
				case LevelManager.Mode.SCHEDULED_EVENT:
					// Scheduled events match the region filter against the event id.
					if (m_regionID == LevelManager.Instance.scheduledEvents.currentEvent.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.scheduledEvents.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							ProfileScheduledEvents.LevelEntry entry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
							m_matched = m_count <= 0 || (entry != null && entry.startCount >= m_count);
						}
					}
					break;
				case LevelManager.Mode.SOLO_RAID:
					// Solo raids match the region filter against the tier id.
					if (m_regionID == LevelManager.Instance.soloRaids.currentTier.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.soloRaids.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							ProfileSoloRaids.LevelEntry entry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
							m_matched = m_count <= 0 || (entry != null && entry.startCount >= m_count);
						}
					}
					break;
			}
		}
	} // OnLevelStarted
} // GameConditionLevelStarted

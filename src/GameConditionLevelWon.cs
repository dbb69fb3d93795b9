/*
 * Becomes matched when a level is won in the configured mode, with optional region and level
 * filters and an optional minimum winCount read from the profile. On each win it compares the ids
 * from LevelManager.Instance before reading the matching entry from Profile.Instance. It listens
 * to EventManager.OnLevelWon.
 */
using System.Xml;

public class GameConditionLevelWon : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private LevelManager.Mode m_mode;
	/// <summary>
	/// Empty lets any region, event or tier through.
	/// </summary>
	private string m_regionID = string.Empty;
	/// <summary>
	/// Empty lets any level through.
	/// </summary>
	private string m_levelID = string.Empty;
	/// <summary>
	/// Minimum winCount; zero or less means any qualifying win matches.
	/// </summary>
	private int  m_count;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionLevelWon( XmlNode xml ) : base( xml ) {
		// Mode Attribute
		m_mode = LevelManager.ParseMode(XMLHelper.GetAttributeString(xml, "mode", "campaign"));

		// RegionID Attribute
		m_regionID = XMLHelper.GetAttributeString( xml, "regionID", string.Empty );

		// LevelID Attribute
		m_levelID = XMLHelper.GetAttributeString( xml, "levelID", string.Empty );

		// Count Attribute
		m_count = 0;
	} // GameConditionLevelWon

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "levelwon";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		// ReleaseListeners must remove this handler, otherwise it keeps receiving wins.
		EventManager.OnLevelWon += OnLevelWon;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnLevelWon -= OnLevelWon;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnLevelWon( Level level ) {
		// Mode
		if (LevelManager.Instance.mode == m_mode) {
			// Skipped entirely when the running mode differs from m_mode; modes without a case are
			// skipped too.
			switch (m_mode) {
				case LevelManager.Mode.CAMPAIGN:
					if (m_regionID == LevelManager.Instance.campaign.currentRegion.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.campaign.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							// Looked up with the current ids, so empty filters still read the
							// level that was just won.
							ProfileCampaign.LevelEntry entry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
							// Example: with count 3, winCount 3 gives true, 2 gives false and a
							// null entry gives false. The value is reassigned on each qualifying
							// win.
							m_matched = m_count <= 0 || (entry != null && entry.winCount >= m_count);
						}
					}
					break;
				case LevelManager.Mode.SCHEDULED_EVENT:
					if (m_regionID == LevelManager.Instance.scheduledEvents.currentEvent.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.scheduledEvents.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							// Scheduled events compare the region filter with the event id.
							ProfileScheduledEvents.LevelEntry entry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
							m_matched = m_count <= 0 || (entry != null && entry.winCount >= m_count);
						}
					}
					break;
				case LevelManager.Mode.SOLO_RAID:
					if (m_regionID == LevelManager.Instance.soloRaids.currentTier.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.soloRaids.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							// Solo raids compare the region filter with the tier id.
							ProfileSoloRaids.LevelEntry entry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
							m_matched = m_count <= 0 || (entry != null && entry.winCount >= m_count);
						}
					}
					break;
			}
		}
	} // OnLevelWon
} // GameConditionLevelWon

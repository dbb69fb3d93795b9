/*
 * Becomes matched when a level is aborted in the configured play mode, optionally narrowed to one
 * region and level. When the count is positive, it also requires the profile to record at least
 * that many aborts of that level. It listens to EventManager.OnLevelAborted, reads the current
 * position from LevelManager.Instance and reads abort totals from Profile.Instance.
 */
using System.Xml;

public class GameConditionLevelAborted : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private LevelManager.Mode m_mode;
	/// <summary>
	/// Empty means any region, event or tier, depending on the mode.
	/// </summary>
	private string m_regionID = string.Empty;
	/// <summary>
	/// Empty means any level.
	/// </summary>
	private string m_levelID = string.Empty;
	/// <summary>
	/// Minimum abort count taken from the profile entry; zero or less makes the profile check pass.
	/// </summary>
	private int  m_count;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionLevelAborted( XmlNode xml ) : base( xml ) {
		// Mode Attribute
		m_mode = LevelManager.ParseMode(XMLHelper.GetAttributeString(xml, "mode", "campaign"));

		// RegionID Attribute
		m_regionID = XMLHelper.GetAttributeString( xml, "regionID", string.Empty );

		// LevelID Attribute
		m_levelID = XMLHelper.GetAttributeString( xml, "levelID", string.Empty );

		// Count Attribute
		m_count = 0;
	} // GameConditionLevelAborted

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "levelaborted";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		// Pairs with ReleaseListeners; a += left without its -= would keep this handler receiving
		// aborts.
		EventManager.OnLevelAborted += OnLevelAborted;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnLevelAborted -= OnLevelAborted;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnLevelAborted( Level level ) {
		// Mode
		if (LevelManager.Instance.mode == m_mode) {
			// Runs only when the game is in the mode this condition was built for; otherwise, and
			// for modes without a case, the event changes nothing.
			switch (m_mode) {
				case LevelManager.Mode.CAMPAIGN:
					if (m_regionID == LevelManager.Instance.campaign.currentRegion.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.campaign.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							ProfileCampaign.LevelEntry entry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
							// The value is assigned rather than only set, so each qualifying abort
							// re-evaluates it. Example: with count 3, an entry showing 2 aborts
							// gives false, 3 gives true, and a missing entry gives false.
							m_matched = m_count <= 0 || (entry != null && entry.abortCount >= m_count);
						}
					}
					break;
				case LevelManager.Mode.SCHEDULED_EVENT:
					// In this mode the region filter is compared with the current event id.
					if (m_regionID == LevelManager.Instance.scheduledEvents.currentEvent.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.scheduledEvents.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							ProfileScheduledEvents.LevelEntry entry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
							m_matched = m_count <= 0 || (entry != null && entry.abortCount >= m_count);
						}
					}
					break;
				case LevelManager.Mode.SOLO_RAID:
					// Here the region filter is compared with the current solo-raid tier id.
					if (m_regionID == LevelManager.Instance.soloRaids.currentTier.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.soloRaids.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							ProfileSoloRaids.LevelEntry entry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
							m_matched = m_count <= 0 || (entry != null && entry.abortCount >= m_count);
						}
					}
					break;
			}
		}
	} // OnLevelAborted
} // GameConditionLevelAborted

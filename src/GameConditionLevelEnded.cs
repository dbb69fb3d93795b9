/*
 * Becomes matched when a level ends in the configured play mode, optionally limited to one region
 * and one level. It listens to EventManager.OnLevelEnded and reads the current region, event or
 * tier and the current level from LevelManager.Instance. Unlike the win, loss and abort
 * conditions, it keeps no count and reads no profile data.
 */
using System.Xml;

public class GameConditionLevelEnded : GameConditionEventListener {
	//------------------------------------------------------------------------
	// MEMBERS                                                                
	//------------------------------------------------------------------------
	private LevelManager.Mode m_mode;
	/// <summary>
	/// Empty means any region, event or tier.
	/// </summary>
	private string m_regionID = string.Empty;
	/// <summary>
	/// Empty means any level.
	/// </summary>
	private string m_levelID = string.Empty;

	//------------------------------------------------------------------------
	// METHODS                                                                
	//------------------------------------------------------------------------
	public GameConditionLevelEnded( XmlNode xml ) : base( xml ) {
		// Mode Attribute
		m_mode = LevelManager.ParseMode(XMLHelper.GetAttributeString(xml, "mode", "campaign"));

		// RegionID Attribute
		m_regionID = XMLHelper.GetAttributeString( xml, "regionID", string.Empty );

		// LevelID Attribute
		m_levelID = XMLHelper.GetAttributeString( xml, "levelID", string.Empty );
	} // GameConditionLevelEnded

	//------------------------------------------------------------------------
	public override string GetTypeString() {
		return "levelended";
	} // GetTypeString

	//------------------------------------------------------------------------
	protected override void RegisterListeners() {
		EventManager.OnLevelEnded += OnLevelEnded;
	} // RegisterListeners

	//------------------------------------------------------------------------
	protected override void ReleaseListeners() {
		EventManager.OnLevelEnded -= OnLevelEnded;
	} // ReleaseListeners

	//------------------------------------------------------------------------
	// EVENTS CALLBACKS                                                       
	//------------------------------------------------------------------------
	private void OnLevelEnded( Level level ) {
		// Mode
		if (LevelManager.Instance.mode == m_mode) {
			// Does nothing unless the running mode equals m_mode; modes without a case here are
			// ignored.
			switch (m_mode) {
				case LevelManager.Mode.CAMPAIGN:
					// Each filter passes when it equals the current id or is empty. Example: an
					// empty regionID with a set levelID matches that level id in every region.
					if (m_regionID == LevelManager.Instance.campaign.currentRegion.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.campaign.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							// Only ever set to true, so a later end elsewhere does not clear it.
							m_matched = true;
						}
					}
					break;
				case LevelManager.Mode.SCHEDULED_EVENT:
					// Scheduled events compare the region filter with the current event id.
					if (m_regionID == LevelManager.Instance.scheduledEvents.currentEvent.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.scheduledEvents.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							m_matched = true;
						}
					}
					break;
				case LevelManager.Mode.SOLO_RAID:
					// Solo raids compare the region filter with the current tier id.
					if (m_regionID == LevelManager.Instance.soloRaids.currentTier.id || string.IsNullOrEmpty(m_regionID)) {
						if (m_levelID == LevelManager.Instance.soloRaids.currentLevel.id || string.IsNullOrEmpty(m_levelID)) {
							m_matched = true;
						}
					}
					break;
			}
		}
	} // OnLevelEnded
} // GameConditionLevelEnded

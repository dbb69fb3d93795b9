using UnityEngine;

/// <summary>
/// A level editor popup for creating a new level.
/// </summary>
public class LevelEditorPopupNewLevel : LevelEditorPopupBase
{
	// Constants ---------------------------------------------
	private const string EMPTY_NAME = "<NEW LEVEL>";

	// References --------------------------------------------
	private UIPopupList m_modePopupList = null;
	private UIPopupList m_regionPopupList = null;
	private UIInput m_levelNameInput = null;
	private UIButton m_createButton = null;

	// Standard Functions -------------------------------------
	public override void Init()
	{
		// Each lookup is by child name under this popup, so these objects must exist in the prefab
		// under exactly these names.
		Utils.BindComponent<UIPopupList>(ref m_modePopupList, 	"ModePopupList", 		transform);
		Utils.BindComponent<UIPopupList>(ref m_regionPopupList, "RegionPopupList", 		transform);
		Utils.BindComponent<UIInput>(ref m_levelNameInput, 		"LevelNameInput", 		transform);
		Utils.BindComponent<UIButton>(ref m_createButton, 		"CreateButton", 		transform);

		// Add mode choices to the mode popup list.
		m_modePopupList.Clear();
		// These three strings must match the ones compared in Show, OnModeChanged and
		// OnLevelNameInputChanged, since modes are identified by display text.
		m_modePopupList.AddItem("Campaign");
		m_modePopupList.AddItem("Event");
		m_modePopupList.AddItem("Solo Raid");

		// Set up popup list callbacks.
		m_modePopupList.onChange.Add(new EventDelegate(OnModeChanged));
		m_modePopupList.onChange.Add(new EventDelegate(OnLevelNameInputChanged));
		m_regionPopupList.onChange.Add(new EventDelegate(OnLevelNameInputChanged));

		// Set up input callbacks.
		m_levelNameInput.onChange.Add(new EventDelegate(OnLevelNameInputChanged));
	}

	public override void Show(ClosedCallback callback, string param = null)
	{
		// Automatically setup the mode popup list value based on the current mode.
		switch(LevelEditor.Instance.currentMode)
		{
			case LevelManager.Mode.CAMPAIGN:
				m_modePopupList.value = "Campaign";
				break;

			case LevelManager.Mode.SCHEDULED_EVENT:
				m_modePopupList.value = "Event";
				break;

			case LevelManager.Mode.SOLO_RAID:
				m_modePopupList.value = "Solo Raid";
				break;
		}

		// The name check rejects this placeholder, so a level cannot be created under it until a
		// real name is typed.
		m_levelNameInput.value = EMPTY_NAME;

		// Automatically update the region popup list.
		OnModeChanged();

		m_callback = callback;
		RegisterButtons();
		gameObject.SetActive(true);
	}

	public override void Hide()
	{
		gameObject.SetActive(false);
	}

	protected override void OnButtonPressed(string name)
	{
		// With no callback there is no one to report to, so the popup just closes.
		if(m_callback == null)
		{
			Hide();
			return;
		}

		switch(name)
		{
			// Close
			case "CloseButton":
			case "CancelButton":
				m_callback(true, null);
				Hide();
				break;

			// Create new level.
			case "CreateButton":
				// The callback receives the mode label, the selected region, event or tier id, and
				// the typed level name, in that order.
				m_callback(false, new string[] { m_modePopupList.value, m_regionPopupList.value, m_levelNameInput.value });
				Hide();
				break;
		}
	}

	// Helper Functions -----------------------------------------
	private void OnModeChanged()
	{
		// An unset mode leaves the second list unchanged.
		if(string.IsNullOrEmpty(m_modePopupList.value))
		{
			return;
		}

		// If we chose to create a campaign level, automatically update the list of regions.
		if(m_modePopupList.value == "Campaign")
		{
			m_regionPopupList.Clear();

			foreach(RegionProperties region in LevelManager.Instance.campaign.regions)
			{
				m_regionPopupList.AddItem(region.id);
			}

			// With no current region this falls back to the first region, so at least one region
			// must exist.
			m_regionPopupList.value = (LevelManager.Instance.campaign.currentRegion == null)? LevelManager.Instance.campaign.regions[0].id : LevelManager.Instance.campaign.currentRegion.id;
		}

		// If we chose to create a scheduled event level, automatically update the list of events.
		else if(m_modePopupList.value == "Event")
		{
			m_regionPopupList.Clear();

			foreach(ScheduledEventProperties scheduledEvent in LevelManager.Instance.scheduledEvents.events)
			{
				m_regionPopupList.AddItem(scheduledEvent.id);
			}

			// With no current event this falls back to the first event, so at least one event must
			// exist.
			m_regionPopupList.value = (LevelManager.Instance.scheduledEvents.currentEvent == null)? LevelManager.Instance.scheduledEvents.events[0].id : LevelManager.Instance.scheduledEvents.currentEvent.id;
		}

		// If we chose to create a solo raid level, automatically update the list of tiers.
		else if(m_modePopupList.value == "Solo Raid")
		{
			m_regionPopupList.Clear();

			foreach(SoloRaidTierProperties tier in LevelManager.Instance.soloRaids.tiers)
			{
				m_regionPopupList.AddItem(tier.id);
			}

			// With no current tier this falls back to the first tier, so at least one tier must
			// exist.
			m_regionPopupList.value = (LevelManager.Instance.soloRaids.currentTier == null)? LevelManager.Instance.soloRaids.tiers[0].id : LevelManager.Instance.soloRaids.currentTier.id;
		}
	}

	private void OnLevelNameInputChanged()
	{
		// Create stays enabled only for a non-empty, non-placeholder name that is not already a
		// level id in the selected region, event or tier. The indexers require the selected id to
		// be a key in the matching dictionary.
		if(string.IsNullOrEmpty(m_levelNameInput.value) || m_levelNameInput.value == EMPTY_NAME ||
			(m_modePopupList.value == "Campaign" && LevelManager.Instance.campaign.regionsByID[m_regionPopupList.value].levelsByID.ContainsKey(m_levelNameInput.value)) ||
			(m_modePopupList.value == "Event" && LevelManager.Instance.scheduledEvents.eventsByID[m_regionPopupList.value].levelsByID.ContainsKey(m_levelNameInput.value)) ||
			(m_modePopupList.value == "Solo Raid" && LevelManager.Instance.soloRaids.tiersByID[m_regionPopupList.value].levelsByID.ContainsKey(m_levelNameInput.value)))
		{
			m_createButton.enabled = false;
		}
		else
		{
			m_createButton.enabled = true;
		}
	}
}

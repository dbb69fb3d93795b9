/*
 * Lets the level editor choose a level through three chained dropdowns: mode, then region, event
 * or tier, then level. Picking a mode refills the second list and sets its value, which in NGUI
 * raises that list's onChange. That handler refills the level list and selects its first entry.
 * Each handler caches its list's current value in a field, and the Load button passes the three
 * cached strings to the callback. Show starts the chain from the editor's current mode.
 */
using UnityEngine;

public class LevelEditorPopupLevelSelection : LevelEditorPopupBase
{
	private UIPopupList m_modePopupList;

	private UIPopupList m_regionPopupList;

	private UIPopupList m_levelPopupList;

	private string m_selectedMode;

	private string m_selectedRegion;

	private string m_selectedLevel;

	public override void Init()
	{
		Utils.BindComponent(ref m_modePopupList, "ModePopupList", base.transform);
		Utils.BindComponent(ref m_regionPopupList, "RegionPopupList", base.transform);
		Utils.BindComponent(ref m_levelPopupList, "LevelPopupList", base.transform);
		m_modePopupList.Clear();
		m_modePopupList.AddItem("Campaign");
		m_modePopupList.AddItem("Event");
		m_modePopupList.AddItem("Solo Raid");
		m_modePopupList.onChange.Add(new EventDelegate(OnModeChanged));
		m_regionPopupList.onChange.Add(new EventDelegate(OnRegionChanged));
		m_levelPopupList.onChange.Add(new EventDelegate(OnLevelChanged));
	}

	public override void Show(ClosedCallback callback, string param = null)
	{
		base.gameObject.SetActive(true);
		// Any mode outside these three leaves the dropdown at its previous value.
		switch (LevelEditor.Instance.currentMode)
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
		// Calling this directly rebuilds the dependent lists even when assigning the same mode
		// value raised no change event.
		OnModeChanged();
		m_callback = callback;
		RegisterButtons();
	}

	public override void Hide()
	{
		base.gameObject.SetActive(false);
	}

	protected override void OnButtonPressed(string name)
	{
		// With no callback, every button press just hides the popup.
		if (m_callback == null)
		{
			Hide();
			return;
		}
		switch (name)
		{
		case "CloseButton":
		case "CancelButton":
			// Close and cancel both report a cancelled result with no selection.
			m_callback(true, null);
			Hide();
			break;
		case "LoadButton":
			// The cached selections are passed in mode, region, level order, as the mode labels
			// and ids shown in the lists.
			m_callback(false, m_selectedMode, m_selectedRegion, m_selectedLevel);
			Hide();
			break;
		}
	}

	private void OnModeChanged()
	{
		// The mode is cached before the empty check, so an empty value is still recorded.
		m_selectedMode = m_modePopupList.value;
		if (string.IsNullOrEmpty(m_modePopupList.value))
		{
			return;
		}
		if (m_modePopupList.value == "Campaign")
		{
			m_regionPopupList.Clear();
			foreach (RegionProperties region in LevelManager.Instance.campaign.regions)
			{
				m_regionPopupList.AddItem(region.id);
			}
			// With no current region, the first region is used, so an empty region list would make
			// this index throw.
			m_regionPopupList.value = ((LevelManager.Instance.campaign.currentRegion != null) ? LevelManager.Instance.campaign.currentRegion.id : LevelManager.Instance.campaign.regions[0].id);
		}
		else if (m_modePopupList.value == "Event")
		{
			m_regionPopupList.Clear();
			foreach (ScheduledEventProperties @event in LevelManager.Instance.scheduledEvents.events)
			{
				m_regionPopupList.AddItem(@event.id);
			}
			m_regionPopupList.value = ((LevelManager.Instance.scheduledEvents.currentEvent != null) ? LevelManager.Instance.scheduledEvents.currentEvent.id : LevelManager.Instance.scheduledEvents.events[0].id);
		}
		else if (m_modePopupList.value == "Solo Raid")
		{
			m_regionPopupList.Clear();
			foreach (SoloRaidTierProperties tier in LevelManager.Instance.soloRaids.tiers)
			{
				m_regionPopupList.AddItem(tier.id);
			}
			m_regionPopupList.value = ((LevelManager.Instance.soloRaids.currentTier != null) ? LevelManager.Instance.soloRaids.currentTier.id : LevelManager.Instance.soloRaids.tiers[0].id);
		}
	}

	private void OnRegionChanged()
	{
		m_selectedRegion = m_regionPopupList.value;
		if (string.IsNullOrEmpty(m_regionPopupList.value))
		{
			return;
		}
		if (m_modePopupList.value == "Campaign")
		{
			m_levelPopupList.Clear();
			// The lookup uses the id text shown in the list and throws if regionsByID has no such
			// key.
			foreach (LevelProperties level in LevelManager.Instance.campaign.regionsByID[m_regionPopupList.value].levels)
			{
				m_levelPopupList.AddItem(level.id);
			}
			// Every branch selects the first level, which requires the chosen region, event or
			// tier to have at least one level.
			m_levelPopupList.value = m_levelPopupList.items[0];
		}
		else if (m_modePopupList.value == "Event")
		{
			m_levelPopupList.Clear();
			foreach (LevelProperties level2 in LevelManager.Instance.scheduledEvents.eventsByID[m_regionPopupList.value].levels)
			{
				m_levelPopupList.AddItem(level2.id);
			}
			m_levelPopupList.value = m_levelPopupList.items[0];
		}
		else if (m_modePopupList.value == "Solo Raid")
		{
			m_levelPopupList.Clear();
			foreach (LevelProperties level3 in LevelManager.Instance.soloRaids.tiersByID[m_regionPopupList.value].levels)
			{
				m_levelPopupList.AddItem(level3.id);
			}
			m_levelPopupList.value = m_levelPopupList.items[0];
		}
	}

	private void OnLevelChanged()
	{
		// This only records the choice; it is read when the Load button is pressed.
		m_selectedLevel = m_levelPopupList.value;
	}
}

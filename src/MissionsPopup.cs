using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lists missions awaiting a reward first, then active ones, reusing pooled row elements.
/// </summary>
public class MissionsPopup : PopupBase {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const int INITIAL_ELEMENT_NUM = 8;

	private const string CLAIM_SOUND_EFFECT = "Sound/Menus/ClaimReward";

	//------------------------------------------------------------------//
	// ATTRIBUTES														//
	//------------------------------------------------------------------//
	private List<MissionsPopupElement> m_elements;
	
	// Container References
	private UIGrid m_elementsContainerGrid;
	private UIScrollView m_elementsScrollView;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	protected override void OnInit() {
		// Create the elements array
		m_elements = new List<MissionsPopupElement>(INITIAL_ELEMENT_NUM);
		
		// Get component references
		Utils.BindComponent<UIGrid>(ref m_elementsContainerGrid, "ElementsGrid", this.transform);
		Utils.BindComponent<UIScrollView>(ref m_elementsScrollView, "ElementsPanel", this.transform);
		
		CreateElements(INITIAL_ELEMENT_NUM);
	}
	
	protected override void OnShow(string[] param) {
		// Show TopBar and currencies
        TopBar.Instance.currenciesOnTop = true;

		// Refresh elements
		RefreshElements();
		
        // Subscribe to external events
		EventManager.OnMissionActivated += OnMissionActivated;
		EventManager.OnMissionCompleted += OnMissionCompleted;

		// Track analytics!
		AnalyticsManager.Instance.Report("missions-popup-shown", "screenID", MenuManager.Instance.currentScreenName);
	}
	
	protected override void OnHide() {
		// Unsubscribe from external events
		EventManager.OnMissionActivated -= OnMissionActivated;
		EventManager.OnMissionCompleted -= OnMissionCompleted;

		// Reset scroll position
		m_elementsScrollView.ResetPosition();
	}
	
	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)
        && TutorialManager.Instance.IsButtonAllowed("CloseButton")) {
			// Callback manager and get back
			if(m_callback != null) m_callback(true, null);
			m_popupManager.Back();
		}
	}
	
	protected override void OnButtonClicked(string name) {
		if(!TutorialManager.Instance.IsButtonAllowed(name)) return;
		switch(name) {
			case "CloseButton": {
				// Back runs before the callback here, the reverse of the Escape path.
				m_popupManager.Back();
				if(m_callback != null) m_callback(true, null);
			} break;
		}
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Reload the missions list.
	/// </summary>
	private void RefreshElements() {
		// Get useful data - missions in "active" and "completed" states, in that order
		List<Mission> missions = new List<Mission>();
		for(int i = 0; i < MissionsManager.Instance.rewardPendingMissions.Count; ++i) {
			Mission mission = MissionsManager.Instance.rewardPendingMissions[i];
			// Missions in other states, such as already claimed, are skipped in both lists.
			if(mission.state == Mission.State.ACTIVE || mission.state == Mission.State.COMPLETED) {
				missions.Add(mission);
			}
		}
		for(int i = 0; i < MissionsManager.Instance.activeMissions.Count; ++i) {
			Mission mission = MissionsManager.Instance.activeMissions[i];
			if(mission.state == Mission.State.ACTIVE || mission.state == Mission.State.COMPLETED) {
				missions.Add(mission);
			}
		}

		// Check if we need to create more elements
		if(missions.Count > m_elements.Count) {
			// Example: 10 missions with 8 rows creates 2 more; extra rows are hidden, not
			// destroyed.
			CreateElements(missions.Count - m_elements.Count);
		}
		
		// Update data
		for(int i = 0; i < m_elements.Count; i++) {
			if(i < missions.Count) {
				m_elements[i].Show(missions[i]);
			} else {
				m_elements[i].Hide();
			}
		}
		
		// Reposition grid elements
		m_elementsContainerGrid.repositionNow = true;
	}
	
	/// <summary>
	/// Create a given number of elements.
	/// </summary>
	/// <param name="_count">Amount of elements to be created.</param>
	private void CreateElements(int _count) {
		for(int i = 0; i < _count; ++i) {
			MissionsPopupElement element = MissionsPopupElement.Create(m_elementsContainerGrid.transform, OnMissionRewardClaimed);
			// Names are zero-padded from the pool size, e.g. Mission008, so they sort by creation
			// order in the grid.
			element.name = string.Format("Mission{0:000}", m_elements.Count);
			element.Hide();
			m_elements.Add(element);
		}
	}
	
	/// <summary>
	/// Mission element claim button has been pressed.
	/// </summary>
	/// <param name="_element">Element that fired the event.</param>
	private void OnMissionRewardClaimed(MissionsPopupElement _element) {
        // Claims are blocked while the tutorial disallows the claim button.
        if(!TutorialManager.Instance.IsButtonAllowed("ClaimButton")) return;
		// Play Sound
        Fabric.EventManager.Instance.PostEvent(CLAIM_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);

		// Analytics!
		AnalyticsManager.Instance.Report("mission-reward-claimed", "missionID", _element.mission.id);

		// Claim missin reward
		RewardsManager.Instance.Consume(_element.mission.rewardId);
		
		// Update mission state
		MissionsManager.Instance.SetClaimed(_element.mission);
		
		// Save persistency
		Profile.Instance.Save();
		
		// Refresh elements
		RefreshElements();

        // Notify tutorial manager
        EventManager.RaiseOnPopupButtonPressed(this, "ClaimButton");
	}

	private void OnMissionActivated(Mission mission) {
		RefreshElements();
	}

	private void OnMissionCompleted(Mission mission) {
		RefreshElements();
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Popup that fetches the reward tiers from GameSparks and lists them sorted by starting rank,
/// closing itself if the request fails.
/// </summary>
public class SoloRaidsRewardsPreviewPopup : PopupBase {
	//------------------------------------------------------------------//
	// TYPES															//
	//------------------------------------------------------------------//
	private enum State {
		INITIAL = 0,
		RETRIEVING,
		IDLE,
		ERROR
	}

	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const int	MAX_ELEMENTS 	= 10;
	/// <summary>
	/// Elements are stacked manually rather than with a grid: element i sits at 400 - 234*i, so the
	/// tenth (i = 9) lands at -1706.
	/// </summary>
	private const float ELEMENT_Y0 		= 400.0f;
	private const float ELEMENT_DY 		= -234.0f;
	
	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// State
	private State	m_state		= State.INITIAL;
	/// <summary>
	/// Counts unscaled seconds since the last state change; only the ERROR state reads it.
	/// </summary>
	private float	m_timer 	= 0f;

	// UI
	private GameObject							m_contentContainer 	= null;
	private UIPanel								m_elementsPanel 	= null;
	private SoloRaidsRewardsPreviewPopupElement[] m_elements 		= null;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	protected override void OnInit() {
		// Get UI references
		Utils.BindGameObject(ref m_contentContainer, "ContentContainer", transform);
		Utils.BindComponent(ref m_elementsPanel, "ScrollPanel", transform);

		// Spawn element instances
		m_elements = new SoloRaidsRewardsPreviewPopupElement[MAX_ELEMENTS];
		for(int i = 0; i < m_elements.Length; i++) {
			m_elements[i] = SoloRaidsRewardsPreviewPopupElement.Create(m_elementsPanel.transform);
			m_elements[i].gameObject.name = string.Format("RewardTier{0:00}", i);
			m_elements[i].transform.localPosition = new Vector3(0f, ELEMENT_Y0 + i * ELEMENT_DY, 0f);
		}
	}

	/// <summary>
	/// A popup is opened.
	/// </summary>
	/// <param name="_params">Params.</param>
	protected override void OnShow(string[] _params) {
		// Force state update
		SetState(State.RETRIEVING);
	}

	/// <summary>
	/// Called when the popup has been hidden.
	/// </summary>
	protected override void OnHide() {}

	protected override void OnUpdate() {	
		// Do common stuff first
		m_timer += Time.unscaledDeltaTime;

		// State-related stuff
		switch(m_state) {
			// Nothing happens per frame here; leaving this state depends entirely on
			// OnCycleRewardsResponse being called.
			case State.RETRIEVING: {
				// Reward info will be checked after GameSparks response

			} break;

			case State.INITIAL:
			case State.IDLE: {
				// Back button
				if(Input.GetKeyDown(KeyCode.Escape)) {
					if(m_callback != null) {
						m_callback(true, null);
					}
					m_popupManager.Back();
					EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
				}
			} break;

			// The error overlay stays up for 3 unscaled seconds, then the popup closes itself.
			case State.ERROR: {
				// Hide the error panel and close the popup after a few seconds
				if(m_timer >= 3f) {
					MenuErrorOverlay.Instance.Hide();

					if(m_callback != null) {
						m_callback(true, null);
					}
					m_popupManager.Back();
				}
			} break;
		}
	}

	/// <summary>
	/// One of the main buttons has been pressed.
	/// </summary>
	protected override void OnButtonClicked(string _name) {
		// Ignore until idle
		if(m_state != State.IDLE) return;

		// Which button?
		switch(_name) {
			// OUR BUTTONS
			case "CloseButton":{
				m_popupManager.Back();	// Required before callback to let it open the next popup
				if(m_callback != null) {
					m_callback(true, null);
				}
			} break;
		}
	}

	//------------------------------------------------------------------//
	// INTERNAL METHODS													//
	//------------------------------------------------------------------//
	private void OnCycleRewardsResponse(bool _success, List<GameSparks.RewardTier> _rewardTiers) {
		// Just make sure respose is right and contains some valid data
		if(!_success || _rewardTiers == null || _rewardTiers.Count <= 0) {
			// Failed! Close popup
			SetState(State.ERROR);
		} else {
			// Sort rewards by their tier
			_rewardTiers.Sort((GameSparks.RewardTier t1, GameSparks.RewardTier t2) => {
				// Tiers are ordered by their starting rank so the best tier is listed first.
				return t1.from.CompareTo(t2.from);
			});

			// First of all, hide all instances of the elements
			for(int i = 0; i < m_elements.Length; i++) {
				m_elements[i].Hide();
			}

			// Show valid instances for all elements!
			// Reset elements index and let the elements handle their own visibility
			int targetIdx = 0;
			// Null tiers are skipped without leaving a gap, because targetIdx only advances on
			// shown elements; only the first MAX_ELEMENTS tiers are ever considered.
			for(int i = 0; i < m_elements.Length; i++) {
				if(i < _rewardTiers.Count && _rewardTiers[i] != null) {
					m_elements[targetIdx++].Show(_rewardTiers[i]);
				}
			}

			// Done! Show rewards
			SetState(State.IDLE);
		}
	}

	/// <summary>
	/// Change the current screen's state.
	/// </summary>
	/// <param name="_state">New state to be set.</param>
	private void SetState(State _state) {
		// Check new state
		m_state = _state;
		// Resetting the timer on every transition is what makes the ERROR delay count from
		// entering that state.
		m_timer = 0f;
		switch(m_state) {
			case State.INITIAL: {
				// Initial state, we shouldn't even see this
				m_contentContainer.SetActive(false);

				// Hide popup-wide loading
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
			} break;

			case State.RETRIEVING: {
				// Hide content while retrieving
				m_contentContainer.SetActive(false);

				// Show popup-wide loading
				MenuConnectingOverlay.Instance.Show();
				MenuErrorOverlay.Instance.Hide();

				// Request data from server!
				if(GameSparksRaidManager.Instance != null) {
					// If no raid manager exists, the request is treated as failed and the
					// popup moves to ERROR.
					GameSparksRaidManager.Instance.QueryCycleRewards(OnCycleRewardsResponse);
				} else {
					OnCycleRewardsResponse(false, null);
				}
			} break;

			case State.IDLE: {
				// Show rewards data content
				m_contentContainer.SetActive(true);

				// Hide popup-wide loading
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
			} break;

			case State.ERROR: {
				// Hide all content
				m_contentContainer.SetActive(false);

				// Hide popup-wide loading, show global error overlay
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Show(null, null);
			} break;
		}
	}
}

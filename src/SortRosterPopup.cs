/*
 * Lets the player pick how the profile roster is sorted, applying each pick to the roster
 * immediately and undoing it if the popup is dismissed. PARAMS maps button names to a sorting
 * method and order. OnInit finds a UIButton for each key, OnShow records the current sort and
 * highlights the matching button, and every accepted pick goes through SetSelectedButton, which
 * swaps sprites and re-sorts. Escape and CloseButton re-apply the recorded sort before closing,
 * while ConfirmButton keeps whatever sort was last applied.
 */
using UnityEngine;
using System.Collections.Generic;

public class SortRosterPopup : PopupBase {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const string BUTTON_SPRITE_NORMAL 	= "UI_Button";
	/// <summary>
	/// Assigned as normalSprite to the button whose GameObject name equals the picked key; every
	/// other button gets BUTTON_SPRITE_NORMAL.
	/// </summary>
	private const string BUTTON_SPRITE_SELECTED 	= "UI_Button_Light_Green";
	
	/// <summary>
	/// Keys are button GameObject names and also the names OnButtonClicked receives; every entry
	/// sorts in DESCENDING order, and names missing here are ignored by SetSelectedButton.
	/// </summary>
	private static readonly Dictionary<string, KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>> PARAMS = new Dictionary<string, KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>>() {
		{ "SortByRecentButton", 		new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.SLOT_ID, ProfileRoster.SortingOrder.DESCENDING) },
		{ "SortByElementButton", 		new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.ELEMENTAL, ProfileRoster.SortingOrder.DESCENDING) },
		{ "SortByRarityButton", 		new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.TIER, ProfileRoster.SortingOrder.DESCENDING) },
		{ "SortByLevelButton", 			new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.LEVEL, ProfileRoster.SortingOrder.DESCENDING) },
		{ "SortByHitPointsButton", 		new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.HIT_POINTS, ProfileRoster.SortingOrder.DESCENDING) },
		{ "SortByAttackButton", 		new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.DAMAGE, ProfileRoster.SortingOrder.DESCENDING) },
		{ "SortByPriceButton", 			new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.PRICE, ProfileRoster.SortingOrder.DESCENDING) },
		{ "SortByUpgradeXPButton", 		new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.UPGRADE_XP_WORTH, ProfileRoster.SortingOrder.DESCENDING) },
		{ "SortByCriticalChanceButton", 	new KeyValuePair<ProfileRoster.SortingMethod, ProfileRoster.SortingOrder>(ProfileRoster.SortingMethod.CRITICAL_CHANCE, ProfileRoster.SortingOrder.DESCENDING) }
	};

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// State
	private ProfileRoster.SortingMethod 	m_initialSortingMethod;
	/// <summary>
	/// Recorded in OnShow so that Escape and CloseButton can undo the live re-sorting done by each
	/// selection.
	/// </summary>
	private ProfileRoster.SortingOrder 	m_initialSortingOrder;

	// References
	private List<UIButton> m_buttons = null;

	// Misc
	private bool m_changed = false;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	protected override void OnInit() {
		// Get references to UI stuff
		m_buttons = new List<UIButton>(PARAMS.Count);
		foreach(string key in PARAMS.Keys) {
			// Expects a child with each key's name that holds a UIButton; m_buttons is only
			// iterated, never indexed, so its order does not matter.
			m_buttons.Add(Utils.FindGameObject(transform, key).GetComponent<UIButton>());
		}
	}

	/// <summary>
	/// A popup is opened.
	/// </summary>
	/// <param name="_params">Params.</param>
	protected override void OnShow(string[] _params) {
        // Cache initial sorting method
        m_initialSortingMethod = Profile.Instance.roster.sortingMethod;
        // Must be recorded before the loop below, because SetSelectedButton re-sorts the roster.
        m_initialSortingOrder = Profile.Instance.roster.sortingOrder;

		// Reset changed flag
		m_changed = false;

		// Restore selected button
		foreach(string key in PARAMS.Keys) {
			// Matches on method only, so the first key with the current method is highlighted; for
			// example, a roster sorted by LEVEL lights SortByLevelButton. With no match, no button
			// is highlighted.
			if(Profile.Instance.roster.sortingMethod == PARAMS[key].Key) {
				// Besides highlighting, this re-sorts by that entry's method in descending order
				// and sets m_changed.
				SetSelectedButton(key);
				break;
			}
		}

        // Analytics: Report screen called
        AnalyticsManager.Instance.Report(
            "sort-roster-popup-shown",
            new Dictionary<string, string> {
                { "sortingMethod",          Profile.Instance.roster.sortingMethod.ToString().ToLower() },
                { "screenID",       MenuManager.Instance.currentScreenName }
            }
        );
    }

	/// <summary>
	/// Called when the popup has been hidden.
	/// </summary>
	protected override void OnHide() {}

	protected override void OnUpdate() {
		// Escape!
		if(Input.GetKeyDown(KeyCode.Escape)) {
            // Restore initial roster sorting
            Profile.Instance.roster.Sort(m_initialSortingMethod, m_initialSortingOrder);

			if(m_callback != null) {
				m_callback(true, null);
			}
			m_popupManager.Back();
			// Raised so listeners see Escape the same way as a CloseButton press.
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}

	/// <summary>
	/// One of the main buttons has been pressed
	/// </summary>
	protected override void OnButtonClicked(string _name) {
		// Which button?
		switch(_name) {
			case "ConfirmButton": {
				if(m_callback != null) {
					// The first argument is the inverse of m_changed, so it is false once any
					// SetSelectedButton call has been accepted since OnShow.
					m_callback(!m_changed, null);
				}
				m_popupManager.Back();
			} break;

			// Discards the selection by re-applying the sort recorded in OnShow before notifying
			// the callback.
			case "CloseButton": {
                // Restore initial roster sorting
                Profile.Instance.roster.Sort(m_initialSortingMethod, m_initialSortingOrder);

				if(m_callback != null) {
					m_callback(true, null);
				}
				m_popupManager.Back();
			} break;

			// Every other name goes to SetSelectedButton, which returns early for names not in
			// PARAMS.
			default: {
				// Toggle button?
				SetSelectedButton(_name);
			} break;
		}
	}

	/// <summary>
	/// Selectes the specified button and deselect the rest.
	/// </summary>
	/// <param name="_name">Name.</param>
	private void SetSelectedButton(string _name) {
		// If not a selectable, stop here
		if(!PARAMS.ContainsKey(_name)) return;

		// Set flag
		m_changed = true;

		// Swap buttons
		foreach(UIButton btn in m_buttons) {
			// Compares against the GameObject name, which is the PARAMS key the button was found
			// by in OnInit.
			btn.normalSprite = (btn.name == _name) ? BUTTON_SPRITE_SELECTED : BUTTON_SPRITE_NORMAL;
        }

        // Change local profile roster sorting
        Profile.Instance.roster.Sort(PARAMS[_name].Key, PARAMS[_name].Value);
    }
}

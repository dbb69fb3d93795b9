/*
 * Builds and fills one row of a reward preview popup from a reward tier. Create instantiates the
 * prefab under a parent, attaches this component and calls Init. Init binds the child widgets by
 * name, spawns three reward slots into the grid and leaves the row inactive. Show picks a medal
 * layout when a tier starts at place one to three, and a "top N" text layout otherwise. It then
 * fills or hides each slot, asks the grid to reposition and activates the row, while Hide only
 * deactivates it.
 */
using System;
using UnityEngine;

[SelectionBase]
public class SoloRaidsRewardsPreviewPopupElement : MonoBehaviour {

	private const float REWARD_ELEMENT_SCALE = 1.1f;
	/// <summary>
	/// Fixed slot count: rewards past this index in a tier are never shown, and a tier with fewer
	/// rewards leaves the trailing slots hidden.
	/// </summary>
	private const int MAX_REWARDS = 3;

	/// <summary>
	/// Both arrays are indexed by place minus one, so they must keep exactly three entries in step
	/// with the medal cases 1 to 3.
	/// </summary>
	private static readonly string[] PLACE_ICON_NAMES = new string[] { "UI_Leaderboards_Place_01", "UI_Leaderboards_Place_02", "UI_Leaderboards_Place_03" };
	private static readonly string[] PLACE_STRING_IDS = new string[] { "POPUP_SOLO_RAIDS_REWARDS_POPUP_FIRST_PLACE", "POPUP_SOLO_RAIDS_REWARDS_POPUP_SECOND_PLACE", "POPUP_SOLO_RAIDS_REWARDS_POPUP_THIRD_PLACE" };

	#region Config
	private const string PREFAB_PATH = "Prefabs/UI/General/SoloRaidsRewardsPreviewPopupElement";
	#endregion

	#region Runtime
	private GameObject m_placeContainerMedal = null;
	private UILabel m_placeTextLabelMedal = null;
	private UILabel m_placeIndexLabel = null;
	private UISprite m_placeIcon = null;

	private GameObject m_placeContainerNormal = null;
	private UILabel m_placeTextLabelNormal = null;

	private UIGrid m_rewardsGrid = null;
	private MenuEventReward[] m_rewards = null;
	#endregion

	#region Factory
	public static SoloRaidsRewardsPreviewPopupElement Create(Transform parent) {
		GameObject go = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		SoloRaidsRewardsPreviewPopupElement result = go.AddComponent<SoloRaidsRewardsPreviewPopupElement>();
		result.Init();

		return result;
	}
	#endregion

	#region Interface
	public void Show(GameSparks.RewardTier rewardTier) {
		// A missing or empty tier hides the whole row rather than showing it with no rewards.
		if(rewardTier == null || rewardTier.rewards == null || rewardTier.rewards.Count <= 0) {
			Hide();
			return;
		}

		// Only the tier's starting place picks the layout. For example, a tier from 4 to 10 falls
		// to default and formats the top text with 10.
		switch(rewardTier.from) {
			case 1:
			case 2:
			case 3: {
				m_placeTextLabelMedal.text = StringManager.Instance.GetString(PLACE_STRING_IDS[rewardTier.from - 1]);
				m_placeIndexLabel.text = string.Format("{0}.", rewardTier.from);
				m_placeIcon.spriteName = PLACE_ICON_NAMES[rewardTier.from - 1];
				m_placeContainerMedal.SetActive(true);
				m_placeContainerNormal.SetActive(false);
			} break;

			default: {
				m_placeTextLabelNormal.text = string.Format(StringManager.Instance.GetString("POPUP_SOLO_RAIDS_REWARDS_POPUP_TOP_FORMAT"), rewardTier.to);
				m_placeContainerMedal.SetActive(false);
				m_placeContainerNormal.SetActive(true);
			} break;
		}

		// Rewards!
		for(int i = 0; i < m_rewards.Length; i++) {
			// These checks run for each slot, so a short list or a null entry hides that slot
			// instead of indexing out of range.
			if(rewardTier.rewards == null || rewardTier.rewards.Count <= i || rewardTier.rewards[i] == null) {
				m_rewards[i].Hide();
			} else {
				m_rewards[i].Show(new RewardDisplayProperties(rewardTier.rewards[i]));
			}
		}

		// All done!
		m_rewardsGrid.repositionNow = true;
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
	#endregion

	#region Internal
	private void Init() {
		// Internal references
		Utils.BindGameObject(ref m_placeContainerMedal, "PlaceContainerMedal", transform);
		Utils.BindComponent<UILabel>(ref m_placeTextLabelMedal, "PlaceTextLabelMedal", transform);
		Utils.BindComponent<UILabel>(ref m_placeIndexLabel, "PlaceIndexLabel", transform);
		Utils.BindComponent<UISprite>(ref m_placeIcon, "PlaceIcon", transform);
		Utils.BindGameObject(ref m_placeContainerNormal, "PlaceContainerNormal", transform);
		Utils.BindComponent<UILabel>(ref m_placeTextLabelNormal, "PlaceTextLabelNormal", transform);

		Utils.BindComponent<UIGrid>(ref m_rewardsGrid, "RewardsGrid", transform);
		m_rewards = new MenuEventReward[MAX_REWARDS];
		for(int i = 0; i < m_rewards.Length; i++) {
			m_rewards[i] = MenuEventReward.Create(m_rewardsGrid.transform);
			// The scale is applied after Create has parented the slot under the grid.
			m_rewards[i].transform.localScale = Vector3.one * REWARD_ELEMENT_SCALE;
		}
		m_rewardsGrid.repositionNow = true;

		// Hide at first
		gameObject.SetActive(false);
	}
	#endregion
}

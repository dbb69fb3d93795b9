/*
 * Shows one mission as a row in a popup. Create instantiates the prefab, adds this component and
 * runs Init, which binds the child widgets, creates a reward widget under the reward locator and
 * wires every child button to the claim callback. Show fills the labels, progress bar, reward and
 * completed marker from a Mission, or hides the row when the mission is null. Hide clears the
 * stored mission and deactivates the row, so the mission property returns null afterwards.
 */
using UnityEngine;

[SelectionBase]
public class MissionsPopupElement : MonoBehaviour {
	public delegate void ClaimCallback(MissionsPopupElement element);

	private const string PREFAB_PATH = "Prefabs/UI/General/MissionsPopupElement";

	private Mission m_mission;

	private UILabel m_titleLabel;
	private UILabel m_descriptionLabel;
	private Transform m_rewardLocator;
	private GameObject m_progressBarContainer;
	private UISprite m_progressBarFill;
	private UILabel m_progressBarLabel;
	private GameObject m_completeContainer;

	private MenuMissionReward m_reward;

	private ClaimCallback m_claimCallback;

	public static MissionsPopupElement Create(Transform parent, ClaimCallback claimCallback) {
		// Instantiate object
		GameObject go = Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		// Get script and initialize
		MissionsPopupElement newObject = go.AddComponent<MissionsPopupElement>();
		newObject.Init(claimCallback);

		// Done!
		return newObject;
	}

	public void Show(Mission mission) {
		// Save mission
		m_mission = mission;

		// Hide if mission is null
		if (m_mission == null) {
			Hide();
			return;
		}

		// Pass data to components
		m_titleLabel.text = StringManager.Instance.GetString(m_mission.titleStringId);
		m_descriptionLabel.text = StringManager.Instance.GetString(m_mission.descriptionStringId);

		// The bar is shown only when the required amount is positive, which also keeps the later
		// division from dividing by zero.
		if (mission.GetRequiredCompletion() > 0) {
			// Aux vars
			float requiredCompletion = (float)mission.GetRequiredCompletion(),
				      currentCompletion = Mathf.Clamp((float)mission.GetCurrentCompletion(), 0, requiredCompletion);

			// If the mission is completed, ensure the counter is full (in case completionArgcount doesn't match requiredCompletion)
			if (mission.state == Mission.State.COMPLETED)
				currentCompletion = requiredCompletion;

			// Update progress fill image and label
			m_progressBarFill.fillAmount = Mathf.Clamp01(currentCompletion / requiredCompletion);
			// For example, current 7.6 of required 10 gives a fill of 0.76 and the label "8/10"; a
			// current value above 10 is clamped to 10 first.
			m_progressBarLabel.text = string.Format("{0:n0}/{1:n0}", Mathf.RoundToInt(currentCompletion), Mathf.RoundToInt(requiredCompletion));

			// Show its visibility
			m_progressBarContainer.SetActive(true);
		} else {
			m_progressBarContainer.SetActive(false);
		}

		m_reward.Show(mission.rewardId);

		// The completed marker follows only the COMPLETED state, independent of the progress
		// numbers.
		m_completeContainer.SetActive(mission.state == Mission.State.COMPLETED);

		gameObject.SetActive(true);
	}

	public void Hide() {
		m_mission = null;
		gameObject.SetActive(false);
	}

	public Mission mission {
		get { return m_mission; }
	}

	private void Init(ClaimCallback claimCallback) {
		m_claimCallback = claimCallback;
		Utils.BindComponent(ref m_titleLabel, "TitleLabel", transform);
		Utils.BindComponent(ref m_descriptionLabel, "DescriptionLabel", transform);
		Utils.BindTransform(ref m_rewardLocator, "RewardLocator", transform);
		Utils.BindGameObject(ref m_progressBarContainer, "ProgressBarContainer", transform);
		Utils.BindComponent(ref m_progressBarFill, "ProgressBarFill", transform);
		Utils.BindComponent(ref m_progressBarLabel, "ProgressBarLabel", transform);
		Utils.BindGameObject(ref m_completeContainer, "CompleteContainer", transform);

		m_reward = MenuMissionReward.Create(m_rewardLocator);

		// Every UIButton under the row, including inactive ones, reports a claim through the same
		// callback.
		foreach (UIButton button in GetComponentsInChildren<UIButton>(true)) {
			button.onClick.Add(new EventDelegate(OnClaimButtonClicked));
		}
	}

	private void OnClaimButtonClicked() {
		if (m_claimCallback != null) {
			m_claimCallback(this);
		}
	}
}

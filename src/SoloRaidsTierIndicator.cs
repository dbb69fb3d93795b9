/*
 * Shows one tier marker as locked, current or complete, by comparing its own index with the
 * current tier's index.
 */
using UnityEngine;

public class SoloRaidsTierIndicator : MonoBehaviour {
	private const string PREFAB_PATH = "Prefabs/UI/General/SoloRaidsTierIndicator";

	private int m_index;
	private GameObject m_lockedContainer;
	private GameObject m_currentContainer;
	private GameObject m_completeContainer;

	public static SoloRaidsTierIndicator Create(Transform parent, int index) {
		GameObject obj = (GameObject)GameObject.Instantiate((GameObject)Utils.GetResource(PREFAB_PATH, true));
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;

		SoloRaidsTierIndicator indicator = obj.AddComponent<SoloRaidsTierIndicator>();
		indicator.Init(index);
		return indicator;
	}

	public void Refresh() {
		// Example: with current tier index 1, indicator 0 shows complete, indicator 1 shows
		// current and indicator 2 shows locked.
		int currentTierIndex = LevelManager.Instance.soloRaids.currentTier.index;
		m_currentContainer.SetActive(currentTierIndex == m_index);
		m_lockedContainer.SetActive(currentTierIndex < m_index);
		m_completeContainer.SetActive(currentTierIndex > m_index);
	}

	private void Init(int index) {
		m_index = index;

		Utils.BindGameObject(ref m_lockedContainer, "LockedContainer", transform);
		Utils.BindGameObject(ref m_currentContainer, "CurrentContainer", transform);
		Utils.BindGameObject(ref m_completeContainer, "CompleteContainer", transform);

		// Every label under the indicator, inactive ones included, shows the number counted from
		// one, so index 0 reads 1.
		foreach (UILabel indexLabel in GetComponentsInChildren<UILabel>(true)) { indexLabel.text = string.Format("{0}", index + 1); }
	}
}

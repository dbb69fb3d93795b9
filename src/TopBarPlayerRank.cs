/*
 * Shows the player's rank, 1-based, with a bar filled by XP toward the next rank. The values are
 * read from Profile and PlayerRankManager each time Refresh runs, after Init has bound the label
 * and sprite.
 */
using UnityEngine;

public class TopBarPlayerRank : MonoBehaviour {
	private UILabel m_rankLabel;
	private UISprite m_fill;

    /// <summary>
    /// Init this instance.
    /// </summary>
	public void Init() {
		Utils.BindComponent(ref m_rankLabel, "RankLabel", transform);
		Utils.BindComponent(ref m_fill, "ProgressFill", transform);
	}
	
    /// <summary>
    /// Refresh the component.
    /// </summary>
	public void Refresh() {
		// Does nothing until Init has bound both widgets.
		if(m_rankLabel == null || m_fill == null) return;

		// Values
		m_rankLabel.text = string.Format("{0}", Profile.Instance.player.rank + 1);
		// At the last rank or beyond, the bar is simply full.
		if(Profile.Instance.player.rank >= PlayerRankManager.Instance.ranks.Length - 1) {
			m_fill.fillAmount = 1f;
		} else {
			// The fill is xp divided by the current rank entry's xp: 150 of 300 gives 0.5.
			m_fill.fillAmount = (float)Profile.Instance.player.xp / (float)PlayerRankManager.Instance.ranks[ Profile.Instance.player.rank ].xp;
		}
	}

    //////////////////////////////////////////////////////////////////////////////////////
    // EVENTS                                                                           //
    //////////////////////////////////////////////////////////////////////////////////////
	public void OnEnable() {
	}
	
    //////////////////////////////////////////////////////////////////////////////////////
	public void OnDisable() {
	}
	
    //////////////////////////////////////////////////////////////////////////////////////
	public void Update() {}

}

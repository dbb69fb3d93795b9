/*
 * Fills the top bar with the player's rank, progress bar and portrait. Nothing here updates on its
 * own, so Refresh must be called after Init and again whenever the profile changes.
 */
using UnityEngine;


public class TopBarPlayerProfile : MonoBehaviour {
	private UILabel m_rankLabel;
	private UISprite m_fill;
	private UITexture m_portrait;


	public void Init()
	{
		Utils.BindComponent<UILabel>(ref m_rankLabel, "RankLabel", transform);
		Utils.BindComponent<UISprite>(ref m_fill, "ProgressFill", transform);
		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
	}

	public void Refresh()
	{
		if (m_rankLabel == null || m_fill == null || m_portrait == null)
		{
			return;
		}

		// The rank is stored zero-based, so rank 0 is displayed as 1.
		m_rankLabel.text = string.Format("{0}", Profile.Instance.player.rank + 1);

		// At the last entry of the ranks array the bar is drawn full, since there is no next rank
		// to measure against.
		if (Profile.Instance.player.rank >= PlayerRankManager.Instance.ranks.Length - 1)
		{
			m_fill.fillAmount = 1.0f;
		}
		else
		{
			// Progress is the player's xp over the xp of the current rank's entry; e.g. 150 xp
			// against 600 gives 0.25.
			m_fill.fillAmount = (float)Profile.Instance.player.xp / (float)PlayerRankManager.Instance.ranks[Profile.Instance.player.rank].xp;
		}

		// An empty portrait id, or one PetManager has no properties for, falls back to the default
		// portrait.
		if (string.IsNullOrEmpty(Profile.Instance.player.portrait) || PetManager.Instance.GetProperties(Profile.Instance.player.portrait) == null)
		{
			m_portrait.mainTexture = Utils.GetResource("UI/Portraits/Pet_Portrait_Default", true) as Texture2D;
		}
		else
		{
			m_portrait.mainTexture = Utils.GetResource(PetManager.Instance.GetProperties(Profile.Instance.player.portrait).resources.portrait, true) as Texture2D;
		}
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	public void Update()
	{
	}
}

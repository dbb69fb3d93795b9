/*
 * Popup that shows the player's rank, XP progress toward the next rank and the current stamina,
 * roster and revive caps from the profile. OnInit binds the labels once, and OnShow fills them
 * from Profile and PlayerRankManager each time the popup opens. Escape and the close button both
 * report true to the popup callback before going back.
 */
using UnityEngine;

public class PlayerRankPopup : PopupBase
{
    // References to Prefab stuff
    private UILabel m_rankLabel;
    private UILabel m_xpLabel;
    private UISprite m_fill;
    private UILabel m_staminaLabel;
    private UILabel m_rosterLabel;
    private UILabel m_revivesLabel;
    private UILabel m_nextRankLabel;
    private GameObject m_nextRankContainer;

    #region Overridden from PopupBase

    protected override void OnInit()
    {
        Utils.BindComponent<UILabel>(ref m_rankLabel, "RankLabel", transform);
        Utils.BindComponent<UILabel>(ref m_xpLabel, "XPLabel", transform);
        Utils.BindComponent<UISprite>(ref m_fill, "ProgressBarFill", transform);
        Utils.BindComponent<UILabel>(ref m_staminaLabel, "StaminaValueLabel", transform);
        Utils.BindComponent<UILabel>(ref m_rosterLabel, "RosterValueLabel", transform);
        Utils.BindComponent<UILabel>(ref m_revivesLabel, "RevivesValueLabel", transform);
        Utils.BindComponent<UILabel>(ref m_nextRankLabel, "NextRankLabel", transform);
        Utils.BindGameObject(ref m_nextRankContainer, "NextRankContainer", transform);
    }

    protected override void OnShow( string[] param )
    {
        // Rank
        m_rankLabel.text = string.Format("{0}", Profile.Instance.player.rank + 1);

        // Rank Progress
        if (Profile.Instance.player.rank >= PlayerRankManager.Instance.ranks.Length - 1)
        {
            // Show a full bar and "MAX RANK"
            m_fill.fillAmount = 1f;
            m_xpLabel.text = StringManager.Instance.GetString("GENERAL_PET_LEVEL_MAX");
            m_nextRankContainer.SetActive(false);
        }
        else
        {
            // ranks[rank].xp is the XP needed to reach the next rank. With xp 250 and a threshold
            // of 1000, the fill is 0.25, the label reads "250/1,000" and the next-rank label reads
            // "750".
            m_fill.fillAmount = (float)Profile.Instance.player.xp / (float)PlayerRankManager.Instance.ranks[Profile.Instance.player.rank].xp;
            m_xpLabel.text = string.Format("{0:n0}/{1:n0}", Profile.Instance.player.xp, PlayerRankManager.Instance.ranks[Profile.Instance.player.rank].xp);
            m_nextRankLabel.text = string.Format("{0:n0}", PlayerRankManager.Instance.ranks[Profile.Instance.player.rank].xp - Profile.Instance.player.xp);
            m_nextRankContainer.SetActive(true);
        }

        // Player Stats
        m_staminaLabel.text = string.Format("{0:n0}", Profile.Instance.player.staminaCap);
        m_rosterLabel.text = string.Format("{0:n0}", Profile.Instance.player.rosterCapacity);
        m_revivesLabel.text = string.Format("{0:n0}", Profile.Instance.player.reviveCap);
    }

    /// <summary>
    /// Nothing to release: all fields are bound once in OnInit and reused.
    /// </summary>
    protected override void OnHide() {}

    protected override void OnUpdate()
    {
        // The Escape key behaves exactly like the close button: callback with true, then back.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (m_callback != null)
                m_callback(true, null);
            m_popupManager.Back();
        }
    }
	
    protected override void OnButtonClicked( string name )
    {
        // Only "CloseButton" is handled; clicks from any other named button are ignored.
        switch (name)
        {
            case "CloseButton":
                if (m_callback != null)
                    m_callback(true, null);
                m_popupManager.Back();
                break;
        }
	}

    #endregion
}

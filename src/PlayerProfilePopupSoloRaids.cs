using UnityEngine;

/// <summary>
/// Solo raids profile popup has the following information on it
/// 
///    * Best Score
///    * Best Position
///    * Best Tier
/// </summary>
public class PlayerProfilePopupSoloRaids : MonoBehaviour
{
    // Data
    UILabel m_scoreLabel;
    UILabel m_positionLabel;
    UILabel m_tierLabel;

    /// <summary>
    /// Initializes data
    /// </summary>
    public void Init()
    {
        // Show uses these labels, so Init must run first.
        Utils.BindComponent<UILabel>(ref m_scoreLabel, "ScoreValueLabel", transform);
        Utils.BindComponent<UILabel>(ref m_positionLabel, "PositionValueLabel", transform);
        Utils.BindComponent<UILabel>(ref m_tierLabel, "TierValueLabel", transform);
    }

    /// <summary>
    /// Attempts to show the profile popup (if a profile is given)
    /// </summary>
    public void Show(bool isSelf, PublicProfile profile)
    {
        // A null profile leaves the labels and the popup's visibility unchanged.
        if (profile == null)
        {
            return;
        }

        // n0 adds group separators and no decimals, e.g. 1234567 becomes "1,234,567" under the
        // current culture.
        m_scoreLabel.text = string.Format("{0:n0}", profile.soloRaidsBestScore);
        m_positionLabel.text = string.Format("{0:n0}", profile.soloRaidsBestPosition);
        // The shown tier is one more than the stored value, so a stored 0 displays as 1.
        m_tierLabel.text = string.Format("{0:n0}", profile.soloRaidsBestTier + 1);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the popup
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Shows a fulfilled clan gift request, its reward and who contributed to it, and lets the player
 * claim it. OnShow fetches the current fulfilled request from ClanGiftManager and closes at once
 * if there is none. Claiming goes through SetState: CLAIMING calls ClaimFulfilled, and the
 * callback either returns to IDLE and shows the next fulfilled request, or enters ERROR, which
 * closes the popup after 3 seconds. The claim button is visible only in IDLE.
 */
using UnityEngine;

public class ClanGiftReceivedPopup : PopupBase
{

    //
    // Enums
    //

    enum State
    {

        IDLE,
        CLAIMING,

        ERROR
    }

    //
    // Members
    //

    State m_state;
    /// <summary>
    /// Seconds since the last SetState; only the ERROR state reads it.
    /// </summary>
    float m_timer;

    UISprite m_gachaTokenIcon;
    UISprite m_materialIcon;
    GameObject m_counterContainer;
    UILabel m_counterLabel;
    UILabel m_contributorsLabel;
    UIButton m_claimButton;

    /// <summary>
    /// The request currently shown; it is replaced after each successful claim and is null once
    /// none remain.
    /// </summary>
    ClanGiftRequest m_fulfilledRequest;

    //
    // PopupBase Overrides
    //

    protected override void OnInit()
    {

        Utils.BindComponent<UISprite>(ref m_gachaTokenIcon, "GachaTokenIcon", transform);
        Utils.BindComponent<UISprite>(ref m_materialIcon, "MaterialIcon", transform);
        Utils.BindGameObject(ref m_counterContainer, "CounterContainer", transform);
        Utils.BindComponent<UILabel>(ref m_counterLabel, "CounterLabel", transform);
        Utils.BindComponent<UILabel>(ref m_contributorsLabel, "ContributorsLabel", transform);
        Utils.BindComponent<UIButton>(ref m_claimButton, "ClaimButton", transform);
    }

    protected override void OnShow(string[] param)
    {

        m_fulfilledRequest = ClanGiftManager.Instance.GetFulfilled();
        if (m_fulfilledRequest == null)
        {

            // With nothing to claim, the popup goes back and reports a cancel.
            m_popupManager.Back();

            if (m_callback != null)
            {
                m_callback(true, null);
            }
            return;
        }

        // The content is filled before SetState shows the claim button.
        Refresh();

        AnalyticsManager.Instance.Report("clan-gift-received-popup-shown");
        SetState(State.IDLE);
    }

    protected override void OnHide()
    {
    }

    protected override void OnUpdate()
    {

        m_timer += Time.unscaledDeltaTime;

        switch (m_state)
        {

            case State.IDLE:
            {
                break;
            }

            case State.CLAIMING:
            {
                break;
            }

            case State.ERROR:
            {

                // After 3 seconds on the error, the popup goes back and reports a cancel.
                if (m_timer >= 3.0f)
                {

                    m_popupManager.Back();

                    if (m_callback != null)
                    {
                        m_callback(true, null);
                    }
                }
                break;
            }
        }
    }

    protected override void OnButtonClicked(string name)
    {

        // Clicks are ignored outside IDLE, so a claim cannot start again while one is running or
        // after an error.
        if (m_state != State.IDLE)
        {
            return;
        }

        switch (name)
        {

            case "ClaimButton":
            {

                SetState(State.CLAIMING);
                break;
            }
        }
    }

    //
    // Private Methods
    //

    void Refresh()
    {

        // Evolution materials show the material sprite and the amount; gacha tokens show only the
        // token icon without a counter. Any other type changes no visibility.
        switch (m_fulfilledRequest.requestedGift.type)
        {

            case ClanGift.Type.EVOLUTION_MATERIAL:
            {

                // If the material id has no properties, the sprite keeps its previous name but is
                // still shown.
                if (EvolutionMaterialManager.Instance.GetProperties(m_fulfilledRequest.requestedGift.param) != null)
                {
                    m_materialIcon.spriteName = EvolutionMaterialManager.Instance.GetProperties(m_fulfilledRequest.requestedGift.param).menuImage;
                }
                m_materialIcon.gameObject.SetActive(true);
                m_gachaTokenIcon.gameObject.SetActive(false);

                m_counterLabel.text = m_fulfilledRequest.requestedGift.amount.ToString();
                m_counterContainer.gameObject.SetActive(true);
                break;
            }

            case ClanGift.Type.GACHA_TOKEN:
            {

                m_materialIcon.gameObject.SetActive(false);
                m_gachaTokenIcon.gameObject.SetActive(true);

                m_counterContainer.gameObject.SetActive(false);
                break;
            }
        }

        System.Text.StringBuilder tempBuilder = new System.Text.StringBuilder();
        if (m_fulfilledRequest.contributors != null)
        {
            for (int i = 0; i < m_fulfilledRequest.contributors.Count; i++)
            {

                ClanGiftRequest.Contributor contributor = m_fulfilledRequest.contributors[i];
                // Null entries, blank names and zero counts are skipped; each remaining
                // contributor adds one line from the localized format, with the name and the count
                // as arguments.
                if (contributor != null
                    && string.IsNullOrEmpty(contributor.playerDisplayName) == false
                    && contributor.contributionCount > 0)
                {

                    tempBuilder.AppendLine(string.Format(StringManager.Instance.GetString("POPUP_CLAN_GIFT_RECEIVED_CONTRIBUTION_FORMAT"),
                        contributor.playerDisplayName, contributor.contributionCount));
                }
            }
        }
        // With no contributors listed, the label is cleared.
        m_contributorsLabel.text = tempBuilder.ToString();
    }

    void OnGiftClaimed(bool success, ClanGiftRequest request)
    {

        if (success == true)
        {

            // IDLE is entered first, which hides the overlays and restores the button before the
            // next request is looked up.
            SetState(State.IDLE);
            m_fulfilledRequest = ClanGiftManager.Instance.GetFulfilled();
            if (m_fulfilledRequest == null)
            {

                // Once every fulfilled request is claimed, the popup closes with a callback that
                // is not cancelled; otherwise it stays open and shows the next request.
                m_popupManager.Back();
                if (m_callback != null)
                {
                    m_callback(false, null);
                }
            }
            else
            {
                Refresh();
            }
        }
        else
        {
            SetState(State.ERROR);
        }
    }

    //
    // State
    //

    void SetState(State state)
    {

        m_state = state;
        m_timer = 0.0f;

        switch (m_state)
        {

            case State.IDLE:
            {

                MenuConnectingOverlay.Instance.Hide();
                MenuErrorOverlay.Instance.Hide();
                m_claimButton.gameObject.SetActive(true);
                break;
            }

            case State.CLAIMING:
            {

                MenuConnectingOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_CLAN_GIFT_RECEIVED_CLAIMING_TEXT"));
                MenuErrorOverlay.Instance.Hide();
                m_claimButton.gameObject.SetActive(false);

                // ClaimFulfilled answers through OnGiftClaimed.
                ClanGiftManager.Instance.ClaimFulfilled(this.OnGiftClaimed);
                break;
            }

            case State.ERROR:
            {

                MenuConnectingOverlay.Instance.Hide();
                MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_CLAN_GIFT_RECEIVED_CLAIMING_ERROR_TITLE"),
                    StringManager.Instance.GetString("POPUP_CLAN_GIFT_RECEIVED_CLAIMING_ERROR_TEXT"));
                // The claim button stays hidden in ERROR, because OnUpdate closes the popup 3
                // seconds later.
                m_claimButton.gameObject.SetActive(false);
                break;
            }
        }
    }
}

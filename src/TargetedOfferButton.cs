/*
 * Shows a button for the manager's available targeted offer, with the store item's icon and a
 * countdown to the offer's end date. Show picks the offer and enters PENDING, which looks up the
 * store item and starts the icon download. Update waits for the download to finish before entering
 * SHOWING, keeps the timer label current, and hides the button once the offer has expired. Init
 * must run first, because it binds the child objects that every state uses.
 */
using System;
using UnityEngine;

public class TargetedOfferButton : MonoBehaviour 
{
    private enum State
    {
        HIDDEN,
        PENDING,    // when button is instantiated, we wait for the UI elements to be ready
        SHOWING
    }

    private GameObject m_buttonContainer;
    private GameObject m_timerContainer;
    private UILabel m_timerLabel;
    private MenuTextureFromHatch m_itemIconFromHatch;

    private State m_state;
    private TargetedOffer m_targetedOffer;
    private StoreItem m_item;

    public void Init()
    {
        Utils.BindGameObject(ref m_buttonContainer, "TargetedOfferButtonContainer", transform);
        Utils.BindGameObject(ref m_timerContainer, "TimerContainer", m_buttonContainer.transform);
        Utils.BindComponent<UILabel>(ref m_timerLabel, "TimerLabel", m_timerContainer.transform);
        Utils.BindComponent<MenuTextureFromHatch>(ref m_itemIconFromHatch, "ItemIcon", m_buttonContainer.transform);

        SetState(State.HIDDEN);
    }

    public void Show()
    {
        m_targetedOffer = TargetedOffersManager.Instance.availableTargetedOffer;

        if(m_targetedOffer == null || string.IsNullOrEmpty(m_targetedOffer.productId))
        {
            SetState(State.HIDDEN);
        }
        else
        {
            SetState(State.PENDING);
        }
    }

    public void Hide()
    {
        SetState(State.HIDDEN);
    }

    public void Update()
    {
        switch(m_state)
        {
            case State.HIDDEN: break;
            case State.PENDING: 
                {
                    RefreshTimerLabel();
                    if(m_itemIconFromHatch.done)
                    {
                        SetState(State.SHOWING);
                    }
                    break;
                }
            case State.SHOWING: 
                {
                    // Expiry is found by polling the offer's state every frame, not through an
                    // event.
                    if(m_targetedOffer != null && m_targetedOffer.state == TargetedOffer.State.EXPIRED)
                    {
                        SetState(State.HIDDEN);
                    }
                    else
                    {
                        RefreshTimerLabel();
                    }
                    break;
                }
        }
    }

    private void SetState(State state)
    {
        m_state = state;

        switch(m_state)
        {
            case State.HIDDEN: 
                {
                    m_buttonContainer.SetActive(false);
                    break;
                }

            case State.PENDING:
                {
                    // The item is looked up as a CREDITS store item; when it is missing or has no
                    // small icon path, the button falls back to HIDDEN through a nested SetState.
                    m_item = StoreManager.Instance.GetItem(StoreItem.Type.CREDITS, m_targetedOffer.productId);
                    if(m_item != null && !string.IsNullOrEmpty(m_item.iconPathSmall))
                    {
                        m_buttonContainer.SetActive(true);
                        m_itemIconFromHatch.Download(m_item.iconPathSmall);
                        RefreshTimerLabel();
                    }
                    else
                    {
                        SetState(State.HIDDEN);
                    }
                    break;
                }

            case State.SHOWING: 
                {
                    m_buttonContainer.SetActive(true);
                    RefreshTimerLabel();
                    break;
                }
        }
    }

    /// <summary>
    /// Picks a format by the size of the remaining time. Example: 1 day 5 h left gives the days
    /// string with 1 and 5; 45 min 10 s left gives the minutes string with 45 and 10; an end date
    /// already passed shows 0 and 0.
    /// </summary>
    private void RefreshTimerLabel()
    {
        // Does nothing until the label is bound, the string table is initialized and the timer
        // container itself is active.
        if(m_timerLabel == null || !StringManager.Instance.initialized || !m_timerContainer.activeSelf)
            return;

        TimeSpan timeRemaining = m_targetedOffer.endDate - OnlineTimeManager.Instance.GetTime();
        // An AVAILABLE offer not yet seen still has DateTime.MinValue as its end date, so its
        // remaining time is negative and the label shows zero.
        if(timeRemaining.TotalSeconds <= 0)
        {
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_MINUTES"), 0, 0);
        }
        else if(timeRemaining.TotalDays >= 1)
        {
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_DAYS"), timeRemaining.Days, timeRemaining.Hours);
        }
        else if(timeRemaining.TotalHours >= 1)
        {
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_HOURS"), timeRemaining.Hours);
        }
        else
        {
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_MINUTES"), timeRemaining.Minutes, timeRemaining.Seconds);
        }
    }
}

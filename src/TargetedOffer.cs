/*
 * A single targeted offer, run as a state machine that goes from INITIAL through PENDING (waiting
 * for its activate conditions) and TRACKING (waiting for its completion conditions) to AVAILABLE,
 * SEEN and EXPIRED. Condition groups built from the XML call back into the offer when they match,
 * and those callbacks advance the state. On every change, SetState switches the groups on or off
 * and writes state, end date and condition progress to the player profile through SaveProgress.
 * Reset and LoadProgress read that profile entry back, so the offer resumes where it left off.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

public class TargetedOffer
{
    public enum State
    {
        INITIAL,
        PENDING,
        TRACKING,
        AVAILABLE,
        SEEN,
        EXPIRED
    }

    // The controllable FSA that represents the state logic of the targeted offer
    State m_state;

    // Targeted offer ID
    string m_id;

    // Item ID used to get the item from the Store
    string m_productId;

    // Duration, in days, of the targeted offer after being marked as seen
    int m_duration;

    // The date until which the offer is available for purchasing
    DateTime m_endDate;

    // The string ids for the title and the description of this offer
    string m_titleStringId;
    string m_descriptionStringId;

    /// <summary>
    /// Either group is null when its XML child is missing, and every use checks for null.
    /// </summary>
    GameConditionGroup m_activateConditions;
    GameConditionGroup m_completeConditions;

    /// <summary>
    /// If the file fails to load or has no TargetedOffer root, Load never runs and every field
    /// keeps its default.
    /// </summary>
    public TargetedOffer(string path)
    {
        XmlDocument xmlDoc;
        try
        {
            xmlDoc = Utils.GetXMLDocument(path);
        }
        catch (Exception)
        {
            return;
        }

        XmlNode offerNode = xmlDoc.SelectSingleNode("TargetedOffer");
        if(offerNode != null)
        {
            Load(offerNode);
        }
    }

    public TargetedOffer(XmlNode xml)
    {
        Load(xml);
    }

    private void Load(XmlNode xml)
    {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_productId = XMLHelper.GetAttributeString(xml, "productId", string.Empty);
        m_duration = XMLHelper.GetAttributeInt(xml, "duration", 0);
        // DateTime.MinValue marks an end date that is not set yet; MarkAsSeen or the profile
        // supplies the real one.
        m_endDate = DateTime.MinValue;
        m_titleStringId = XMLHelper.GetAttributeString(xml, "titleStringId", string.Empty);
        m_descriptionStringId = XMLHelper.GetAttributeString(xml, "descriptionStringId", string.Empty);

        XmlNode node = xml.SelectSingleNode("Activate");
        if(node != null)
        {
            m_activateConditions = new GameConditionGroup(node, OnActivateConditionsMatched);
        }
        else
        {
            m_activateConditions = null;
        }

        node = xml.SelectSingleNode("Conditions");
        if(node != null)
        {
            m_completeConditions = new GameConditionGroup(node, OnCompleteConditionsMatched);
        }
        else
        {
            m_completeConditions = null;
        }

        Reset();
    }

    /// <summary>
    /// Restores the offer from its profile entry, or starts it at INITIAL when there is no entry.
    /// Because SetState saves, even a fresh offer writes its INITIAL state to the profile here.
    /// </summary>
    public void Reset()
    {
        TargetedOfferEntry targetedOffer = Profile.Instance.targetedOffers.GetTargetedOffer(m_id);
        if(targetedOffer != null)
        {
            // for offers that expired, we don't need to restore the progress of the conditions
            if(targetedOffer.state != State.EXPIRED)
            {
                // Saved entries are applied only when the list is non-empty; an empty saved list
                // leaves the group with fresh progress.
                if(m_activateConditions != null && targetedOffer.activateConditions != null && targetedOffer.activateConditions.Count > 0)
                {
                    m_activateConditions.SetEntries(targetedOffer.activateConditions);
                }

                if(m_completeConditions != null && targetedOffer.completeConditions != null && targetedOffer.completeConditions.Count > 0)
                {
                    m_completeConditions.SetEntries(targetedOffer.completeConditions);
                }
            }

            m_endDate = targetedOffer.endDate;
            // The end date is restored before SetState, which saves it back to the profile
            // unchanged.
            SetState(targetedOffer.state);
        }
        else
        {
            SetState(State.INITIAL);
        }
    }
    
    /// <summary>
    /// Only PENDING and TRACKING do work: the active condition group is ticked here and reports a
    /// match through the callbacks.
    /// </summary>
    public void Update(float dt)
    {
        switch(m_state)
        {
            case State.PENDING:
                {
                    if(m_activateConditions != null)
                    {
                        m_activateConditions.Update(dt);
                    }
                    else
                    {
                        // Without activate conditions, an offer moves straight from PENDING to
                        // TRACKING on its first update.
                        SetState(State.TRACKING);
                    }
                    break;
                }

            case State.TRACKING:
                {
                    if(m_completeConditions != null)
                    {
                        m_completeConditions.Update(dt);
                    }
                    break;
                }
            
            case State.AVAILABLE: break;
            case State.SEEN: break;
            case State.EXPIRED: break;
        }
    }

    /// <summary>
    /// Only an INITIAL offer starts listening; a call in any other state is ignored.
    /// </summary>
    public void StartListening()
    {
        if(m_state == State.INITIAL)
        {
            SetState(State.PENDING);
        }
    }

    /// <summary>
    /// Moves PENDING to TRACKING and does nothing in any other state, so a late match cannot pull
    /// an offer back.
    /// </summary>
    public void Activate()
    {
        if(m_state == State.PENDING)
        {
            SetState(State.TRACKING);
        }
    }

    /// <summary>
    /// Switches both groups off without changing the state, so they stop progressing until
    /// ResumeOffer.
    /// </summary>
    public void PauseOffer()
    {
        if(m_activateConditions != null)
        {
            m_activateConditions.Deactivate();
        }

        if(m_completeConditions != null)
        {
            m_completeConditions.Deactivate();
        }
    }

    public void ResumeOffer()
    {
        // Re-entering the current state reruns its side effects, which switches on again the
        // groups that PauseOffer turned off in PENDING and TRACKING. In TRACKING it also raises
        // the started-tracking event again.
        SetState(m_state);
    }

    /// <summary>
    /// The event lets the manager take this offer as its available one; the profile is saved
    /// afterwards.
    /// </summary>
    public void MakeAvailable()
    {
        SetState(State.AVAILABLE);
        EventManager.RaiseOnTargetedOfferBecameAvailable(this);
        SaveProgress();
        Profile.Instance.Save();
    }

    /// <summary>
    /// Ignored unless the offer is AVAILABLE. The countdown starts here: at online time T with a
    /// duration of 3, the end date becomes T plus 3 days.
    /// </summary>
    public void MarkAsSeen()
    {
        if(m_state != State.AVAILABLE)
            return;

        m_endDate = OnlineTimeManager.Instance.GetTime().AddDays(m_duration);
        SetState(State.SEEN);
        SaveProgress();
        Profile.Instance.Save();
    }

    /// <summary>
    /// Works from any state; entering EXPIRED switches both groups off, and the event clears the
    /// manager's available offer.
    /// </summary>
    public void Expire()
    {
        SetState(State.EXPIRED);
        EventManager.RaiseOnTargetedOfferExpired(this);
        SaveProgress();
        Profile.Instance.Save();
    }

    /// <summary>
    /// Writes state and end date first with null condition lists, then writes condition progress in
    /// separate calls, skipping a group that is missing or returns no entries.
    /// </summary>
    public void SaveProgress()
    {
        Profile.Instance.targetedOffers.SetTargetedOffer(m_id, m_state, m_endDate, null, null);

        if(m_activateConditions != null)
        {
            List<ConditionEntry> conditionEntries = m_activateConditions.GetEntries();
            if(conditionEntries != null)
            {
                Profile.Instance.targetedOffers.SetTargetedOfferActivateConditions(m_id, conditionEntries);
            }
        }

        if(m_completeConditions != null)
        {
            List<ConditionEntry> entries = m_completeConditions.GetEntries();
            if(entries != null)
            {
                Profile.Instance.targetedOffers.SetTargetedOfferCompleteConditions(m_id, entries);
            }
        }
    }

    public void LoadProgress()
    {
        TargetedOfferEntry targetedOffer = Profile.Instance.targetedOffers.GetTargetedOffer(m_id);
        if(targetedOffer != null)
        {
            if(targetedOffer.activateConditions != null && targetedOffer.activateConditions.Count > 0 && m_activateConditions != null)
            {
                m_activateConditions.SetEntries(targetedOffer.activateConditions);
            }

            if(targetedOffer.completeConditions != null && targetedOffer.completeConditions.Count > 0 && m_completeConditions != null)
            {
                m_completeConditions.SetEntries(targetedOffer.completeConditions);
            }

            // SetState runs only when the saved state differs, so the activate/deactivate side
            // effects are not repeated. The end date is restored first, so SetState saves the
            // stored one.
            m_endDate = targetedOffer.endDate;
            if(m_state != targetedOffer.state)
            {
                SetState(targetedOffer.state);
            }
        }
    }

    public string id
    {
        get { return m_id; }
    }

    public string productId
    {
        get { return m_productId; }
    }
    public string titleStringId
    {
        get { return m_titleStringId; }
    }

    public string descriptionStringId
    {
        get { return m_descriptionStringId; }
    }

    public DateTime endDate
    {
        get { return m_endDate; }
    }

    public State state
    {
        get { return m_state; }
    }

    /// <summary>
    /// Matching uses Utils.NormalizedString; empty, null or unknown text gives INITIAL.
    /// </summary>
    public static State ParseState(string s)
    {
        if (string.IsNullOrEmpty(s))
            return State.INITIAL;

        switch (Utils.NormalizedString(s))
        {
            case "initial": return State.INITIAL;
            case "pending": return State.PENDING;
            case "tracking": return State.TRACKING;
            case "available": return State.AVAILABLE;
            case "seen": return State.SEEN;
            case "expired": return State.EXPIRED;
            default: return State.INITIAL;
        }
    }

    /// <summary>
    /// The activate group is switched off first so it stops reporting matches; Activate itself does
    /// nothing unless the offer is PENDING.
    /// </summary>
    private void OnActivateConditionsMatched()
    {
        if (m_activateConditions != null)
            m_activateConditions.Deactivate();

        Activate();
    }

    private void OnCompleteConditionsMatched()
    {
        if (m_completeConditions != null)
            m_completeConditions.Deactivate();

        MakeAvailable();
    }

    // -----------------------------------------------
    // FSA
    // -----------------------------------------------
    private void SetState(State state)
    {
        // Each state switches on the groups it needs and switches the others off; SEEN changes
        // nothing. The closing SaveProgress records every transition in the profile.
        m_state = state;

        switch(m_state)
        {
            case State.INITIAL:
                {
                    if (m_activateConditions != null)
                        m_activateConditions.Deactivate();
                    break;
                }

            case State.PENDING:
                {
                    if(m_activateConditions != null)
                        m_activateConditions.Activate();
                    break;
                }

            case State.TRACKING:
                {
                    if(m_activateConditions != null)
                        m_activateConditions.Deactivate();
                    if(m_completeConditions != null)
                        m_completeConditions.Activate();
                    // The manager listens for this event to move the offer from its pending list
                    // to its tracking list.
                    EventManager.RaiseOnTargetedOfferStartedTracking(this);
                    break;
                }

            case State.AVAILABLE:
                {
                    if(m_activateConditions != null)
                        m_activateConditions.Deactivate();
                    if(m_completeConditions != null)
                        m_completeConditions.Deactivate();
                    break;
                }
            case State.SEEN: break;
            case State.EXPIRED:
                {
                    if (m_activateConditions != null)
                        m_activateConditions.Deactivate();
                    if(m_completeConditions != null)
                        m_completeConditions.Deactivate();
                    break;
                }
        }

        SaveProgress();
    }
}

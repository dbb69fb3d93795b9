/*
 * Keeps the state of each targeted offer (id, state, end date, activation conditions and
 * completion conditions) in a dictionary keyed by offer id, and serializes it as an object list
 * under "targetedOffers". Load rebuilds the dictionary one entry at a time and drops any entry
 * that fails to parse. Save writes the entries back, skipping those the TargetedOffersManager does
 * not list once it is initialized. Reset or Load must run before the setters, because they use the
 * dictionary without a null check.
 */
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using System;

[System.Serializable]
public class TargetedOfferEntry
{
    public string id;
    public TargetedOffer.State state;
    public DateTime endDate;

    public List<ConditionEntry> activateConditions;
    public List<ConditionEntry> completeConditions;

    public TargetedOfferEntry(string id, TargetedOffer.State state, List<ConditionEntry> activateConditions, List<ConditionEntry> completeConditions, DateTime endDate)
    {
        this.id = id;
        this.state = state;
        this.endDate = endDate;
        // Both condition lists are stored by reference, so a null argument stays null and later
        // changes to the caller's list show up here.
        this.activateConditions = activateConditions;
        this.completeConditions = completeConditions;
    }
}

[System.Serializable]
public class ProfileTargetedOffers : ProfileEntryBase
{
    //---------------------------------------------------------------
    // Attributes
    //---------------------------------------------------------------
    Dictionary<string, TargetedOfferEntry> m_targetedOffers;

    //---------------------------------------------------------------
    // Methods
    //---------------------------------------------------------------
    /// <summary>
    /// Constructor. 
    /// </summary>
    public ProfileTargetedOffers()
    {
        m_key = "targetedOffers";
    }

    public override void Reset()
    {
        m_targetedOffers = new Dictionary<string, TargetedOfferEntry>();
    }

    public override void Load(GSData data, int version)
    {
        // Components just copy value from cloudData.data["targetedOffers"]
		m_targetedOffers = new Dictionary<string, TargetedOfferEntry>();

        List<GSData> auxEntryList = data.GetGSDataList("targetedOffers");
        for (int i = 0; i < auxEntryList.Count; i++)
        {
            // Any exception while reading one entry discards only that entry, and loading
            // continues with the next one. Causes include a missing endDate, a state name that is
            // not in the enum, or a duplicate id.
            try
            {
                GSData entry = auxEntryList[i];
                string id = entry.GetString("id");
                DateTime endDate = ((DateTime)entry.GetDateUTC("endDate"));
                // The parse ignores case, so the lowercase names written by Save map back to the
                // enum, for example "seen" becomes SEEN.
                TargetedOffer.State state = (TargetedOffer.State)Enum.Parse(typeof(TargetedOffer.State), entry.GetString("state"), true);

                List<ConditionEntry> activateConditions = new List<ConditionEntry>();
                List<ConditionEntry> completeConditions = new List<ConditionEntry>();


                // For EXPIRED offers no condition lists are read and both stay empty. This matches
                // Save, which writes no condition lists for expired offers.
                if (state != TargetedOffer.State.EXPIRED)
                {
                    List<GSData> activateConditionList = entry.GetGSDataList("activateConditions");
                    if (activateConditionList != null)
                    {
                        foreach (GSData activateCondition in activateConditionList)
                        {
                            activateConditions.Add(new ConditionEntry(
                                    activateCondition.GetString("type"),
                                    activateCondition.ContainsKey("param") ? activateCondition.GetString("param") : string.Empty
                                ));
                        }
                    }
                }

                // Completion conditions are read only for states other than AVAILABLE and SEEN.
                // For those two states the list comes back empty, even when Save wrote conditions
                // for them.
                if (state != TargetedOffer.State.AVAILABLE && state != TargetedOffer.State.SEEN)
                {
                    List<GSData> completeConditionList = entry.GetGSDataList("completeConditions");
                    if (completeConditionList != null)
                    {
                        foreach (GSData completeCondition in completeConditionList)
                        {
                            completeConditions.Add(new ConditionEntry(
                                    completeCondition.GetString("type"),
                                    completeCondition.ContainsKey("param") ? completeCondition.GetString("param") : string.Empty
                                ));
                        }
                    }
                }

                // Dictionary.Add throws on an id already loaded, and the catch below absorbs it,
                // so the first entry with a given id is kept.
                m_targetedOffers.Add(id, new TargetedOfferEntry(id, state, activateConditions, completeConditions, endDate));
            }
            catch(Exception)
            {
            }
        }
    }
    public override GSData Save()
    {
        GSRequestData gsData = new GSRequestData();
        List<GSData> targetedOffersList = new List<GSData>();

        if (m_targetedOffers != null)
        {
            foreach (KeyValuePair<string, TargetedOfferEntry> entry in m_targetedOffers)
            {
                // The filter applies only when the manager exists and is initialized. Before that,
                // every entry is saved, so no entry is dropped just because the manager is not
                // ready yet.
                if (TargetedOffersManager.Instance != null && TargetedOffersManager.Instance.initialized && !TargetedOffersManager.Instance.HasID(entry.Value.id))
                {
                    continue;
                }

                GSRequestData tempData = new GSRequestData();
                tempData.AddString("id", entry.Value.id);
                tempData.AddString("state", entry.Value.state.ToString().ToLower());
                tempData.AddDateUTC("endDate", entry.Value.endDate);

                // Expired offers are saved with only id, state and endDate.
                if (entry.Value.state != TargetedOffer.State.EXPIRED)
                {

                    List<GSData> activationConditionList = new List<GSData>();
                    // A null condition list is saved as an empty list, and Load reads it back as
                    // an empty list rather than null.
                    if (entry.Value != null && entry.Value.activateConditions != null)
                    {
                        for (int i = 0; i < entry.Value.activateConditions.Count; i++)
                        {
                            GSRequestData activationCondition = new GSRequestData();
                            activationCondition.AddString("type", entry.Value.activateConditions[i].type);
                            if (!string.IsNullOrEmpty(entry.Value.activateConditions[i].param))
                            {
                                activationCondition.AddString("param", entry.Value.activateConditions[i].param);
                            }
                            activationConditionList.Add(activationCondition);
                        }
                    }
                    tempData.AddObjectList("activateConditions", activationConditionList);

                    List<GSData> completeConditionList = new List<GSData>();
                    if (entry.Value != null && entry.Value.completeConditions != null)
                    {
                        for (int i = 0; i < entry.Value.completeConditions.Count; i++)
                        {
                            GSRequestData completeCondition = new GSRequestData();
                            completeCondition.AddString("type", entry.Value.completeConditions[i].type);
                            if (!string.IsNullOrEmpty(entry.Value.completeConditions[i].param))
                            {
                                completeCondition.AddString("param", entry.Value.completeConditions[i].param);
                            }
                            completeConditionList.Add(completeCondition);
                        }
                    }
                    tempData.AddObjectList("completeConditions", completeConditionList);
                }
                targetedOffersList.Add(tempData);
            }
        }

        gsData.AddObjectList("targetedOffers", targetedOffersList);

        return gsData;
    }

    /// <summary>
    /// A new id creates an entry from the arguments. For an existing entry, state and endDate are
    /// overwritten, but a condition list is filled only while it is still null. For example, an
    /// entry loaded from data has non-null lists, so lists passed here are ignored; use
    /// SetTargetedOfferActivateConditions or SetTargetedOfferCompleteConditions to replace them.
    /// </summary>
    public void SetTargetedOffer(string targetedOfferId, TargetedOffer.State state, DateTime endDate, List<ConditionEntry> activateConditions = null, List<ConditionEntry> completeConditions = null)
    {
        if (!m_targetedOffers.ContainsKey(targetedOfferId))
        {
            m_targetedOffers.Add(targetedOfferId, new TargetedOfferEntry(targetedOfferId, state, activateConditions, completeConditions, endDate));
        }
        else
        {
            m_targetedOffers[targetedOfferId].state = state;
            m_targetedOffers[targetedOfferId].endDate = endDate;
            if (activateConditions != null && m_targetedOffers[targetedOfferId].activateConditions == null)
            {
                m_targetedOffers[targetedOfferId].activateConditions = activateConditions;
            }
            if (completeConditions != null && m_targetedOffers[targetedOfferId].completeConditions == null)
            {
                m_targetedOffers[targetedOfferId].completeConditions = completeConditions;
            }
        }
    }

    public TargetedOfferEntry GetTargetedOffer(string id)
    {
        // Unlike the other accessors, this one tolerates a dictionary that has not been created
        // yet, and returns null for an unknown id.
        if (m_targetedOffers != null && m_targetedOffers.ContainsKey(id))
            return m_targetedOffers[id];
        return null;
    }

    /// <summary>
    /// Returns null for an unknown id. For a known id it returns the stored list itself, which may
    /// also be null.
    /// </summary>
    public List<ConditionEntry> GetTargetedOfferActivateConditions(string targetedOfferId)
    {
        if (m_targetedOffers.ContainsKey(targetedOfferId))
            return m_targetedOffers[targetedOfferId].activateConditions;
        return null;
    }

    public void SetTargetedOfferActivateConditions(string targetedOfferId, List<ConditionEntry> entries)
    {
        // An unknown id is ignored, and no entry is created for it.
        if (m_targetedOffers.ContainsKey(targetedOfferId))
        {
            m_targetedOffers[targetedOfferId].activateConditions = entries;
        }
        else
        {
            // Houston we have a problem!
        }
    }

    public void SetTargetedOfferCompleteConditions(string targetedOfferId, List<ConditionEntry> entries)
    {
        if (m_targetedOffers.ContainsKey(targetedOfferId))
        {
            m_targetedOffers[targetedOfferId].completeConditions = entries;
        }
        else
        {
            // Houston we have a problem!
        }
    }
}

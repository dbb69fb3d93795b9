/*
 * Keeps mission records, each made of an id, a Mission.State and two lists of typed conditions,
 * and converts them to and from a GameSparks object holding a single "missions" list. Conditions
 * are kept only for missions that are not COMPLETED or REWARD_CLAIMED: Load skips them and Save
 * omits them for those states. Save leaves out UNDEFINED missions. SetMission creates or updates
 * an entry, and the condition getters and setters act only on ids already present.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Core;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A condition is a type name plus an optional parameter. Save does not write an empty param, and
/// Load turns a missing param back into an empty string.
/// </summary>
public class ConditionEntry
{
    public string type;
    public string param;

    public ConditionEntry(string type, string param = "")
    {
        this.type = type;
        this.param = param;
    }
}

/// <summary>
/// The condition lists may be null when an entry is created through SetMission without lists.
/// </summary>
public class MissionEntry
{
    public string id;
    public Mission.State state;
    public List<ConditionEntry> activateConditions;
    public List<ConditionEntry> completeConditions;

    public MissionEntry(string id, Mission.State state, List<ConditionEntry> activateConditions, List<ConditionEntry> completeConditions)
    {
        this.id = id;
        this.state = state;
        this.activateConditions = activateConditions;
        this.completeConditions = completeConditions;
    }
}

public class ProfileMissions : ProfileEntryBase
{
    private Dictionary<string, MissionEntry> m_missions;
    
    public ProfileMissions()
    {
        m_key = "missions";
    }
    
    public override void Reset()
    {
        m_missions = new Dictionary<String, MissionEntry>();
    }
    
    public override void Load(GSData data, int version)
    {
        m_missions = new Dictionary<String, MissionEntry>();
        
        // Only the per-item work below is inside the try. Failures while reading the list itself
        // propagate to the caller.
        var list = data.GetGSDataList("missions");
        
        for (int i = 0; i < list.Count; ++i)
        {
            // An exception for one item drops only that mission, and loading continues with the
            // next item. An example is an unrecognised state string, which makes Enum.Parse throw.
            try
            {                
                var item = list[i];
                string id = item.GetString("id");
                // Parsing ignores case, which matches Save's lower-case state names: "completed"
                // reads back as COMPLETED.
                Mission.State state = (Mission.State)Enum.Parse(typeof(Mission.State), item.GetString("state"), true);
                var activateConditions = new List<ConditionEntry>();
                var completeConditions = new List<ConditionEntry>();

                // Finished missions load with empty, non-null condition lists even when the data
                // holds some.
                if (state != Mission.State.COMPLETED && state != Mission.State.REWARD_CLAIMED)
                {
                    var activateConditionsList = item.GetGSDataList("activateConditions");
                    if (activateConditionsList != null)
                    {
                        foreach (var condition in activateConditionsList)
                        {                
                            activateConditions.Add(new ConditionEntry(condition.GetString("type"), condition.ContainsKey("param") ? condition.GetString("param") : string.Empty));
                        }
                    }
                }

                if (state != Mission.State.COMPLETED && state != Mission.State.REWARD_CLAIMED)
                {
                    var completeConditionsList = item.GetGSDataList("completeConditions");
                    if (completeConditionsList != null)
                    {
                        foreach (var condition in completeConditionsList)
                        {                
                            completeConditions.Add(new ConditionEntry(condition.GetString("type"), condition.ContainsKey("param") ? condition.GetString("param") : string.Empty));
                        }
                    }
                }
            
                // Dictionary.Add throws on a repeated id. The catch then skips the later copy and
                // keeps the first one.
                m_missions.Add(id, new MissionEntry(id, state, activateConditions, completeConditions));  
            }
            catch(Exception)
            {
            }        
        }
    }
    
    public override GSData Save()
    {
        var data = new GSRequestData ();
        
        var missions = new List<GSData>();

        foreach (var item in m_missions)
        {
            // UNDEFINED missions are not written, so they disappear after the next save and load.
            if (item.Value.state == Mission.State.UNDEFINED)
                continue;
            
            var m = new GSRequestData();
            
            m.AddString("id", item.Value.id);
            m.AddString("state", item.Value.state.ToString().ToLower());
            
            // Finished missions are saved with only their id and state.
            if (item.Value.state != Mission.State.COMPLETED && item.Value.state != Mission.State.REWARD_CLAIMED)
            {
                var activateConditions = new List<GSData>();
                if (item.Value != null && item.Value.activateConditions != null)
                {
                    for (int i = 0; i < item.Value.activateConditions.Count; i++)
                    {
                        var condition = new GSRequestData();
                        condition.AddString("type", item.Value.activateConditions[i].type);                                
                        if (!string.IsNullOrEmpty(item.Value.activateConditions[i].param))
                        {
                            condition.AddString("param", item.Value.activateConditions[i].param);                   
                        }
                        activateConditions.Add(condition);
                    }
                }
                // The key is written even when the list is empty or the entry's list is null, so
                // Load finds an empty list for it.
                m.AddObjectList("activateConditions", activateConditions);

                var completeConditions = new List<GSData>();
                if (item.Value != null && item.Value.completeConditions != null)
                {
                    for (int i = 0; i < item.Value.completeConditions.Count; i++)
                    {
                        var condition = new GSRequestData();
                        condition.AddString("type", item.Value.completeConditions[i].type);                                
                        if (!string.IsNullOrEmpty(item.Value.completeConditions[i].param))
                        {
                            condition.AddString("param", item.Value.completeConditions[i].param);                   
                        }
                        completeConditions.Add(condition);
                    }
                }
                m.AddObjectList("completeConditions", completeConditions);            
            }
            
            missions.Add(m);
        }
        
        data.AddObjectList ("missions", missions);        
        
        return data;
    }

    /// <summary>
    /// A new entry takes the given lists as they are, null included. An update always replaces the
    /// state, but it fills a condition list only when the stored one is null, so it never swaps an
    /// existing list. The caller's list objects are stored, not copies.
    /// </summary>
    public void SetMission(string  missionId, Mission.State state, List<ConditionEntry> activateConditions = null, List<ConditionEntry> completeConditions = null)
    {
        if (!m_missions.ContainsKey(missionId))
        {
            m_missions.Add(missionId, new MissionEntry(missionId, state, activateConditions, completeConditions));
        }
        else
        {
            m_missions[missionId].state = state;
            if (activateConditions != null && m_missions[missionId].activateConditions == null)
            {
                m_missions[missionId].activateConditions = activateConditions;
            }
            if (completeConditions != null && m_missions[missionId].completeConditions == null)
            {
                m_missions[missionId].completeConditions = completeConditions;
            }
        }
    }
    
    /// <summary>
    /// Returns the stored entry itself, so changes made through it go into what Save writes.
    /// Unknown ids give null.
    /// </summary>
    public MissionEntry GetMission(string id)
    {
        if (m_missions.ContainsKey(id))
        {
            return m_missions[id];
        }
        return null;
    }

    /// <summary>
    /// Null means either an unknown id or a mission whose list was never set; the result does not
    /// tell these apart.
    /// </summary>
    public List<ConditionEntry> GetMissionActivateConditions(string missionId)
    {
        if (m_missions.ContainsKey(missionId))
        {
            return m_missions[missionId].activateConditions;
        }
        return null;
    }
    
    /// <summary>
    /// Unknown ids are ignored; SetMission must create the entry first.
    /// </summary>
    public void SetMissionActivateConditions(string missionId, List<ConditionEntry> entries)
    {
        if (m_missions.ContainsKey(missionId))
        {
            m_missions[missionId].activateConditions = entries;
        }
    }

    public List<ConditionEntry> GetMissionCompleteConditions(string missionId)
    {
        if (m_missions.ContainsKey(missionId))
        {
            return m_missions[missionId].completeConditions;
        }
        return null;
    }
    
    public void SetMissionCompleteConditions(string missionId, List<ConditionEntry> entries)
    {
        if (m_missions.ContainsKey(missionId))
        {
            m_missions[missionId].completeConditions = entries;
        }
    }
}

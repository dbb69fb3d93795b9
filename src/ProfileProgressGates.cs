/*
 * Keeps an open or closed flag for each progress-gate id and stores the flags as a GameSparks
 * object of id-to-boolean entries. Unknown ids read as closed.
 */
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

public class ProfileProgressGates : ProfileEntryBase
{
    Dictionary<string, bool> m_gates;

    public ProfileProgressGates() : base()
    {
        m_key = "progressGates";
    }

    public override void Reset()
    {
        m_gates = new Dictionary<string, bool>();
    }

    public override void Load (GSData data, int version)
    {
        // Load writes into the existing map without clearing it, so Reset must run first. Ids
        // absent from the data keep their current flags.
        foreach (var item in data.BaseData)
        {
            m_gates[item.Key] = data.GetBoolean(item.Key).Value;
        }
    }

    public override GSData Save ()
    {
        var data = new GSRequestData();
        foreach (var gate in m_gates.Keys)
        {
            data.AddBoolean(gate, m_gates[gate]);
        }
        return data;
    }

    public List<string> ids
    {
        // Returns a copy of the keys, so adding to or removing from the list does not change the
        // gates.
        get { return new List<string>(m_gates.Keys); }
    }

    public bool Contains(string id)
    {
        return m_gates.ContainsKey(id);
    }

    public bool IsOpen(string id)
    {
        if (m_gates.ContainsKey(id))
            return m_gates[id];
        return false;
    }

    /**
     * @return false if open state is collides with old
     */
    public bool SetOpen(string id, bool open)
    {
        // Returns true only when the id is new or its flag changed. Setting a new id to false
        // still adds it and returns true.
        if (m_gates.ContainsKey(id) && m_gates[id] == open)
            return false;
        m_gates[id] = open;
        return true;
    }
}

/*
 * Holds item counts by id and saves them to a GameSparks object, one number per id. SetAmount, Add
 * and Remove clamp their results at zero. They do nothing for an empty id or before Reset or Load
 * has created the map.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using GameSparks.Core;


public class ProfileInventory : ProfileEntryBase
{
	
	private Dictionary<string, int> m_items;


	public ProfileInventory() : base()
	{
		m_key = "inventory";
	}

	public override void Reset ()
	{
		m_items = new Dictionary<string, int>();
	}

	public override void Load(GSData data, int version)
	{
        m_items = new Dictionary<string, int>();

        foreach (var item in data.BaseData)
        {
            if(!m_items.ContainsKey(item.Key))
                m_items.Add (item.Key, data.GetInt(item.Key).Value);
		}
	}

	public override GSData Save ()
	{
		var data = new GSRequestData();
        if (m_items == null)
            m_items = new Dictionary<string, int>();
		foreach(var i in m_items)
			data.AddNumber(i.Key, i.Value);

		return data;
	}

	public int GetAmount(string id)
	{
		if (string.IsNullOrEmpty (id) || m_items == null || !m_items.ContainsKey(id))
            return 0;

		return m_items [id];
	}

	public void SetAmount(string id, int amount)
	{
		if (string.IsNullOrEmpty (id) || m_items == null)
			return;

		// For example, SetAmount("x", -3) stores 0.
		m_items [id] = Mathf.Max (0, amount);
	}

	public void Add(string id, int amount)
	{
		if (string.IsNullOrEmpty (id) || m_items == null)
			return;

		var i = m_items.ContainsKey (id) ? m_items [id] : 0;
		// A negative amount works as a removal: with 2 held, Add(id, -5) stores 0.
		m_items [id] = Mathf.Max (0, amount + i);
	}

	public void Remove(string id, int amount)
	{
		if (string.IsNullOrEmpty (id) || m_items == null)
			return;

		var i = m_items.ContainsKey (id) ? m_items [id] : 0;
		// With 3 held, Remove(id, 5) stores 0 rather than -2. Removing from an unknown id creates
		// that id at 0.
		m_items [id] = Mathf.Max (0, i - amount);
	}
}

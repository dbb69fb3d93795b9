using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

/// <summary>
/// Class that handles all the different types of Pickup pool.
/// </summary>
public class PickupManager : ManagerBase
{
	/// <summary>
	/// The path to the Pickup prefab.
	/// </summary>
	private const string PREFAB_PATH = "Prefabs/General/PickupPrefab";

	/// <summary>
	/// The path to the XML file containing the definitions for this manager.
	/// </summary>
	private const string XML_PATH = "XML/Pickups.xml";

	/// <summary>
	/// A collection of Pickup properties, one for each Pickup type.
	/// </summary>
	private Dictionary<string, PickupProperties> m_properties;

	/// <summary>
	/// A list of ready-to-use Pickup objects, one for each Pickup type, each stored in a pool.
	/// </summary>
	private Dictionary<string, List<Pickup>> m_pickups;

	/// <summary>
	/// The instance of this singleton.
	/// </summary>
	private static PickupManager m_instance = null;

	/// <summary>
	/// Gets the instance of this singleton.
	/// </summary>
	public static PickupManager Instance
	{
		get
		{
			return m_instance;
		}
	}

	/// <summary>
	/// Callback sent when the script is loaded compiled, used to set the manager's Singleton instance.
	/// </summary>
	public void Awake()
	{
		// A second manager destroys its own GameObject, so only the first instance is ever the
		// singleton.
		if (m_instance != null)
		{
			UnityEngine.Object.Destroy(gameObject);
			return;
		}
		m_properties = new Dictionary<string, PickupProperties>();
		m_pickups = new Dictionary<string, List<Pickup>>();
		m_instance = this;
	}

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	public override void Init()
	{
		XmlDocument xmlDocument = null;
		try
		{
			// If the XML fails to load, Init returns early and leaves m_initialized false. Spawn,
			// Despawn and GetProperties then do nothing or return null.
			xmlDocument = Utils.GetXMLDocument(XML_PATH);
		}
		catch (System.Exception)
		{
			return;
		}
		XmlNodeList nodes = xmlDocument.SelectNodes("Pickups/Pickup");
		foreach (XmlNode node in nodes)
		{
			PickupProperties properties = new PickupProperties(node);
			// Dictionary.Add throws on a duplicate id, so each Pickup id in the XML must be
			// unique.
			m_properties.Add(properties.id, properties);
			m_pickups.Add(properties.id, new List<Pickup>());
		}
		Reset();
		m_initialized = true;
	}

	/// <summary>
	/// Resets this instance.
	/// </summary>
	public void Reset()
	{
		foreach (List<Pickup> pickupList in m_pickups.Values)
		{
			foreach (Pickup pickup in pickupList)
			{
				pickup.Reset();
				// Pickups still parented elsewhere count as live and are returned to the pool.
				// Ones already under this manager only get their state reset.
				if (pickup.transform.parent != transform)
				{
					Despawn(pickup);
				}
			}
		}
	}

	/// <summary>
	/// Clears the cache, removing and destroying all existing Pickup instances.
	/// </summary>
	public void ClearCache()
	{
		foreach (List<Pickup> list in m_pickups.Values)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				DestroyImmediate(list[i].gameObject);
				// Entries are nulled before Clear, and the list is emptied afterwards, so no
				// destroyed Pickup stays in the pool.
				list[i] = null;
			}
			list.Clear();
		}
	}

	/// <summary>
	/// Get the Pickup Properties for a specific Pickup type.
	/// </summary>
	/// <returns>The Properties object for a certain Pickup type.</returns>
	/// <param name="id">The Pickup type ID.</param>
	public PickupProperties GetProperties(string id)
	{
		if (!m_initialized || string.IsNullOrEmpty(id) || !m_properties.ContainsKey(id))
		{
			return null;
		}
		return m_properties[id];
	}

	/// <summary>
	/// Spawns a Pickup instance at a specific position, parented under a specific parent Transform.
	/// </summary>
	/// <param name="id">The Pickup type ID.</param>
	/// <param name="source">The source of the spawn request.</param>
	/// <param name="newParent">The Transform instance to use as parent.</param>
	/// <param name="pos">The position at which the Pickup should be spawned.</param>
	/// <returns>The Pickup instance.</returns>
	public Pickup Spawn(string id, Pickup.Source source, Transform newParent, Vector3 pos = new Vector3())
	{
		if (!m_initialized || string.IsNullOrEmpty(id) || newParent == null)
		{
			return null;
		}

		if (!m_pickups.ContainsKey(id) || m_pickups[id] == null)
		{
			return null;
		}

		Pickup pickup = null;
		foreach (Pickup t in m_pickups[id])
		{
			// A pooled instance is free only when it is both inactive and parented to the manager.
			// Anything else is treated as in use.
			if (!t.gameObject.activeSelf && t.transform.parent == transform)
			{
				pickup = t;
				break;
			}
		}
		if (pickup == null)
		{
			// When the pool is exhausted it grows by one instance, so the pool size can exceed the
			// cacheSize value from the XML.
			pickup = Cache(id, 1);
		}

		// Rotation and scale are reset locally after reparenting, so a pickup does not inherit
		// leftovers from its previous use.
		pickup.transform.parent = newParent;
		pickup.transform.position = pos;
		pickup.transform.localRotation = Quaternion.identity;
		pickup.transform.localScale = Vector3.one;
		pickup.gameObject.name = "ActivePickup";
		pickup.Activate(source);
		return pickup;
	}

	/// <summary>
	/// Despawns the specified Pickup instance.
	/// </summary>
	/// <param name="pickup">The Pickup instance.</param>
	public void Despawn(Pickup pickup)
	{
		if (m_initialized && pickup != null)
		{
			pickup.gameObject.name = "pickup";
			// Parenting back to the manager is what marks the instance as available for Spawn
			// again.
			pickup.transform.parent = transform;
			pickup.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Gets the ids of the pickup types stored in the properties dictionary.
	/// </summary>
	public Dictionary<string,PickupProperties>.KeyCollection ids
	{
		get
		{
			return m_properties.Keys;
		}
	}

	public int activeCount
	{
		get
		{
			int count = 0;
			foreach (List<Pickup> list in m_pickups.Values)
			{
				foreach (Pickup pickup in list)
				{
					// Counts every pooled instance whose ready flag is false, whether or not it is
					// parented to the manager.
					count += pickup.ready ? 0 : 1;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Pre-caches the Pickup type with a certain ID.
	/// </summary>
	/// <returns>An example of the cached object.</returns>
	/// <param name="id">The Pickup type ID.</param>
	/// <param name="count">The number of instances to cache for this Pickup type.</param>
	/// <param name="loadToGPU">Whether or not to load the first instance to the GPU.</param>
	public Pickup Cache(string id, int count, bool loadToGPU = false)
	{
		// Unknown ids are rejected. Because of this, the branches that create missing lists below
		// only matter if m_pickups has drifted out of step with m_properties.
		if (count <= 0 || string.IsNullOrEmpty(id) || m_properties == null || m_pickups == null || !m_properties.ContainsKey(id))
		{
			return null;
		}
		if (!m_pickups.ContainsKey(id))
		{
			m_pickups.Add(id, new List<Pickup>());
		}
		else if (m_pickups[id] == null)
		{
			m_pickups[id] = new List<Pickup>();
		}
		Pickup pu = null;
		for (int i = 0; i < count; ++i)
		{
			GameObject obj = UnityEngine.Object.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			obj.transform.localRotation = Quaternion.identity;
			obj.name = id;
			Pickup pickup = obj.GetComponent<Pickup>();
			// OnPickupDone is handed to each instance so it can return itself to the pool.
			pickup.Init(m_properties[id], new Pickup.DoneCallback(OnPickupDone));
			m_pickups[id].Add(pickup);
			pu = pickup;
			// Only the first new instance is sent to the GPU loader; the other instances share its
			// prefab.
			if (i == 0 && loadToGPU)
			{
				AssetGPULoader.Instance.Load(pickup.gameObject);
			}
			// The new instance is deactivated while still parented to the manager, which makes it
			// immediately spawnable.
			pickup.gameObject.SetActive(false);
		}
		return pu;
	}

	/// <summary>
	/// Raised when a Pickup instance is "done", usually after it's disabled. This instance is then recycled in the Despwan method.
	/// </summary>
	/// <param name="pickup">The Pickup instance.</param>
	private void OnPickupDone(Pickup pickup)
	{
		if (pickup != null)
		{
			Despawn(pickup);
		}
	}
}

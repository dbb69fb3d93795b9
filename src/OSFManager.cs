/*
 * Loads effect definitions from XML and keeps one pool of OSF instances per definition id. Init
 * parses the definitions, keeping the first entry for each id, and pre-creates at least one
 * instance per id. Play and PlayInWorldPosition take the first READY instance from the pool, or
 * create one more when all are busy and create is true, and then start it. Init must run before
 * either Play call, since both read the pool dictionary directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public sealed class OSFManager : ManagerBase
{
	private const string	PATH = "XML/OSF.xml";
	
	private Dictionary<string, OSFProperties>	m_properties;
	
	private	Dictionary<string, List<OSF>>		m_osfs;
	
	private static OSFManager					m_instance;
	public static OSFManager Instance { get { return m_instance; } }
	public void Awake()
	{
		// The static accessor points at whichever manager ran Awake last.
		m_instance = this;
	}
	
	public override void Init()
	{
		XmlDocument doc;
		
		try
		{
			doc = Utils.GetXMLDocument(PATH);
		}
		catch (System.Exception e)
		{
			Debug.LogWarning(string.Format("Failed to load OSF definitions from '{0}' ({1})", PATH, e.Message));
			
			return;
		}
		
		m_properties = new Dictionary<string, OSFProperties>();
		
		foreach (XmlNode node in doc.SelectSingleNode("OSFs").ChildNodes)
		{
			OSFProperties	properties = new OSFProperties(node);
			
			// When an id is repeated, the first definition is kept and the later ones are only
			// logged.
			if (m_properties.ContainsKey(properties.id))
			{
				Debug.LogWarning(string.Format("Multiple definitions found for OSF ID '{0}'", properties.id));
			}
			else
			{
				m_properties.Add(properties.id, properties);
			}
		}
		
		// Pre-cache OSFs
		int	count = 0;
		
		m_osfs = new Dictionary<string, List<OSF>>();
		
		foreach (OSFProperties properties in m_properties.Values)
		{
			// A cacheSize below 1 is raised to 1, so a definition with 0 still gets one
			// pre-created instance, and only this pre-cache pass loads to the GPU.
			Cache(properties.id, Mathf.Max(1, properties.cacheSize), true);
			
			count += Mathf.Max(1, properties.cacheSize);
		}
		
		m_initialized = true;
	}
	
	public void Stop()
	{
		// Calling this before Init returns at once, and an exception from one instance is
		// swallowed so the remaining instances are still stopped.
		if (!m_initialized || m_osfs == null)
		{
			return;
		}
		
		foreach (List<OSF> osfs in m_osfs.Values)
		{
			if (osfs == null)
			{
				continue;
			}
			
			foreach (OSF osf in osfs)
			{
				if (osf != null)
				{
					try
					{
						osf.Stop();
					}
					catch (System.Exception)
					{
					}
				}
			}
		}
	}
	
	public OSF Play(string id, Transform parent, Vector3 pos = default(Vector3), float rotationAngle = 0, Transform attach = null, float delay = 0, string[] texts = null, bool create = true)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		
		// An id that has no pool, meaning it was never defined, returns null without creating
		// anything.
		if (!m_osfs.ContainsKey(id))
		{
			return null;
		}
		
		// Find first free entry
		OSF	osf = GetFreeOSF(id, create);
		
		// Play if found
		if (osf != null)
		{
			osf.Play(pos, parent, rotationAngle, attach, delay, texts);
		}
		
		return osf;
	}

	public OSF Play(string id, Transform parent, float delay, string[] texts = null)
	{
		// This shortcut plays at the parent's origin with no rotation and no attach point, and may
		// create a new instance.
		return Play(id, parent, Vector3.zero, 0, null, delay, texts);
	}
	
	public OSF PlayInWorldPosition(string id, Transform parent, Vector3 pos, float rotationAngle = 0, Transform attach = null, float delay = 0, string[] texts = null, bool create = true)
	{
		if (string.IsNullOrEmpty(id) || !m_osfs.ContainsKey(id))
		{
			return null;
		}
		
		// Find first free entry
		OSF	osf = GetFreeOSF(id, create);
		
		// Play if found
		if (osf != null)
		{
			osf.PlayInWorldPosition(pos, parent, rotationAngle, attach, delay, texts);
		}
		
		return osf;
	}

	/// <summary>
	/// Takes the first READY instance in creation order; when none is free and create is true,
	/// Cache adds exactly one, which also grows the pool for later calls.
	/// </summary>
	private OSF GetFreeOSF(string id, bool create = true)
	{
		OSF	osf = null;
		
		foreach (OSF item in m_osfs[id])
		{
			if (item.ready)
			{
				osf = item;
				break;
			}
		}
		
		if (osf == null)
		{
			// Create a new OSF for caching
			if (create)
			{
				osf = Cache(id, 1);
			}
			else
			{
				return null;
			}
		}
		
		return osf;
	}
	
	private OSF Cache(string id, int count, bool loadToGPU = false)
	{
		// Returns null for a count of zero or less, an id with no definition, or a manager that
		// was never initialized; otherwise it returns the last instance created.
		if (count <= 0 || m_properties == null || m_osfs == null || !m_properties.ContainsKey(id))
		{
			return null;
		}
		
		if (!m_osfs.ContainsKey(id))
		{
			m_osfs.Add(id, new List<OSF>());
		}
		else if (m_osfs[id] == null)
		{
			m_osfs[id] = new List<OSF>();
		}
		
		OSF	osf = null;
		
		for (int i = 0; i < count; i++)
		{
			GameObject	container = new GameObject();
			
			container.transform.parent = transform;
			container.transform.localPosition = Vector3.zero;
			container.transform.localScale = Vector3.one;
			
			osf = container.AddComponent<OSF>();
			
			osf.Init(m_properties[id].path);
			
			m_osfs[id].Add(osf);
			
			// Only load the first cached OSF to the GPU
			if (m_osfs[id].Count == 1 && loadToGPU)
			{
				osf.transform.SetLayer(0);
				AssetGPULoader.Instance.Load(osf.gameObject);
				osf.transform.SetLayer("NGUI");
			}
		}
		
		return osf;
	}
}

/// <summary>
/// Holds one XML definition: its id, the resource path of the prefab, and a cache size that
/// defaults to 1 when the attribute is absent.
/// </summary>
public class OSFProperties
{
	private string	m_id;
	private string	m_path;
	
	private int		m_cacheSize;

	
	public OSFProperties(XmlNode xml)
	{
		m_id = XMLHelper.GetAttributeString(xml, "id");
		m_path = XMLHelper.GetAttributeString(xml, "path");
		
		m_cacheSize = XMLHelper.GetAttributeInt(xml, "cacheSize", 1);
	}
	
	public string id { get { return m_id; } }
	public string path { get { return m_path; } }
	public int cacheSize { get { return m_cacheSize; } }
}

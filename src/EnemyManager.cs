using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using GAF.Core;

/// <summary>
/// Pools enemy instances per id under this object; an instance is free when inactive and parented
/// here, and Spawn hands out or grows that pool.
/// </summary>
public class EnemyManager : ManagerBase
{
	/// <summary>
	/// When false, Init parses every listed enemy file up front; GetProperties still loads a
	/// missing entry on demand either way.
	/// </summary>
	private const bool LAZY_LOADING = false;
	
	private const string PREFAB_PATH = "Prefabs/General/EnemyPrefab";
	private const string XML_PATH = "XML/Enemies/Enemies.xml";
	
	// Paths
	private Dictionary<string, string> m_paths = null;
	
	// XML
	private Dictionary<string, EnemyProperties> m_properties = null;
	
	// Cache
	private Dictionary<string, List<Enemy>> m_enemies = null;
	
	// IDs
	private HashSet<string> m_ids = null;
	
	// Singleton
	private static EnemyManager m_instance = null;
	public static EnemyManager Instance { get { return m_instance; } }
	
	public EnemyManager()
	{}

	public void Awake()
	{
		if(m_instance != null)
		{
			// A second manager destroys itself and keeps Instance pointing at the first, so only
			// one set of dictionaries exists.
			Destroy(gameObject);
		}
		else
		{
			m_paths 		= new Dictionary<string, string>();
			m_properties 	= new Dictionary<string, EnemyProperties>();
			m_enemies 		= new Dictionary<string, List<Enemy>>();
			m_ids = new HashSet<string>();
			m_instance = this;
		}
	}

	/// <summary>
	/// If the index file fails to load, Init returns early and m_initialized stays false, so
	/// GetProperties, Spawn and Despawn all return null or do nothing.
	/// </summary>
	public override void Init()
	{
		// Load the XML file that contains the paths to the files describing each character.
		m_paths.Clear();
		XmlDocument xml = null;
		try
		{			
			xml = Utils.GetXMLDocument(XML_PATH);
		}
		catch(Exception)
		{
			return;
		}
		XmlNodeList	fileXML = xml.SelectNodes("Files/File");
		foreach(XmlNode file in fileXML)
		{
			string id = XMLHelper.GetAttributeString(file,"id",string.Empty);
			string filePath = XMLHelper.GetAttributeString(file, "path", string.Empty);
			// Entries without an id or path are skipped, and on a duplicate id the first entry
			// wins.
			if(!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(filePath) && !m_paths.ContainsKey(id))
			{
				m_paths.Add(id,filePath);
				m_ids.Add(id);
			}
		}
		// If not lazy loading then load all resources into cache.
		if(!LAZY_LOADING)
		{
			foreach(string id in m_paths.Keys)
			{
				LoadEnemyXML(id,m_paths[id]);
			}
		}
		Reset();
		m_initialized = true;
	}

	public void Reset()
	{
		// Reset all items in the cache.
		foreach(List<Enemy> enemies in m_enemies.Values)
		{
			foreach(Enemy enemy in enemies)
			{
				enemy.Reset();
				// Only instances parented elsewhere are handed back; pooled ones are left alone
				// after their own Reset.
				if(enemy.transform.parent != transform)
				{
					Despawn(enemy);
				}
			}
		}
	}
	
	public void ClearCache()
	{
		// Remove all the objects from the cache.
		foreach(List<Enemy> enemies in m_enemies.Values)
		{
			// Each slot is nulled before Clear so no reference to a destroyed object survives in
			// the list.
			for(int i = 0; i < enemies.Count; i++)
			{
				UnityEngine.Object.DestroyImmediate(enemies[i].gameObject);
				enemies[i] = null;
			}
			enemies.Clear();
		}
	}
	
	// Returns a properties object instance of the corresponding id, or if it does not exist however is defined
	// in the file at filePath returns a new instance of the ChacterProperties containing the definition attribute in the file at path.
	public EnemyProperties GetProperties(string id)
	{
		// Ids not listed in the index file get null even if their properties were loaded some
		// other way.
		if(!m_initialized || string.IsNullOrEmpty(id) || !m_paths.ContainsKey(id))
		{
			return null;
		}
		// If the properties doesn't exist in the cache try to load it from the xml file.
		if(!m_properties.ContainsKey(id))
		{
			LoadEnemyXML(id,m_paths[id]);
		}
		// If it already exists in the cache then return that.
		if(m_properties.ContainsKey(id))
		{
			return m_properties[id];
		}		
		return null;
	}

	public Enemy Spawn(string id, Transform newParent, Vector3 pos = default(Vector3))
	{
		// Check the enemies dictionary for the enemy requested.
		if(!m_initialized || string.IsNullOrEmpty(id) || newParent == null)
		{
			return null;
		}
		// A list exists only once properties were loaded, so an id whose file failed to parse
		// returns null here rather than being cached.
		if(!m_enemies.ContainsKey(id) || m_enemies[id] == null)
		{
			return null;
		}
		// Look for an enemy instance that is not active in the hierarchy
		Enemy spawnedEnemy = null;
		foreach(Enemy enemy in m_enemies[id])
		{
			// Both checks matter: a disabled enemy still parented under the arena belongs to a
			// caller and must not be reused.
			if(!enemy.gameObject.activeSelf && enemy.transform.parent == this.transform)
			{
				spawnedEnemy = enemy;
				break;
			}
		}
		// If an instance was not found then load one from the cache.
		if(spawnedEnemy == null)
		{
			// Grows the pool by one; the new instance stays in the list, so later Spawns can reuse
			// it.
			spawnedEnemy = Cache(id,1);
		}
		// Set the position/parent/timers/active state of the enemy.
		spawnedEnemy.transform.parent 		= newParent;
		// Position is world space while rotation and scale are local, set after reparenting so
		// they apply under newParent.
		spawnedEnemy.transform.position 	= pos;
		spawnedEnemy.transform.localRotation = Quaternion.identity;
		spawnedEnemy.transform.localScale 	= Vector3.one;
		spawnedEnemy.Reset();
		spawnedEnemy.gameObject.SetActive(true);
		return spawnedEnemy;
	}

	public void Despawn(Enemy enemy)
	{
		// Deactivate the instance and set its parent to the ManagerBase.
		if(m_initialized && enemy != null)
		{
			enemy.transform.parent = this.transform;
			enemy.gameObject.SetActive(false);
		}
	}

	public HashSet<string> ids { get { return m_ids; } }
	
	/// <summary>
	/// Adds count inactive instances parented here and returns the last one, or null for count of
	/// zero or less or unloaded properties.
	/// </summary>
	public Enemy Cache(string id, int count, bool loadToGPU = false)
	{
		if(count <= 0 || string.IsNullOrEmpty(id) || m_properties == null || m_enemies == null || !m_properties.ContainsKey(id))
		{
			return null;
		}
		// Ensure that the cache dictionary has a list ready for the enemy of the requested id.
		if(!m_enemies.ContainsKey(id))
		{
			m_enemies.Add(id,new List<Enemy>());
		}
		else if(m_enemies[id] == null)
		{
			m_enemies[id] = new List<Enemy>();
		}
		// Instantiate count new instances of the enemy with the corresponding id.
		Enemy applyGPUAsset = null;
		for(int i = 0; i < count; i++)
		{
			GameObject obj = (GameObject)Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject);
			obj.transform.parent = this.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			obj.transform.localRotation = Quaternion.identity;
			
			Enemy enemy = obj.GetComponent<Enemy>();
			// Every instance shares the same EnemyProperties object for its id.
			enemy.Init(m_properties[id]);

			m_enemies[id].Add(enemy);
			applyGPUAsset = enemy;

			// If loadToGPU flag is true then load the first instance to the GPU so that the remaining instances do not get send slow downs.
			if(i == 0 && loadToGPU)
			{
				AssetGPULoader.Instance.Load(enemy.gameObject);
			}
			// Deactivated after the GPU load so the first instance is uploaded while still active.
			enemy.gameObject.SetActive(false);
		}
		return applyGPUAsset;
	}

	/// <summary>
	///  EnemyProperties
	/// </summary>
	public void LoadEnemyXML(string id, string path)
	{
		if(string.IsNullOrEmpty(id) || string.IsNullOrEmpty(path))
		{
			return;
		}
		// Load the xml from the file.
		XmlDocument xml = null;
		try
		{
			xml = Utils.GetXMLDocument(path);
		}
		catch(Exception)
		{
			return;
		}
		// The root must be an Enemy element; properties are keyed by the id attribute inside the
		// file, not by the index id.
		XmlNode node = xml.SelectSingleNode("Enemy");
		// Parse the enemy properties from the xml file.
		EnemyProperties properties = new EnemyProperties(node, path);
		// Add the enemies properties to the properties and Enemy dictionaries.
		if(!m_properties.ContainsKey(properties.id))
		{
			m_properties.Add(properties.id,properties);
		}
		if(!m_enemies.ContainsKey(properties.id))
		{
			m_enemies.Add(properties.id,new List<Enemy>());
		}
	}
}

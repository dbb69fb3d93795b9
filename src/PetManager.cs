using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;

// Pet data, in the shape of the enemy data (one index and one file a pet), which the data editor
// writes back (PetManager.SaveXML and PetProperties.SaveXML):
//   XML/Pets/Pets.xml   <Files><File id="ID" path="XML/Pets/ID.xml"/>...</Files>
//   XML/Pets/ID.xml     <Pet id="ID" elementalType="water|fire|nature|light|dark"
//                            rarity="common|uncommon|rare|super|epic|legendary|mythic" rarityCap="..."
//                            category="default|xp" drag="1" baseCriticalHitChance="0" maxCriticalHitChance="0"
//                            introBonusDuration="0 (hours)" placeholder="false">
//                         <Resources model="prefab path" portrait="texture path" name="string id"
//                            description="string id" scale="1" trail="prefab path" wakeUpVisualEffect=""
//                            wakeUpSoundEffect="" painVisualEffect="" painSoundEffect="" bounceVisualEffect=""
//                            bounceSoundEffect="" specialFlyingVisualEffect=""/>
//                         <Levels><Level xp hitPoints damage speed mana upgradeCost upgradeFuelXPValue sellValue/>...</Levels>
//                         <SpecialAttack type="aoe|dash|drain" (AttackProperties attributes and the type's own)/>
//                         <Evolution evolvesTo="ID" goldCost="0"><RequiredMaterials><RequiredMaterial id="" amount=""/></RequiredMaterials></Evolution>
//                         <Camera><Params .../></Camera> <SlowMotion><Params .../></SlowMotion>  (optional, as in Camera.xml, SlowMotion.xml)
//                       </Pet>

/// <summary>
/// Loads every pet's data and pools battle pets per id under this object; a pooled pet is free when
/// inactive and parented here, and Spawn hands out or grows that pool.
/// </summary>
public class PetManager : ManagerBase
{
	private const string XML_PATH = "XML/Pets/Pets.xml";

	// Paths
	private Dictionary<string, string> m_paths = null;

	// XML
	private Dictionary<string, PetProperties> m_properties = null;

	// Cache
	private Dictionary<string, List<Pet>> m_pets = null;

	// IDs, in the index file's order
	private string[] m_ids = new string[0];

	// Singleton
	private static PetManager m_instance = null;
	public static PetManager Instance { get { return m_instance; } }

	public void Awake()
	{
		if(m_instance != null)
		{
			// A second manager destroys itself and keeps Instance pointing at the first.
			Destroy(gameObject);
		}
		else
		{
			m_paths			= new Dictionary<string, string>();
			m_properties	= new Dictionary<string, PetProperties>();
			m_pets			= new Dictionary<string, List<Pet>>();
			m_instance = this;
		}
	}

	/// <summary>
	/// Parses the index and every pet file. If the index fails to load, Init returns early and
	/// m_initialized stays false.
	/// </summary>
	public override void Init()
	{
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
		List<string> ids = new List<string>();
		foreach(XmlNode file in xml.SelectNodes("Files/File"))
		{
			string id = XMLHelper.GetAttributeString(file, "id", string.Empty);
			string filePath = XMLHelper.GetAttributeString(file, "path", string.Empty);
			// Entries without an id or path are skipped, and on a duplicate id the first wins.
			if(!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(filePath) && !m_paths.ContainsKey(id))
			{
				m_paths.Add(id, filePath);
				ids.Add(id);
			}
		}
		foreach(string id in ids)
		{
			LoadPetXML(id, m_paths[id]);
		}
		// Only the pets whose files loaded are listed.
		m_ids = ids.FindAll(id => m_properties.ContainsKey(id)).ToArray();

		// Each pet's place in its evolution line: the number of pets before it.
		foreach(PetProperties properties in m_properties.Values)
		{
			properties.evolutionIndex = GetEvolutionChain(properties.id).Count - 1;
		}
		m_initialized = true;
	}

	/// <summary>
	/// Properties of a listed pet, or null.
	/// </summary>
	public PetProperties GetProperties(string id)
	{
		if(!m_initialized || string.IsNullOrEmpty(id) || !m_properties.ContainsKey(id))
		{
			return null;
		}
		return m_properties[id];
	}

	public string[] ids
	{
		get { return m_ids; }
	}

	public Dictionary<string, PetProperties>.ValueCollection properties
	{
		get { return m_properties.Values; }
	}

	/// <summary>
	/// A battle pet of this id for a roster slot's level, leader skill, critical chance and intro
	/// bonus, placed at pos under newParent; the pool grows when no free pet is left.
	/// </summary>
	public Pet Spawn(string id, int level, Transform newParent, Vector3 pos, LeaderSkill leaderSkill, float criticalHitChance, bool introBonus)
	{
		if(!m_initialized || string.IsNullOrEmpty(id) || newParent == null || !m_properties.ContainsKey(id))
		{
			return null;
		}
		Pet spawnedPet = null;
		if(m_pets.ContainsKey(id))
		{
			foreach(Pet pet in m_pets[id])
			{
				if(!pet.gameObject.activeSelf && pet.transform.parent == this.transform)
				{
					spawnedPet = pet;
					break;
				}
			}
		}
		if(spawnedPet == null)
		{
			spawnedPet = Cache(id, 1);
		}
		spawnedPet.transform.parent = newParent;
		spawnedPet.transform.position = pos;
		spawnedPet.transform.localRotation = Quaternion.identity;
		spawnedPet.transform.localScale = Vector3.one;
		spawnedPet.Setup(level, leaderSkill, criticalHitChance, introBonus);
		spawnedPet.Reset();
		spawnedPet.gameObject.SetActive(true);
		return spawnedPet;
	}

	public void Despawn(Pet pet)
	{
		// Deactivate the instance and set its parent to the manager.
		if(m_initialized && pet != null)
		{
			pet.transform.parent = this.transform;
			pet.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Adds count inactive pets parented here and returns the last one, or null for a count of zero
	/// or less or an unknown id.
	/// </summary>
	public Pet Cache(string id, int count, bool loadToGPU = false)
	{
		if(count <= 0 || string.IsNullOrEmpty(id) || !m_properties.ContainsKey(id))
		{
			return null;
		}
		if(!m_pets.ContainsKey(id))
		{
			m_pets.Add(id, new List<Pet>());
		}
		Pet cached = null;
		for(int i = 0; i < count; i++)
		{
			GameObject obj = new GameObject(id);
			obj.transform.parent = this.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			obj.transform.localRotation = Quaternion.identity;

			Pet pet = obj.AddComponent<Pet>();
			pet.Init(m_properties[id]);

			m_pets[id].Add(pet);
			cached = pet;

			if(i == 0 && loadToGPU)
			{
				AssetGPULoader.Instance.Load(pet.gameObject);
			}
			pet.gameObject.SetActive(false);
		}
		return cached;
	}

	public void ClearCache()
	{
		foreach(List<Pet> pets in m_pets.Values)
		{
			for(int i = 0; i < pets.Count; i++)
			{
				UnityEngine.Object.DestroyImmediate(pets[i].gameObject);
				pets[i] = null;
			}
			pets.Clear();
		}
	}

	/// <summary>
	/// Drops roster slots whose pet no longer exists in the data (and their team places), and keeps
	/// every other slot's level within its pet's levels.
	/// </summary>
	public void VerifyRoster()
	{
		ProfileRoster roster = Profile.Instance.roster;
		foreach(ProfileRoster.Slot slot in new List<ProfileRoster.Slot>(roster.slots))
		{
			PetProperties properties = GetProperties(slot.petID);
			if(properties == null || properties.levels.Length == 0)
			{
				for(int team = 0; team < ProfileTeams.MAX_TEAMS; team++)
				{
					for(int index = 0; index < Level.MAX_TEAM_SIZE; index++)
					{
						if(Profile.Instance.teams.GetSlotID(team, index) == slot.id)
						{
							Profile.Instance.teams.SetSlotID(team, index, ProfileRoster.EMPTY_SLOT);
						}
					}
				}
				roster.Remove(slot.id);
			}
			else
			{
				slot.level = Mathf.Clamp(slot.level, 0, properties.levels.Length - 1);
			}
		}
	}

	/// <summary>
	/// True when both pets belong to the same evolution line (a pet is related to itself).
	/// </summary>
	public bool ArePetsRelated(string id1, string id2)
	{
		if(GetProperties(id1) == null || GetProperties(id2) == null)
		{
			return false;
		}
		return GetEvolutionChain(id1)[0] == GetEvolutionChain(id2)[0];
	}

	/// <summary>
	/// Writes the index file from the current ids and paths (ids may have been renamed in the data
	/// editor) over Assets/Resources.
	/// </summary>
	public void SaveXML()
	{
		Dictionary<string, PetProperties> renamed = new Dictionary<string, PetProperties>();
		List<string> ids = new List<string>();
		XmlDocument xml = new XmlDocument();
		XmlElement files = (XmlElement)xml.AppendChild(xml.CreateElement("Files"));
		foreach(string oldID in m_ids)
		{
			PetProperties properties = m_properties[oldID];
			XmlElement file = (XmlElement)files.AppendChild(xml.CreateElement("File"));
			file.SetAttribute("id", properties.id);
			file.SetAttribute("path", properties.filePath);
			renamed[properties.id] = properties;
			ids.Add(properties.id);
		}
		xml.Save(string.Format("{0}/Resources/{1}", Application.dataPath, XML_PATH));

		m_properties = renamed;
		m_ids = ids.ToArray();
		m_paths.Clear();
		foreach(PetProperties properties in m_properties.Values)
		{
			m_paths[properties.id] = properties.filePath;
		}
	}

	/// <summary>
	/// The evolution line up to a pet, from the pet nothing evolves into down to the pet itself.
	/// </summary>
	private List<string> GetEvolutionChain(string id)
	{
		List<string> chain = new List<string>();
		chain.Add(id);
		string current = id;
		bool found = true;
		while(found)
		{
			found = false;
			foreach(PetProperties properties in m_properties.Values)
			{
				// A loop in the data stops at the first pet met twice.
				if(properties.evolution != null && properties.evolution.evolvesTo == current && !chain.Contains(properties.id))
				{
					chain.Insert(0, properties.id);
					current = properties.id;
					found = true;
					break;
				}
			}
		}
		return chain;
	}

	private void LoadPetXML(string id, string path)
	{
		XmlDocument xml = null;
		try
		{
			xml = Utils.GetXMLDocument(path);
		}
		catch(Exception)
		{
			return;
		}
		// The root must be a Pet element; properties are keyed by the id inside the file, which
		// must match the index id.
		XmlNode node = xml.SelectSingleNode("Pet");
		if(node == null)
		{
			return;
		}
		PetProperties properties = new PetProperties(node, path);
		if(!m_properties.ContainsKey(properties.id))
		{
			m_properties.Add(properties.id, properties);
		}
	}
}

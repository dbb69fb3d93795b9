/*
 * Turns reward data into plain value objects and builds the pet reward pool. GeneratedReward holds
 * one granted reward, built from explicit values, from typed GameSparks rewards or from loosely
 * typed GSData bundles; the two server paths expand each amount into repeated IDs. PetRewardsPool
 * reads an XML file once at construction and files each pet under the campaign level where it may
 * first be rewarded. Its GetPool then unions every level pool up to a given level.
 * RewardDisplayProperties, RewardEvolutionMaterialProperties and RewardPetProperties each parse
 * one XML node or server reward into read-only values, using defaults for missing attributes.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

//------------------------------------------------

public class GeneratedReward
{
    /// <summary>
    /// Set only by the explicit constructor; the two server constructors leave it null.
    /// </summary>
    private string m_id;
    private int m_gold;
    private int m_xp;
    private int m_credits;
    private int m_staminaPoints;
    private int m_staminaCapacity;
    private int m_rosterCapacity;
	private int m_reviveCapacity;
    private string m_gacha;
    /// <summary>
    /// Pet IDs with one entry per unit granted, so the same ID can repeat; null when the reward has
    /// no pets.
    /// </summary>
    private string[] m_pets;
	private string[] m_evolutionMaterials;
	/// <summary>
	/// Levels paired by index with m_pets; the server constructors fill it with zeros, one per pet
	/// entry.
	/// </summary>
	private int[] m_petsLevels;
	/// <summary>
	/// The server constructors leave this at the enum's default value unless it is later set
	/// through the source property.
	/// </summary>
	private RewardProperties.Source m_source;
	
	/// <summary>
	/// Stores the given values directly; lists are copied into arrays only when they hold at least
	/// one entry, so an empty or null list leaves the matching array null.
	/// </summary>
	public GeneratedReward(string id, int gold, int xp, int credits, int staminaPoints, int staminaCapacity, int rosterCapacity, int reviveCapacity, string gacha, List<string> pets, List<string> evolutionMaterials, List<int> petsXp, RewardProperties.Source source)
	{
		m_id = id;
		m_gold = gold;
		m_xp = xp;
		m_credits = credits;
		m_staminaPoints = staminaPoints;
		m_staminaCapacity = staminaCapacity;
		m_rosterCapacity = rosterCapacity;
		m_reviveCapacity = reviveCapacity;
		m_gacha = gacha;
		m_source = source;
		
		if (pets != null && pets.Count > 0)
		{
			m_pets = pets.ToArray();
			
			// Pet levels are only kept when there are pets, so m_petsLevels is null whenever
			// m_pets is null.
			if (petsXp != null && pets.Count > 0)
			{
				m_petsLevels = petsXp.ToArray();				
			}
		}
		
		if (evolutionMaterials != null && evolutionMaterials.Count > 0)
		{
			m_evolutionMaterials = evolutionMaterials.ToArray();
		}
	}

    /// <summary>
    /// Builds a reward from typed server rewards; a null list leaves every value at zero or null.
    /// Gold, credits and stamina take the amount of the last matching entry rather than a sum, and
    /// any other reward type is ignored. Xp, the capacities and gacha stay at their defaults.
    /// </summary>
    public GeneratedReward(List<GameSparks.Reward> rewards)
    {
        if (rewards == null)
            return;

        List<string> evoMaterials = new List<string>();
        List<string> pets = new List<string>();
        foreach (GameSparks.Reward reward in rewards)
        {
            switch (reward.type)
            {
                case GameSparks.RewardType.GOLD:
                    m_gold = reward.amount;
                    break;
                case GameSparks.RewardType.CREDITS:
                    m_credits = reward.amount;
                    break;
                case GameSparks.RewardType.STAMINA:
                    m_staminaPoints = reward.amount;
                    break;
                case GameSparks.RewardType.EVOLUTION_MATERIAL:
                    // An amount is expanded into repeated IDs: a material with amount 3 adds its
                    // ID three times, and an amount of zero or less adds nothing.
                    for (int i = 0; i < reward.amount; i++)
                    {
                        evoMaterials.Add(reward.id);
                    }
                    break;
                case GameSparks.RewardType.PET:
                    for (int i = 0; i < reward.amount; i++)
                    {
                        pets.Add(reward.id);
                    }
                    break;
            }
        }

        // Arrays are created only for non-empty lists, so a reward with no pets or materials
        // reports null, not an empty array.
        if (pets.Count > 0)
        {
            m_pets = pets.ToArray();
            // Every granted pet starts at level 0: a PET entry x with amount 2 gives pets [x, x]
            // and petsLevels [0, 0].
            m_petsLevels = new int[pets.Count];
        }

        if (evoMaterials.Count > 0)
        {
            m_evolutionMaterials = evoMaterials.ToArray();
        }
    }

    /// <summary>
    /// Gives the same result as the typed constructor, but reads each bundle's type, id and amount
    /// by key, which lets a type arrive under several spellings.
    /// </summary>
    public GeneratedReward(List<GameSparks.Core.GSData> data)
    {
        if (data == null)
            return;

        List<string> evoMaterials = new List<string>();
        List<string> pets = new List<string>();
        foreach (GameSparks.Core.GSData bundle in data)
        {
            string type = bundle.GetString("type");
            string id = bundle.GetString("id");
            // A bundle without an amount counts as one unit.
            int amount = bundle.GetInt("amount") ?? 1;

            // Bundles with no type are skipped; a type matching no case falls through the switch
            // and is ignored as well.
            if (string.IsNullOrEmpty(type))
                continue;

            // The case labels are lower-case with no separators, and several of them map to the
            // same reward kind.
            switch (Utils.NormalizedString(type))
            {
                case "gold":
                    m_gold = amount;
                    break;
                case "credits":
                    m_credits = amount;
                    break;
                case "stamina":
                    m_staminaPoints = amount;
                    break;
                case "evomaterial":
                case "evo":
                case "material":
                    for (int i = 0; i < amount; i++)
                    {
                        evoMaterials.Add(id);
                    }
                    break;
                case "pet":
                case "pets":
                    for (int i = 0; i < amount; i++)
                    {
                        pets.Add(id);
                    }
                    break;
            }
        }

        if (pets.Count > 0)
        {
            m_pets = pets.ToArray();
            m_petsLevels = new int[pets.Count];
        }

        if (evoMaterials.Count > 0)
        {
            m_evolutionMaterials = evoMaterials.ToArray();
        }
    }

	public string id
	{
		get { return m_id; }
	}
	//------------------------------------------------
    public int gold
    {
        get { return m_gold; }
        // Gold and source are the only values with setters; everything else is fixed once
        // constructed.
        set { m_gold = value; }
    }
    //------------------------------------------------
	public RewardProperties.Source source
	{
		get { return m_source; }
	    set { m_source = value; }
	}
	//------------------------------------------------
	public int xp
	{
		get { return m_xp; }
	}
	//------------------------------------------------
	public int credits
	{
		get { return m_credits; }
	}
	//------------------------------------------------
	public int staminaPoints
	{
		get { return m_staminaPoints; }
	}
	//------------------------------------------------
	public int staminaCapacity
	{
		get { return m_staminaCapacity; }
	}
	//------------------------------------------------
	public int rosterCapacity
	{
		get { return m_rosterCapacity; }
	}
	//------------------------------------------------
	public int reviveCapacity
	{
		get { return m_reviveCapacity; }
	}
	//------------------------------------------------
	public string gacha
	{
		get { return m_gacha; }
	}
	//------------------------------------------------
	public string[] pets
	{
		// Returns the internal array itself, so a caller that writes into it changes this reward.
		get { return m_pets; }
	}
	//------------------------------------------------
	public string[] evolutionMaterials
	{
		get { return m_evolutionMaterials; }
	}
	//------------------------------------------------
	public int[] petsLevels
	{
		get { return m_petsLevels; }
	}
}
//------------------------------------------------
public class PetRewardsPool {
	//------------------------------------------------
	private const string XML_PATH = "XML/Rewards/PetRewardPool.xml";
	//------------------------------------------------
	private Dictionary<string, Dictionary<string, HashSet<string>>> m_petIDs;
	//------------------------------------------------
	public PetRewardsPool()
	{
		XmlDocument xmlDoc;
		try
		{
			xmlDoc = Utils.GetXMLDocument(XML_PATH);
		}

		catch(Exception)
		{ 
			// When the XML cannot be loaded, m_petIDs stays null. GetPool then catches the
			// exception on each lookup, logs a warning and returns an empty pool.
			return;
		}

		// Build the rewards pool dictionary by region and level
		m_petIDs = new Dictionary<string, Dictionary<string, HashSet<string>>>();
		// Every level of every region gets an empty set first, so each campaign level has a pool
		// even when no pet is filed under it.
		foreach(RegionProperties region in LevelManager.Instance.campaign.regions)
		{
			m_petIDs.Add(region.id, new Dictionary<string, HashSet<string>>());
			foreach(LevelProperties level in region.levels)
			{
				m_petIDs[region.id].Add(level.id, new HashSet<string>());
			}    
		}
		
		// Add pool of pets that we may be rewarded with
		HashSet<string> indexedPets = new HashSet<string>();
		foreach(XmlNode node in xmlDoc.SelectNodes("PetRewards/PetReward"))
		{
			// Entries missing any of the three attributes are skipped, as are pet IDs that
			// PetManager returns no properties for.
			string petID = XMLHelper.GetAttributeString(node, "petID", string.Empty);
			string minRegionID = XMLHelper.GetAttributeString(node, "minRegion", string.Empty);
			string minLevelID = XMLHelper.GetAttributeString(node, "minLevel", string.Empty);
			if(string.IsNullOrEmpty(petID) || string.IsNullOrEmpty(minRegionID) || string.IsNullOrEmpty(minLevelID))
			{
				continue;
			}
			
			// Check if petID is associated with a valid pet
			PetProperties properties = PetManager.Instance.GetProperties(petID);
			if(properties == null) {
				continue;
			}

			// We only add petIDs to the pools that don't have a mandatory 
			// single intro pet earned online
			if(properties.introBonusDuration <= TimeSpan.Zero)
			{
				// indexedPets records the pets the XML placed; pets with an intro bonus are
				// neither indexed nor pooled.
				indexedPets.Add(petID);

				// Add pet to the pool of its minimum region/level
				m_petIDs[minRegionID][minLevelID].Add(petID);
			}
		}
		
		// Any pets not in the xml should be added to the first
		// level of the first region
		
		// Iterate through all pets that weren't in the xml
		foreach(string petID in PetManager.Instance.ids)
		{
			// Catches pets absent from the XML as well as pets whose XML entry was skipped for a
			// missing attribute. The intro bonus check keeps pets with a bonus out of every pool.
			if(!indexedPets.Contains(petID) 
				&& PetManager.Instance.GetProperties(petID).introBonusDuration <= TimeSpan.Zero)
			{
				// Add pet to first level pool
				m_petIDs[LevelManager.Instance.campaign.regions[0].id][LevelManager.Instance.campaign.regions[0].levels[0].id].Add(petID);
			}
		}
	}
	//------------------------------------------------
	public HashSet<string> GetPool(string regionID, string levelID)
	{
		// Null means the region or level ID was not found; an empty set means both were found but
		// held no pets.
		if(!LevelManager.Instance.campaign.regionsByID.ContainsKey(regionID))
			return null;
		
		RegionProperties region = LevelManager.Instance.campaign.regionsByID[regionID];
		if(!region.levelsByID.ContainsKey(levelID))
			return null;

		HashSet<string> pool = new HashSet<string>();

		// Iterate backwards through regions - include all levels
		// of all regions but the target one.
		for(int i = region.index; i >= 0; i--)
		{
			// Figure out where to start at within this region
			int levelStartIndex = 0;

			// If this is the same region as the target one, we need to 
			// start at the target level
			if(i == region.index) 
			{
				// For region index 1 and level index 2, the loops visit region 1 levels 2, 1 and
				// 0, then every level of region 0, unioning each pool. This relies on region.index
				// being the region's position in campaign.regions.
				levelStartIndex = region.levelsByID[levelID].index;
			}

			// If it's any of the other regions, just start at the last level
			else 
			{
				levelStartIndex = LevelManager.Instance.campaign.regions[i].levels.Count - 1;
			}

			// Iterate through levels. If everything went as planned, we will include:
			// - All levels from target region's levelIndex -- ie,
			//   top region 1-10's rewards can appear in the 2-10 pool.
			// - All levels from all regions < targetRegionIndex
			for(int j = levelStartIndex; j >= 0; j--)
			{
				// A failed lookup logs the region and level indices and moves on, so the pool is
				// built from whichever levels were found.
				try
				{
					pool.UnionWith(m_petIDs[LevelManager.Instance.campaign.regions[i].id][LevelManager.Instance.campaign.regions[i].levels[j].id]);
				}

				catch(Exception)
				{
					Debug.LogWarning(string.Format("Failed to find pool for region {0}, level {1}",
						i,
						j));
				}
			};
		}

		// A new set is made on each call, so callers may change it without touching the stored
		// pools.
		return pool;
	}
	//------------------------------------------------
	public HashSet<string> GetPool()
	{
		// Uses the player's furthest unlocked region and level, so the pool holds every pet filed
		// at or before that point.
		return GetPool(Profile.Instance.campaign.maxUnlockedRegion, Profile.Instance.campaign.maxUnlockedLevelInMaxUnlockedRegion);
	}
	//------------------------------------------------
}
//------------------------------------------------
public class RewardDisplayProperties
{
	// Enums
	public enum Type
	{
		SPECIFIC_PET = 0,		// Actual pet
		RANDOM_PET_STANDARD,	// Random and standard pet
		RANDOM_PET_PREMIUM,		// Random and premium pet
		EVOLUTION_MATERIAL,		// Evolution material
		CREDITS,				// Credits
		STAMINA,				// Stamina
		GOLD,						// Gold
		XP,						// XP
		GACHA						// Gacha
	};

	// Members
	private Type m_type;
	private string m_id;
	private int m_count;
	
	public RewardDisplayProperties(Type _type, string _id, int _count)
	{
		m_type = _type;
		m_id = _id;
		m_count = _count;
	}

    /// <summary>
    /// A null reward leaves the type at SPECIFIC_PET, the id null and the count 0. A reward type
    /// outside the five cases also leaves the type at SPECIFIC_PET, while id and amount are still
    /// copied.
    /// </summary>
    public RewardDisplayProperties(GameSparks.Reward reward)
    {
        if (reward == null)
            return;

        switch (reward.type)
        {
            case GameSparks.RewardType.GOLD:
                m_type = Type.GOLD;
                break;
            case GameSparks.RewardType.CREDITS:
                m_type = Type.CREDITS;
                break;
            case GameSparks.RewardType.STAMINA:
                m_type = Type.STAMINA;
                break;
            case GameSparks.RewardType.EVOLUTION_MATERIAL:
                m_type = Type.EVOLUTION_MATERIAL;
                break;
            case GameSparks.RewardType.PET:
                m_type = Type.SPECIFIC_PET;
                break;
        }

        m_id = reward.id;
        m_count = reward.amount;
    }

	/// <summary>
	/// A missing type attribute is read as gold. A value matching no case leaves the type at
	/// SPECIFIC_PET, the enum's zero value.
	/// </summary>
	public RewardDisplayProperties(XmlNode xml)
	{
		// Parse type
		switch(Utils.NormalizedString(XMLHelper.GetAttributeString(xml, "type", "gold")))
		{
		case "pet":
		case "specificpet":
			m_type = RewardDisplayProperties.Type.SPECIFIC_PET;
			break;

		case "evolutionmaterial":
		case "evomaterial":
		case "material":
			m_type = RewardDisplayProperties.Type.EVOLUTION_MATERIAL;
			break;

		case "credits":
			m_type = RewardDisplayProperties.Type.CREDITS;
			break;

		case "stamina":
			m_type = RewardDisplayProperties.Type.STAMINA;
			break;                    

		case "gold":
			m_type = RewardDisplayProperties.Type.GOLD;
			break;

		case "xp":
			m_type = RewardDisplayProperties.Type.XP;
			break;

		case "gacha":
			m_type = RewardDisplayProperties.Type.GACHA;
			break;

        // Plain random and its silver, normal and standard spellings all mean a standard random
        // pet.
        case "random":
        case "randompet":
        case "randompetsilver":
        case "randompetnormal":
        case "randompetstandard":
        case "randomsilver":
        case "randomnormal":
        case "randomstandard":
            m_type = RewardDisplayProperties.Type.RANDOM_PET_STANDARD;
            break;

        // The gold and premium spellings mean a premium random pet, so randomgold is not a gold
        // reward.
        case "randomgold":
        case "randompetgold":
        case "randompetpremium":
        case "randompremium":
            m_type = RewardDisplayProperties.Type.RANDOM_PET_PREMIUM;
            break;
		}

		// Load misc properties
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
		// A missing count reads as 0 and a missing id as an empty string.
		m_count = XMLHelper.GetAttributeInt(xml, "count", 0);
	}
	
	// Query
	public Type type { get { return m_type; }}
	public string id { get { return m_id; }}
	public int count { get { return m_count; }}
}
//------------------------------------------------
public class RewardEvolutionMaterialProperties
{
	/// <summary>
	/// Chance of this material being picked; unlike RewardPetProperties, this value is kept as read
	/// even when mandatory is true.
	/// </summary>
	private float m_probability;
	private string m_evolutionMaterialId;
	private bool m_mandatory;
	private Dictionary<EvolutionMaterial.ElementalType, float> m_elementalProbabilities;
	private Dictionary<EvolutionMaterial.Size, float> m_sizeProbabilities;

	/// <summary>
	/// Reads one material entry. The per-element and per-size weights are stored as read, not
	/// normalized, so they need not sum to 1.
	/// </summary>
	public RewardEvolutionMaterialProperties(XmlNode xml)
	{
		m_probability = XMLHelper.GetAttributeFloat(xml, "probability", 0.0f);
		
		m_evolutionMaterialId = XMLHelper.GetAttributeString(xml, "evolutionMaterialId", string.Empty);
		
		m_mandatory = XMLHelper.GetAttributeBool(xml, "mandatory", false);
		
		// Evolution Material elemental probabilities

		m_elementalProbabilities = new Dictionary< EvolutionMaterial.ElementalType, float>();
		
		XmlNode elementalsNode = xml.SelectSingleNode("Elementals");
		if(elementalsNode != null)
		{
			foreach(XmlNode elementalNode in elementalsNode.ChildNodes)
			{
				string elementalStr = XMLHelper.GetAttributeString(elementalNode, "type", string.Empty);
				float probability = XMLHelper.GetAttributeFloat(elementalNode, "probability", 0.0f);					
				EvolutionMaterial.ElementalType elemental = EvolutionMaterial.ParseElementalType(elementalStr);
				
				// When a type appears twice, the first probability is kept and later ones are
				// ignored.
				if(! m_elementalProbabilities.ContainsKey(elemental))
				{
					m_elementalProbabilities.Add(elemental, probability);
				}
			}
		}

		else
		{
			// If not specified, balance them all equally
			int numTypes = Enum.GetValues(typeof(EvolutionMaterial.ElementalType)).Length;
			// With no Elementals node each type gets an equal share: with four types, each gets
			// 0.25.
			foreach(EvolutionMaterial.ElementalType elemental in Enum.GetValues(typeof(EvolutionMaterial.ElementalType)))
			{
				m_elementalProbabilities.Add(elemental, 1.0f / numTypes);
			}
		}
		
		// Evolution Material size probabilities

		m_sizeProbabilities = new Dictionary<EvolutionMaterial.Size, float>();
		
		XmlNode sizesNode = xml.SelectSingleNode("Sizes");
		if(sizesNode != null)
		{
			// Iterating the node itself walks its child nodes, just as ChildNodes does for the
			// elementals.
			foreach(XmlNode sizeNode in sizesNode)
			{
				string sizeStr = XMLHelper.GetAttributeString(sizeNode, "type", string.Empty);
				float probability = XMLHelper.GetAttributeFloat(sizeNode, "probability", 0.0f);					
				EvolutionMaterial.Size size = EvolutionMaterial.ParseSize(sizeStr);
				
				if(! m_sizeProbabilities.ContainsKey(size))
				{
					m_sizeProbabilities.Add(size, probability);
				}
			}
		}

		else
		{
			// If not specified, balance them all equally
			int numSizes = Enum.GetValues(typeof(EvolutionMaterial.Size)).Length;
			// With no Sizes node the weights are split equally, 1/N for each of the N sizes.
			foreach(EvolutionMaterial.Size size in Enum.GetValues(typeof(EvolutionMaterial.Size)))
			{
				m_sizeProbabilities.Add(size, 1.0f / numSizes);
			}
		}
	}

	public float probability
	{
		get { return m_probability; }
    }
	//------------------------------------------------
	public string evolutionMaterialId
	{
		get { return m_evolutionMaterialId; }
    }
	//------------------------------------------------
	public bool mandatory
	{
		get { return m_mandatory; }
    }
	//------------------------------------------------
	public Dictionary<EvolutionMaterial.ElementalType, float> elementalProbabilities
	{
		get { return m_elementalProbabilities; }
    }
	//------------------------------------------------
	public Dictionary<EvolutionMaterial.Size, float> sizeProbabilities
	{
		get { return m_sizeProbabilities; }
    }
	//------------------------------------------------
}
//------------------------------------------------
public class RewardPetProperties
{
	private float m_probability;
	private string m_petId;
	private bool m_mandatory;
	private int m_initialLevel;
	/// <summary>
	/// Indexed by Character.ElementalType cast to int; null means no usable weights were given.
	/// </summary>
	private float[] m_elementalProbabilities;
	/// <summary>
	/// Indexed by Pet.Rarity cast to int; null means no usable weights were given.
	/// </summary>
	private float[] m_rarityProbabilities;
	/// <summary>
	/// Indexed by Pet.Category cast to int; null means no usable weights were given.
	/// </summary>
	private float[] m_categoryProbabilities;
	
	public RewardPetProperties(XmlNode xml)
	{
		m_probability = XMLHelper.GetAttributeFloat(xml, "probability", 0.0f);
		
		m_petId = XMLHelper.GetAttributeString(xml, "petId", string.Empty);
		
		m_mandatory = XMLHelper.GetAttributeBool(xml, "mandatory", false);
		
		m_initialLevel = XMLHelper.GetAttributeInt(xml, "initialLevel", 0);
		// The XML level is one-based and is stored zero-based: 1 becomes 0, 5 becomes 4, and a
		// missing or zero value stays 0.
		m_initialLevel = Mathf.Max(m_initialLevel - 1, 0);
		
		m_elementalProbabilities = null;
		
		// The pet probability (unless overridden in case is the pet is "mandatory")
		if(m_mandatory)
		{
			m_probability = 0.0f;
		}

		// Pet elemental probabilities
		XmlNode elementalsNode = xml.SelectSingleNode("Elementals");
		if(elementalsNode != null)
		{
			// Five slots, one per Character.ElementalType value cast to int; types that are not
			// listed keep a weight of 0.
			m_elementalProbabilities = new float[5];
			for(int i = 0; i < m_elementalProbabilities.Length; ++i)
			{
				m_elementalProbabilities[i] = 0.0f; 
			}

			// Find highest probability first so that we normalize values before assigning
			// them to the array
			float highestProbability = 0.0f;
			foreach(XmlNode elementalNode in elementalsNode.ChildNodes)
			{
				string elementalStr = XMLHelper.GetAttributeString(elementalNode, "type", string.Empty);
				float probability = XMLHelper.GetAttributeFloat(elementalNode, "probability", 0.0f);					
				Character.ElementalType elemental = Character.ParseElementalType(elementalStr);

				highestProbability = Mathf.Max(highestProbability, probability);
				// A repeated type overwrites the earlier weight, so the last one listed wins.
				m_elementalProbabilities[(int)elemental] = probability;
			}

			// Normalize elementals only if we found a proper probability
			if(highestProbability > 0.0f)
			{
				for(int i = 0; i < m_elementalProbabilities.Length; ++i)
				{
					// Dividing by the largest weight turns it into 1 and keeps the ratios: weights
					// 2 and 1 become 1.0 and 0.5.
					m_elementalProbabilities[i] /= highestProbability;
				}
			}

			// Otherwise lose the array, we're going to use defaults
			else
			{
				m_elementalProbabilities = null;
			}
		}

		// Rarity probabilities
		m_rarityProbabilities = null;
		
		// Find element
		XmlNode raritiesNode = xml.SelectSingleNode("Rarities");
		if(raritiesNode != null)
		{
			// Seven slots indexed by Pet.Rarity, filled, overwritten and normalized in the same
			// way as the elementals.
			m_rarityProbabilities = new float[7];
			for(int i = 0; i < m_rarityProbabilities.Length; ++i)
			{
				m_rarityProbabilities[i] = 0.0f; 
			}

			// Find highest probability first so that we normalize values before assigning
			// them to the array
			float highestProbability = 0.0f;
			foreach(XmlNode rarityNode in raritiesNode)
			{
				string rarityStr = XMLHelper.GetAttributeString(rarityNode, "type", string.Empty);
				float probability = XMLHelper.GetAttributeFloat(rarityNode, "probability", 0.0f);					
				Pet.Rarity rarity = Pet.ParseRarity(rarityStr);

				highestProbability = Mathf.Max(highestProbability, probability);
				m_rarityProbabilities[(int)rarity] = probability;
			}
			
			// Normalize rarities only if we found a proper probability
			if(highestProbability > 0.0f)
			{
				for(int i = 0; i < m_rarityProbabilities.Length; ++i)
				{
					m_rarityProbabilities[i] /= highestProbability;
				}
			}

			// Otherwise lose the array, we're going to use defaults
			else
			{
				m_rarityProbabilities = null;
			}
		}

		// Pet category probabilities
		m_categoryProbabilities = null;

		// Find element
		XmlNode categoriesNode = xml.SelectSingleNode("Categories");
		if(categoriesNode != null)
		{
			// Two slots indexed by Pet.Category, handled like the rarities; if no weight is above
			// zero, the array ends up null.
			m_categoryProbabilities = new float[2];
			for(int i = 0; i < m_categoryProbabilities.Length; ++i)
			{
				m_categoryProbabilities[i] = 0.0f; 
			}

			// Find highest probability first so that we normalize values before assigning
			// them to the array
			float highestProbability = 0.0f;
			foreach(XmlNode categoryNode in categoriesNode)
			{
				string categoryStr = XMLHelper.GetAttributeString(categoryNode, "type", string.Empty);
				float probability = XMLHelper.GetAttributeFloat(categoryNode, "probability", 0.0f);					
				Pet.Category category = Pet.ParseCategory(categoryStr);

				highestProbability = Mathf.Max(highestProbability, probability);
				m_categoryProbabilities[(int)category] = probability;
			}
			
			// Normalize categories only if we found a proper probability
			if(highestProbability > 0.0f)
			{
				for(int i = 0; i < m_categoryProbabilities.Length; ++i)
				{
					m_categoryProbabilities[i] /= highestProbability;
				}
			}

			// Otherwise lose the array, we're going to use defaults
			else
			{
				m_categoryProbabilities = null;
			}
		}
	}
	
	public float probability
	{
		get { return m_probability; }
    }
	//------------------------------------------------
	public string petId
	{
		get { return m_petId; }
    }
	//------------------------------------------------
	public bool mandatory
	{
		get { return m_mandatory; }
	}
	//------------------------------------------------
	public int initialLevel
	{
		get { return m_initialLevel; }
	}
	//------------------------------------------------
	// Returns null when we haven't defined valid probabilities for this pet
	// => will use default
	public float[] elementalProbabilities
	{
		get { return m_elementalProbabilities; }
	}
	//------------------------------------------------
	// Returns null when we haven't defined valid probabilities for this pet
	// => will use default
	public float[] rarityProbabilities
	{
		get { return m_rarityProbabilities; }
	}
	//------------------------------------------------
	// Returns null when we haven't defined valid probabilities for this pet
	// => will use default
	public float[] categoryProbabilities
	{
		get { return m_categoryProbabilities; }
	}
}
//------------------------------------------------

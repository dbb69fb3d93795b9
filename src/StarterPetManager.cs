using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Manages the starter pets defined in XML/StarterPets.xml. Call the Reset method
/// to refresh the roster with one of the starter pets.
/// </summary>
public class StarterPetManager : ManagerBase
{
    // Path
    private const string PATH = "XML/StarterPets.xml";

    // Rules dictionary
    private Dictionary<string, StarterPetProperties> m_starterPets;

    // Singleton
    private static StarterPetManager m_instance = null;
    public static StarterPetManager Instance
    {
        get
        {
            return m_instance;
        }
    }
    
    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Called when instantiated (before Start).
    /// </summary>
    public void Awake()
    {
        // Singletonize
        if(m_instance == null)
        {
            // A second instance is not destroyed; it stays and Instance keeps pointing to the
            // first.
            m_instance = this;
        }
    }
    
    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Called after all Awake calls are done.
    /// Use this function instead of Awake or Start when there are inter-dependencies in the initialization step.
    /// </summary>
    public override void Init()
    {
        // Load XML document
        XmlDocument xmlDoc = null;
        try
        {
            xmlDoc = Utils.GetXMLDocument(PATH);
        }
        catch (System.Exception e)
        {
            // File not found, log warning and abort!
            Debug.LogWarning(string.Format("Failed to load starter pet definitions from '{0}' ({1})", PATH, e.Message));
            // On a load failure m_initialized stays false, so Reset and GetProperties never act.
            return;
        }

        // Init dictionaries
        m_starterPets = new Dictionary<string, StarterPetProperties>();

        // Fill in the starter pet definitionss dictionary
        XmlNodeList starterPetsXml = xmlDoc.SelectNodes("StarterPets/StarterPet");
        foreach (XmlNode ruleXml in starterPetsXml)
        {
            StarterPetProperties properties = new StarterPetProperties(ruleXml);
            // For duplicate ids the first definition in the file wins.
            if(!m_starterPets.ContainsKey(properties.id))
                m_starterPets.Add(properties.id, properties);
        }

        // Done!
        m_initialized = true;
        // Reset runs here as well as on profile load, because the profile may load before the
        // definitions do; the m_initialized guard covers the other order.
        Reset();
    }

    /// <summary>
    /// Initial setup.
    /// </summary>
    public void OnEnable()
    {
        // Subscribe to events
        EventManager.OnProfileLoaded += Reset;
    }

    /// <summary>
    /// Clean up.
    /// </summary>
    public void OnDisable()
    {
        // Unsubscribe from events
        EventManager.OnProfileLoaded -= Reset;
    }

    //------------------------------------------------------------------//
    // PUBLIC CALLBACKS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Asigns a starter pet to the roster if the roster is empty and 
    /// we haven't assigned the starter pet yet.
    /// </summary>
    public void Reset()
    {
        // Don't do anything until this manager has initialized
        if(!m_initialized)
            return;

        // If the roster is empty assign a starter pet to the roster
        if (Profile.Instance.roster.GetTotalPopulatedSlots() <= 0 && m_starterPets.Count > 0)
        {
            // Pick one starter pet randomly
            List<string> keys = new List<string>(m_starterPets.Keys);
            // The integer overload of Random.Range excludes the upper bound, so any index from 0
            // to Count-1 can be picked.
            StarterPetProperties starterPetProperty = m_starterPets[keys[Random.Range(0, keys.Count)]];

            // Record the pet id we're using
            Profile.Instance.player.starterPet = starterPetProperty.id;

            // Check starter pet property for a pre-defined leader skill id first
            string leaderSkillId = string.Empty;
            // An empty leaderSkill lets LeaderSkillManager choose one for the pet's properties.
            if(string.IsNullOrEmpty(starterPetProperty.leaderSkill)) {
                // Leader skill hasn't been assigned, so assign a random leader skill
                leaderSkillId = LeaderSkillManager.Instance.AssignSkill(PetManager.Instance.GetProperties(starterPetProperty.id));
            } else {
                // Starter pet has been assigned a predefined leader skill
                leaderSkillId = starterPetProperty.leaderSkill;
            }

            // Add the pet to the roster with leader skill, level 0, base critical hit chance and a default timestamp.
            int slotId = Profile.Instance.roster.Add(
                starterPetProperty.id, 
                leaderSkillId, 
                0, 
                PetManager.Instance.GetProperties(starterPetProperty.id).baseCriticalHitChance, 
                default(System.DateTime)
            );
            
            // Set this pet in slot 0 of team 0
            Profile.Instance.teams.SetSlotID(0, 0, slotId);
            
            // Save profile
            Profile.Instance.Save();
        }
    }

    /// <summary>
    /// Gets the properties of a given starter pet based on its id.
    /// If no id is provided, data is returned for the current pet stored under player in Profile.
    /// </summary>
    /// <returns>The properties.</returns>
    /// <param name="id">Starter pet id.</param>
    public StarterPetProperties GetProperties(string id = null)
    {
        // If no id is provided, use the one saved in the Profile, they should always 
        // be in sync, but this gives us a failsafe
        if (string.IsNullOrEmpty(id))
        {
            // A pet id taken from the profile may be empty or may be missing from the loaded
            // definitions; both cases return null below.
            id = Profile.Instance.player.starterPet;
        }

        // If pet definitions are not there or the manager is not initialized, return null
        if (!m_initialized || m_starterPets == null || string.IsNullOrEmpty(id) || !m_starterPets.ContainsKey(id))
            return null;
        
        return m_starterPets[id];
    }
}

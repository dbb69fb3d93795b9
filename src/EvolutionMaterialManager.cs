/*
 * Loads every evolution material definition from one XML resource into a singleton. It keeps
 * lookups by ID, by elemental type and by size, plus an array of all IDs. Awake sets the instance,
 * and Init must succeed before lookups work: GetProperties returns null until then, while the two
 * group getters read dictionaries that only Init creates. All indexes are built from the same
 * filtered set of materials, so they agree with each other.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class EvolutionMaterialManager : ManagerBase
{
    private const string XML_PATH = "XML/EvolutionMaterials.xml";
    
    private static EvolutionMaterialManager m_instance = null;
    
    private Dictionary<string, EvolutionMaterialProperties> m_materials;
    private Dictionary<EvolutionMaterial.ElementalType, List<string>> m_idsByElemental;
    private Dictionary<EvolutionMaterial.Size, List<string>> m_idsBySize;
    private string[] m_materialIDs;
    
    public static EvolutionMaterialManager Instance    { get { return m_instance; } }
    public string[] ids  { get { return m_materialIDs; } }
    
    public void Awake()
    {
        // A second manager destroys its own GameObject, so Instance keeps returning the first one.
        if(m_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        m_instance = this;
    }
    
    public override void Init()
    {
        //Parse it into manageable entries
        XmlDocument xml;
        
        try { xml = Utils.GetXMLDocument(XML_PATH); }
        catch(System.Exception)
        {
            // If the file fails to load, Init returns with m_initialized still unset and every
            // collection null.
            return;
        }
        
        m_materials = new Dictionary<string, EvolutionMaterialProperties>();
        foreach(XmlNode node in xml.SelectNodes("EvolutionMaterials/EvolutionMaterial"))
        {
            EvolutionMaterialProperties p = new EvolutionMaterialProperties(node);
            // Entries with an empty ID are skipped. For duplicate IDs, the first one read wins.
            if(p == null || string.IsNullOrEmpty(p.id) || m_materials.ContainsKey(p.id))
                continue;
            
            m_materials.Add(p.id, p);
        }
        
        // The ID array follows the dictionary's key enumeration order.
        m_materialIDs = new string[m_materials.Count];
        int idx = 0;
        foreach(string id in m_materials.Keys)
            m_materialIDs[idx++] = id;
        
        m_idsByElemental = new Dictionary<EvolutionMaterial.ElementalType, List<string>>();
        m_idsBySize = new Dictionary<EvolutionMaterial.Size, List<string>>();
        
        foreach(EvolutionMaterialProperties p in m_materials.Values)
        {
            // Lists are created on first use, so a type or size with no materials has no key and
            // its getter returns null, not an empty list. The getters return the stored list
            // itself, so changing it changes the index.
            if(!m_idsByElemental.ContainsKey(p.elementalType))
                m_idsByElemental.Add(p.elementalType, new List<string>());
            m_idsByElemental[p.elementalType].Add(p.id);
            
            if(!m_idsBySize.ContainsKey(p.size))
                m_idsBySize.Add(p.size, new List<string>());
            m_idsBySize[p.size].Add(p.id);
        }
        
        m_initialized = true;
    }
    
    public EvolutionMaterialProperties GetProperties(string id)
    {
        if(!m_initialized || string.IsNullOrEmpty(id) || !m_materials.ContainsKey(id))
            return null;
        return m_materials[id];
    }
    
    public List<string> GetIDsForElemental(EvolutionMaterial.ElementalType elemental)
    {
        if(m_idsByElemental.ContainsKey(elemental))
            return m_idsByElemental[elemental];
        return null;
    }
    
    public List<string> GetIDsForSize(EvolutionMaterial.Size size)
    {
        if(m_idsBySize.ContainsKey(size))
            return m_idsBySize[size];
        return null;
    }
}

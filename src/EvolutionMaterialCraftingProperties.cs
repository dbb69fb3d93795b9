/*
 * Reads a crafting block's gold cost and the materials it consumes into a map from material ID to
 * total amount. The map is built once in the constructor and exposed through getters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class EvolutionMaterialCraftingProperties
{
    private int m_goldCost;
    private Dictionary<string, int> m_requiredMaterials;
    
    public int goldCost               { get { return m_goldCost; } }
    public Dictionary<string, int> requiredMaterials { get { return m_requiredMaterials; } }
    
    public EvolutionMaterialCraftingProperties(XmlNode xml)
    {
        m_goldCost = XMLHelper.GetAttributeInt(xml, "goldCost", 0);
        
        m_requiredMaterials = new Dictionary<string, int>();
        foreach(XmlNode node in xml.SelectNodes("RequiredMaterials/RequiredMaterial"))
        {
            string id = XMLHelper.GetAttributeString(node, "id", string.Empty);
            // Negative amounts are clamped to zero, and a missing id attribute becomes an
            // empty-string key.
            int amount = Mathf.Max(0, XMLHelper.GetAttributeInt(node, "amount", 0));
            
            // Repeated IDs are summed: two entries for the same ID with amounts 2 and 3 store 5.
            if(m_requiredMaterials.ContainsKey(id))
                m_requiredMaterials[id] += amount;
            else
                m_requiredMaterials.Add(id, amount);
        }
    }
}

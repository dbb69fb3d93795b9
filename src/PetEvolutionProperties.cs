/*
 * Builds one pet evolution definition from an XML node: its target, gold cost and required
 * material amounts keyed by material id, all read once in the constructor.
 */
using System.Collections.Generic;
using System.Xml;

public class PetEvolutionProperties
{
    private string m_evolvesTo;
    public string evolvesTo
    {
        get
        {
            return m_evolvesTo;
        }
        set
        {
            m_evolvesTo = value;
        }
    }

    private int m_goldCost;
    public int goldCost
    {
        get
        {
            return m_goldCost;
        }
    }

    private Dictionary<string, int> m_requiredMaterials;
    public Dictionary<string, int> requiredMaterials
    {
        get
        {
            return m_requiredMaterials;
        }
    }

    public PetEvolutionProperties(XmlNode xml)
    {
        m_evolvesTo = XMLHelper.GetAttributeString(xml, "evolvesTo", string.Empty);
        m_goldCost = XMLHelper.GetAttributeInt(xml, "goldCost", 0);

        // Always created, so an evolution with no RequiredMaterial children has an empty table,
        // never null.
        m_requiredMaterials = new Dictionary<string, int>();
        foreach(XmlNode required in xml.SelectNodes("RequiredMaterials/RequiredMaterial"))
        {
            string id = XMLHelper.GetAttributeString(required, "id", string.Empty);
            // Negative amounts are clamped to zero, so -4 counts as 0.
            int amount = UnityEngine.Mathf.Max(0, XMLHelper.GetAttributeInt(required, "amount", 0));

            // Repeated ids are summed rather than rejected: entries "a"=3 and "a"=2 give 5.
            if (m_requiredMaterials.ContainsKey(id))
            {
                m_requiredMaterials[id] += amount;
            }
            else
            {
                m_requiredMaterials.Add(id, amount);
            }
        }
    }
}

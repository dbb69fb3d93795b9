/*
 * Holds one evolution material's definition, read from attributes of its XML node: ID, elemental
 * type, size, display name, description, menu image and an optional crafting recipe. Text
 * attributes default to empty strings. Element and size fall back to WATER and SMALL through the
 * EvolutionMaterial parsers. The manager discards instances whose ID comes out empty.
 */
using UnityEngine;
using System.Xml;

public class EvolutionMaterialProperties
{
    private string m_id;
    private EvolutionMaterial.ElementalType m_elementalType;
    private EvolutionMaterial.Size m_size;
    private string m_name;
    private string m_description;
    private string m_menuImage;
    private EvolutionMaterialCraftingProperties m_crafting;
    
    public string id                                { get { return m_id; } }
    public EvolutionMaterial.ElementalType elementalType    { get { return m_elementalType; } }
    public EvolutionMaterial.Size size              { get { return m_size; } }
    public string name                              { get { return m_name; } }
    public string description                       { get { return m_description; } }
    public string menuImage                         { get { return m_menuImage; } }
    public EvolutionMaterialCraftingProperties crafting { get { return m_crafting; } }
    
    public EvolutionMaterialProperties(XmlNode xml)
    {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_elementalType = EvolutionMaterial.ParseElementalType(XMLHelper.GetAttributeString(xml, "elementalType", string.Empty));
        m_size = EvolutionMaterial.ParseSize(XMLHelper.GetAttributeString(xml, "size", string.Empty));
        m_name = XMLHelper.GetAttributeString(xml, "name", string.Empty);
        m_description = XMLHelper.GetAttributeString(xml, "description", string.Empty);
        m_menuImage = XMLHelper.GetAttributeString(xml, "menuImage", string.Empty);
        
        // Only a direct Crafting child is read. Without one, crafting stays null, so callers must
        // check it before use.
        XmlNode craftingNode = xml.SelectSingleNode("Crafting");
        if(craftingNode != null)
            m_crafting = new EvolutionMaterialCraftingProperties(craftingNode);
    }
}

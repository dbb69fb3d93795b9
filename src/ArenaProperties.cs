/*
 * Reads one arena node: its id, its fog visual name (both default to empty) and one tile for each
 * child node, in document order.
 */
using System.Xml;
using UnityEngine;

public class ArenaProperties
{
    #region Members
    private string m_id;
    private string m_fogVisual;
    private ArenaTileProperties[] m_tiles;
    #endregion

    #region Constructors
    public ArenaProperties(XmlNode xml)
    {
        m_id = XMLHelper.GetAttributeString(xml,"id",string.Empty);
        m_fogVisual = XMLHelper.GetAttributeString(xml,"fogVisual", string.Empty);
        // The array is sized to the child count, so every child node yields one tile, whatever its
        // element name.
        m_tiles = new ArenaTileProperties[xml.ChildNodes.Count];
        int i = 0;
        foreach(XmlNode node in xml.ChildNodes)
        {
            m_tiles[i++] = new ArenaTileProperties(node);
        }
    }
    #endregion

    #region Convenience methods
    public string id { get { return m_id; }}
    public string fogVisual { get { return m_fogVisual; }}
    public ArenaTileProperties[] tiles { get { return m_tiles; }}
    #endregion
}

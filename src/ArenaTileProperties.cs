/*
 * Reads a tile's model name and length from XML attribute values, defaulting to empty and 0.
 */
using System.Xml;
using UnityEngine;

public class ArenaTileProperties
{
    #region Members
    private string m_model;
    private float m_length;
    #endregion

    #region Constructors
    public ArenaTileProperties(XmlNode xml)
    {
        m_model = XMLHelper.GetAttributeString(xml,"model",string.Empty);
        m_length = XMLHelper.GetAttributeFloat(xml,"length",0);
    }
    #endregion

    #region Convenience methods
    public string model { get { return m_model; }}
    public float length { get { return m_length; }}
    #endregion
}

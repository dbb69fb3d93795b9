using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// A pet slot's starting position within a wave.
/// </summary>
[Serializable]
public class WavePetProperties : ICloneable {
    /* PUBLIC METHODS */
    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Initializes a new instance of the <see cref="WavePetProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public WavePetProperties(XmlNode xml) {
        FromXML(xml);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WavePetProperties"/> class.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="pos">Position.</param>
    public WavePetProperties(int index, Vector2 pos) {
        m_index = index;
        m_pos = pos;
    }

    /// <summary>
    /// Based on a node of an XML file, fills out the attributes.
    /// </summary>
    /// <param name="xml">A XML node with the corresponding attributes.</param>
    public void FromXML(XmlNode xml) {
        // A missing index reads as 0 and a missing position as (0,0).
        m_index = XMLHelper.GetAttributeInt(xml, "index", 0);
        m_pos = XMLHelper.GetAttributeVector2(xml, "pos", default(Vector2));
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="writer">Writer.</param>
    public void ToXML(XmlWriter writer) {
        writer.WriteWhitespace("\n\t\t");
        writer.WriteStartElement("Pet");
        writer.WriteAttributeString("index", m_index.ToString());
        // The position is written as "x,y" with three decimals, the form the pos attribute is read
        // back from.
        writer.WriteAttributeString("pos", string.Format(CultureInfo.InvariantCulture, "{0:0.000},{1:0.000}", m_pos.x, m_pos.y));
        writer.WriteEndElement();
    }

    /* PUBLIC GETTERS/SETTERS */
    //------------------------------------------------------------------//
    // GETTERS/SETTERS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Gets or sets the pet deck index.
    /// </summary>
    /// <value>The index.</value>
    public int index {
        get { return m_index; }
        set { m_index = value; }
    }

    /// <summary>
    /// Gets or sets the position.
    /// </summary>
    /// <value>The position.</value>
    public Vector2 pos {
        get { return m_pos; }
        set { m_pos = value; }
    }

    //------------------------------------------------------------------//
    // ICloneable IMPLEMENTATION										//
    //------------------------------------------------------------------//
    /// <summary>
    /// Returns a new instance of myself, with the same values.
    /// </summary>
    /// <returns>A new instance.</returns>
    public object Clone() {
        return new WavePetProperties(m_index, m_pos);
    }

    /* PRIVATE ATTRIBUTES */
    //------------------------------------------------------------------//
    // ATTRIBUTES                                                       //
    //------------------------------------------------------------------//		
    [SerializeField] private int m_index;           // pet deck index
    [SerializeField] private Vector2 m_pos;         // the initial position
}

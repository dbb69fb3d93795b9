using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// A pickup drop chance; the loader caches only pickups with a probability above 0.
/// </summary>
[Serializable]
public class WavePickupProperties : ICloneable {
    /* PUBLIC METHODS */
    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Initializes a new instance of the <see cref="WavePickupProperties"/> class.
    /// </summary>
    public WavePickupProperties(XmlNode xml) {
        FromXML(xml);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WavePickupProperties"/> class.
    /// </summary>
    public WavePickupProperties(string id, float probability) {
        m_id = id;
        m_probability = probability;
    }

    /// <summary>
    /// Based on a node of an XML file, fills out the attributes.
    /// </summary>
    /// <param name="xml">A XML node with the corresponding pickup attributes.</param>
    public void FromXML(XmlNode xml) {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        // A missing probability reads as 0, which makes the loader skip caching this pickup.
        m_probability = XMLHelper.GetAttributeFloat(xml, "probability", 0.0f);
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="writer">Writer.</param>
    public void ToXML(XmlWriter writer) {
        // Unlike enemies and pets, no leading whitespace is written before the element.
        writer.WriteStartElement("Pickup");
        writer.WriteAttributeString("id", m_id);
        // The probability is written with three decimals, so 0.2504 saves as 0.250.
        writer.WriteAttributeString("probability", string.Format(CultureInfo.InvariantCulture, "{0:0.000}", m_probability));
        writer.WriteEndElement();
    }

    /* PUBLIC GETTERS/SETTERS */
    //------------------------------------------------------------------//
    // GETTERS/SETTERS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string id {
        get { return m_id; }
        set { m_id = value; }
    }

    /// <summary>
    /// Gets or sets the probability of spawning.
    /// </summary>
    /// <value>The probability.</value>
    public float probability {
        get { return m_probability; }
        set { m_probability = value; }
    }

    //------------------------------------------------------------------//
    // ICloneable IMPLEMENTATION										//
    //------------------------------------------------------------------//
    /// <summary>
    /// Returns a new instance of myself, with the same values.
    /// </summary>
    /// <returns>A new instance.</returns>
    public object Clone() {
        return new WavePickupProperties(m_id, m_probability);
    }

    /* PRIVATE ATTRIBUTES */
    //------------------------------------------------------------------//
    // ATTRIBUTES                                                       //
    //------------------------------------------------------------------//	
    [SerializeField] private string m_id;           // the pickup ID
    [SerializeField] private float m_probability;   // the probability of this pickup to spawn
}

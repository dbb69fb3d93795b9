using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Enemy placement in a wave. Sorting by CompareTo puts lower priority values first.
/// </summary>
[Serializable]
public class WaveEnemyProperties : ICloneable, IComparable {
    /* PUBLIC METHODS */
    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Initializes a new instance of the <see cref="WaveEnemyProperties"/> class from an XML node.
    /// </summary>
    public WaveEnemyProperties(XmlNode xml) {
        FromXML(xml);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WaveEnemyProperties"/> class.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="pos">Pos.</param>
    /// <param name="priority">Priority.</param>
    /// <param name="attackTotal">Attack total.</param>
    /// <param name="attackOffset">Attack offset.</param>
    public WaveEnemyProperties(string id, Vector2 pos = default(Vector2), int priority = 999, int attackTotal = -1, int attackOffset = 0, float attackDirection = 0f, List<WavePickupProperties> pickups = null) {
        // Priority defaults to 999 and attackTotal to -1 for enemies built in code.
        m_id = id;
        m_pos = pos;
        m_priority = priority;
        m_attackTotal = attackTotal;
        m_attackOffset = attackOffset;
        m_attackDirection = attackDirection;
        m_pickups = (pickups == null) ? new List<WavePickupProperties>() : pickups;
    }

    /// <summary>
    /// Based on a node of an XML file, fills out the attributes.
    /// </summary>
    /// <param name="xml">A XML node with the corresponding enemy attributes.</param>
    public void FromXML(XmlNode xml) {
        // Priority is read back from XML; enemies without the attribute get priority 0.
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_priority = XMLHelper.GetAttributeInt(xml, "priority", 0);
        m_pos = XMLHelper.GetAttributeVector2(xml, "pos", default(Vector2));
        m_attackTotal = XMLHelper.GetAttributeInt(xml, "attackTotal", -1);
        // A negative attackOffset from the file is raised to 0; the constructor does not clamp it.
        m_attackOffset = Mathf.Max(XMLHelper.GetAttributeInt(xml, "attackOffset", 0), 0);
        m_attackDirection = XMLHelper.GetAttributeFloat(xml, "attackDirection", 0);

        m_pickups = new List<WavePickupProperties>();

        // The file holds at most one pickup per enemy, always with the default 0.25 probability.
        string pickupID = XMLHelper.GetAttributeString(xml, "pickup", string.Empty);
        if (!string.IsNullOrEmpty(pickupID)) {
            m_pickups.Add(new WavePickupProperties(pickupID, DEFAULT_PICKUP_PROBABILITY));
        }
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="writer">Writer.</param>
    public void ToXML(XmlWriter writer) {
        writer.WriteWhitespace("\n\t\t");
        writer.WriteStartElement("Enemy");
        writer.WriteAttributeString("id", m_id);
        // Only the first pickup's ID is written; its probability and any further pickups are lost
        // on save.
        if (m_pickups != null && m_pickups.Count > 0 && m_pickups[0] != null && !string.IsNullOrEmpty(m_pickups[0].id)) {
            writer.WriteAttributeString("pickup", m_pickups[0].id);
        }
        writer.WriteAttributeString("pos", string.Format(CultureInfo.InvariantCulture, "{0:0.000},{1:0.000}", m_pos.x, m_pos.y));        
        writer.WriteAttributeString("priority", m_priority.ToString());
        writer.WriteAttributeString("attackTotal", m_attackTotal.ToString());
        writer.WriteAttributeString("attackOffset", m_attackOffset.ToString());
        writer.WriteAttributeString("attackDirection", string.Format(CultureInfo.InvariantCulture, "{0:0.0}", m_attackDirection));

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
    /// Gets or sets the position.
    /// </summary>
    /// <value>The position.</value>
    public Vector2 pos {
        get { return m_pos; }
        set { m_pos = value; }
    }

    /// <summary>
    /// Gets or sets the priority.
    /// </summary>
    /// <value>The priority.</value>
    public int priority {
        get { return m_priority; }
        set { m_priority = value; }
    }


    /// <summary>
    /// Gets or sets the attack cycle total.
    /// </summary>
    /// <value>The attack total.</value>
    public int attackTotal {
        get { return m_attackTotal; }
        set { m_attackTotal = value; }
    }

    /// <summary>
    /// Gets or sets the attack cycle offset.
    /// </summary>
    /// <value>The attack offset.</value>
    public int attackOffset {
        get { return m_attackOffset; }
        set { m_attackOffset = value; }
    }

    /// <summary>
    /// Gets or sets the attack direction.
    /// </summary>
    /// <value>The attack direction.</value>
    public float attackDirection {
        get { return m_attackDirection; }
        set { m_attackDirection = value; }
    }

    /// <summary>
    /// Gets or sets the pickups dropped by this enemy.
    /// </summary>
    /// <value>The pickups.</value>
    public List<WavePickupProperties> pickups {
        get { return m_pickups; }
        set { m_pickups = value; }
    }

    //------------------------------------------------------------------//
    // ICloneable IMPLEMENTATION										//
    //------------------------------------------------------------------//

    /// <summary>
    /// Returns a new instance of myself, with the same values.
    /// </summary>
    /// <returns>A new instance.</returns>
    public object Clone() {
        // This is a deep copy of the pickups. It needs m_pickups to be non-null, which both
        // constructors ensure.
        List<WavePickupProperties> pickups = new List<WavePickupProperties>();
        foreach (WavePickupProperties pickup in m_pickups) {
            pickups.Add(pickup.Clone() as WavePickupProperties);
        }

        return new WaveEnemyProperties(m_id, m_pos, m_priority, m_attackTotal, m_attackOffset, m_attackDirection, pickups);
    }

    /// <summary>
    /// Compares myself with another wave enemy.
    /// </summary>
    /// <returns>The to.</returns>
    /// <param name="other">Other.</param>
    public int CompareTo(object other) {
        // cast the other as a wave enemy properties
        WaveEnemyProperties otherWaveEnemy = (WaveEnemyProperties)other;
        // This throws InvalidCastException when compared with any other type.
        return m_priority.CompareTo(otherWaveEnemy.priority);
    }

    /* PUBLIC ATTRIBUTES */
    public const float DEFAULT_PICKUP_PROBABILITY = 0.25f;

    //------------------------------------------------------------------//
    // ATTRIBUTES                                                       //
    //------------------------------------------------------------------//
    [SerializeField] private string m_id;           // the enemy ID
    [SerializeField] private Vector2 m_pos;         // the initial position
    [SerializeField] private int m_priority;        // which priority has this enemy in the generation process
    [SerializeField] private int m_attackTotal;     // the cycle total for attack scheduling
    [SerializeField] private int m_attackOffset;    // the cycle offset for attack scheduling 
    [SerializeField] private float m_attackDirection;  // the attack direction
    [SerializeField] private List<WavePickupProperties> m_pickups;     // the pickups dropped by this enemy
}

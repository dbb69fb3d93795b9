using UnityEngine;
using System.Xml;

//--------------------------------------

/// <summary>
/// A HealLeaderSkillProperties class.
/// </summary>
public class HealLeaderSkillProperties : LeaderSkillProperties
{
    private Character.ElementalType m_elementalType;        // elemental type
    private int m_turnCount;                                // number of turns needed
    private float m_value;                                  // healing value

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="HealLeaderSkillProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public HealLeaderSkillProperties( XmlNode xml ) 
        : base( xml )
    {
        Load( xml );
    }
    
    /// <summary>
    /// Load the specified xml.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public override void Load( XmlNode xml )
    {
        base.Load(xml);
        
        m_type = LeaderSkill.Type.HEAL;
        
        m_elementalType = Character.ParseElementalType( XMLHelper.GetAttributeString( xml, "elemental", string.Empty ) );
        // When missing from the XML, the heal fires every 4 turns.
        m_turnCount = XMLHelper.GetAttributeInt( xml, "turnCount", 4 );
        // When missing from the XML, the value is 0.1, so the bonus actually applied per trigger
        // is 0.025.
        m_value = XMLHelper.GetAttributeFloat( xml, "value", 0.1f );
    }
    
    /// <summary>
    /// Gets the elemental type.
    /// </summary>
    /// <value>The type of the element.</value>
    public Character.ElementalType elementalType
    {
        get { return m_elementalType; }
    }
    
    /// <summary>
    /// Gets the turn cpunt.
    /// </summary>
    /// <value>The turn count.</value>
    public int turnCount
    {
        get { return m_turnCount; }
    }
    
    /// <summary>
    /// Gets the health value.
    /// </summary>
    /// <value>The value.</value>
    public float value
    {
        get { return m_value; }
    }
    
    /// <summary>
    /// Gets the formatted description.
    /// </summary>
    /// <returns>The formatted description.</returns>
    public override string GetFormattedDescription()
    {
        // The description shows the value rounded without the /4 applied in GetHealingBonus, then
        // the element name and the turn interval. A fractional value such as 0.1 rounds to 0.
        return string.Format( StringManager.Instance.GetString( m_descriptionStringID ),
                             Mathf.RoundToInt( m_value ), StringManager.Instance.GetString( ELEMENTAL_STRING_ID[m_elementalType] ), m_turnCount );
    }
}

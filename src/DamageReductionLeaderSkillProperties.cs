using System.Xml;
using UnityEngine;

//--------------------------------------

/// <summary>
/// A DamageReductionLeaderSkillProperties class.
/// </summary>
public class DamageReductionLeaderSkillProperties : LeaderSkillProperties
{
    private Character.ElementalType m_elementalType;        // Property type
    private float m_value;                                  // value

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="DamageReductionLeaderSkillProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public DamageReductionLeaderSkillProperties( XmlNode xml ) 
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
        
        m_type = LeaderSkill.Type.DAMAGE_REDUCTION;
        
        m_elementalType = Character.ParseElementalType( XMLHelper.GetAttributeString( xml, "elemental", string.Empty ) );
        // A value missing from the XML defaults to 1, meaning no reduction.
        m_value = XMLHelper.GetAttributeFloat( xml, "value", 1f );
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
    /// Gets the damage value.
    /// </summary>
    /// <value>The damage value.</value>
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
        // Value 0.8 is shown as 20 (percent reduction).
        return string.Format( StringManager.Instance.GetString( m_descriptionStringID ),
                             Mathf.RoundToInt( ( 1f - m_value ) * 100), StringManager.Instance.GetString( ELEMENTAL_STRING_ID[m_elementalType] ) );
    }
}

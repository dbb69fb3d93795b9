using System.Xml;
using UnityEngine;

//--------------------------------------

/// <summary>
/// A BossDamageReductionLeaderSkillProperties class.
/// </summary>
public class BossDamageReductionLeaderSkillProperties : LeaderSkillProperties
{
    private Character.ElementalType m_elementalType;        // Property type
    private float m_value;                                  // value

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="BossDamageReductionLeaderSkillProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public BossDamageReductionLeaderSkillProperties( XmlNode xml ) 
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
        
        m_type = LeaderSkill.Type.BOSS_DAMAGE_REDUCTION;
        
        m_elementalType = Character.ParseElementalType( XMLHelper.GetAttributeString( xml, "elemental", string.Empty ) );
        // This defaults to 0.1 when missing, which is a strong reduction (90%), unlike
        // DamageReduction's neutral default of 1.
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
        // The description shows the reduction as a percent: value 0.75 gives 25.
        return string.Format( StringManager.Instance.GetString( m_descriptionStringID ),
                             Mathf.RoundToInt( ( 1f - m_value ) * 100), StringManager.Instance.GetString( ELEMENTAL_STRING_ID[m_elementalType] ) );
    }
}

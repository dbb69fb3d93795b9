using UnityEngine;
using System.Xml;

//--------------------------------------

/// <summary>
/// A AttackBoostLeaderSkillProperties class.
/// </summary>
public class AttackBoostLeaderSkillProperties : LeaderSkillProperties
{
    private Character.ElementalType m_elementalType;        // pet and enemy type
    private float m_boost;                                  // bonus percent

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="AttackBoostLeaderSkillProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public AttackBoostLeaderSkillProperties( XmlNode xml )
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
        
        // The type is set after base.Load, so it overrides whatever the base class reads from the
        // XML.
        m_type = LeaderSkill.Type.ATTACK_BOOST;
        
        m_elementalType = Character.ParseElementalType( XMLHelper.GetAttributeString( xml, "elemental", string.Empty ) );
        // A boost missing from the XML defaults to 1, which has no effect.
        m_boost = XMLHelper.GetAttributeFloat( xml, "boost", 1f );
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
    /// Gets the boost.
    /// </summary>
    /// <value>The boost.</value>
    public float boost
    {
        get { return m_boost; }
    }
    
    /// <summary>
    /// Gets the formatted description.
    /// </summary>
    /// <returns>The formatted description.</returns>
    public override string GetFormattedDescription()
    {
        // Boost 1.5 is shown as 50, followed by the localized element name.
        return string.Format( StringManager.Instance.GetString( m_descriptionStringID ),
                             Mathf.RoundToInt( ( m_boost - 1f ) * 100), StringManager.Instance.GetString( ELEMENTAL_STRING_ID[m_elementalType] ) );
    }
}

using UnityEngine;
using System.Xml;

//--------------------------------------

/// <summary>
/// A AttackAndHitPointsBoostLeaderSkillProperties class.
/// </summary>
public class AttackAndHitPointsBoostLeaderSkillProperties : LeaderSkillProperties
{
    private Character.ElementalType m_elementalType;        // pet and enemy type
    private float m_boost;                                  // bonus percent

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="AttackAndHitPointsBoostLeaderSkillProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public AttackAndHitPointsBoostLeaderSkillProperties( XmlNode xml )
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
        m_type = LeaderSkill.Type.ATTACK_AND_HIT_POINTS_BOOST;
        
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
        // The first format argument is the percent gain, e.g. boost 1.25 gives 25. The second is
        // the localized element name.
        return string.Format( StringManager.Instance.GetString( m_descriptionStringID ),
                             Mathf.RoundToInt( ( m_boost - 1f ) * 100), StringManager.Instance.GetString( ELEMENTAL_STRING_ID[m_elementalType] ) );
    }
}

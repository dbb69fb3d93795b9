using UnityEngine;
using System.Xml;

//--------------------------------------

/// <summary>
/// A BossAttackBoostLeaderSkillProperties class.
/// </summary>
public class BossAttackBoostLeaderSkillProperties : LeaderSkillProperties
{
    private Character.ElementalType m_elementalType;        // elemental pet types
    private float m_boost;                                  // attack bonus

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="BossAttackBoostLeaderSkillProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public BossAttackBoostLeaderSkillProperties( XmlNode xml ) 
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
        m_type = LeaderSkill.Type.BOSS_ATTACK_BOOST;
        
        m_elementalType = Character.ParseElementalType( XMLHelper.GetAttributeString( xml, "elemental", string.Empty ) );
        // A boost missing from the XML defaults to 1, so the skill has no effect until a boost is
        // set.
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
        // The first format argument is the percent gain, e.g. boost 1.3 gives 30.
        return string.Format( StringManager.Instance.GetString( m_descriptionStringID ),
                             Mathf.RoundToInt( ( m_boost - 1f ) * 100), StringManager.Instance.GetString( ELEMENTAL_STRING_ID[m_elementalType] ) );
    }
}

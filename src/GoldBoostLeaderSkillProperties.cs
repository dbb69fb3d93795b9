using System.Xml;
using UnityEngine;

//--------------------------------------

/// <summary>
/// A GoldBoostLeaderSkillProperties class.
/// </summary>
public class GoldBoostLeaderSkillProperties : LeaderSkillProperties
{
    private float m_boost;                                  // gold bonus

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="GoldBoostLeaderSkillProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public GoldBoostLeaderSkillProperties( XmlNode xml ) 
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
        
        m_type = LeaderSkill.Type.GOLD_BOOST;

        // A boost missing from the XML defaults to 1, meaning no extra gold.
        m_boost             = XMLHelper.GetAttributeFloat( xml, "boost", 1f );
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
        // Boost 1.5 is shown as 50; this format takes no element argument.
        return string.Format( StringManager.Instance.GetString( m_descriptionStringID ),
                             Mathf.RoundToInt( ( m_boost - 1f ) * 100) );
    }
}

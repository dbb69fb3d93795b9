using UnityEngine;

/// <summary>
/// A GoldBoostLeaderSkill class. 
/// </summary>
public class GoldBoostLeaderSkill : LeaderSkill 
{
    private GoldBoostLeaderSkillProperties m_properties;                 // Skill properties

    //----------------------------------------
    // Public methods

	public GoldBoostLeaderSkill( GoldBoostLeaderSkillProperties properties, Pet pet, Pet leader )
        : base( pet, leader )
	{
        m_properties = properties;
	}

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>The type.</value>
    public override Type type
    {
        get { return Type.GOLD_BOOST; }
    }

    /// <summary>
    /// Gets the properties.
    /// </summary>
    /// <value>The properties.</value>
    public override LeaderSkillProperties properties
    {
        get { return m_properties; }
    }
    
    /// <summary>
    /// Retrieves the gold modifier.
    /// </summary>
    /// <returns>The gold modifier.</returns>
    public override float GetGoldModifier() 
    {
        // Gold boost has no element or pet condition and always applies.
        return m_properties.boost;
    }
}

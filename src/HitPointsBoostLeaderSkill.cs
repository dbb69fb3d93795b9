using UnityEngine;

/// <summary>
/// A HitPointsBoostLeaderSkill class. Allows the player to take more damage than the pets and enemies,
/// on a certain elemental type
/// </summary>
public class HitPointsBoostLeaderSkill : LeaderSkill 
{
    private HitPointsBoostLeaderSkillProperties m_properties;                 // Skill properties

    //----------------------------------------
    // Public methods

	public HitPointsBoostLeaderSkill( HitPointsBoostLeaderSkillProperties properties, Pet pet, Pet leader )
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
        get { return Type.HIT_POINTS_BOOST; }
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
    /// Gets the hit points modifier.
    /// </summary>
    /// <returns>The hit points modifier.</returns>
    public override float GetHitPointsModifier() 
    {
        // The boost needs only a matching pet element, or NONE for all pets.
        if( m_pet != null )
        {
            if( m_pet.elementalType == m_properties.elementalType ||
                m_properties.elementalType == Character.ElementalType.NONE )
            {
                // This multiplier is applied to hit points; 1.2 means +20%.
                return m_properties.boost;
            }
        }
        
        return 1f;
    }
}

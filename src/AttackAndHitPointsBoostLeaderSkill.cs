using UnityEngine;

/// <summary>
/// A AttackAndHitPointsBoostLeaderSkill class. Allows the player to gain more attack than the pets and enemies,
/// on a certain elemental type
/// </summary>
public class AttackAndHitPointsBoostLeaderSkill : LeaderSkill 
{
    private AttackAndHitPointsBoostLeaderSkillProperties m_properties;                 // Skill properties

    //----------------------------------------
    // Public methods

	public AttackAndHitPointsBoostLeaderSkill( AttackAndHitPointsBoostLeaderSkillProperties properties, Pet pet, Pet leader )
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
        get { return Type.ATTACK_AND_HIT_POINTS_BOOST; }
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
    /// Retrieves the enemy attack modifier.
    /// </summary>
    /// <returns>The attack modifier value.</returns>
    /// <param name="enemy">Enemy.</param>
    public override float GetAttackModifier( Enemy enemy )
    {
        if( enemy != null && m_pet != null )
        {
            // Elemental NONE in the properties means the boost applies to pets of every element.
            if( m_pet.elementalType == m_properties.elementalType ||
                m_properties.elementalType == Character.ElementalType.NONE )
            {
                // Boost is a multiplier: 1.2 means +20%. With no match the neutral value 1 is
                // returned.
                return m_properties.boost;
            }
        }
        
        return 1f;
    }

    /// <summary>
    /// Gets the hit points modifier.
    /// </summary>
    /// <returns>The hit points modifier.</returns>
    public override float GetHitPointsModifier() 
    {
        // Unlike the attack modifier, this check needs no enemy, so the hit point boost applies
        // whenever the pet's element matches.
        if( m_pet != null )
        {
            if( m_pet.elementalType == m_properties.elementalType ||
                m_properties.elementalType == Character.ElementalType.NONE )
            {
                return m_properties.boost;
            }
        }
        
        return 1f;
    }
}

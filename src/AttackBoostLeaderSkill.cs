using UnityEngine;

//--------------------------------------

/// <summary>
/// A AttackBoostLeaderSkill class. Allows the player to gain more attack than the pets and enemies,
/// on a certain elemental type
/// </summary>
public class AttackBoostLeaderSkill : LeaderSkill 
{
    private AttackBoostLeaderSkillProperties m_properties;                 // Skill properties

    //----------------------------------------
    // Public methods

	public AttackBoostLeaderSkill( AttackBoostLeaderSkillProperties properties, Pet pet, Pet leader )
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
        get { return Type.ATTACK_BOOST; }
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
        // The element test is against the pet's own element, not the enemy's, even though the
        // enemy must be non-null.
        if( enemy != null && m_pet != null )
        {
            // Elemental NONE in the properties applies the boost to pets of every element.
            if( m_pet.elementalType == m_properties.elementalType ||
               m_properties.elementalType == Character.ElementalType.NONE )
            {
                return m_properties.boost;
            }
        }
        
        return 1f;
    }
}

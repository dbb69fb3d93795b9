using UnityEngine;

/// <summary>
/// A BossAttackBoostLeaderSkill class. 
/// </summary>
public class BossAttackBoostLeaderSkill : LeaderSkill 
{
    private BossAttackBoostLeaderSkillProperties m_properties;                 // Skill properties

    //----------------------------------------
    // Public methods

    public BossAttackBoostLeaderSkill( BossAttackBoostLeaderSkillProperties properties, Pet pet, Pet leader )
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
        get { return Type.BOSS_ATTACK_BOOST; }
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
        // The boost applies only against boss enemies, and only for pets whose element matches, or
        // all pets when the element is NONE.
        if( enemy != null && enemy.isBoss && m_pet != null )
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

using UnityEngine;

/// <summary>
/// A BossDamageReductionLeaderSkill class. 
/// </summary>
public class BossDamageReductionLeaderSkill : LeaderSkill 
{
    private BossDamageReductionLeaderSkillProperties m_properties;                 // Skill properties

    //----------------------------------------
    // Public methods

    public BossDamageReductionLeaderSkill( BossDamageReductionLeaderSkillProperties properties, Pet pet, Pet leader )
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
        get { return Type.BOSS_DAMAGE_REDUCTION; }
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
    /// Retrieves the damage modifier.
    /// </summary>
    /// <returns>The modifier value.</returns>
    public override float GetDefenseModifier( Character attacker ) 
    {
        // The cast to Enemy is reached only after side is checked as ENEMY. Without that check, a
        // non-Enemy attacker would throw.
        if( attacker != null && attacker.side == Character.Side.ENEMY && ( (Enemy)attacker ).isBoss && m_pet != null )
        {
            // Here the element is matched against the boss attacker's element, not the pet's.
            if( attacker.elementalType == m_properties.elementalType ||
                m_properties.elementalType == Character.ElementalType.NONE )
            {
                // Value is a damage multiplier, so 0.7 means the pet takes 70% of the damage.
                return m_properties.value;
            }
        }
        
        return 1f;
    }
}

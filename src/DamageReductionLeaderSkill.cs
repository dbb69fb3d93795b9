using UnityEngine;

/// <summary>
/// A DamageReductionLeaderSkill class. Reduces the damage from attackers of a specific elemental type
/// </summary>
public class DamageReductionLeaderSkill : LeaderSkill 
{
    private DamageReductionLeaderSkillProperties m_properties;                 // Skill properties

    //----------------------------------------
    // Public methods

	public DamageReductionLeaderSkill( DamageReductionLeaderSkillProperties properties, Pet pet, Pet leader )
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
        get { return Type.DAMAGE_REDUCTION; }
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
        if( attacker != null && m_pet != null )
        {
            // The attacker's element is matched, or any attacker when the element is NONE.
            if( attacker.elementalType == m_properties.elementalType ||
                m_properties.elementalType == Character.ElementalType.NONE )
            {
                // This is a multiplier on incoming damage. Values below 1 reduce damage.
                return m_properties.value;
            }
        }
        
        return 1f;
    }
}

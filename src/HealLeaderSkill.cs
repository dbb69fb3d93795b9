using UnityEngine;

/// <summary>
/// A HealLeaderSkill class. Heals all pets after "n" number of turns
/// </summary>
public class HealLeaderSkill : LeaderSkill 
{
    private HealLeaderSkillProperties m_properties;                 // Skill properties

    //----------------------------------------
    // Public methods

	public HealLeaderSkill( HealLeaderSkillProperties properties, Pet pet, Pet leader )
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
        get { return Type.HEAL; }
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
    /// Gets the healing bonus.
    /// </summary>
    /// <param name="turnCount">Turn count.</param>
    /// <returns>The healing bonus.</returns>
    public override float GetHealingBonus( int turnCount )
    {
        // The heal triggers on turns that are multiples of turnCount; with turnCount 4 that is
        // turns 4, 8, 12 and so on. Turn 0 is excluded. A turnCount of 0 from the XML would throw
        // a divide-by-zero here.
        if( m_pet != null && turnCount > 0 && turnCount % m_properties.turnCount == 0)
        {
            if( m_pet.elementalType == m_properties.elementalType ||
                m_properties.elementalType == Character.ElementalType.NONE )
            {
                // The bonus returned is a quarter of the configured value, so value 0.4 heals 0.1.
                return m_properties.value / 4;
            }
        }
        
        return 0;
    }
}

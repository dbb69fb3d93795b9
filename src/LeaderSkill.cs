//--------------------------------------

/// <summary>
/// A LeaderSkill class.
/// </summary>
public abstract class LeaderSkill
{
    //-----------------------------------
    // Values
    public enum Type
    {
        /// <summary>
        /// NONE marks an unknown type string; the factory returns null for it.
        /// </summary>
        NONE = -1,

        /// <summary>
        /// The subclasses and factory switch on these values, so adding a type means adding a case
        /// in ParseType and in both factory methods.
        /// </summary>
        ATTACK_BOOST = 0,
        HIT_POINTS_BOOST,
        ATTACK_AND_HIT_POINTS_BOOST,
        
        HEAL,
        DAMAGE_REDUCTION,
        MANA_BOOST,

        BOSS_ATTACK_BOOST,
        BOSS_DAMAGE_REDUCTION,
        GOLD_BOOST
    };

    //-----------------------------------
    // Members
    protected Pet           m_pet;          // Pet owner of leader skill
    /// <summary>
    /// The leader pet is stored, but none of the skills shown here read it.
    /// </summary>
    protected Pet           m_leader;       // The actual leader skill

    //-----------------------------------
    // Accessors
    public abstract Type type
    {
        get;
    }

    public abstract LeaderSkillProperties properties
    {
        get;
    }

    //----------------------------------------
    // Public methods

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="LeaderSkill"/> class.
    /// </summary>
    /// <param name="pet">Pet.</param>
    /// <param name="leader">Leader.</param>
    public LeaderSkill( Pet pet, Pet leader )
    {
        // Init is virtual and called from the base constructor, so a subclass override runs before
        // that subclass's own constructor body has set its fields.
        Init( pet, leader );
    }
    
    /// <summary>
    /// Init the specified pet and leader.
    /// </summary>
    /// <param name="pet">Pet.</param>
    /// <param name="leader">Leader.</param>
    public virtual void Init( Pet pet, Pet leader )
    {
        m_pet = pet;
        m_leader = leader;
    }

    /// <summary>
    /// Gets the attack modifier.
    /// </summary>
    /// <returns>The attack modifier.</returns>
    public virtual float GetAttackModifier( Enemy enemy )
    {
        // The defaults are neutral: multipliers return 1 and bonuses return 0, so a skill
        // overrides only what it changes.
        return 1f;
    }
    
    /// <summary>
    /// Gets the damage modifier.
    /// </summary>
    /// <returns>The defense modifier.</returns>
    /// <param name="attacker">Attacker.</param>
    public virtual float GetDefenseModifier( Character attacker )
    {
        return 1f;
    }
    
    /// <summary>
    /// Gets the hit points.
    /// </summary>
    /// <returns>The hit points.</returns>
    public virtual float GetHitPointsModifier()
    {
        return 1f;
    }
    
    /// <summary>
    /// Gets the healing bonus.
    /// </summary>
    /// <returns>The healing bonus.</returns>
    /// <param name="turnCount">Turn count.</param>
    public virtual float GetHealingBonus( int turnCount )
    {
        return 0;
    }
    
    /// <summary>
    /// Gets the mana bonus.
    /// </summary>
    /// <returns>The mana bonus.</returns>
    /// <param name="turnCount">Turn count.</param>
    public virtual int GetManaBonus( int turnCount)
    {
        return 0;
    }

    /// <summary>
    /// Gets the gold bonus.
    /// </summary>
    /// <returns>The gold bonus.</returns>
    public virtual float GetGoldModifier()
    {
        return 1f;
    }
    
    /// <summary>
    /// Parses the type.
    /// </summary>
    /// <returns>The type.</returns>
    /// <param name="s">S.</param>
    public static Type ParseType( string s )
    {
        // The input is normalized before matching, so the XML "type" string is compared in the
        // lowercase form used by the case labels.
        switch( Utils.NormalizedString( s ) )
        {
            //----------------------------
            // Pet only: Standard Attack and hit point boosts
            case "attackboost":                 return Type.ATTACK_BOOST;
            case "hitpointsboost":              return Type.HIT_POINTS_BOOST;
            case "attackandhitpointsboost":     return Type.ATTACK_AND_HIT_POINTS_BOOST;
                
            //----------------------------
            // Pet only: healing
            case "heal":                        return Type.HEAL;

            //----------------------------
            // Pet only: add damage resist
            case "damagereduction":             return Type.DAMAGE_REDUCTION;
                
            //----------------------------
            // Pet only: add extra mana
            case "manaboost":                   return Type.MANA_BOOST;
                
            //----------------------------
            // Pet only: Boss attack boosts
            case "bossattackboost":             return Type.BOSS_ATTACK_BOOST;
                
            //----------------------------
            // Pet only: Boss damage reduction
            case "bossdamagereduction":         return Type.BOSS_DAMAGE_REDUCTION;
                
            //----------------------------
            // Pet only: gold gain
            case "goldboost":                   return Type.GOLD_BOOST;
                
            //----------------------------
            // Default to none
            default: return Type.NONE;
        }
    }
}

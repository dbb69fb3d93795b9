using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Meta class holding pet leader skill groups
/// </summary>
public class LeaderSkillGroupProperties 
{
    /// <summary>
    /// Rarities 0 to 6 are scanned as enum values, so the Pet.Rarity values are assumed to be
    /// contiguous from 0.
    /// </summary>
    private const int RARITY_COUNT = 7;                     // Number of rarities checked for tiers

    private string                              m_id;               // Group ID
    private Character.ElementalType             m_elemental;        // Elemental type
    private float                               m_probability;      // Probability of pet selection
    private Pet.Rarity                          m_minRarity;        // Minimum Rarity of PetType for this Skill
    
    private Dictionary<Pet.Rarity, LeaderSkillProperties>  m_skills;    // Collection of leader skills by rarity
    
    //--------------------------------------
    // Constructors

    /// <summary>
    /// Initializes a new instance of the 
    /// <see cref="LeaderSkillGroupProperties"/> class.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public LeaderSkillGroupProperties( XmlNode xml )
    {
        Load( xml );
    }
    
    //--------------------------------------
    // Public
    
    /// <summary>
    /// Load the specified xml.
    /// </summary>
    /// <param name="xml">Xml.</param>
    public void Load( XmlNode xml )
    {
        m_id            = XMLHelper.GetAttributeString( xml, "id", string.Empty );
        m_elemental     = Character.ParseElementalType( XMLHelper.GetAttributeString( xml, "elemental", string.Empty ) );
        m_probability   = XMLHelper.GetAttributeFloat( xml, "probability", 0f );
        // The minimum starts at LEGENDARY and is lowered by each skill loaded. A group with no
        // valid skills reports LEGENDARY.
        m_minRarity     = Pet.Rarity.LEGENDARY;

        m_skills        = new Dictionary<Pet.Rarity, LeaderSkillProperties>();
        
        //--------------------------------------
        // fill collection of leader skills
        foreach( XmlNode node in xml.SelectNodes( "LeaderSkill" ) )
        {
            // Create the skill
            LeaderSkillProperties properties = LeaderSkillFactory.GetProperties( node );

            // Skip unknown skill types
            if( properties == null )
            {
                continue;
            }
            
            // When two skills share a rarity, the first one in the XML wins and later ones are
            // ignored.
            if( !m_skills.ContainsKey( properties.rarity ) )
            {
                m_skills.Add( properties.rarity, properties );
                
                if( m_minRarity > properties.rarity )
                {
                    m_minRarity = properties.rarity;
                }
            }
        }
        
        //--------------------------------------
        // Generate tiers per skill based on rarity progression

        int tier = 1;   // default first tier

        // Tiers are numbered 1, 2, 3 in rarity order across the rarities present, so gaps in
        // rarity do not skip tier numbers. For example, skills at rarities 1, 3 and 4 get tiers 1,
        // 2 and 3.
        for( int i = 0; i < RARITY_COUNT; ++i )
        {
            // tiers cnostant accross rarities that include this leader skill group
            if( m_skills.ContainsKey( (Pet.Rarity)i ) )
            {
                m_skills[(Pet.Rarity)i].tier = tier;
                m_skills[(Pet.Rarity)i].groupID = m_id;
                tier++;
            }
        }
    }
    
    //--------------------------------------
    // Accessors
    #region accessors
    
    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string id
    {
        get { return m_id; }
    }
    
    /// <summary>
    /// Gets the elemental.
    /// </summary>
    /// <value>The elemental.</value>
    public Character.ElementalType elemental
    {
        get { return m_elemental; }
    }
    
    /// <summary>
    /// Gets the probability.
    /// </summary>
    /// <value>The probability.</value>
    public float probability
    {
        get { return m_probability; }
    }

    /// <summary>
    /// Gets the skill.
    /// </summary>
    /// <value>The skill.</value>
    public Dictionary<Pet.Rarity, LeaderSkillProperties> skills
    {
        // This returns the live dictionary, so changes made by callers affect this group.
        get { return m_skills; }
    }

    /// <summary>
    /// Gets the minimum Rarity of this type
    /// </summary>
    /// <value>The minimum rarity.</value>
    public Pet.Rarity minRarity
    {
        get { return m_minRarity; }
    }

    #endregion
}

/*
 * Builds one reward definition from an XML node: currency and XP amounts, pet and
 * evolution-material count ranges, capacity increases, a gacha reference, a source category, and
 * lists of pet, material and display entries read from child elements. All parsing happens in the
 * constructor. The properties only return the stored fields, and the lists they return are the
 * same instances the object holds. ParseSource turns source text into the Source enum and is
 * public, so other code can call it too.
 */
using System.Collections.Generic;
using System.Xml;

public class RewardProperties
{
	/// <summary>
	/// NONE is -1, so CAMPAIGN starts at 0 and NUM comes out as 8, the count of real sources.
	/// ParseSource never returns TARGETED_OFFER or NUM.
	/// </summary>
	public enum Source
	{
		NONE = -1,
		CAMPAIGN,
		SCHEDULED_EVENT,
		SOLO_RAID,
		GACHA,
		MISSION,
		DAILY,
		TOTAL_DAYS,
		TARGETED_OFFER,
		NUM
	}


	// Attributes
	private string m_id;

	private int m_gold;
	private int m_xp;
	private int m_credits;
	private int m_minPets;
	private int m_maxPets;
	private int m_minEvolutionMaterials;
	private int m_maxEvolutionMaterials;
	private int m_staminaPoints;
	private int m_staminaCapacity;
	private int m_rosterCapacity;
	private int m_reviveCapacity;
	private string m_gacha;
	private Source m_source;
	private List<RewardPetProperties> m_pets;
	private List<RewardEvolutionMaterialProperties> m_evolutionMaterials;
	private List<RewardDisplayProperties> m_display;


	/// <summary>
	/// A missing numeric attribute becomes 0, a missing string becomes empty, and a missing source
	/// attribute is parsed as "campaign".
	/// </summary>
	public RewardProperties( XmlNode xml )
	{
		m_id = XMLHelper.GetAttributeString( xml, "id", string.Empty );

		m_gold = XMLHelper.GetAttributeInt( xml, "gold", 0 );
		m_xp = XMLHelper.GetAttributeInt( xml, "xp", 0 );
		m_credits = XMLHelper.GetAttributeInt( xml, "credits", 0 );
		m_minPets = XMLHelper.GetAttributeInt( xml, "minPets", 0 );
		m_maxPets = XMLHelper.GetAttributeInt( xml, "maxPets", 0 );
		m_minEvolutionMaterials = XMLHelper.GetAttributeInt( xml, "minEvolutionMaterials", 0 );
		m_maxEvolutionMaterials = XMLHelper.GetAttributeInt( xml, "maxEvolutionMaterials", 0 );

		// The integer RandomRange excludes its max value, so the max is made one greater
		// than the configured value to include it in generated rewards.

		m_source = ParseSource( XMLHelper.GetAttributeString( xml, "source", "campaign" ) );
		// Only positive maxima are raised, so 0 still means none. For example, minPets 1 and
		// maxPets 3 store 4, and an exclusive range then gives 1 to 3 pets.
		if( m_maxPets > 0 )
		{
			m_maxPets++; // See comment above.
		}

		if( m_maxEvolutionMaterials > 0 )
		{
			m_maxEvolutionMaterials++; // See comment above.
		}

		m_staminaPoints = XMLHelper.GetAttributeInt( xml, "staminaPoints", 0 );
		m_staminaCapacity = XMLHelper.GetAttributeInt( xml, "staminaCapacity", 0 );
		m_rosterCapacity = XMLHelper.GetAttributeInt( xml, "rosterCapacity", 0 );
		m_reviveCapacity = XMLHelper.GetAttributeInt( xml, "reviveCapacity", 0 );
		m_gacha = XMLHelper.GetAttributeString( xml, "gacha", string.Empty );

		// Pets
		m_pets = new List<RewardPetProperties>();
		// The relative path matches only direct children named Pet, in document order. The list is
		// empty, not null, when there are none.
		foreach( XmlNode node in xml.SelectNodes( "Pet" ) )
		{
			m_pets.Add( new RewardPetProperties( node ) );
		}

		// Evolution materials
		m_evolutionMaterials = new List<RewardEvolutionMaterialProperties>();
		foreach( XmlNode node in xml.SelectNodes( "EvolutionMaterial" ) )
		{
			m_evolutionMaterials.Add( new RewardEvolutionMaterialProperties( node ) );
		}

		// Display
		XmlNode xmlDisplay = xml.SelectSingleNode( "Display" );
		// Unlike the pet and material lists, the display list stays null when no Display element
		// exists, so readers of display must check for null.
		if( xmlDisplay != null )
		{
			m_display = new List<RewardDisplayProperties>();

			// With children, each child node becomes one entry, and ChildNodes does not filter by
			// node type. Without children, the Display element itself is the only entry.
			if( xmlDisplay.HasChildNodes )
			{
				foreach( XmlNode child in xmlDisplay.ChildNodes )
				{
					m_display.Add( new RewardDisplayProperties( child ) );
				}
			}
			else
			{
				m_display.Add( new RewardDisplayProperties( xmlDisplay ) );
			}
		}
	}


	public string id
	{
		get { return m_id; }
	}

	public Source source
	{
		get { return m_source; }
	}

	public int gold
	{
		get { return m_gold; }
	}

	public int xp
	{
		get { return m_xp; }
	}

	public int credits
	{
		get { return m_credits; }
	}

	public int minPets
	{
		get { return m_minPets; }
	}

	/// <summary>
	/// Returns the exclusive upper bound, which is one more than the XML value when that value is
	/// positive.
	/// </summary>
	public int maxPets
	{
		get { return m_maxPets; }
	}

	public int minEvolutionMaterials
	{
		get { return m_minEvolutionMaterials; }
	}

	public int maxEvolutionMaterials
	{
		get { return m_maxEvolutionMaterials; }
	}

	public int staminaPoints
	{
		get { return m_staminaPoints; }
	}

	public int staminaCapacity
	{
		get { return m_staminaCapacity; }
	}

	public int rosterCapacity
	{
		get { return m_rosterCapacity; }
	}

	public int reviveCapacity
	{
		get { return m_reviveCapacity; }
	}

	public string gacha
	{
		get { return m_gacha; }
	}

	public List<RewardPetProperties> pets
	{
		get { return m_pets; }
	}

	public List<RewardEvolutionMaterialProperties> evolutionMaterials
	{
		get { return m_evolutionMaterials; }
	}

	public List<RewardDisplayProperties> display
	{
		get { return m_display; }
	}


	/// <summary>
	/// Null or empty text gives NONE. Otherwise the text passes through Utils.NormalizedString and
	/// is matched against lowercase labels, including the aliases "level", "event" and "soloraids".
	/// Any unmatched text also falls through to NONE.
	/// </summary>
	public static Source ParseSource( string s )
	{
		if( string.IsNullOrEmpty( s ) )
		{
			return Source.NONE;
		}

		switch( Utils.NormalizedString( s ) )
		{
			case "none":
			{
				return Source.NONE;
			}
			case "level":
			case "campaign":
			{
				return Source.CAMPAIGN;
			}
			case "event":
			case "scheduledevent":
			{
				return Source.SCHEDULED_EVENT;
			}
			case "soloraid":
			case "soloraids":
			{
				return Source.SOLO_RAID;
			}
			case "gacha":
			{
				return Source.GACHA;
			}
			case "mission":
			{
				return Source.MISSION;
			}
			case "daily":
			{
				return Source.DAILY;
			}
			case "totaldays":
			{
				return Source.TOTAL_DAYS;
			}
		}

		// Default value
		return Source.NONE;
	}
}

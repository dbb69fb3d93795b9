/*
 * Loads reward definitions from an index XML that lists further reward files, and keys each
 * definition by its id. Generate turns a definition into a GeneratedReward: fixed amounts are
 * copied, and pets and evolution materials are rolled from weighted entries. Consume applies a
 * generated reward to the Profile, reports analytics and raises roster and inventory events. Init
 * must run before Generate, because Generate reads m_rewards without the null check that
 * GetProperties makes.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class RewardsManager : ManagerBase
{
	private const float REWARD_PET_EXPIRY_DATE = 1f;		// 1 day

	private const string PATH = "XML/Rewards/Rewards.xml";

	/// <summary>
	/// Caps the rolling loops in GeneratePets and GenerateEvolutionMaterials. Once the cap is
	/// reached, the remaining count is dropped, so a reward can end up with fewer items than were
	/// rolled.
	/// </summary>
	private const int MAX_ITERATION_COUNT = 100;
	private const int WARNING_ITERATION_COUNT = 20;


	// Internal vars
	private Dictionary<string, RewardProperties> m_rewards;
	/// <summary>
	/// Created at the end of Init, or on a per-file load failure. Campaign rewards use it to limit
	/// which pets a generic pet entry may yield.
	/// </summary>
	private PetRewardsPool m_petRewardsPool;
	/// <summary>
	/// Set by the first Awake and null until then.
	/// </summary>
	private static RewardsManager m_instance = null;

	public static RewardsManager Instance
	{
		get { return m_instance; }
	}

	public RewardsManager()
	{
	}
	/// <summary>
	/// The first instance to wake becomes the singleton. Later instances only log a warning, and
	/// Instance keeps pointing at the first.
	/// </summary>
	public void Awake()
	{
		// Ensures only one RewardManager is present
		if( m_instance == null )
		{
			m_instance = this;
		}
		else
		{
			Debug.LogWarning( "Multiple instances of RewardsManager found" );
		}
	}
	/// <summary>
	/// The dictionary is created before any loading, so GetProperties sees an empty map rather than
	/// null even if loading fails. A failure on the root file returns early and leaves
	/// m_petRewardsPool null. A duplicate reward id makes Dictionary.Add throw, and that exception
	/// is not caught here.
	/// </summary>
	public override void Init()
	{
		// Create properties
		m_rewards = new Dictionary<string, RewardProperties>();

		// Load XML data
		XmlDocument xml;
		try
		{
			xml = Utils.GetXMLDocument( PATH );
		}
		catch( System.Exception e )
		{
			Debug.LogWarning( string.Format( "Failed to load rewards definitions from '{0}' ({1})", PATH, e.Message ) );
			return;
		}

		// Parse Files node
		XmlNode xmlFiles = xml.SelectSingleNode( "Files" );
		// Each child of Files names another reward document through its path attribute.
		foreach( XmlNode child in xmlFiles.ChildNodes )
		{
			// Read the attributes
			string path = XMLHelper.GetAttributeString( child, "path", string.Empty );

			// Load file XML data
			XmlDocument fileXml;
			try
			{
				fileXml = Utils.GetXMLDocument( path );
			}
			catch( System.Exception e )
			{
				Debug.LogWarning( string.Format( "Failed to load rewards definitions from '{0}' ({1})", path, e.Message ) );
				// A failing file stops the remaining files from loading, but rewards already added
				// stay available, and the pool is still created.
				m_petRewardsPool = new PetRewardsPool();
				return;
			}

			// Parse fileXML
			foreach( XmlNode node in fileXml.SelectNodes( "Rewards/Reward" ) )
			{
				// Read the attributes
				string id = XMLHelper.GetAttributeString( node, "id", string.Empty );

				// The id is read separately as the dictionary key. A missing id becomes an empty
				// key, which GetProperties and Generate never return because they reject empty
				// ids.
				RewardProperties rewardProp = new RewardProperties( node );

				// Save in dictionary
				m_rewards.Add( id, rewardProp );
			}
		}

		//Instantiate Pet Rewards Pool
		m_petRewardsPool = new PetRewardsPool();
	}
	/// <summary>
	/// Returns null for an empty id, before Init has run, or for an unknown id.
	/// </summary>
	public RewardProperties GetProperties( string id )
	{
		if( string.IsNullOrEmpty( id ) || m_rewards == null || !m_rewards.ContainsKey( id ) )
		{
			return null;
		}
		return m_rewards[id];
	}
	/// <summary>
	/// Random.Range with ints excludes its maximum, so minPets=1 and maxPets=3 yields 1 or 2 pets.
	/// Mandatory pets are added first and subtract from that count. If they outnumber the roll, the
	/// count goes to zero or below and no weighted picks happen.
	/// </summary>
	private void GeneratePets( RewardProperties rewardProperties, ref List<string> generatedPets, ref List<int> generatedPetsLevels )
	{
		// If there's no pets, no need to continue
		if( rewardProperties.pets == null || rewardProperties.pets.Count <= 0 )
		{
			return;
		}

		// First roll to know how many pets we need
		int petsCount = Random.Range( rewardProperties.minPets, rewardProperties.maxPets );

		// Get all mandatory pets
		foreach( RewardPetProperties pet in rewardProperties.pets )
		{
			if( pet.mandatory && !string.IsNullOrEmpty( pet.petId ) )
			{
				generatedPets.Add( pet.petId );
				generatedPetsLevels.Add( pet.initialLevel );

				petsCount--;
			}
		}

		// Calculate probability range
		float totalProbability = 0f;
		// Only non-mandatory entries form the range that the weighted roll is drawn from.
		foreach( RewardPetProperties pet in rewardProperties.pets )
		{
			if( !pet.mandatory )
			{
				totalProbability += pet.probability;
			}
		}

		// In case something has gone bad, we don't want to be stuck in an infinite loop so let's
		// add a maximum iteration count. Bail out of this loop if it is exceeded.
		int iterationCount = 0;

		while( petsCount > 0 )
		{
			iterationCount++;

			// Roll range to get a single pet
			float probabilityAccum = 0f;
			// For example, with non-mandatory pets A (probability 2) and B (probability 3), the
			// total is 5. A roll of 3.5 passes A at an accumulated 2, then picks B at an
			// accumulated 5.
			float roll = Random.Range( 0f, totalProbability );
			foreach( RewardPetProperties pet in rewardProperties.pets )
			{
				probabilityAccum += pet.probability;

				if( !pet.mandatory && probabilityAccum >= roll )
				{
					// Found probability, pick this pet!
					if( !string.IsNullOrEmpty( pet.petId ) )
					{
						generatedPets.Add( pet.petId );
						generatedPetsLevels.Add( pet.initialLevel );
						petsCount--;
						break;
					}
					else
					{
						// Get available pets that match the specified criteria
						HashSet<string> availablePets = m_petRewardsPool.GetPool();

						// Save available pets: [Probability], ID
						Dictionary<int, List<string>> probabilities = new Dictionary<int, List<string>>();

						// A generic entry (empty petId) picks from every known pet whose rarity,
						// element and category weights are all positive. That pet must also have
						// no intro bonus and be either a first evolution or an XP pet. Campaign
						// rewards additionally require the pet to be in the pool. Each weight
						// array is indexed by the enum value cast to int.
						foreach( PetProperties petProp in PetManager.Instance.properties )
						{
							float rarityPropVal = ( pet.rarityProbabilities == null ) ? 1f : pet.rarityProbabilities[ ( int )petProp.rarity ];
							float elementPropVal = ( pet.elementalProbabilities == null ) ? 1f : pet.elementalProbabilities[ ( int )petProp.elementalType ];
							float categoryPropVal = ( pet.categoryProbabilities == null ) ? 1f : pet.categoryProbabilities[ ( int )petProp.category ];

							if( ( rewardProperties.source != RewardProperties.Source.CAMPAIGN || availablePets.Contains( petProp.id ) ) &&
								rarityPropVal > 0 && elementPropVal > 0 && categoryPropVal > 0 &&
								petProp.introBonusDuration <= System.TimeSpan.Zero &&
								( petProp.evolutionIndex == 0 || petProp.category == Pet.Category.XP ) )
							{
								// The weights are multiplied and scaled to an integer key, so pets
								// with equal products share a bucket. For example, rarity 0.5,
								// element 0.2 and category 1.0 give a key of 1000.
								int key = Mathf.RoundToInt( 10000f * rarityPropVal * elementPropVal * categoryPropVal );

								// Check if some pet has reached the same probability
								// If so, we'll have to pick the pet by its ID
								if( !probabilities.ContainsKey( key ) )
								{
									probabilities.Add( key, new List<string>() );
								}

								probabilities[key].Add( petProp.id );
							}
						}

						List<string> petIDs = new List<string>();
						List<float> probs = new List<float>();
						
						// One pet is drawn uniformly from each bucket, and that bucket's weight
						// then competes against the other buckets. For example, a 1000 bucket
						// holding three pets and a 5000 bucket holding one are weighed as 0.1
						// against 0.5, and each pet in the first bucket is picked a third of the
						// times that bucket wins.
						foreach( int key in probabilities.Keys )
						{
							string petID = probabilities[key][Random.Range( 0, probabilities[key].Count )];

							petIDs.Add( petID );
							probs.Add( key / 10000f );
						}

						// If nothing matched, the foreach moves on. The accumulator is still at or
						// above the roll, so the next non-mandatory entry is tried in the same
						// pass.
						if( petIDs.Count > 0 )
						{
							// Choose the pet
							string petID = petIDs[Utils.GetRandomItemByProbability( probs )];

							// Add to rewards
							generatedPets.Add( petID );
							generatedPetsLevels.Add( pet.initialLevel );
							petsCount--;
							break;
						}

						// Else pick another pet...
					}
				}
			}

			// Checked once per full pass over the entries, whether or not that pass picked
			// anything.
			if( iterationCount >= MAX_ITERATION_COUNT )
			{
				petsCount = 0;
				break;
			}
		}
	}
	/// <summary>
	/// Same count-and-roll scheme as GeneratePets. Here, mandatory entries are skipped before
	/// accumulating, so the accumulator covers exactly the range the roll is drawn from.
	/// </summary>
	private void GenerateEvolutionMaterials( RewardProperties rewardProperties, ref List<string> generatedEvolutionMaterials )
	{
		// If there's no evolution materials, no need to continue
		if( rewardProperties.evolutionMaterials == null || rewardProperties.evolutionMaterials.Count <= 0 )
		{
			return;
		}

		// First roll to know how many evolution materials we need
		int evolutionMaterialsCount = Random.Range( rewardProperties.minEvolutionMaterials, rewardProperties.maxEvolutionMaterials );

		// Get all mandatory evolution materials
		foreach( RewardEvolutionMaterialProperties evolutionMaterial in rewardProperties.evolutionMaterials )
		{
			if( evolutionMaterial.mandatory && !string.IsNullOrEmpty( evolutionMaterial.evolutionMaterialId ) )
			{
				generatedEvolutionMaterials.Add( evolutionMaterial.evolutionMaterialId );

				evolutionMaterialsCount--;
			}
		}

		// Calculate probability range
		float totalProbability = 0f;
		foreach( RewardEvolutionMaterialProperties evolutionMaterial in rewardProperties.evolutionMaterials )
		{
			if( !evolutionMaterial.mandatory )
			{
				totalProbability += evolutionMaterial.probability;
			}
		}

		// In case something has gone bad, we don't want to be stuck in an infinite loop so let's
		// add a maximum iteration count. Bail out of this loop if it is exceeded.
		int iterationCount = 0;

		while( evolutionMaterialsCount > 0 )
		{
			iterationCount++;

			// Roll range to get a single evolution material
			float probabilityAccum = 0f;
			float roll = Random.Range( 0f, totalProbability );
			foreach( RewardEvolutionMaterialProperties evolutionMaterial in rewardProperties.evolutionMaterials )
			{
				if( evolutionMaterial.mandatory )
				{
					continue;
				}
				
				probabilityAccum += evolutionMaterial.probability;
				
				if( probabilityAccum >= roll )
				{
					// Found probability, add evolution material!
					if( !string.IsNullOrEmpty( evolutionMaterial.evolutionMaterialId ) )
					{
						generatedEvolutionMaterials.Add( evolutionMaterial.evolutionMaterialId );
						evolutionMaterialsCount--;
						break;
					}
					else
					{
						// A generic entry rolls an element and a size independently by weight.
						// Keys and values are copied from the same dictionary, so an index chosen
						// from the value array matches the key at that index.
						EvolutionMaterial.ElementalType[] elementalTypes = new EvolutionMaterial.ElementalType[ evolutionMaterial.elementalProbabilities.Count ];
						evolutionMaterial.elementalProbabilities.Keys.CopyTo( elementalTypes, 0 );

						float[] elementalProbabilities = new float[ evolutionMaterial.elementalProbabilities.Count ];
						evolutionMaterial.elementalProbabilities.Values.CopyTo( elementalProbabilities, 0 );

						int elementalProbIndex = Utils.GetRandomItemByProbability( elementalProbabilities );

						EvolutionMaterial.Size[] sizes = new EvolutionMaterial.Size[ evolutionMaterial.sizeProbabilities.Count ];
						evolutionMaterial.sizeProbabilities.Keys.CopyTo( sizes, 0 );

						float[] sizesProbabilities = new float[ evolutionMaterial.sizeProbabilities.Count ];
						evolutionMaterial.sizeProbabilities.Values.CopyTo( sizesProbabilities, 0 );

						int sizePropIndex = Utils.GetRandomItemByProbability( sizesProbabilities );

						// Candidates are the materials of the rolled size whose element equals the
						// rolled element. If none match, the pass continues to later entries and
						// may end without a pick.
						List<string> materialIDs = EvolutionMaterialManager.Instance.GetIDsForSize( sizes[sizePropIndex] );

						if( materialIDs != null )
						{
							List<string> probMaterialIDs = new List<string>();
							
							foreach( string id in materialIDs )
							{
								if( EvolutionMaterialManager.Instance.GetProperties( id ).elementalType == elementalTypes[elementalProbIndex] )
								{
									probMaterialIDs.Add( id );
								}
							}

							if( probMaterialIDs.Count > 0 )
							{
								int index = UnityEngine.Random.Range( 0, probMaterialIDs.Count );
								generatedEvolutionMaterials.Add( probMaterialIDs[index] );
								evolutionMaterialsCount--;
								break;
							}
						}
					}
				}
			}

			if( iterationCount >= MAX_ITERATION_COUNT )
			{
				evolutionMaterialsCount = 0;
				break;
			}
		}
	}
	/// <summary>
	/// Returns null for an empty or unknown id. The fixed amounts come straight from the
	/// definition, but pets and materials are rolled on every call, so two calls with the same id
	/// can differ.
	/// </summary>
	public GeneratedReward Generate( string id )
	{
		if( string.IsNullOrEmpty( id ) || !m_rewards.ContainsKey( id ) )
		{
			return null;
		}

		RewardProperties rewardProperties = m_rewards[id];

		List<string> generatedPets = new List<string>();
		List<int> generatedPetsLevels = new List<int>();
		List<string> generatedEvolutionMaterials = new List<string>();

		// Generate pets
		GeneratePets( rewardProperties, ref generatedPets, ref generatedPetsLevels );

		// Generate evolution materials
		GenerateEvolutionMaterials( rewardProperties, ref generatedEvolutionMaterials );

		GeneratedReward generatedReward = new GeneratedReward( id, rewardProperties.gold, rewardProperties.xp, rewardProperties.credits,
			rewardProperties.staminaPoints, rewardProperties.staminaCapacity, rewardProperties.rosterCapacity, rewardProperties.reviveCapacity,
			rewardProperties.gacha, generatedPets, generatedEvolutionMaterials, generatedPetsLevels, rewardProperties.source );

		return generatedReward;
	}
	/// <summary>
	/// Generates and applies the reward in one step, and returns false when the id does not
	/// resolve.
	/// </summary>
	public bool Consume( string rewardID, List<KeyValuePair<int, bool>> petSlotIDs = null )
	{
		return Consume( Generate( rewardID ), petSlotIDs );
	}
	/// <summary>
	/// Analytics are sent only for positive amounts. The profile additions below run for every
	/// field regardless of sign. For stamina and XP, sourceName uses reward.id as it is, while gold
	/// and credits substitute "unknown" for an empty id.
	/// </summary>
	public bool Consume( GeneratedReward reward, List<KeyValuePair<int, bool>> petSlotIDs = null )
	{
		if( reward == null )
		{
			return false;
		}

		if( reward.gold > 0 )
		{
			// Analytics track
			AnalyticsManager.Instance.Report(
				"gold-added",
				new Dictionary<string, string> {
						{ "amount", reward.gold.ToString() },
						{ "sourceButton", string.Empty },
						{ "sourceEvent", "reward" },
						{ "sourceType", reward.source.ToString().ToLower() },
						{ "sourceName", string.IsNullOrEmpty( reward.id ) ? "unknown" : reward.id }
				},
				false
			);
		}

		if( reward.credits > 0 )
		{
			// Analytics track
			AnalyticsManager.Instance.Report(
				"credits-added",
				new Dictionary<string, string> {
						{ "amount", reward.credits.ToString() },
						{ "sourceButton", string.Empty },
						{ "sourceEvent", "reward" },
						{ "sourceType", reward.source.ToString().ToLower() },
						{ "sourceName", string.IsNullOrEmpty( reward.id ) ? "unknown" : reward.id }
				},
				false
			);
		}

		if( reward.staminaPoints > 0 )
		{
			// Analytics track
			AnalyticsManager.Instance.Report(
				"stamina-added",
				new Dictionary<string, string> {
						{ "amount", reward.staminaPoints.ToString() },
						{ "sourceButton", string.Empty },
						{ "sourceEvent", "reward" },
						{ "sourceType", reward.source.ToString().ToLower() },
						{ "sourceName", reward.id }
				},
				false
			);
		}

		if( reward.xp > 0 )
		{
			// Analytics track
			AnalyticsManager.Instance.Report(
				"player-xp-added",
				new Dictionary<string, string> {
						{ "amount", reward.xp.ToString() },
						{ "sourceEvent", "reward" },
						{ "sourceType", reward.source.ToString().ToLower() },
						{ "sourceName", reward.id }
				},
				false
			);
		}

		Profile.Instance.player.gold += reward.gold;
		Profile.Instance.player.credits += reward.credits;
		Profile.Instance.stamina.currentStamina += reward.staminaPoints;
		Profile.Instance.player.staminaCap += reward.staminaCapacity;
		Profile.Instance.player.rosterCapacity += reward.rosterCapacity;
		Profile.Instance.player.reviveCap += reward.reviveCapacity;

		// Update player rank
		PlayerRankManager.Instance.AddPlayerXP( reward.xp );

		// Pets
		if( reward.pets != null && reward.pets.Length > 0 )
		{
			for( int i = 0; i < reward.pets.Length; ++i )
			{
				string petID = reward.pets[i];
				// The level falls back to 0 when petsLevels is missing or shorter than pets.
				int petLevel = ( reward.petsLevels != null && reward.petsLevels.Length > i ) ? reward.petsLevels[i] : 0;

				// Check if was owned
				bool wasOwned = Profile.Instance.roster.WasPetOwned( petID );

				// Add pet
				PetProperties petProperties = PetManager.Instance.GetProperties( petID );
				// The intro bonus runs from the current online time for the pet's configured
				// duration. Without one, DateTime.MinValue is passed.
				int newSlotID = Profile.Instance.roster.Add( petID, LeaderSkillManager.Instance.AssignSkill( petProperties ),
					petLevel, petProperties.baseCriticalHitChance,
					( petProperties.introBonusDuration > System.TimeSpan.Zero ) ?
																					( OnlineTimeManager.Instance.GetTime() + petProperties.introBonusDuration )
																					: System.DateTime.MinValue );

				// Lets the caller learn each new slot, and whether that pet was owned before, in
				// the order the pets were added.
				if( petSlotIDs != null )
				{
					petSlotIDs.Add( new KeyValuePair<int, bool>( newSlotID, wasOwned ) );
				}

				LeaderSkillProperties skillProp = LeaderSkillManager.Instance.GetProperties( Profile.Instance.roster.GetSlot( newSlotID ) );

				// Add to allied team if there's an empty slot and isn't enough pets already
				if( Profile.Instance.roster.GetTotalPopulatedSlots() <= 4 )
				{
					for( int j = 0; j < 4; j++ )
					{
						if( Profile.Instance.teams.GetSlotID( j ) == -1 )
						{
							Profile.Instance.teams.SetSlotID( j, newSlotID );
							break;
						}
					}
				}

				// Analytics track
				AnalyticsManager.Instance.Report(
					"pet-recruited",
					new Dictionary<string, string> {
						{ "petID", petID },
						{ "source", reward.source.ToString().ToLower() },
						{ "leaderSkillID", ( skillProp == null ) ? string.Empty : skillProp.groupID },
						{ "leaderSkillTier", ( skillProp == null ) ? string.Empty : skillProp.tier.ToString() }
					},
					false
				);

				// Event dispatch
				EventManager.RaiseOnRosterPetAdded( petID, newSlotID, reward.source );
			}
		}

		// Evolution Materials
		if( reward.evolutionMaterials != null && reward.evolutionMaterials.Length > 0 )
		{
			// Each id is added with quantity 1, so repeated ids are added once per occurrence and
			// raise one event each.
			foreach( string id in reward.evolutionMaterials )
			{
				Profile.Instance.inventory.Add( id, 1 );
				EventManager.RaiseOnEvolutionMaterialGained( id );
			}
		}

		// Reached once the reward has been applied; only a null reward returns false.
		return true;
	}
}

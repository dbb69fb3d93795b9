/*
 * Parses reward tiers from server JSON. GetRewardsFromJSON reads each tier's from and to bounds
 * and its rewards object. It uses the Consts table to turn reward keys into RewardType values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using System.Security.Cryptography;

namespace GameSparks
{
	internal class Consts {
		public static Dictionary<String, RewardType> RewardTypeByString = new Dictionary<string, RewardType>() {
			{"stamina", RewardType.STAMINA},
			{"gold", RewardType.GOLD},
			{"credits", RewardType.CREDITS},
			{"pet", RewardType.PET},
			{"evo", RewardType.EVOLUTION_MATERIAL}
		};
	}
	
	public class Reward {
		public RewardType type;
		public string id = null;
		/// <summary>
		/// One is the amount for rewards made with only an id, such as pets; id stays null for
		/// amount-only rewards.
		/// </summary>
		public int amount = 1;
		
		public Reward( RewardType _type, string _id ) {
			type = _type;
			id = _id;
		}
		
		public Reward( RewardType _type, int _amount ) {
			type = _type;
			amount = _amount;
		}
		
		public Reward( RewardType _type, string _id, int _amount ) {
			type = _type;
			id = _id;
			amount = _amount;
		}
	}
	
	public class RewardTier {
		public int from;
		public int to;
		public List<Reward> rewards;
		
		public RewardTier( int _from, int _to, List<Reward> _rewards ) {
			from = _from;
			to = _to;
			rewards = _rewards;
		}

		public static List<RewardTier> GetRewardsFromJSON( List<GSData> rewardJson )
		{
			List<RewardTier> tiers = new List<RewardTier>();

			for ( int i = 0; i < rewardJson.Count; ++i ) {
				List<Reward> rewards = new List< Reward >();
				GSData tierData = rewardJson[ i ].GetGSData( "rewards" );
				// Each key of the rewards object gives one or more rewards, and keys other than
				// the five cases are ignored. For example, a rewards object with gold 100 and pets
				// holding two ids yields three rewards.
				foreach ( KeyValuePair< string, object > typeAmountPair in tierData.BaseData ) {
					switch ( typeAmountPair.Key ) {
						case "stamina":
						case "gold":
						case "credits":
							rewards.Add( new Reward( Consts.RewardTypeByString[ typeAmountPair.Key ], tierData.GetInt( typeAmountPair.Key ).Value ) );
						break;
					
						case "evo":
							// evo holds a nested object from material id to amount, and each
							// material becomes its own EVOLUTION_MATERIAL reward.
							GSData mats = tierData.GetGSData( typeAmountPair.Key );
							foreach ( KeyValuePair< string, object > matTypeAmountPair in mats.BaseData ) {
								rewards.Add( new Reward( Consts.RewardTypeByString[ typeAmountPair.Key ], matTypeAmountPair.Key, mats.GetInt( matTypeAmountPair.Key ).Value ) );
							}
						break;
					
						case "pets":
							// The "pets" key holds a list of ids but maps through the "pet" entry
							// of the table, and each id gives a PET reward of amount 1.
							List< string > pets = tierData.GetStringList( typeAmountPair.Key );
							foreach ( string petId in pets ) {
								rewards.Add( new Reward( Consts.RewardTypeByString[ "pet" ], petId ) );
							}
						break;
					}
				}
				// Both bounds must be present, because casting a missing int? to int throws.
				RewardTier tier = new RewardTier( (int)rewardJson[ i ].GetInt( "from" ), (int)rewardJson[ i ].GetInt( "to" ), rewards );
				tiers.Add( tier );
			}
			return tiers;
		}
	}
}

/*
 * Reads another player's public profile from GSData: stats, optional clan details, teams, the full
 * pet list and best critical hit. Teams are filtered by looking up each pet through PetManager, so
 * PetManager must be ready before construction. The xp, rank, cap and solo raid fields use .Value
 * and must all be present.
 */
using System.Collections.Generic;
using GameSparks.Core;

public class PublicProfile {
	public string uuid;
	public string displayName;
	public string portrait;
	
	public int xp;
	public int rank;
	public int staminaCap;
	public int rosterCapacity;
	public int reviveCap;
	
	public string clanId;
	public string clanUUID;
	public string clanDisplayName;
	public string clanIcon;
	public ClanMember.Role clanRole;
	
	public int soloRaidsBestScore;
	public int soloRaidsBestPosition;
	public int soloRaidsBestTier;
	
	public List<Team> teams;
	public List<Pet> pets;
	
	public string bestCritPetId;
	public float bestCritAmount;
	
	public PublicProfile() {}
	public PublicProfile(GSData data) {
		uuid = data.GetString("uuid");
		displayName = data.GetString("displayName");
		xp = data.GetInt("xp").Value;
		rank = data.GetInt("rank").Value;
		portrait = data.GetString("portrait");
		reviveCap = data.GetInt("reviveCap").Value;
		rosterCapacity = data.GetInt("rosterCapacity").Value;
		staminaCap = data.GetInt("staminaCap").Value;
		soloRaidsBestPosition = data.GetInt("bestSoloRaidPosition").Value;
		soloRaidsBestScore = data.GetInt("bestSoloRaidScore").Value;
		soloRaidsBestTier = data.GetInt("bestSoloRaidTier").Value;		
		
		clanId = data.GetString("clanId");
		// Clan fields are read only when clanId is non-empty; otherwise they keep null and the
		// Role value 0.
		if(!string.IsNullOrEmpty(clanId)) {
			clanUUID = data.GetString("clanUuid");
			clanDisplayName = data.GetString("clanName");
			clanIcon = data.GetString("clanIcon");
			clanRole = (ClanMember.Role)data.GetInt("clanRole").GetValueOrDefault();
		}
		
		teams = new List<Team>();
		var teamsData = data.GetGSData("teams");
		foreach(KeyValuePair<string, object> kv in teamsData.BaseData) {
			Team team = new Team();
			team.pets = new List<PublicProfile.Pet>();
			// Each team is looked up again under "teams" by its key to get its pets and leader
			// skill.
			var petsData = data.GetGSData("teams").GetGSData(kv.Key).GetGSDataList("pets");
			team.leaderSkill = data.GetGSData("teams").GetGSData(kv.Key).GetString("leaderSkillID");
			int realPetsCount = 0;
			for(int i = 0; i < petsData.Count; i++) {
				// Entries that are null or have no petID are skipped entirely.
				if (petsData[i] != null && !string.IsNullOrEmpty(petsData[i].GetString("petID"))) {
					PetProperties prop = PetManager.Instance.GetProperties(petsData[i].GetString("petID"));
					// Only pets whose properties exist and are not placeholders count as real, but
					// placeholder pets are still added to the team.
					realPetsCount += (prop != null && !prop.placeholder ? 1 : 0);
					team.pets.Add(new PublicProfile.Pet(petsData[i].GetString("petID"), petsData[i].GetInt("level").Value, petsData[i].GetFloat("criticalHitChance").Value, petsData[i].GetBoolean("introBonus").Value));
				}
			}
			
			// Only show teams with full roster
			if (realPetsCount == 4) {
				
				// A team needs exactly four real pets. With five entries of which one is a
				// placeholder, the team is kept and holds five pets.
				teams.Add(team);
			}
		}
		
		// Unlike team pets, every entry here is read without checks, so each one needs petID,
		// level, criticalHitChance and introBonus.
		var petsDataAll = data.GetGSDataList("pets");
		var petCount = petsDataAll.Count;
		pets = new List<PublicProfile.Pet>();
		for(int i = 0; i < petCount; i ++) {
			pets.Add(new PublicProfile.Pet(petsDataAll[i].GetString("petID"), petsDataAll[i].GetInt("level").Value, petsDataAll[i].GetFloat("criticalHitChance").Value, petsDataAll[i].GetBoolean("introBonus").Value));
		}
		
		// bestCrit must be present with a criticalHitChance value.
		bestCritPetId = data.GetGSData("bestCrit").GetString("petID");
		bestCritAmount = data.GetGSData("bestCrit").GetFloat("criticalHitChance").Value;
	}
	
	public class Pet {
		public string id;
		public int level;
		public float criticalHitChance;
		public bool introBonus;

		public Pet(string id, int level, float criticalHitChance = 0.0f, bool introBonus = false) {
			this.id = id;
			this.level = level;
			this.criticalHitChance = criticalHitChance;
			this.introBonus = introBonus;
		}
	}

	public class Team {
		public List<PublicProfile.Pet> pets;
		public string leaderSkill;  // the ID of the skill
	}
}

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The pets' jobs (teams, a pet's profile, selling, upgrading) played through typed commands from
/// a saved profile: the four pets of the first level in team 1, and the three pets that a replay of
/// it gives; then the rules under them, in-process.
/// </summary>
public class PetsTests : IDisposable
{
	static readonly string PROFILE = "{\"meta\":{\"profile\":1},\"player\":{\"teamSize\":4,\"rosterCapacity\":20,\"rosterSlotsPurchased\":0,\"staminaCap\":10,\"reviveCap\":0," +
		"\"credits\":20,\"gold\":650,\"gachaTokens\":0,\"xp\":90,\"rank\":0,\"starterPet\":\"fire-drillbot-1\",\"portrait\":\"fire-drillbot-1\",\"displayName\":\"Guest\",\"displayNameEditCount\":0}," +
		"\"roster\":{\"pets\":{" + string.Join(",", new[] { "fire-drillbot-1", "water-bubblefin-1", "nature-sproutling-1", "light-glimmer-1", "water-bubblefin-1", "fire-drillbot-1", "light-glimmer-1" }.Select((id, i) =>
			string.Format("\"{0}\":{{\"petID\":\"{1}\",\"xp\":0,\"level\":0,\"leaderSkillID\":\"leader-attack-boost\",\"criticalHitChance\":{2}}}", i, id, id.StartsWith("light") ? "0.1" : "0.05"))) + "},\"history\":[]}," +
		"\"teams\":{\"current\":0,\"teams\":{\"0\":[0,1,2,3],\"1\":[-1,-1,-1,-1],\"2\":[-1,-1,-1,-1],\"3\":[-1,-1,-1,-1],\"4\":[-1,-1,-1,-1],\"5\":[-1,-1,-1,-1]}}," +
		"\"progressGates\":{\"base-screen\":true,\"level-selection-screen\":true,\"team-editing\":true,\"team-switching\":true,\"evolve-pets\":true,\"paid-upgrades\":true,\"sell-pets\":true,\"rarity-warning-popup\":true}," +
		"\"tutorials\":{\"first-battle\":\"complete\"}}";

	static GameSession NewGame()
	{
		GameSession game = new GameSession();
		File.WriteAllText(game.dataDir + global::Profile.LOCAL_FILE_NAME, PROFILE);
		return game;
	}

	[Fact]
	public void TeamBuiltInTheCreaturesScreenIsKeptAfterARestart()
	{
		GameSession game = NewGame();
		// Team 2: the rare Glimmer dragged in as its leader first; leaving with it part-filled shows
		// InvalidTeamPopup, whose FixButton keeps the screen; then the other three.
		string first = game.Run("wait 8; tap PlayButton; wait 4; tap CreaturesButton; wait 3; tap NextTeamButton; " +
			"drag 110 373 110 873; wait 1; key escape; wait 1; show; tap FixButton; wait 1; " +
			"drag 277 540 277 873; wait 1; drag 443 540 443 873; wait 1; drag 610 540 610 873; wait 1; key escape; wait 2; show");
		Assert.Contains("popup: InvalidTeamPopup", first);
		Assert.Equal("screen: BaseScreen", first.Split('\n').Last(l => l.StartsWith("screen:")));
		Assert.Equal("", game.errors);

		string second = game.Run("wait 8; tap PlayButton; wait 4; tap CreaturesButton; wait 3; show");
		Assert.Contains("label: Team 2/6", second);
		Assert.Contains("label: Leader skill: All pets deal 20% more damage.", second);
		Assert.Equal("", game.errors);
	}

	//------------------------------------------------------------------//
	// RULES															//
	//------------------------------------------------------------------//
	readonly GameObject m_game;

	public PetsTests()
	{
		EngineHost.Reset();
		m_game = new GameObject("Game");
		m_game.AddComponent<Config>().Load();
		global::Profile.Instance.Init();
		m_game.AddComponent<OnlineTimeManager>().Init();
		m_game.AddComponent<PetManager>().Init();
		m_game.AddComponent<LeaderSkillManager>().Init();
	}

	public void Dispose()
	{
		UnityEngine.Object.DestroyImmediate(m_game);
		EngineHost.Reset();
	}

	static int Add(string petID, float criticalHitChance = 0.05f, int level = 0)
	{
		return global::Profile.Instance.roster.Add(petID, "leader-attack-boost", level, criticalHitChance);
	}

	[Fact]
	public void TeamsAreFullOrEmptyAndTheLeaderSetsThePower()
	{
		ProfileTeams teams = global::Profile.Instance.teams;
		int invalid = -1;
		Assert.False(teams.AreTeamsValid(ref invalid));
		Assert.Equal(0, invalid);

		int[] pets = { Add("fire-drillbot-1"), Add("water-bubblefin-1"), Add("nature-sproutling-1"), Add("light-glimmer-1", 0.1f) };
		for(int i = 0; i < 4; i++) teams.SetSlotID(0, i, pets[i]);
		teams.SetSlotID(1, 0, pets[3]);
		Assert.False(teams.AreTeamsValid(ref invalid));
		Assert.Equal(1, invalid);
		Assert.Equal(0, teams.GetFirstValidTeamIndex());

		// The same pets fill team 2 too, with the rare Glimmer leading: its leader skill is the
		// rare tier's, 20% more damage for all, against 10% from the common Drillbot.
		for(int i = 1; i < 4; i++) teams.SetSlotID(1, i, pets[i - 1]);
		Assert.True(teams.AreTeamsValid(ref invalid));
		Assert.Equal(2, teams.GetFullTeamCount());
		Assert.Equal(4, teams.GetTotalEquippedPets());
		Assert.Equal(420f, teams.GetTotalHitPoints(0), 3);
		// Power: damage with the leader's boost and critical hits (1.5x) plus mean hit points, over 10.
		Assert.Equal(((10f + 9f + 10f) * 1.1f * 1.05f * 1.5f + 13f * 1.1f * 1.1f * 1.5f + 105f) / 10f, teams.GetPowerRating(0), 3);
		Assert.Equal(((10f + 9f + 10f) * 1.2f * 1.05f * 1.5f + 13f * 1.2f * 1.1f * 1.5f + 105f) / 10f, teams.GetPowerRating(1), 3);
	}
}

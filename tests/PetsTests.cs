using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The pets' jobs (teams, a pet's profile, selling, upgrading) played through typed commands from
/// a saved profile past the first level: the seven pets it gives, four of them in team 1.
/// </summary>
[Collection("Engine")]
public class PetsTests
{
	const string CREATURES = "wait 8; tap PlayButton; wait 4; tap CreaturesButton; wait 3; ";

	static GameSession NewGame()
	{
		GameSession game = new GameSession();
		game.SavePlayedProfile(profile => {
			foreach(string id in new[] { "fire-drillbot-1", "water-bubblefin-1", "nature-sproutling-1", "light-glimmer-1", "water-bubblefin-1", "fire-drillbot-1", "light-glimmer-1" }) {
				profile.roster.Add(id, "leader-attack-boost", 0, id == "light-glimmer-1" ? 0.1f : 0.05f);
			}
			for(int i = 0; i < 4; i++) profile.teams.SetSlotID(0, i, i);
			profile.player.gold = 650;
		});
		return game;
	}

	[Fact]
	public void TeamBuiltInTheCreaturesScreenIsKeptAfterARestart()
	{
		GameSession game = NewGame();
		// Team 2: the rare Glimmer dragged in as its leader first; leaving with it part-filled shows
		// InvalidTeamPopup, whose FixButton keeps the screen; then the other three.
		string first = game.Run(CREATURES + "tap NextTeamButton; " +
			"drag 110 373 110 873; wait 1; key escape; wait 1; show; tap FixButton; wait 1; " +
			"drag 277 540 277 873; wait 1; drag 443 540 443 873; wait 1; drag 610 540 610 873; wait 1; key escape; wait 2; show");
		Assert.Contains("popup: InvalidTeamPopup", first);
		Assert.Equal("screen: BaseScreen", first.Split('\n').Last(l => l.StartsWith("screen:")));
		Assert.Equal("", game.errors);

		string second = game.Run(CREATURES + "show");
		Assert.Contains("label: Team 2/6", second);
		Assert.Contains("label: Leader skill: All pets deal 20% more damage.", second);
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void ProfileShowsThePetsValuesAndPagesToItsTeammate()
	{
		GameSession game = NewGame();
		string output = game.Run(CREATURES + "tap 00/Pet; wait 3; show; tap NextTeammateButton; wait 1; show");
		string[] screens = output.Split("screen: ");
		// Name, level and XP to the next, hit points, damage, speed, critical chance, price, special
		// attack and leader skill; the team's next pet after it.
		Assert.Contains("CreatureProfileScreen\nlabel: Drillbot\n", screens[1]);
		Assert.Contains("label: Level 1\nlabel: /5\nlabel: 0/50\nlabel: 100\nlabel: 10\nlabel: 24\nlabel: 5%\nlabel: 50\nbutton: SpecialAttackIcon\nlabel: Dash\n", screens[1]);
		Assert.Contains("label: Attack Boost\n", screens[1]);
		Assert.Contains("CreatureProfileScreen\nlabel: Bubblefin\n", screens[2]);
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void TwoPetsSoldGiveTheirGoldAfterTheRareWarning()
	{
		GameSession game = NewGame();
		// Only the three pets out of teams are listed; the rare Glimmer among those picked asks first.
		string first = game.Run(CREATURES + "tap SellButton; wait 3; " +
			"tap RosterElement02; tap RosterElement03; show; tap SellButton; wait 1; show; tap ContinueButton; wait 1; tap ConfirmButton; wait 1; show");
		Assert.Contains("button: RosterElement03\nlabel: Lv. 1\nlabel: 100\n", first);
		Assert.DoesNotContain("RosterElement04", first);
		Assert.Contains("popup: RarePetSelectedWarningPopup", first);
		Assert.Contains("pet-sold petID=fire-drillbot-1 petLevel=0 goldValue=50", first);
		Assert.Contains("pet-sold petID=light-glimmer-1 petLevel=0 goldValue=50", first);
		Assert.Equal("", game.errors);

		string second = game.Run(CREATURES + "show");
		Assert.Contains("label: Pets 5/20\n", second);
		Assert.Contains("label: 750\n", second);
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void PetFedTwoOthersLevelsUpForItsGoldAndKeepsItAfterARestart()
	{
		GameSession game = NewGame();
		// Drillbot (level 1, 0/50 XP) fed a Bubblefin (20 XP) and a Drillbot (20, half again as the
		// same element): 50 XP, level 2 for the whole of level 1's upgrade cost, 400 gold.
		string first = game.Run(CREATURES + "tap 00/Pet; wait 3; tap UpgradeButton; wait 3; " +
			"tap RosterElement01; tap RosterElement02; show; tap UpgradeButton; wait 10; show; wait 8; show");
		Assert.Contains("screen: UpgradeScreen\nlabel: Level 2/\nlabel: 5\n", first);
		// Below the pet's last level the screen slides its frame back in and stays.
		Assert.StartsWith("screen: UpgradeScreen\n", first.Substring(first.LastIndexOf("screen:")));
		Assert.Contains("upgrade-successful petID=fire-drillbot-1 goldCost=400 xpAmount=50 oldLevel=0 newLevel=1", first);
		Assert.Equal("", game.errors);

		string second = game.Run(CREATURES + "tap 00/Pet; wait 3; show");
		Assert.Contains("screen: CreatureProfileScreen\nlabel: Drillbot\n", second);
		Assert.Contains("label: Level 2\nlabel: /5\nlabel: 0/80\nlabel: 115\n", second);
		Assert.Contains("label: 250\n", second);
		Assert.Equal("", game.errors);
	}

}

/// <summary>
/// In-process tests of the rules under the pets' jobs: teams, sell and feed values.
/// </summary>
[Collection("Engine")]
public class PetRulesTests : IDisposable
{
	readonly GameObject m_game;

	public PetRulesTests()
	{
		EngineHost.Reset();
		m_game = new GameObject("Game");
		m_game.AddComponent<Config>().Load();
		Profile.Instance.Init();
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
		return Profile.Instance.roster.Add(petID, "leader-attack-boost", level, criticalHitChance);
	}

	[Fact]
	public void SellAndFeedValuesGrowWithLevelAndCriticalChance()
	{
		ProfileRoster roster = Profile.Instance.roster;
		// Drillbot: critical chance 5% to 20%; at 12.5% it is half-way, which adds half the price
		// and half the XP it gives as food (both modifiers 1).
		ProfileRoster.Slot plain = roster.GetSlot(Add("fire-drillbot-1"));
		ProfileRoster.Slot grown = roster.GetSlot(Add("fire-drillbot-1", 0.125f, 1));
		Assert.Equal(50, plain.GetSellValue());
		Assert.Equal(20, plain.GetUpgradeFuelXPValue());
		Assert.Equal(150, grown.GetSellValue());
		Assert.Equal(60, grown.GetUpgradeFuelXPValue());
		roster.Remove(grown.id);
		Assert.Null(roster.GetSlot(grown.id));
		Assert.Equal(1, roster.GetTotalPopulatedSlots());
		Assert.True(roster.WasPetOwned("fire-drillbot-1"));
	}

	[Fact]
	public void TeamsAreFullOrEmptyAndTheLeaderSetsThePower()
	{
		ProfileTeams teams = Profile.Instance.teams;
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

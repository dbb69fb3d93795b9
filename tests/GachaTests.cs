using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The gacha and daily rewards jobs through typed commands, and in-process tests of their rules:
/// the reward pool's weighted draw, the machine's free timer, the multi pull and the daily streak.
/// </summary>
[Collection("Engine")]
public class GachaTests : IDisposable
{
	readonly List<GameObject> m_roots = new List<GameObject>();
	readonly TextWriter m_stderr = Console.Error;
	readonly StringWriter m_errors = new StringWriter();
	readonly string m_dataDir = Directory.CreateTempSubdirectory("game-test-").FullName;
	readonly string m_oldDataDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");

	[Fact]
	public void APullTakesItsCostAndThePetJoinsTheSavedRoster()
	{
		GameSession game = new GameSession();
		game.Run(CampaignTests.FIRST_LEVEL_TO_VICTORY);
		Assert.Equal("", game.errors);
		JsonElement before = SavedPlayer(game, out int pets);

		string pull = game.Run("wait 10; tap PlayButton; wait 4; tap GachaButton; wait 3; show; " +
			"tap gacha-machine-gold/ActivateSingleButton; wait 3; drag 360 940 660 640; wait 8; show; tap ContinueButton; wait 3; show");
		Assert.Contains("screen: GachaSelectionScreen\n", pull);
		Assert.Contains("credits-spent amount=5 sourceScreen=GachaSelectionScreen", pull);
		Assert.Contains("gacha-successful machineID=gacha-machine-gold mode=single source=purchase", pull);
		Assert.Equal("screen: GachaSelectionScreen", pull.Split('\n').Last(l => l.StartsWith("screen:")));
		Assert.Equal("", game.errors);
		Assert.Equal(before.GetProperty("credits").GetInt32() - 5, SavedPlayer(game, out int petsAfter).GetProperty("credits").GetInt32());
		Assert.Equal(pets + 1, petsAfter);
	}

	static JsonElement SavedPlayer(GameSession game, out int pets)
	{
		JsonElement profile = JsonDocument.Parse(File.ReadAllText(game.dataDir + Profile.LOCAL_FILE_NAME)).RootElement;
		pets = profile.GetProperty("roster").GetProperty("pets").EnumerateObject().Count();
		return profile.GetProperty("player");
	}

	[Fact]
	public void DailyRewardsAreClaimedADayApartAndTheSecondDayIsAFreeGoldPull()
	{
		GameSession game = new GameSession();
		game.Run(CampaignTests.FIRST_LEVEL_TO_VICTORY);
		Assert.Equal("", game.errors);

		// The first win opens the daily bonus, due from the next midnight.
		MoveNextRewardBackADay(game);
		string first = game.Run("wait 10; tap PlayButton; wait 4; show; tap ClaimButton; wait 8; tap ContinueButton; wait 1; show");
		Assert.Contains("screen: BaseScreen\npopup: DailyRewardsPopup", first);
		Assert.Contains("daily-reward-claimed dayNumber=1 rewardID=daily-1", first);
		Assert.Contains("gold-added amount=100 sourceButton= sourceEvent=reward sourceType=daily sourceName=daily-1", first);
		Assert.Equal("", game.errors);

		MoveNextRewardBackADay(game);
		string second = game.Run("wait 10; tap PlayButton; wait 4; tap ClaimButton; wait 3; show; tap ContinueButton; wait 3; " +
			"drag 360 940 660 640; wait 8; tap ContinueButton; wait 3; show");
		Assert.Contains("daily-reward-claimed dayNumber=2 rewardID=daily-2", second);
		Assert.Contains("screen: DailyRewardFreeGachaScreen", second);
		Assert.Contains("gacha-successful machineID=gacha-machine-gold mode=single source=free_daily_reward isFree=true", second);
		Assert.Equal("screen: BaseScreen", second.Split('\n').Last(l => l.StartsWith("screen:")));
		Assert.Equal("", game.errors);
	}

	// As a day passing would: the saved time of the next reward a day earlier.
	static void MoveNextRewardBackADay(GameSession game)
	{
		string path = game.dataDir + Profile.LOCAL_FILE_NAME;
		File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "\"nextReward\":\"([^\"]*)\"", m => "\"nextReward\":\"" +
			DateTime.Parse(m.Groups[1].Value, null, System.Globalization.DateTimeStyles.RoundtripKind).AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\""));
	}

	// The managers that a pull reads, from the game's data, around a fresh profile.
	void Managers()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_dataDir);
		EngineHost.Reset();
		Console.SetError(m_errors);
		GameObject game = new GameObject("Game");
		m_roots.Add(game);
		game.AddComponent<Config>().Load();
		Profile.Instance.Init();
		foreach(ManagerBase manager in new ManagerBase[] { game.AddComponent<OnlineTimeManager>(), game.AddComponent<StringManager>(),
			game.AddComponent<PlayerRankManager>(), game.AddComponent<LeaderSkillManager>(), game.AddComponent<EvolutionMaterialManager>(),
			game.AddComponent<PetManager>(), game.AddComponent<ProgressGateManager>(), game.AddComponent<EnemyManager>(),
			game.AddComponent<LevelManager>(), game.AddComponent<RewardsManager>(), game.AddComponent<GachaManager>(),
			game.AddComponent<BonusesManager>() }) manager.Init();
	}

	public void Dispose()
	{
		foreach(GameObject root in m_roots) UnityEngine.Object.DestroyImmediate(root);
		Console.SetError(m_stderr);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_oldDataDir);
		EngineHost.Reset();
		Directory.Delete(m_dataDir, true);
		Assert.Equal("", m_errors.ToString());
	}

	[Fact]
	public void ThePoolDrawsByWeightAndItsFilters()
	{
		Managers();
		UnityEngine.Random.seed = 7;
		Dictionary<string, int> counts = new Dictionary<string, int>();
		for(int i = 0; i < 400; i++) {
			string pet = RewardsManager.Instance.Generate("reward-gacha-silver").pets.Single();
			counts[pet] = counts.GetValueOrDefault(pet) + 1;
		}
		// The named pet weighs 1 against 3 for the open entry, which takes the first forms of
		// common and uncommon pets only.
		Assert.InRange(counts["light-glimmer-1"], 70, 130);
		Assert.Equal(new[] { "fire-drillbot-1", "light-glimmer-1", "nature-sproutling-1", "water-bubblefin-1" }, counts.Keys.OrderBy(k => k));

		// The same seed draws the same pets.
		UnityEngine.Random.seed = 7;
		string[] again = Enumerable.Range(0, 5).Select(i => RewardsManager.Instance.Generate("reward-gacha-silver").pets.Single()).ToArray();
		UnityEngine.Random.seed = 7;
		Assert.Equal(again, Enumerable.Range(0, 5).Select(i => RewardsManager.Instance.Generate("reward-gacha-silver").pets.Single()));
	}

	[Fact]
	public void TheFreeButtonComesBackWhenTheIntervalHasPassed()
	{
		Managers();
		GameObject parent = new GameObject("Grid");
		m_roots.Add(parent);
		GachaSelectionScreenElement element = GachaSelectionScreenElement.Create(parent.transform, "gacha-machine-silver", null);
		GameObject free = element.transform.FindTransform("ActivateFreeButton").gameObject;
		GameObject paid = element.transform.FindTransform("ActivateSingleButton").gameObject;
		GameObject timer = element.transform.FindTransform("TimerContainer").gameObject;

		// Never used: free.
		element.Refresh();
		Assert.True(free.activeSelf);
		Assert.False(paid.activeSelf || timer.activeSelf);

		// Used an hour ago: the countdown to the next free pull, and the paid pull.
		DateTime now = OnlineTimeManager.Instance.GetTime();
		Profile.Instance.gacha.SetLastFreeActivation("gacha-machine-silver", now.AddHours(-1));
		element.Refresh();
		Assert.False(free.activeSelf);
		Assert.True(paid.activeSelf && timer.activeSelf);
		Assert.StartsWith("22:59:", timer.transform.FindTransform("TimerLabel").GetComponent<UILabel>().text);

		// A day later: free again.
		Profile.Instance.gacha.SetLastFreeActivation("gacha-machine-silver", now.AddHours(-24));
		element.Refresh();
		Assert.True(free.activeSelf);
		Assert.False(paid.activeSelf);
	}

	[Fact]
	public void AMultiPullGivesTheConfiguredCountAndOnlyItsFirstTakesTheOverride()
	{
		Managers();
		GachaManager.Instance.currentMachine = GachaManager.Instance.GetMachineProperties("gacha-machine-gold");
		GachaManager.Instance.currentMode = GachaManager.Mode.MULTI;
		// The tutorial's override: a reward of fixed pets.
		GachaManager.Instance.overrideRewardID = "reward-level-1-3-first";
		List<GachaManager.RewardResult> results = GachaManager.Instance.Activate();

		Assert.Equal(10, results.Count);
		Assert.Equal("fire-drillbot-1", Profile.Instance.roster.GetSlot(results[0].rosterSlotID).petID);
		Assert.All(results.Skip(1), r => Assert.Contains(Profile.Instance.roster.GetSlot(r.rosterSlotID).petID, new[] { "nature-sproutling-1", "light-glimmer-1" }));
		Assert.Equal("", GachaManager.Instance.overrideRewardID);
		Assert.True(File.Exists(m_dataDir + Profile.LOCAL_FILE_NAME));

		// Reward bands by the player's rank: each from its own rank to the next one's.
		XmlDocument xml = new XmlDocument();
		xml.LoadXml("<GachaMachine id='m'><Rewards><Reward playerRank='0' rewardID='a'/><Reward playerRank='5' rewardID='b'/></Rewards></GachaMachine>");
		GachaMachineProperties machine = new GachaMachineProperties(xml.DocumentElement);
		Assert.Equal("a", machine.GetRewardID(4));
		Assert.Equal("b", machine.GetRewardID(5));
	}

	[Fact]
	public void TheDailyStreakCountsClaimsNotDays()
	{
		Managers();
		// Closed gate: nothing is due.
		Assert.False(BonusesManager.Instance.IsRewardAvailable());
		// The gate opens: the first reward is due at the next midnight.
		ProgressGateManager.Instance.SetOpen("daily-bonus", true);
		Assert.False(BonusesManager.Instance.IsRewardAvailable());
		Assert.Null(BonusesManager.Instance.GetDailyReward());

		// Next day: day 1, then nothing more the same day.
		Profile.Instance.bonuses.nextRewardTimestamp = Profile.Instance.bonuses.nextRewardTimestamp.AddDays(-1);
		BonusesManager.Instance.Consume(BonusesManager.Instance.GetDailyReward());
		Assert.Equal(1, Profile.Instance.bonuses.daysInRow);
		Assert.False(BonusesManager.Instance.IsRewardAvailable());
		Assert.Equal(OnlineTimeManager.Instance.NextMidnight(), Profile.Instance.bonuses.nextRewardTimestamp);

		// Three days missed: one reward is due, and the streak goes on to day 2, the free gold pull.
		Profile.Instance.bonuses.nextRewardTimestamp = Profile.Instance.bonuses.nextRewardTimestamp.AddDays(-3);
		Assert.True(BonusesManager.Instance.IsRewardAvailable());
		Assert.Equal("gacha-machine-gold", RewardsManager.Instance.GetProperties(BonusesManager.Instance.dailyRewards[Profile.Instance.bonuses.daysInRow]).gacha);
		BonusesManager.Instance.Consume(BonusesManager.Instance.GetDailyReward());
		Assert.Equal(2, Profile.Instance.bonuses.daysInRow);
		Assert.False(BonusesManager.Instance.IsRewardAvailable());

		// The last day's claim starts the week again.
		Profile.Instance.bonuses.daysInRow = 6;
		Profile.Instance.bonuses.nextRewardTimestamp = OnlineTimeManager.Instance.GetTime();
		BonusesManager.Instance.Consume(BonusesManager.Instance.GetDailyReward());
		Assert.Equal(0, Profile.Instance.bonuses.daysInRow);
		Assert.Equal(3, Profile.Instance.bonuses.totalDays);
	}
}

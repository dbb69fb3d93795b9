using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// In-process tests of the rules under missions and tutorials: the conditions and actions that
/// their data uses, built by the factories, and the missions' counting, completion and chains.
/// Each builds the managers these classes read, from the game's data, on a fresh profile.
/// </summary>
[Collection("Engine")]
public class ProgressionTests : IDisposable
{
	readonly GameObject m_game;
	readonly string m_dataDir = Directory.CreateTempSubdirectory("game-test-").FullName;
	readonly string m_oldDataDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");

	public ProgressionTests()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_dataDir);
		EngineHost.Reset();
		m_game = new GameObject("Game");
		m_game.AddComponent<Config>().Load();
		Profile.Instance.Init();
		m_game.AddComponent<OnlineTimeManager>().Init();
		m_game.AddComponent<ProgressGateManager>().Init();
		m_game.AddComponent<VisualEffectManager>().Init();
		m_game.AddComponent<PetManager>().Init();
		m_game.AddComponent<EnemyManager>().Init();
		m_game.AddComponent<LevelManager>().Init();
		LevelManager.Instance.mode = LevelManager.Mode.CAMPAIGN;
		LevelManager.Instance.campaign.SetRegion("region-1");
		LevelManager.Instance.campaign.SetLevel("level-1-1");
		m_game.AddComponent<MissionsManager>().Init();
		EngineHost.Step();
	}

	public void Dispose()
	{
		UnityEngine.Object.DestroyImmediate(m_game);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_oldDataDir);
		EngineHost.Reset();
		Directory.Delete(m_dataDir, true);
	}

	static XmlNode Node(string xml)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		return doc.DocumentElement;
	}

	static GameConditionBase Condition(string xml)
	{
		GameConditionBase condition = GameConditionFactory.Create(Node(xml));
		condition.Reset();
		condition.Activate();
		return condition;
	}

	static Mission Find(List<Mission> missions, string id)
	{
		return missions.Find(m => m.id == id);
	}

	[Fact]
	public void ConditionsAndActionsOfTheDataMatchTheirEventsAndChangeTheGame()
	{
		Assert.True(Condition("<Condition type='true'/>").IsMatched());

		// A win matches its level, in its mode, and only once a win is reported.
		GameConditionBase firstLevelWon = Condition("<Condition type='levelwon' mode='campaign' regionID='region-1' levelID='level-1-1'/>");
		GameConditionBase otherLevelWon = Condition("<Condition type='levelwon' mode='campaign' regionID='region-1' levelID='level-1-2'/>");
		Assert.False(firstLevelWon.IsMatched());
		EventManager.RaiseOnLevelWon(null);
		Assert.True(firstLevelWon.IsMatched());
		Assert.False(otherLevelWon.IsMatched());

		// Counts are kept from the events while listening, and saved and restored as entries.
		GameConditionBase kills = Condition("<Condition type='killenemies' required='3'/>");
		EventManager.RaiseOnEnemyDied(null);
		EventManager.RaiseOnEnemyDied(null);
		Assert.False(kills.IsMatched());
		Assert.Equal(2f, kills.GetCurrentCompletion());
		GameConditionBase restored = GameConditionFactory.Create(Node("<Condition type='killenemies' required='3'/>"));
		restored.SetEntry(kills.GetEntry());
		Assert.Equal(2f, restored.GetCurrentCompletion());
		kills.Deactivate();
		EventManager.RaiseOnEnemyDied(null);
		Assert.Equal(2f, kills.GetCurrentCompletion());
		GameConditionBase upgrades = Condition("<Condition type='upgradesum' required='1'/>");
		Assert.False(upgrades.IsMatched());
		EventManager.RaiseOnPetLevelIncreased("water-bubblefin-1");
		Assert.True(upgrades.IsMatched());

		// Rank and mission status are read from the profile each time they are asked.
		GameConditionBase rankTwo = Condition("<Condition type='playerrank' min='1'/>");
		Assert.False(rankTwo.IsMatched());
		Profile.Instance.player.rank = 1;
		Assert.True(rankTwo.IsMatched());
		GameConditionBase claimable = Condition("<Condition type='missionstatus' missionID='first-victory' status='completed'/>");
		Assert.False(claimable.IsMatched());
		Profile.Instance.missions.SetMission("first-victory", Mission.State.COMPLETED);
		Assert.True(claimable.IsMatched());

		// A popup's show and its buttons match by the popup's and the button's names.
		GameObject popupObject = new GameObject("MissionsPopup");
		popupObject.transform.parent = m_game.transform;
		PopupBase popup = popupObject.AddComponent<MissionsPopup>();
		GameConditionBase shown = Condition("<Condition type='popupshown' popup='MissionsPopup'/>");
		GameConditionBase claimed = Condition("<Condition type='popupbuttonpressed' popup='MissionsPopup' button='ClaimButton'/>");
		EventManager.RaiseOnPopupButtonPressed(popup, "CloseButton");
		Assert.False(claimed.IsMatched());
		EventManager.RaiseOnPopupShown(popup);
		EventManager.RaiseOnPopupButtonPressed(popup, "ClaimButton");
		Assert.True(shown.IsMatched());
		Assert.True(claimed.IsMatched());

		// The actions: a gate opened (a change only the first time), credits given.
		Assert.False(ProgressGateManager.Instance.IsOpen("clans"));
		GameActionBase openClans = GamelActionFactory.Create(Node("<Action type='openprogressgate' id='clans'/>"));
		Assert.True(openClans.Execute());
		Assert.True(ProgressGateManager.Instance.IsOpen("clans"));
		Assert.False(openClans.Execute());
		int credits = Profile.Instance.player.credits;
		GamelActionFactory.Create(Node("<Action type='awardcredits' amount='5'/>")).Execute();
		Assert.Equal(credits + 5, (int)Profile.Instance.player.credits);
	}

	[Fact]
	public void MissionsCountTheirConditionsCompleteAndHandOnToTheNextOfTheirChain()
	{
		MissionsManager missions = MissionsManager.Instance;
		Mission firstVictory = Find(missions.activeMissions, "first-victory");
		Assert.Equal(Mission.State.ACTIVE, firstVictory.state);
		// The next of the chain waits for the first: kills before then don't count for it.
		Assert.Null(Find(missions.activeMissions, "defeat-enemies"));
		EventManager.RaiseOnEnemyDied(null);

		List<Mission> completed = new List<Mission>();
		EventManager.MissionCompletedEventHandler onCompleted = m => completed.Add(m);
		EventManager.OnMissionCompleted += onCompleted;
		try {
			EventManager.RaiseOnLevelWon(null);
			EngineHost.Step();
			EngineHost.Step();
		} finally {
			EventManager.OnMissionCompleted -= onCompleted;
		}
		Assert.Equal(new[] { firstVictory }, completed);
		Assert.Equal(Mission.State.COMPLETED, firstVictory.state);
		Assert.Contains(firstVictory, missions.rewardPendingMissions);
		Mission defeatEnemies = Find(missions.activeMissions, "defeat-enemies");
		Assert.Equal(Mission.State.ACTIVE, defeatEnemies.state);
		Assert.Equal(0f, defeatEnemies.GetCurrentCompletion());
		Assert.Equal(5f, defeatEnemies.GetRequiredCompletion());

		// Claimed once, it leaves the list; a second claim does nothing.
		missions.SetClaimed(firstVictory);
		missions.SetClaimed(firstVictory);
		Assert.Equal(Mission.State.REWARD_CLAIMED, firstVictory.state);
		Assert.Empty(missions.rewardPendingMissions);

		// Progress is kept in the profile and read back by the next start.
		for(int i = 0; i < 3; i++) EventManager.RaiseOnEnemyDied(null);
		Profile.Instance.Save();
		UnityEngine.Object.DestroyImmediate(missions);
		Profile.Instance.Init();
		Profile.Instance.Load();
		m_game.AddComponent<MissionsManager>().Init();
		EngineHost.Step();
		missions = MissionsManager.Instance;
		Assert.Null(Find(missions.activeMissions, "first-victory"));
		defeatEnemies = Find(missions.activeMissions, "defeat-enemies");
		Assert.Equal(3f, defeatEnemies.GetCurrentCompletion());
		for(int i = 0; i < 2; i++) EventManager.RaiseOnEnemyDied(null);
		EngineHost.Step();
		EngineHost.Step();
		Assert.Equal(Mission.State.COMPLETED, defeatEnemies.state);
		Assert.Equal(Mission.State.ACTIVE, Find(missions.activeMissions, "first-upgrade").state);
	}
}

using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameSparks.Core;
using UnityEngine;
using Xunit;

public class SoloRaidsTests : IClassFixture<OnlinePlayer>
{
	private const string FOUR_PETS_INTO_THE_TEAM =
		"drag 160 440 160 840; wait 1; drag 293 440 293 840; wait 1; drag 427 440 427 840; wait 1; drag 560 440 560 840; wait 1; ";

	private readonly OnlinePlayer m_player;

	public SoloRaidsTests(OnlinePlayer _player)
	{
		m_player = _player;
	}

	/// <summary>
	/// On the online test start a raid level is won with four pets dragged into the team: the score goes to the
	/// server, the stage shows completed and the pets stay used in the tier; once the server's cycle has ended, the
	/// next start shows the player's prize and the cycle's results.
	/// </summary>
	[Fact]
	public void RaidLevelWonSubmitsItsScoreAndTheNextCycleShowsTheResults()
	{
		GameSession game = m_player.Later(1, 600);
		string first = game.Run("wait 9; tap PlayButton; wait 4; tap TargetedOfferPopup/CloseButton; wait 1; tap SoloRaidsButton; wait 3; show; " +
			"tap Element-raid-1-1/ButtonContainer/level01; wait 2; " + FOUR_PETS_INTO_THE_TEAM + "tap FightButton; wait 8; " +
			"drag 360 600 360 200; wait 8; drag 360 600 360 200; wait 8; drag 360 600 360 200; wait 8; drag 360 600 360 200; wait 8; " +
			"tap ConfirmButton; wait 5; show; tap Element-raid-1-2/ButtonContainer/level01; wait 2; show");
		Assert.Contains("label: Stage 1\nlabel: 100\nbutton: level01\nlabel: Final stage", first);
		Assert.Contains("solo-raids-victory-popup-shown gameMode=solo_raid regionID=tier-1 levelID=raid-1-1", first);
		JsonNode world = JsonNode.Parse(File.ReadAllText(Path.Combine(game.dataDir, "server_world.json")));
		string userId = JsonNode.Parse(File.ReadAllText(Path.Combine(game.dataDir, "gamesparks_device.json")))["userId"].GetValue<string>();
		long score = world["players"][userId]["soloRaid"]["score"].GetValue<long>();
		Assert.True(score > 0);
		Assert.Contains(string.Format("screen: SoloRaidsScreen\nlabel: Days left: 2\nlabel: {0:n0}\n", score), first);
		Assert.Contains("label: Stage 1\nlabel: Final stage\nlabel: 100\nbutton: level01", first);
		Match owned = Regex.Match(first, "petsOwned=(\\d+) petsUsed=4\nscreen: SoloRaidsTeamSelectionScreen");
		Assert.True(owned.Success);
		Assert.Contains(string.Format("label: Pets {0}/{1}", int.Parse(owned.Groups[1].Value) - 4, owned.Groups[1].Value), first);
		Assert.Equal("", game.errors);

		// The server's clock passes the cycle's end: the next request closes it.
		world["soloRaid"]["start"] = DateTime.Parse(world["soloRaid"]["start"].GetValue<string>()).ToUniversalTime().AddDays(-3).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
		File.WriteAllText(Path.Combine(game.dataDir, "server_world.json"), world.ToJsonString());
		string second = game.Run("wait 9; tap PlayButton; wait 4; show; tap ClaimButton; wait 2; show");
		Assert.Contains("popup: SoloRaidsRewardsPopup", second);
		Assert.Contains("label: 2nd place\nlabel: 2.\n", second);
		Assert.Contains(string.Format("label: Tier 1\nlabel: {0:n0}\nlabel: 10\nbutton: ClaimButton", score), second);
		Assert.Contains("popup: SoloRaidsResultsPopup", second);
		Assert.Contains("label: 1.\nlabel: 7\nlabel: Mira\nbutton: Button\nlabel: 20\nlabel: 2.", second);
		Assert.Contains("label: 3.\nlabel: 4\nlabel: Tobin\nbutton: Button\nlabel: 500", second);
		Assert.Equal("", game.errors);
	}
}

/// <summary>The raid rules the job rests on: the cycle read from the server, the tiers' progress, the pets used in a tier, the scores.</summary>
[Collection("Engine")]
public class SoloRaidRulesTests
{
	[Fact]
	public void CycleStateTierProgressUsedPetsAndScores()
	{
		// The server's state: ended wins over intermission, intermission over a started cycle; no data reads as intermission.
		GSRequestData state = new GSRequestData().AddBoolean("started", true).AddNumber("day", 2);
		GSData response = new GSRequestData().AddObject("scriptData", new GSRequestData().AddObject("state", state).AddObject("raid", new GSRequestData().AddNumber("cycle", 7)));
		Assert.Equal(SoloRaidState.State.CYCLE, new SoloRaidState(response).state);
		Assert.Equal(2, new SoloRaidState(response).day);
		state.AddBoolean("intermission", true);
		Assert.Equal(SoloRaidState.State.INTERMISSION, new SoloRaidState(response).state);
		state.AddBoolean("ended", true);
		Assert.Equal(SoloRaidState.State.ENDED, new SoloRaidState(response).state);
		Assert.Equal(SoloRaidState.State.INTERMISSION, new SoloRaidState().state);

		GameSession.InProfile(Directory.CreateTempSubdirectory("game-test-").FullName, _ => {
			GameObject game = new GameObject("Managers");
			OnlineTimeManager time = game.AddComponent<OnlineTimeManager>();
			time.Init();
			game.AddComponent<EnemyManager>().Init();
			LevelManager levels = game.AddComponent<LevelManager>();
			levels.Init();
			SoloRaidsManager raids = levels.soloRaids;
			ProfileSoloRaids profile = Profile.Instance.soloRaids;

			// Without the raid server the manager is offline: ready, but on no day of a cycle, so no tier is open.
			Assert.True(raids.ready);
			Assert.Equal(-1, raids.maxTierIndex);

			// The team's pets are used in the tier until its reset.
			levels.mode = LevelManager.Mode.SOLO_RAID;
			raids.SetTier("tier-1");
			raids.SetLevel("raid-1-1");
			for(int i = 0; i < 4; i++) raids.team.SetSlotID(i, i + 10);
			raids.CommitTeam();
			Assert.Equal(new[] { 10, 11, 12, 13 }, profile.tiers["tier-1"].usedSlotIDs.OrderBy(id => id));
			profile.ResetUsedPets("tier-1");
			Assert.Empty(profile.tiers["tier-1"].usedSlotIDs);

			// A won level opens the next; the last of a tier completes it and leaves the next tier pending until midnight.
			Assert.Equal("tier-1", profile.UnlockNextLevel());
			Assert.Equal("raid-1-2", profile.tiers["tier-1"].maxUnlockedLevel);
			raids.SetLevel("raid-1-2");
			Assert.Equal("tier-2", profile.UnlockNextLevel());
			Assert.Equal(ProfileSoloRaids.TierEntry.Status.COMPLETED, profile.GetTierStatus("tier-1"));
			Assert.Equal(ProfileSoloRaids.TierEntry.Status.PENDING, profile.GetTierStatus("tier-2"));
			Assert.Equal(time.NextMidnight(), profile.tiers["tier-2"].unlockDate);
			Assert.Equal(ProfileSoloRaids.LevelEntry.Status.UNLOCKED, profile.GetLevelStatus("tier-2", "raid-2-1"));
			Assert.Equal("tier-2", profile.GetMaxUnlockedTierID());
			// The last level of the last tier completes the raid.
			raids.SetTier("tier-2");
			raids.SetLevel("raid-2-2");
			Assert.Equal("tier-2", profile.UnlockNextLevel());
			Assert.Equal(ProfileSoloRaids.TierEntry.Status.COMPLETED, profile.GetTierStatus("tier-2"));

			// Scores: a fight costs the tier's defeat score; a victory gives the base, the level's share, fewer turns
			// and hit points kept more, and the final level's bonus.
			Assert.Equal(-100, raids.GetDefeatScore(0));
			Assert.Equal(1000 + 100 + 250 + 500 + 1, raids.GetVictoryScore(1, 1, true, 4, 0.5f));
		});
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// A game session runs in a process of its own, so sessions run side by side. The tests that run the game's classes in
// this process share its engine and singletons: their classes are in the "Engine" collection, one test at a time.
[assembly: CollectionBehavior(MaxParallelThreads = 8)]

/// <summary>
/// In-process tests of the rules under the jobs that need no battle: names in the data, hashes
/// that seed shared wave orders, the saved profile, and the friends' gifts' wait.
/// </summary>
[Collection("Engine")]
public class RulesTests
{
	[Fact]
	public void NormalizedStringKeepsLowerCaseLettersAndDigits()
	{
		Assert.Equal("areaofeffect2", Utils.NormalizedString(" Area-Of_Effect 2 "));
		Assert.Equal("", Utils.NormalizedString(null));
	}

	[Fact]
	public void HashIsStableAndSeedsTheSameWaveOrder()
	{
		Assert.Equal(96354, Utils.GetHash("abc"));

		LevelProperties level = new LevelProperties();
		WaveProperties[] waves = new WaveProperties[8];
		for(int i = 0; i < waves.Length; i++) waves[i] = new WaveProperties(new List<WaveEnemyProperties>(), null, new List<WavePickupProperties>(), false, i);
		level.waves = waves;
		level.randomWaves = waves.Length;
		int seed = Utils.GetHash("20261213000000tier-1raid-1-1");

		// Players of one event or raid share the seed (LevelLoader); in ONCE mode it alone gives the
		// order, whatever was shuffled before.
		level.randomMode = Level.RandomMode.ONCE;
		level.ShuffleWaves(seed);
		int[] first = Array.ConvertAll(level.waves, w => w.originalIndex);
		Assert.NotEqual(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, first);

		level.randomMode = Level.RandomMode.ALWAYS;
		level.ShuffleWaves(seed);
		level.randomMode = Level.RandomMode.ONCE;
		level.ShuffleWaves(seed);
		Assert.Equal(first, Array.ConvertAll(level.waves, w => w.originalIndex));
	}

	[Fact]
	public void ProfileIsWrittenAndReadBack()
	{
		string dir = Directory.CreateTempSubdirectory("game-test-").FullName;
		try {
			GameSession.InProfile(dir, profile => {
				profile.player.gold = 1234;
				profile.campaign.SetLevelStatus("region-1", "level-1-1", ProfileCampaign.Status.COMPLETED);
				profile.Save();
				Assert.True(File.Exists(dir + Profile.LOCAL_FILE_NAME));
				// A later save sends only the changed section; the document keeps the others.
				profile.player.gold = 99;
				profile.Save();

				profile.Init();
				Assert.NotEqual(99, profile.player.gold);
				profile.Load();
				Assert.Equal(99, profile.player.gold);
				Assert.Equal(ProfileCampaign.Status.COMPLETED, profile.campaign.GetLevelStatus("region-1", "level-1-1"));
			});
		} finally {
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void AFriendGetsAGiftAgainADayAfterTheLastAndTheDateIsKept()
	{
		string dir = Directory.CreateTempSubdirectory("game-test-").FullName;
		try {
			GameSession.InProfile(dir, profile => {
				new GameObject("Time").AddComponent<OnlineTimeManager>().Init();
				DateTime now = OnlineTimeManager.Instance.GetTime();
				Assert.True(profile.gifting.IsEligible("100000000000001"));
				Assert.False(profile.gifting.IsEligible(""));
				profile.gifting.SetGivenGiftDate("100000000000001", now.AddHours(-23));
				profile.Save();
				profile.Init();
				profile.Load();
				Assert.False(profile.gifting.IsEligible("100000000000001"));
				profile.gifting.SetGivenGiftDate("100000000000001", now.AddHours(-25));
				Assert.True(profile.gifting.IsEligible("100000000000001"));
			});
		} finally {
			Directory.Delete(dir, true);
		}
	}
}

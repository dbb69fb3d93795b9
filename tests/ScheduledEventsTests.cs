using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ScheduledEventsTests
{
	private const string FIRST_LEVEL_TO_BASE_SCREEN = CampaignTests.FIRST_LEVEL_TO_VICTORY + "; tap TopBarBackButton; wait 3; ";

	[Fact]
	public void EventLevelIsWonFromTheBaseScreenAndShownCompletedAfterARestart()
	{
		GameSession game = new GameSession();
		string first = game.Run(FIRST_LEVEL_TO_BASE_SCREEN +
			"show; tap EventsButton; wait 3; tap event-slime-rush/Button; wait 1; show; tap slime-rush-1/LevelButton; wait 3; tap FightButton; wait 8; " +
			"drag 360 600 360 200; wait 8; drag 360 600 360 200; wait 8; drag 360 600 360 200; wait 8; drag 360 600 360 200; wait 20; " +
			"tap ContinueButton; wait 4; tap ContinueButton; wait 4; show");
		Assert.Contains("button: EventsButton\nlabel: 1\n", first);
		Assert.Contains("label: Slime Rush\n", first);
		Assert.DoesNotContain("Golem Night", first);
		Assert.Contains("label: Easy\nlabel: 1\nlabel: Rewards\nlabel: 200\n", first);
		Assert.Contains("victory-screen-shown gameMode=scheduled_event regionID=event-slime-rush levelID=slime-rush-1 goldAwarded=200", first);
		Assert.Equal("screen: ScheduledEventsScreen", first.Split('\n').Last(l => l.StartsWith("screen:")));
		Assert.Equal("", game.errors);

		// After a restart the level won shows its repeat reward, the other its first-time reward.
		string second = game.Run("wait 10; tap PlayButton; wait 4; tap EventsButton; wait 3; tap event-slime-rush/Button; wait 1; show");
		Assert.Contains("label: Easy\nlabel: 1\nlabel: Rewards\nlabel: 50\n", second);
		Assert.Contains("label: Medium\nlabel: 2\nlabel: Rewards\nlabel: 200\n", second);
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void ScheduleKeepsTheEventsActiveNowAndDropsTheEndedFromTheProfile()
	{
		GameSession.InProfile(System.IO.Directory.CreateTempSubdirectory("game-test-").FullName, profile => {
			GameObject game = new GameObject("Managers");
			OnlineTimeManager time = game.AddComponent<OnlineTimeManager>();
			time.Init();
			Profile.Instance.Init();
			game.AddComponent<EnemyManager>().Init();
			game.AddComponent<LevelManager>().Init();
			// The ended run of an event left its entry in the profile.
			Profile.Instance.scheduledEvents.SetLevelStatus("event-golem-night", "golem-night-1", ProfileScheduledEvents.LevelEntry.Status.COMPLETED);
			ScheduleManager schedule = game.AddComponent<ScheduleManager>();
			schedule.Init();

			// A day's events start at the next midnight plus their start time; an event returns on
			// each day that lists it.
			Assert.Equal(new[] { "event-slime-rush", "event-golem-night", "event-golem-night" }, schedule.events.Select(e => e.id));
			Assert.Equal(new DateTime(2021, 6, 2, 18, 0, 0), schedule.events[1].startingDate);
			Assert.Equal(new DateTime(2021, 6, 3, 0, 0, 0), schedule.events[1].endingDate);
			Assert.Equal(new DateTime(2020, 1, 2), schedule.events[0].startingDate);

			// Active now: the wide window, not the ended run nor the one to come.
			Assert.Equal(new[] { "event-slime-rush" }, schedule.activeEvents.Select(e => e.id));
			Assert.True(schedule.events[2].startingDate > time.GetTime());
			Assert.False(Profile.Instance.scheduledEvents.eventEntrys.ContainsKey("event-golem-night"));
			Assert.Equal(ProfileScheduledEvents.LevelEntry.Status.UNLOCKED, Profile.Instance.scheduledEvents.GetLevelStatus("event-golem-night", "golem-night-1"));
		});
	}
}

/*
 * Plays the first campaign level to a win through typed commands, then restarts the same session
 * and loses level 1-2 twice, checking the printed screens, popups and events. The second run
 * relies on the profile the first one saved, so the two runs must stay in this order.
 */
using System.Linq;
using Xunit;

public class CampaignTests
{
	/// <summary>
	/// Other test classes reuse this script to reach a profile past the first win; each show adds
	/// the current screen to the text that Run returns.
	/// </summary>
	internal const string FIRST_LEVEL_TO_VICTORY =
		"wait 10; tap PlayButton; wait 6; drag 360 600 360 200; wait 10; drag 360 600 360 200; wait 20; show; " +
		"tap ContinueButton; wait 5; tap ContinueButton; wait 5; " +
		"tap CapsuleContainer; wait 6; tap ContinueButton; wait 2; tap CapsuleContainer; wait 6; tap ContinueButton; wait 2; " +
		"tap CapsuleContainer; wait 6; tap ContinueButton; wait 2; tap ContinueButton; wait 6; show";

	[Fact]
	public void FirstLevelIsWonAndTheNextIsOpenAfterARestartWhereALossShowsTheDefeatPopup()
	{
		GameSession game = new GameSession();
		string first = game.Run(FIRST_LEVEL_TO_VICTORY);
		Assert.Contains("screen: VictoryScreen", first);
		Assert.Contains("petsAwarded=water-bubblefin-1,nature-sproutling-1,light-glimmer-1", first);
		// Run's output holds several screen lines, and only the last one must be the campaign map.
		Assert.Equal("screen: CampaignScreen", first.Split('\n').Last(l => l.StartsWith("screen:")));
		Assert.Equal("", game.errors);

		// A second start reads the saved profile: the base screen, and level 1-2 open on the map.
		string launchesThatMiss = string.Concat(Enumerable.Repeat("drag 360 600 360 720; wait 7; ", 8));
		string second = game.Run("wait 10; tap PlayButton; wait 4; tap CampaignButton; wait 4; tap level-1-2/UnlockedButton; wait 4; show; " +
			"tap FightButton; wait 8; " + launchesThatMiss + "show; tap ConfirmButton; wait 4; " + launchesThatMiss + "show; tap ContinueButton; wait 5; show");
		Assert.Contains("screen: PreBattleScreen\nlabel: Level 1-2", second);
		// The team falls with the revive the first level gave, then again with none left.
		Assert.Contains("popup: RevivePopup", second);
		Assert.Contains("popup: DefeatPopup", second);
		Assert.Contains("player-lost gameMode=campaign regionID=region-1 levelID=level-1-2", second);
		Assert.Equal("", game.errors);
	}
}

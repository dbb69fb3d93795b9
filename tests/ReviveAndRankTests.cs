using System.Linq;
using Xunit;

public class ReviveAndRankTests
{
	[Fact]
	public void TeamFallsIsRevivedForCreditsWinsAndRanksUpAndARestartShowsTheRank()
	{
		GameSession game = new GameSession();
		string launchesThatMiss = string.Concat(Enumerable.Repeat("drag 360 600 360 720; wait 7; ", 8));
		string launchesStraightUp = string.Concat(Enumerable.Repeat("drag 360 600 360 200; wait 7; ", 9));
		string first = game.Run(CampaignTests.FIRST_LEVEL_TO_VICTORY + "; tap level-1-2/UnlockedButton; wait 4; tap FightButton; wait 8; " +
			launchesThatMiss + "show; tap ConfirmButton; wait 4; " + launchesStraightUp + "show; " +
			"tap ContinueButton; wait 4; tap ContinueButton; wait 4; tap ContinueButton; wait 6; show");
		Assert.Contains("popup: RevivePopup", first);
		Assert.Contains("revive-purcahsed amount=5", first);
		Assert.Contains("player-won gameMode=campaign regionID=region-1 levelID=level-1-2", first);
		// The new rank's gold, stamina cap, revive cap and roster capacity.
		Assert.Contains("screen: RankUpScreen\nlabel: 2\nlabel: 200\nlabel: 12\nlabel: 1\nlabel: 22\nbutton: ContinueButton", first);
		// Back on the map, the top bar: rank 2, gold 600 + 100 + 200, credits 20 - 5.
		string map = first.Substring(first.LastIndexOf("screen:"));
		Assert.StartsWith("screen: CampaignScreen", map);
		Assert.Contains("button: TopBarPlayerRank\nlabel: 2\nlabel: 900\nbutton: AddGoldButton\nlabel: 15\n", map);
		Assert.Equal("", game.errors);

		// Offline the clan button's query has no clan manager to answer it: its error ends and the base screen goes on.
		string second = game.Run("wait 10; tap PlayButton; wait 4; tap ClanButton; wait 5; tap CampaignButton; wait 4; tap TopBarPlayerRank; wait 1; show");
		// The rank, its XP of the next rank's 200, XP to go, stamina cap, roster capacity and revives.
		Assert.Contains("popup: PlayerRankPopup", second);
		Assert.Contains("label: 2\nlabel: 20/200\nlabel: 180\nlabel: 12\nlabel: 22\nlabel: 1\nbutton: CloseButton", second);
		Assert.Equal("", game.errors);
	}
}

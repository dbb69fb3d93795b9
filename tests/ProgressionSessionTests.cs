using System.Linq;
using Xunit;

/// <summary>
/// The missions and tutorials jobs played through typed commands, from a new user's start.
/// </summary>
public class ProgressionSessionTests
{
	private const string FIRST_LEVEL_WON =
		"wait 10; tap PlayButton; wait 6; show; drag 360 600 360 200; wait 10; drag 360 600 360 200; wait 20; " +
		"tap ContinueButton; wait 5; tap ContinueButton; wait 5; " +
		"tap CapsuleContainer; wait 6; tap ContinueButton; wait 2; tap CapsuleContainer; wait 6; tap ContinueButton; wait 2; " +
		"tap CapsuleContainer; wait 6; tap ContinueButton; wait 2; tap ContinueButton; wait 1.5; show; wait 3; ";

	/// <summary>The text of the last "show" in a session's output.</summary>
	private static string LastShown(string output)
	{
		return output.Substring(output.LastIndexOf("\nscreen: ") + 1);
	}

	[Fact]
	public void FirstWinCompletesAMissionWhoseRewardIsClaimedAndWhoseNextIsKeptAfterARestart()
	{
		GameSession game = new GameSession();
		string first = game.Run(FIRST_LEVEL_WON + "tap MissionsButton; wait 1; tap ClaimButton; wait 1; show");
		Assert.Contains("mission-completed", first);
		Assert.Contains("button: MessageContainer\nlabel: First Victory", first);
		Assert.Contains("gold-added amount=200 sourceButton= sourceEvent=reward sourceType=mission sourceName=mission-first-victory", first);
		string popup = LastShown(first);
		Assert.Contains("popup: MissionsPopup", popup);
		Assert.DoesNotContain("label: First Victory", popup);
		Assert.Contains("label: Monster Hunter\nlabel: Defeat 5 enemies.\nlabel: 5\nlabel: 0/5", popup);
		Assert.Equal("", game.errors);

		string second = game.Run("wait 10; tap PlayButton; wait 4; tap MissionsButton; wait 1; show");
		popup = LastShown(second);
		Assert.Contains("label: Monster Hunter", popup);
		Assert.DoesNotContain("First Victory", popup);
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void GatesOpenAfterTheFirstWinAndTheMissionsTutorialRunsToItsEndOnce()
	{
		GameSession game = new GameSession();
		string first = game.Run(FIRST_LEVEL_WON + "tap MissionsButton; wait 1; show; tap CloseButton; wait 1; show; " +
			"tap ClaimButton; wait 1; show; tap CloseButton; wait 1; show");
		string[] shows = first.Split("\nscreen: ").Skip(1).ToArray();
		// The base screen's gate is closed: the start leads straight into the first battle. Its win
		// opens the missions' gate: their button and the notification.
		Assert.StartsWith("HUD", shows[0]);
		Assert.StartsWith("CampaignScreen", shows[1]);
		Assert.Contains("button: MissionsButton", shows[1]);
		// The tutorial shows its message on the missions popup, and allows only the claim.
		Assert.Contains("tutorial-message-shown sequenceID=missions messageID=missions-claim", first);
		Assert.Contains("label: Mission complete! Tap Claim to collect its reward.", shows[2]);
		Assert.Contains("popup: MissionsPopup", shows[3]);
		Assert.Contains("label: Mission complete! Tap Claim to collect its reward.", shows[3]);
		// The claim moves it on and runs its action (five credits): now only the close is allowed.
		Assert.Contains("label: A new mission is waiting. Close the missions and play on!", shows[4]);
		Assert.Contains("button: AddGoldButton\nlabel: 25\nbutton: AddCreditsButton", shows[4]);
		Assert.DoesNotContain("popup: MissionsPopup", shows[5]);
		Assert.DoesNotContain("A new mission is waiting", shows[5]);
		Assert.Equal("", game.errors);

		// After a restart the base screen's gate is open, and the tutorial is kept as done.
		string second = game.Run("wait 10; tap PlayButton; wait 4; show; tap MissionsButton; wait 1; show");
		Assert.Contains("screen: BaseScreen", second);
		Assert.Contains("label: Unlocks at rank 2", second);
		Assert.Contains("popup: MissionsPopup", LastShown(second));
		Assert.DoesNotContain("tutorial-message-shown", second);
		Assert.DoesNotContain("Tap Claim", second);
		Assert.Equal("", game.errors);
	}
}

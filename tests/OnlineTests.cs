using System.IO;
using Xunit;

public class OnlineTests
{
	/// <summary>
	/// The online test start passes the online start's checks to the splash screen, signed in to GameSparks;
	/// the Facebook log-in fails as the code shows it; the profile saved through GameSparks after the first level
	/// is read by the next run, which reaches the base screen.
	/// </summary>
	[Fact]
	public void OnlineTestStartKeepsTheProfileThroughGameSparks()
	{
		GameSession game = new GameSession { program = "OnlineStart.dll" };
		string shown = game.Run("wait 9; show; tap FacebookConnectButton; wait 1; tap ConnectButton; wait 1; show; wait 3; " +
			"tap PlayButton; wait 6; drag 360 600 360 200; wait 10; drag 360 600 360 200; wait 20; show");
		Assert.Contains("screen: SplashScreen\nbutton: PlayButton\nbutton: FacebookConnectButton", shown);
		Assert.Contains("popup: FacebookConnectPopup\nbutton: PlayButton\nbutton: CloseButton\nlabel: Error", shown);
		Assert.Contains("screen: VictoryScreen", shown);
		Assert.True(File.Exists(Path.Combine(game.dataDir, "gamesparks_device.json")));
		Assert.Equal("", game.errors);

		shown = game.Run("wait 9; tap PlayButton; wait 4; show");
		Assert.Contains("screen: BaseScreen", shown);
		Assert.Contains("label: 600\nbutton: AddGoldButton", shown);
		Assert.Equal("", game.errors);
	}

	/// <summary>The game's own online start, with this machine's device values, stops at the network check.</summary>
	[Fact]
	public void OnlineStartStopsWithoutNetwork()
	{
		GameSession game = new GameSession();
		string shown = game.Run("wait 8; show", "online");
		Assert.Contains("label: CONNECTION ERROR", shown);
		Assert.Contains("label: ERROR 010000", shown);
	}
}

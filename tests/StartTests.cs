/*
 * Starts the game offline and checks that the splash screen shows a play button, with no errors.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void OfflineStartReachesTheSplashScreen()
	{
		GameSession game = new GameSession();
		string shown = game.Run("wait 10; show");
		Assert.Contains("screen: SplashScreen", shown);
		Assert.Contains("button: PlayButton", shown);
		Assert.Equal("", game.errors);
	}
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	[Fact]
	public void LanguageIsKeptAfterARestartAndTheRatingPromptIsNotAskedAgainAfterRate()
	{
		GameSession game = new GameSession();
		string first = game.Run(CampaignTests.FIRST_LEVEL_TO_VICTORY + "; tap RateButton; wait 1; " +
			"tap TopBarBackButton; wait 3; tap TopBarSettingsButton; wait 1; tap ChangeLanguageButton; wait 1; tap Button; wait 1");
		// The first campaign map after the win asks for a rating; the rate button opens the store.
		Assert.Contains("screen: CampaignScreen\npopup: AppRatingPopup", first);
		Assert.Contains("url: https://example.com/store/rate", first);
		Assert.Contains("analytics: user-language-changed selectedLangugae=Spanish", first);
		Assert.Equal("", game.errors);

		string second = game.Run("wait 10; tap PlayButton; wait 4; tap CampaignButton; wait 4; show");
		Assert.Contains("screen: CampaignScreen\nlabel: Región 1\nlabel: Pradera Verde", second);
		Assert.DoesNotContain("AppRatingPopup", second);
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void RatingPromptIsAskedAtOnceThenAfterItsIntervalAndNotAgainInARatedVersion()
	{
		GameSession.InProfile(Directory.CreateTempSubdirectory("game-test-").FullName, profile => {
			new GameObject("Time").AddComponent<OnlineTimeManager>().Init();
			AppRatingManager rating = AppRatingManager.Instance;
			ProfileAppRating saved = Profile.Instance.appRating;
			DateTime now = OnlineTimeManager.Instance.GetTime();

			Assert.True(rating.shouldShowPopup);
			// Shown and closed: not again before the interval has passed.
			rating.OnRateAppShown();
			Assert.False(rating.shouldShowPopup);
			saved.lastSeenDate = now.AddDays(-2.9);
			Assert.False(rating.shouldShowPopup);
			saved.lastSeenDate = now.AddDays(-3.1);
			Assert.True(rating.shouldShowPopup);

			// Rated: never in this version, whatever the time; a later version asks again.
			rating.OnAppRated();
			Assert.False(rating.shouldShowPopup);
			saved.lastRatedVersion = "1.0.60";
			Assert.True(rating.shouldShowPopup);
		});
	}
}

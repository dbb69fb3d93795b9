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
		string first = game.Run(CampaignTests.FIRST_LEVEL_TO_VICTORY + "; " +
			"tap TopBarBackButton; wait 3; tap TopBarSettingsButton; wait 1; tap ChangeLanguageButton; wait 1; tap Button; wait 1");
		Assert.Contains("analytics: user-language-changed selectedLangugae=Spanish", first);
		Assert.DoesNotContain("AppRatingPopup", first);
		Assert.Equal("", game.errors);

		// Four days later (the saved profile's creation moved back, as time passing would), the campaign map asks
		// for a rating; the rate button opens the store, and the map doesn't ask again.
		string file = Path.Combine(game.dataDir, "profile.dat");
		string created = DateTime.UtcNow.AddDays(-4).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
		File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), "\"created\":\"[^\"]*\"", "\"created\":\"" + created + "\""));
		string second = game.Run("wait 10; tap PlayButton; wait 4; tap CampaignButton; wait 4; show; tap RateButton; wait 1; " +
			"tap TopBarBackButton; wait 3; tap CampaignButton; wait 4; show");
		Assert.Contains("screen: CampaignScreen\npopup: AppRatingPopup", second);
		Assert.Contains("url: https://example.com/store/rate", second);
		Assert.Contains("label: Región 1\nlabel: Pradera Verde", second);
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(second, "popup: AppRatingPopup"));
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void RatingPromptWaitsItsIntervalAndIsNotAskedAgainInARatedVersionAndNotAgainInARatedVersion()
	{
		GameSession.InProfile(Directory.CreateTempSubdirectory("game-test-").FullName, profile => {
			new GameObject("Time").AddComponent<OnlineTimeManager>().Init();
			AppRatingManager rating = AppRatingManager.Instance;
			ProfileAppRating saved = Profile.Instance.appRating;
			DateTime now = OnlineTimeManager.Instance.GetTime();

			// A new profile waits the interval from its creation.
			Assert.False(rating.shouldShowPopup);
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

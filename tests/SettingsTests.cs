using System;
using GameSparks.Core;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SettingsTests
{
	[Fact]
	public void LanguageIsKeptAfterARestartAndTheRatingPromptIsNotAskedAgainAfterRate()
	{
		GameSession game = new GameSession();
		// A player past the first battle, whose profile is four days old: the rating is due.
		game.SavePlayedProfile(profile => profile.meta.Load(new GSRequestData().AddDateUTC("created", DateTime.UtcNow.AddDays(-4)), Profile.FORMAT_VERSION));
		string first = game.Run("wait 10; tap PlayButton; wait 4; tap CampaignButton; wait 4; show; tap RateButton; wait 1; " +
			"tap TopBarBackButton; wait 3; tap TopBarSettingsButton; wait 1; tap ChangeLanguageButton; wait 1; tap Button; wait 1");
		// The campaign map asks for a rating; the rate button opens the store.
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
	public void RatingPromptIsAskedThreeDaysAfterTheProfileThenAfterEachIntervalAndNotAgainInARatedVersion()
	{
		GameSession.InProfile(System.IO.Directory.CreateTempSubdirectory("game-test-").FullName, profile => {
			new GameObject("Time").AddComponent<OnlineTimeManager>().Init();
			AppRatingManager rating = AppRatingManager.Instance;
			DateTime now = OnlineTimeManager.Instance.GetTime();

			// A new player is not asked before the profile is three days old.
			Assert.False(rating.shouldShowPopup);
			profile.meta.Load(new GSRequestData().AddDateUTC("created", now.AddDays(-3.1)), Profile.FORMAT_VERSION);
			Assert.True(rating.shouldShowPopup);

			// Shown and closed: not again before the interval has passed since.
			rating.OnRateAppShown();
			Assert.False(rating.shouldShowPopup);
			profile.appRating.lastSeenDate = now.AddDays(-2.9);
			Assert.False(rating.shouldShowPopup);
			profile.appRating.lastSeenDate = now.AddDays(-3.1);
			Assert.True(rating.shouldShowPopup);

			// Rated: never in this version, whatever the time; a later version asks again.
			rating.OnAppRated();
			Assert.False(rating.shouldShowPopup);
			profile.appRating.lastRatedVersion = "1.0.60";
			Assert.True(rating.shouldShowPopup);
		});
	}
}

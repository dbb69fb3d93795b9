using System;

/// <summary>
/// Decides when to ask the player to rate the app, from the profile's app rating section: never
/// again in a version the player rated, and at most once every DAYS_BETWEEN_REQUESTS days (counted
/// from the profile's creation until the first request).
/// </summary>
public sealed class AppRatingManager
{
	private const double DAYS_BETWEEN_REQUESTS = 3;

	//======================================
	// Singleton
	//======================================
	static readonly AppRatingManager m_instance = new AppRatingManager();
	public static AppRatingManager Instance {
		get { return m_instance; }
	}

	private AppRatingManager() {}

	//======================================
	// Properties
	//======================================
	public bool shouldShowPopup {
		get {
			ProfileAppRating appRating = Profile.Instance.appRating;
			if(appRating.lastRatedVersion == Game.VERSION) return false;

			DateTime since = appRating.lastSeenDate == DateTime.MinValue ? Profile.Instance.meta.createdTimestamp : appRating.lastSeenDate;
			return (OnlineTimeManager.Instance.GetTime() - since).TotalDays >= DAYS_BETWEEN_REQUESTS;
		}
	}

	/// <summary>
	/// The store page where the app is rated, from GameConfig.xml ("AppRatingURL").
	/// </summary>
	public string appRatingUrl {
		get { return Config.Instance.GetValue<string>("AppRatingURL", string.Empty); }
	}

	//======================================
	// Events
	//======================================
	/// <summary>
	/// The rating popup was shown: the next request waits its interval from now.
	/// </summary>
	public void OnRateAppShown()
	{
		Profile.Instance.appRating.lastSeenDate = OnlineTimeManager.Instance.GetTime();
		Profile.Instance.Save();
	}

	/// <summary>
	/// The player went to rate this version: don't ask again until the next one.
	/// </summary>
	public void OnAppRated()
	{
		Profile.Instance.appRating.lastRatedVersion = Game.VERSION;
		Profile.Instance.Save();
	}
}

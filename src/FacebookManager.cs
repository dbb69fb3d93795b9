/*
 * Wraps the Facebook Unity SDK as a scene singleton that logs the player in with the user_friends
 * read permission and builds a FacebookFriend for the logged-in user. Connect initializes the SDK
 * if needed, then logs in. On success self gets a placeholder name, and a Graph request for the
 * user's name completes it. The stored login callback fires once, either after login fails or
 * after the name request returns, and is then cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;

public class FacebookManager : MonoBehaviour{

	private static readonly List<string> WANTED_PERMISSIONS    = new List<string>{"user_friends"};
    /// <summary>
    /// string.Format puts the user id in place of {0} to make the portrait URL given to self.
    /// </summary>
    public static string PROFILE_PIC_URL = "http://graph.facebook.com/{0}/picture?type=square";	
	
	public static FacebookManager instance{get; private set;}
	public delegate void FacebookLoginCallback(bool success, bool cancelled);
    public delegate void FacebookLogoutCallback();
    private FacebookLoginCallback m_facebookLoginCallback = null;
    private FacebookLogoutCallback m_facebookLogoutCallback = null;
	
	public bool initialized
	{
		get
		{
			return Facebook.Unity.FB.IsInitialized;
		}
	}

	public bool connected
	{
		get
		{
			return initialized && Facebook.Unity.FB.IsLoggedIn;
		}
	}
	public string accessToken
	{
		get
		{
			return Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
		}
	}

	public string userId
	{
		get
		{
			return Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
		}
	}

	public FacebookFriend self {get; private set;}

	void Awake() 
	{
		// A second copy destroys only this component, not its GameObject, and skips FB.Init.
		if (instance != null) // enforce singleton
		{ 
			Debug.LogWarning("Multiple instances of FacebookManager!");
			DestroyImmediate(this); 
			return;
		} 
		else 
		{
			instance = this;
			Facebook.Unity.FB.Init();
		}
	}

	public void Connect(FacebookLoginCallback callback){
        m_facebookLoginCallback = callback;
        if (!Facebook.Unity.FB.IsInitialized) {
            // Login waits for Init's completion callback, since the SDK cannot log in before it is
            // initialized.
            Facebook.Unity.FB.Init(() => { FacebookLogin(); });
        }else {
            FacebookLogin();
        }
	}

	/// <summary>
	/// Builds self from the current access token and requests the real name; FacebookSelfResponse
	/// then fires the callback.
	/// </summary>
	public void GetSelfIfAlreadyConnected(FacebookLoginCallback callback)
	{
		m_facebookLoginCallback = callback;
		self = new FacebookFriend() {
			id = userId,
			facebookDisplayName = "Facebook User",
			facebookPortraitURL = string.Format(PROFILE_PIC_URL, userId),
		};
		Facebook.Unity.FB.API("me?fields=id,name", Facebook.Unity.HttpMethod.GET, FacebookSelfResponse);
	}

    public void Disconnect(FacebookLogoutCallback callback) {
        m_facebookLogoutCallback = callback;
        Facebook.Unity.FB.LogOut();
        self = null;
        if (m_facebookLogoutCallback != null) {
            // The field is cleared before invoking, so a callback that stores a new callback is
            // not wiped afterward.
            FacebookLogoutCallback fbdelegate = m_facebookLogoutCallback;
            m_facebookLogoutCallback = null;
            fbdelegate();
        }
	}

	/// <summary>
	/// True only when every entry of WANTED_PERMISSIONS appears among the current token's granted
	/// permissions; false when not logged in.
	/// </summary>
	public bool HasAllWantedPermissions()
	{
		if (!initialized || !connected)
		{
			return false;
		}
		// Works on a copy so matches can be removed without changing the shared list; for example,
		// granted {public_profile, user_friends} empties it and returns true.
		List<string> missingPermissions = new List<string>(WANTED_PERMISSIONS);

		foreach (string perm in Facebook.Unity.AccessToken.CurrentAccessToken.Permissions)
		{
			if (missingPermissions.Contains(perm))
			{
				int index = missingPermissions.IndexOf(perm);
				if (index >= 0)
				{
					missingPermissions.RemoveAt(index);
				}
			}
			if (missingPermissions.Count <= 0) break;
		}
		
		return missingPermissions.Count <= 0;
	}
    
    private void FacebookLogin() {
        Facebook.Unity.FB.LogInWithReadPermissions(WANTED_PERMISSIONS, (Facebook.Unity.ILoginResult result) => {
            bool success = string.IsNullOrEmpty(result.Error);
			bool cancelled = result.Cancelled;
            // The flow continues only with no error text and no cancel; any other result reports
            // failure immediately.
            if (success && !cancelled) {
				self = new FacebookFriend() {
					id = userId,
					facebookDisplayName = "Facebook User",
					facebookPortraitURL = string.Format(PROFILE_PIC_URL, userId),
				};
			 	Facebook.Unity.FB.API("me?fields=id,name", Facebook.Unity.HttpMethod.GET, FacebookSelfResponse);
			} else {
				self = null;
	            if(m_facebookLoginCallback != null){
	                FacebookLoginCallback fbdelegate = m_facebookLoginCallback;
	                m_facebookLoginCallback = null;
	                fbdelegate(success, cancelled);
	            }
			}
        });
    }

    private void FacebookSelfResponse(Facebook.Unity.IGraphResult resp) {
        // On a failed or cancelled request the placeholder name stays, yet the callback still
        // receives (true, false).
        if (!resp.Cancelled && string.IsNullOrEmpty(resp.Error)) {
            // self is null here if Disconnect ran before the response arrived.
            if (resp.ResultDictionary.ContainsKey("name") && self != null) {
				self.facebookDisplayName = resp.ResultDictionary["name"].ToString();
			}
        }
        if (m_facebookLoginCallback != null) {
            FacebookLoginCallback fbdelegate = m_facebookLoginCallback;
            m_facebookLoginCallback = null;
            fbdelegate(true, false);
        }
    }
}

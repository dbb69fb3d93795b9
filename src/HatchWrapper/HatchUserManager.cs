/*
 * Wraps the identity and social services for logging in and registering, and keeps a cached model
 * of the local user. Login, Register and the login-with-UI variant each store the success and
 * error handlers. Depending on the identity status, they then either call the identity service or
 * call OnSkynestLogin straight away. OnSkynestLogin starts FetchUserData, which rebuilds the
 * cached HatchUser and then loads its avatar texture. After that it invokes the success handler
 * with that user.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Rcs;

namespace HatchWrapper
{
    /// <summary>
    /// Plain data holder for a user. The texture is the only value that can be set after
    /// construction.
    /// </summary>
    public class HatchUser
    {
        private string m_nickName;
        private string m_id;
        private Texture2D m_profileTexture;

        public HatchUser(string nickName, Texture2D profileTexture, string id)
        {
            m_nickName = nickName; 
            m_profileTexture = profileTexture;
            m_id = id;
        }

        /// <summary>
        /// Leaves the profile texture null. FetchUserData fills it in later if the avatar loads.
        /// </summary>
        public HatchUser(string nickName, string id)
        {
            m_nickName = nickName;
            m_id = id;
        }

        public string nickName { get{ return m_nickName; } }
        public string id { get{ return m_id; } }
        public Texture2D profileTexture { get{ return m_profileTexture; } set { m_profileTexture = value; } }
    }

    /// <summary>
    /// Hatch User service
    /// </summary>
    public class HatchUserManager : MonoBehaviour 
    {
        public delegate void UserLoggedInEventHandler(HatchUser user);
        public delegate void UserLoginErrorEventHandler(string message, int error);
        public delegate void GetUsersDetailsSuccessEventHandler(List<Rcs.User> users);
        public delegate void GetUsersDetailsErrorEventHandler(string message);

        public static event UserLoggedInEventHandler    OnUserLoggedIn;
        public static event UserLoginErrorEventHandler  OnUserLoginError;
        public static event GetUsersDetailsSuccessEventHandler OnGetUsersDetailsSuccess;
        public static event GetUsersDetailsErrorEventHandler OnGetUsersDetailsError;

        // Constants
        public const int PROFILE_TEXTURE_SIZE = 128;

        // Communication
        private Rcs.Social m_serviceSocial;

        // Local user model
        private HatchUser m_userData; 

        // Singleton Instance
        private static HatchUserManager m_instance = null;
        public static HatchUserManager Instance 
        {
            get 
            { 
                return m_instance; 
            }
        }

        public void Awake() 
        {
            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                Debug.LogWarning("Multiple instances of HatchUserManager found");
            }
        }

        /// <summary>
        /// Gets the shared social service and sets one global social-network parameter before any
        /// login is made.
        /// </summary>
        public void Init()
        {
            m_serviceSocial = Rcs.Social.GetInstance();
            
            Dictionary<String,String> test = new Dictionary<String,String> ();
            test.Add("permission_request_birthday", "false");
            m_serviceSocial.SetSocialNetworkGlobalParameters(test);
        }

        /// <summary>
        /// Chooses a path from the current identity status and the method. A guest or auto login
        /// for a user who is logged in but not registered, and any login by a registered user,
        /// succeed at once. A Facebook login by a user who is already logged in still goes through
        /// the identity service. Users who are not logged in always go through the identity
        /// service.
        /// </summary>
        public void Login(Rcs.Identity.LoginMethod loginMethod, UserLoggedInEventHandler OnUserLoggedInCallback, UserLoginErrorEventHandler OnUserLoginErrorCallback)
        {
            OnUserLoggedIn = OnUserLoggedInCallback;
            OnUserLoginError = OnUserLoginErrorCallback;

            if (IsLoggedIn() && !IsRegistered() && (loginMethod == Rcs.Identity.LoginMethod.LoginGuest || loginMethod == Rcs.Identity.LoginMethod.LoginAuto))
            {
                OnSkynestLogin();
            }
            else if (IsLoggedIn() && loginMethod == Rcs.Identity.LoginMethod.LoginFacebook)
            {
                HatchManager.Identity.Login(loginMethod, OnSkynestLogin, OnSkynestLoginError);
            }
            else if (IsLoggedIn() && IsRegistered())
            {
                OnSkynestLogin();
            }
            else if (!IsLoggedIn())
            {
                HatchManager.Identity.Login(loginMethod, OnSkynestLogin, OnSkynestLoginError);
            }
        }

        /// <summary>
        /// Shows the login UI unless the user is both logged in and registered. In that case it
        /// succeeds at once.
        /// </summary>
        public void Login(Rcs.Identity.LoginView loginView, UserLoggedInEventHandler OnUserLoggedInCallback, UserLoginErrorEventHandler OnUserLoginErrorCallback)
        {
	        OnUserLoggedIn = OnUserLoggedInCallback;
	        OnUserLoginError = OnUserLoginErrorCallback;

	        if (!IsLoggedIn() || !IsRegistered()) 
            {
		        HatchManager.Identity.LoginWithUi(loginView, OnSkynestLogin, OnSkynestLoginError);
	        } 
            else
            {
		        OnSkynestLogin();
	        }
        }

        /// <summary>
        /// An unregistered user gets the sign-up view. A registered user who is not logged in is
        /// auto-logged in. A user who is both registered and logged in succeeds at once.
        /// </summary>
        public void Register (UserLoggedInEventHandler OnUserLoggedInCallback, UserLoginErrorEventHandler OnUserLoginErrorCallback)
        {
	        OnUserLoggedIn = OnUserLoggedInCallback;
	        OnUserLoginError = OnUserLoginErrorCallback;

	        if (!IsRegistered()) 
            {
		        HatchManager.Identity.LoginWithUi(Rcs.Identity.LoginView.ViewSignUp, OnSkynestLogin, OnSkynestLoginError);
	        }  
            else if (IsRegistered() && !IsLoggedIn()) 
            {
		        HatchManager.Identity.Login(Rcs.Identity.LoginMethod.LoginAuto, OnSkynestLogin, OnSkynestLoginError);
	        } 
            else if (IsRegistered() && IsLoggedIn()) 
            {
		        OnSkynestLogin();
	        }
        }

        /// <summary>
        /// Any status other than UserNotAvailable counts as logged in, including a guest who is not
        /// registered.
        /// </summary>
        public bool IsLoggedIn()
        {
            return HatchManager.Identity.GetStatus () != Rcs.Identity.StatusCode.UserNotAvailable;
        }

        public bool IsRegistered()
        {
            return HatchManager.Identity.GetStatus() == Rcs.Identity.StatusCode.UserRegistered;
        }

        /// <summary>
        /// Reads the profile's connected networks. A null or empty list means not connected.
        /// </summary>
        public bool IsConnectedToFacebook()
        {
            List<Rcs.User.SocialNetworkProfile> connectedNetworks = HatchManager.Identity.GetUserProfile().GetConnectedSocialNetworks();
            if (connectedNetworks != null && connectedNetworks.Count > 0)
            {
                for (int i = 0; i < connectedNetworks.Count; i++)
                {
                    if (connectedNetworks[i].SocialNetwork == Rcs.User.SocialNetwork.SocialNetworkFacebook)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the name from the first Facebook profile, or an empty string when there is none.
        /// GetFacebookAvatarURL follows the same rule for the avatar address.
        /// </summary>
        public string GetFacebookName()
        {
            List<Rcs.User.SocialNetworkProfile> connectedNetworks = HatchManager.Identity.GetUserProfile().GetConnectedSocialNetworks();
            if (connectedNetworks != null && connectedNetworks.Count > 0)
            {
                for (int i = 0; i < connectedNetworks.Count; i++)
                {
                    if (connectedNetworks[i].SocialNetwork == Rcs.User.SocialNetwork.SocialNetworkFacebook) 
                    {
                        return connectedNetworks[i].Name;
                    }
                }
            }

            return string.Empty;
        }

        public string GetFacebookAvatarURL()
        {
	        List<Rcs.User.SocialNetworkProfile> connectedNetworks = HatchManager.Identity.GetUserProfile().GetConnectedSocialNetworks();
	        if (connectedNetworks != null && connectedNetworks.Count > 0) 
            {
		        for (int i = 0; i < connectedNetworks.Count; i++) 
                {
			        if (connectedNetworks[i].SocialNetwork == Rcs.User.SocialNetwork.SocialNetworkFacebook) 
                    {
				        return connectedNetworks[i].AvatarUrl;
			        }
		        }
	        }

	        return string.Empty;
        }

        /// <summary>
        /// Hides the cached user once logged out, even though m_userData itself is kept.
        /// </summary>
        public HatchUser GetCachedUser() 
        {
            if (IsLoggedIn())
            {
                return m_userData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The texture must be destroyed explicitly, because Unity objects are not freed by garbage
        /// collection alone. The unload call then releases unused assets.
        /// </summary>
        private void DestroyUserData()
        {
            if (m_userData != null)
            {
                if (m_userData.profileTexture != null)
                {
                    Destroy(m_userData.profileTexture);
                    Resources.UnloadUnusedAssets();
                }
                
                m_userData = null;
            }
        }

        /// <summary>
        /// Runs as a coroutine. The user id and nickname are set synchronously before the first
        /// yield, and the texture is assigned only after the avatar file has loaded.
        /// </summary>
        private IEnumerator FetchUserData()
        {
            if (IsLoggedIn())
            {
                DestroyUserData();

                string avatarUrl = string.Empty;

                // get user id
                string id = HatchManager.Identity.GetUserProfile().GetAccountId();

                // get user nickname
                m_userData = new HatchUser(HatchManager.Identity.GetNickname(), id);

                // get avatar url
                avatarUrl = "file:///" + HatchManager.Identity.GetAvatar(PROFILE_TEXTURE_SIZE);
                // The address is the avatar path returned for size 128 (PROFILE_TEXTURE_SIZE),
                // prefixed with the file scheme.
                if (avatarUrl != null && avatarUrl.Length > 0)
                {
                    WWW www = new WWW(avatarUrl);
                    yield return www;
                    
                    if (www.error != null)
                    {
                    }
                    else
                    {
                        // Makes a non-mipmapped ARGB32 texture the size of the loaded image and
                        // copies the image into it. On a load error the texture stays null.
                        m_userData.profileTexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                        www.LoadImageIntoTexture(m_userData.profileTexture);
                        Destroy(www.texture);
                    }
                    
                    www.Dispose();
                    www = null;
                }
            }
        }

        /// <summary>
        /// StartCoroutine runs FetchUserData up to its first yield before returning. The handler
        /// therefore receives the new HatchUser, but its profile texture may still be null at that
        /// point.
        /// </summary>
        private void OnSkynestLogin()
        {
            StartCoroutine(FetchUserData());

            if (OnUserLoggedIn != null)
            {
                OnUserLoggedIn(m_userData);
            }
        }

        /// <summary>
        /// Wraps the code and message into one formatted string and also passes the raw code.
        /// </summary>
        private void OnSkynestLoginError(int errorCode, string message)
        {
            if (OnUserLoginError != null)
            {
                OnUserLoginError(String.Format("HatchUserManager :: Login error :: Error code = {0} :: Message = {1}", errorCode, message), errorCode);
            }
        }
    }
}

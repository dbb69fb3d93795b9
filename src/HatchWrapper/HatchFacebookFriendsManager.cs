/*
 * Fetches the connected user's Facebook friends, downloads each friend's avatar and packs the
 * avatars into one shared atlas texture and material. UpdateFriends stores a callback and starts
 * the chain: GETTING_FRIENDS checks the connection and requests the list, OnGetFriendsCallback
 * fills the static dictionary keyed by account ID, GETTING_IMAGES starts one download coroutine
 * per friend, and Update waits until every download is counted before AttachTexturesToFriends
 * builds the atlas. Reaching READY or ERROR calls the stored callback once, with the friends or
 * with null, then clears it; ERROR also destroys the textures and empties both dictionaries.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rcs;

using Object = UnityEngine.Object;

namespace HatchWrapper
{
	public class HatchFacebookFriendsManager : MonoBehaviour
	{
	    // If you make this MANUALLY non-square you'll have to update the uv calculations
	    const int FRIEND_TEXTURE_SIZE = 128;
		/// <summary>
		/// Atlas width, height and packing limit in pixels; 64 avatars of 128 pixels fill it, and
		/// PackTextures scales textures down when more do not fit.
		/// </summary>
		const int ATLAS_SIZE = 1024;
		
	    private enum State { INITIAL, GETTING_FRIENDS, GETTING_IMAGES, READY, ERROR }
	
	    public delegate void GotFriendsEventHandler(Dictionary<string, GameFacebookFriend> friends);
	    /// <summary>
	    /// Holds only the callback from the latest UpdateFriends call and is cleared after it fires
	    /// in READY or ERROR.
	    /// </summary>
	    public static event GotFriendsEventHandler OnGotFriends = null;
	
		private static HatchFacebookFriendsManager m_instance = null;
		
		#region PROPERTIES
		public static HatchFacebookFriendsManager Instance
		{
			get { 
				return m_instance; 
			}
		}

		public bool isReady
		{
			get { return m_state == State.READY; }
		}

		public bool hasError
		{
			get { return m_state == State.ERROR; }
		}
		#endregion

		#region VARIABLES
	    private State m_state;
		private Rcs.Social m_serviceSocial = null;
		private Rcs.ServiceFriends m_serviceFriends = null; 
	
	    /// <summary>
	    /// Static, so results are shared by all instances; keyed by account ID.
	    /// </summary>
	    private static Dictionary<string, GameFacebookFriend> m_friends = new Dictionary<string, GameFacebookFriend>();
	    private static Dictionary<string, Texture2D> m_friendsImages = new Dictionary<string, Texture2D>();
	    private Texture2D m_atlas = null;
	    private Material m_friendsMaterial = null;
		
	    /// <summary>
	    /// Counts finished avatar fetches, including friends without a URL; Update compares it with
	    /// the friend count.
	    /// </summary>
	    private int m_loadedTextures;
		#endregion
		
		public void Awake()
		{
			// The first instance becomes the singleton; later ones are not reachable through
			// Instance.
			if (m_instance == null) m_instance = this;
			
			DontDestroyOnLoad(gameObject);
		}

        public void Update()
        {
            switch (m_state)
            {
                case State.INITIAL:
                    {
                    }
                    break;
                case State.GETTING_FRIENDS:
                    {
                    }
                    break;
                case State.GETTING_IMAGES:
                    {
                        // Once every friend's fetch is counted, AttachTexturesToFriends moves to
                        // READY or ERROR, so this runs only once per fetch.
                        if(m_loadedTextures >= m_friends.Count)
                        {
							AttachTexturesToFriends();
                        }
                    }
                    break;
                case State.READY:
                    {
                    }
                    break;
                case State.ERROR:
                    {
                    }
                    break;
            }
        }

        private void SetState(State state)
        {
            m_state = state;

            switch(m_state)
            {
			case State.INITIAL:
				{
				}
				break;
			case State.GETTING_FRIENDS:
				{
				    // Destroys textures from any earlier fetch before new ones are requested.
				    Clear();

				    m_serviceSocial = Rcs.Social.GetInstance();

				    // Without a Facebook connection this fails at once through ERROR, which calls
				    // the callback with null.
				    if(HatchUserManager.Instance.IsConnectedToFacebook())
				    {
				        Rcs.SocialNetworks networks = new Rcs.SocialNetworks{ Rcs.User.SocialNetwork.SocialNetworkFacebook };
				        m_serviceFriends = HatchManager.Instance.serviceManager.GetServiceFriends(networks);
						
				        // The friend list is requested only after the service confirms the
				        // Facebook connection; the second lambda handles a failed check.
				        m_serviceFriends.IsConnected(Rcs.User.SocialNetwork.SocialNetworkFacebook, (Rcs.User.SocialNetwork socialNetwork, Rcs.User.SocialNetworkProfile profileInIdentity, Rcs.User.SocialNetworkProfile profileInDevice) => {
				            m_serviceFriends.GetFriends(this.OnGetFriendsCallback, this.OnGetFriendsErrorCallback);

				        }, (Rcs.User.SocialNetwork socialNetwork, Rcs.User.SocialNetworkProfile profileInIdentity, Rcs.User.SocialNetworkProfile profileInDevice, Rcs.Friends.IsConnectedError error)=>{
				            SetState(State.ERROR);
				        });
				    }
				    else
				    {
				        SetState(State.ERROR);
				    }
				}
				break;
			case State.GETTING_IMAGES:
				{
	                // Reset before downloads start; each coroutine increments it at most once.
	                m_loadedTextures = 0;
				    foreach(KeyValuePair<string, GameFacebookFriend> entry in m_friends)
				    {
				        StartCoroutine(FetchImage(entry.Value.avatarUrl, entry.Key));
				    }
				}
				break;
			case State.READY:
				{
				    // Unmanaged to managed.
				    if(OnGotFriends != null)
				        OnGotFriends(m_friends);
						
				    // Cleared so the callback fires only once per UpdateFriends call.
				    OnGotFriends = null;

				    Resources.UnloadUnusedAssets();
				    GC.Collect();
				}
				break;
			case State.ERROR:
				{
				    if(OnGotFriends != null)
				        OnGotFriends(null);

				    OnGotFriends = null;

				    Clear();

				    Resources.UnloadUnusedAssets();
				    GC.Collect();
				}
				break;
            }
        }

        /// <summary>
        /// Keeps only users with a Facebook profile, taking the first one found; a repeated account
        /// ID keeps its first entry. Moves to GETTING_IMAGES even when no friend was added.
        /// </summary>
        private void OnGetFriendsCallback(Rcs.Users users)
        {
            foreach(Rcs.User user in users)
            {
                Rcs.SocialNetworkProfiles profiles = user.GetSocialNetworkProfiles();
                Rcs.User.SocialNetworkProfile facebookProfile = null;

                if(profiles.Count > 0)
                {
                    foreach(Rcs.User.SocialNetworkProfile profile in profiles)
                    {
                        if(profile.SocialNetwork == Rcs.User.SocialNetwork.SocialNetworkFacebook)
                        {
                            facebookProfile = profile;
                            break;
                        }
                    }
                }

                if(facebookProfile != null)
                {
                    GameFacebookFriend friend = new GameFacebookFriend();
                    friend.accountID = user.GetAccountId();
                    friend.fbID = facebookProfile.Uid;
                    friend.name = facebookProfile.Name;
                    friend.avatarUrl = user.GetAvatarUrl(Rcs.User.Type.TypeSocial, FRIEND_TEXTURE_SIZE);

                    if(!m_friends.ContainsKey(friend.accountID))
                        m_friends.Add(friend.accountID, friend);
                }
            }

            SetState(State.GETTING_IMAGES);
        }

        private void OnGetFriendsErrorCallback(Rcs.Friends.GetFriendsError error)
        {
            SetState(State.ERROR);
        }

        /// <summary>
        /// Downloads one avatar into a new RGB24 texture stored under the friend's ID and counts
        /// it. A download error sends the manager to ERROR; a download finishing after the state
        /// has left GETTING_IMAGES is discarded without counting.
        /// </summary>
        private IEnumerator FetchImage(string url, string id)
        {
            // A null or empty URL is counted as loaded without downloading a texture.
            if(url != null && url.Length > 0)
            {
                WWW www = new WWW(url);
                yield return www;

                if(www.error != null)
                {
                    SetState(State.ERROR);
                }
                else
                {
                    if(m_state == State.GETTING_IMAGES)
                    {
                        Texture2D tex = new Texture2D(FRIEND_TEXTURE_SIZE, FRIEND_TEXTURE_SIZE, TextureFormat.RGB24, false);
                        www.LoadImageIntoTexture(tex);

                        // An ID that already has an image keeps the first texture; the new one is
                        // destroyed and not counted.
                        if(!m_friendsImages.ContainsKey(id))
                        {
                            m_friendsImages.Add(id, tex);
                            m_loadedTextures++;
                        }
                        else
                        {
                            Destroy(tex);
                        }
                    }

                    // Destroys the texture WWW creates for the response, since the image was
                    // already decoded into tex.
                    Destroy(www.texture);
                }

                www.Dispose();
                www = null;
            }
            else
            {
                m_loadedTextures++;
            }
        }

        /// <summary>
        /// Packs the avatars with no padding and gives each friend that has an image its UV
        /// rectangle and the atlas. Both loops walk m_friends in the same order and skip friends
        /// without an image, so the index into uvs matches the packing order. Any exception
        /// destroys the collected avatars and moves to ERROR.
        /// </summary>
        private void AttachTexturesToFriends()
        {
            List<Texture2D> textures = null;

            try
            {
                m_atlas = new Texture2D(ATLAS_SIZE, ATLAS_SIZE, TextureFormat.RGB24, false);
                Rect[] uvs = new Rect[m_friendsImages.Count];

                textures = new List<Texture2D>();
                foreach(KeyValuePair<string, GameFacebookFriend> entry in m_friends)
                {
                    if(m_friendsImages.ContainsKey(entry.Key))
                        textures.Add(m_friendsImages[entry.Key]);
                }

                uvs = m_atlas.PackTextures(textures.ToArray(), 0, ATLAS_SIZE);

                // Shader.Find returns null when this shader is not included in the build.
                m_friendsMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_friendsMaterial.mainTexture = m_atlas;

                int index = 0;
                foreach(KeyValuePair<string, GameFacebookFriend> entry in m_friends)
                {
                    if(!m_friendsImages.ContainsKey(entry.Key))
                        continue;
                    entry.Value.uv = uvs[index];
                    entry.Value.texture = m_atlas;
                    index++;
                }

                SetState(State.READY);
            }
            catch(Exception)
            {
                if(textures != null)
                {
                    foreach(Texture texture in textures)
                    {
                        if(texture != null)
                            Destroy(texture);
                    }
                }

                textures = null;

                SetState(State.ERROR);
            }
        }

        /// <summary>
        /// Destroys the atlas, the textures on friends, the downloaded avatars and the material,
        /// then empties both static dictionaries; runs before each fetch and on error.
        /// </summary>
        private void Clear()
        {
            if(m_atlas != null)
                Destroy(m_atlas);

            m_atlas = null;

            if(m_friends != null)
            {
                foreach(KeyValuePair<string, GameFacebookFriend> entry in m_friends)
                {
                    if(entry.Value != null && entry.Value.texture != null)
                        Destroy(entry.Value.texture);
                }
            }

            m_friends.Clear();

            if(m_friendsImages != null)
            {
                foreach(KeyValuePair<string, Texture2D> entry in m_friendsImages)
                {
                    if(entry.Value != null)
                        Destroy(entry.Value);
                }
            }

            m_friendsImages.Clear();

            if(m_friendsMaterial != null)
            {
                if(m_friendsMaterial.mainTexture != null)
                    Destroy(m_friendsMaterial.mainTexture);

                Destroy(m_friendsMaterial);
            }
        }

        private void OnInviteFriends(Rcs.Social.Response response)
        {
        }

        /// <summary>
        /// Sends a Facebook app request with no confirmation step; needs an earlier UpdateFriends,
        /// because GETTING_FRIENDS sets m_serviceSocial.
        /// </summary>
        public void InviteFriends()
        {
            Rcs.Social.AppRequest request = new Rcs.Social.AppRequest();
            request.InteractionMode = Rcs.Social.AppRequest.UserInteractionMode.NoConfirmation;
            request.Title = "TItle";
            request.Message = "Messagel";

            m_serviceSocial.SendAppRequest(request, Rcs.Social.Service.ServiceFacebook, OnInviteFriends);
        }

        /// <summary>
        /// Replaces any pending callback and restarts the whole fetch, clearing earlier results
        /// first.
        /// </summary>
        public void UpdateFriends(GotFriendsEventHandler OnGotFriendsCallback)
        {
            OnGotFriends = OnGotFriendsCallback;
            SetState(State.GETTING_FRIENDS);
        }

        /// <summary>
        /// Returns the shared dictionary itself, not a copy, and only when READY; otherwise null.
        /// </summary>
        public Dictionary<string, GameFacebookFriend> GetFriends()
        {
            if(m_state != State.READY)
                return null;

            return m_friends;
        }
	}
}

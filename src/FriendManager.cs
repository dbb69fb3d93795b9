using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// The player's Facebook friends, asked from Facebook through the player's connection
/// (FacebookManager). isReady tells whether the last update got them.
/// </summary>
public sealed class FriendManager
{
	/// <summary>
	/// Width and height of the portrait textures made for friends.
	/// </summary>
	public const int FRIEND_TEXTURE_SIZE = 128;

	private const string FRIENDS_QUERY = "me/friends?fields=id,name";

	public delegate void FriendsUpdatedCallback(Dictionary<string, FacebookFriend> friends);

	private enum State { INITIAL, UPDATING, READY, ERROR }

	//======================================
	// Singleton
	//======================================
	static readonly FriendManager m_instance = new FriendManager();
	public static FriendManager Instance {
		get { return m_instance; }
	}

	private FriendManager() {}

	//======================================
	// Members
	//======================================
	private State m_state = State.INITIAL;
	private Dictionary<string, FacebookFriend> m_friends = new Dictionary<string, FacebookFriend>();
	private FriendsUpdatedCallback m_callback;

	public bool isReady {
		get { return m_state == State.READY; }
	}

	//======================================
	// Methods
	//======================================
	/// <summary>
	/// Asks Facebook for the friend list again; _callback gets the friends by id, or null when
	/// they can't be had (no Facebook connection, or the request failed). A second call before the
	/// answer replaces the first callback.
	/// </summary>
	public void UpdateFriends(FriendsUpdatedCallback _callback)
	{
		m_callback = _callback;
		if(FacebookManager.instance == null || !FacebookManager.instance.connected) {
			SetResult(State.ERROR);
			return;
		}

		m_state = State.UPDATING;
		FB.API(FRIENDS_QUERY, HttpMethod.GET, OnFriendsResponse);
	}

	/// <summary>
	/// Opens Facebook's dialog to invite friends to the game.
	/// </summary>
	public void InviteFriends()
	{
		FB.AppRequest(StringManager.Instance.GetString("INBOX_INVITE_FRIENDS_MESSAGE"), title: StringManager.Instance.GetString("INBOX_INVITE_FRIENDS_TITLE"));
	}

	//======================================
	// Callbacks
	//======================================
	private void OnFriendsResponse(IGraphResult _result)
	{
		object data = null;
		if(_result.Cancelled || !string.IsNullOrEmpty(_result.Error) || _result.ResultDictionary == null || !_result.ResultDictionary.TryGetValue("data", out data) || !(data is IEnumerable<object>)) {
			SetResult(State.ERROR);
			return;
		}

		m_friends = new Dictionary<string, FacebookFriend>();
		foreach(object entry in (IEnumerable<object>)data) {
			IDictionary<string, object> fields = entry as IDictionary<string, object>;
			if(fields == null || !fields.ContainsKey("id")) continue;

			string id = fields["id"].ToString();
			m_friends[id] = new FacebookFriend() {
				id = id,
				facebookDisplayName = fields.ContainsKey("name") ? fields["name"].ToString() : string.Empty,
				facebookPortraitURL = string.Format(FacebookManager.PROFILE_PIC_URL, id)
			};
		}
		SetResult(State.READY);
	}

	private void SetResult(State _state)
	{
		m_state = _state;
		if(m_callback != null) {
			// Cleared before the call, so the callback may ask for a new update.
			FriendsUpdatedCallback callback = m_callback;
			m_callback = null;
			callback(m_state == State.READY ? m_friends : null);
		}
	}
}

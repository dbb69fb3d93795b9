// Stand-in for the Facebook SDK for Unity (Facebook.Unity). With no network (the engine stand-in's default), nobody logs in
// and every request answers with an error. Where the device reports a network (only the online test start sets it), it
// is this device's Facebook: a log-in signs in this device's user (an id made on this machine, kept with the sign-in in
// persistentDataPath/facebook_user.txt, so a restart is still signed in), granting the permissions asked; "me" and
// "me/friends" answer for that user and the friends the host registered (FacebookUsers.AddFriend); an app request is
// accepted; LogOut signs out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public class AccessToken
	{
		/// <summary>The token of the logged-in user; null while nobody is.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			Permissions = permissions;
		}

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}

	public static class FB
	{
		internal const string NETWORK_ERROR = "Facebook unreachable: no network connection";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		/// <summary>Initializes; where the network is reachable, the user signed in on this device is signed in again.</summary>
		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			AccessToken.CurrentAccessToken = FacebookUsers.Reachable ? FacebookUsers.SignedIn() : null;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (!FacebookUsers.Reachable)
			{
				Answer(callback, null, NETWORK_ERROR);
				return;
			}
			AccessToken token = FacebookUsers.SignIn(permissions ?? new string[0]);
			FacebookCallbacks.Post(() =>
			{
				AccessToken.CurrentAccessToken = token;
				if (callback != null) callback(new Result(new Dictionary<string, object> { { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", string.Join(",", token.Permissions) } }, null));
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			FacebookUsers.SignOut();
		}

		/// <summary>Sends the request to the friends (the dialog's choice is all of them); accepted while signed in.</summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Dictionary<string, object> sent = null;
			if (FacebookUsers.Reachable && IsLoggedIn)
			{
				List<object> recipients = (to ?? FacebookUsers.Friends().Keys).Cast<object>().ToList();
				sent = new Dictionary<string, object> { { "request", Guid.NewGuid().ToString("N") }, { "to", recipients } };
				Debug.Log("Facebook: app request \"" + title + "\" sent to " + recipients.Count + " friend(s)");
			}
			Answer(callback, sent, FacebookUsers.Reachable ? "Not logged in" : NETWORK_ERROR);
		}

		/// <summary>The Graph API of the signed-in user: "me" (id, name) and "me/friends" (data: id, name).</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Dictionary<string, object> answer = null;
			string error = FacebookUsers.Reachable ? "Not logged in" : NETWORK_ERROR;
			if (FacebookUsers.Reachable && IsLoggedIn)
			{
				string path = query.Split('?')[0];
				if (path == "me")
				{
					answer = new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", FacebookUsers.UserName() } };
				}
				else if (path == "me/friends")
				{
					answer = new Dictionary<string, object> { { "data", FacebookUsers.Friends().Select(f => (object)new Dictionary<string, object> { { "id", f.Key }, { "name", f.Value } }).ToList() } };
				}
				error = "Unknown path: " + path;
			}
			Answer(callback, answer, error);
		}

		/// <summary>Answers on a later frame: the dictionary, or the error when there is none.</summary>
		private static void Answer<T>(FacebookDelegate<T> callback, IDictionary<string, object> answer, string error) where T : IResult
		{
			Result result = new Result(answer, answer == null ? error : null);
			FacebookCallbacks.Post(() => { if (callback != null) callback((T)(IResult)result); });
		}
	}

	/// <summary>
	/// This device's Facebook user and the friends the host registered: the user is made on first use and kept, with the
	/// token and permissions while signed in, in persistentDataPath/facebook_user.txt (id, name, token, permissions).
	/// </summary>
	public static class FacebookUsers
	{
		private static readonly Dictionary<string, string> s_friends = new Dictionary<string, string>();

		internal static bool Reachable { get { return Application.internetReachability != NetworkReachability.NotReachable; } }

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "facebook_user.txt"); } }

		/// <summary>Registers a Facebook user as this user's friend (the host's call: who the friends are).</summary>
		public static void AddFriend(string id, string name)
		{
			s_friends[id] = name;
		}

		/// <summary>The user whose token this is (signed in on this device), else null.</summary>
		internal static string UserOfToken(string tokenString)
		{
			AccessToken token = SignedIn();
			return token != null && token.TokenString == tokenString ? token.UserId : null;
		}

		internal static Dictionary<string, string> Friends()
		{
			return new Dictionary<string, string>(s_friends);
		}

		internal static string UserName()
		{
			return Lines()[1];
		}

		internal static AccessToken SignedIn()
		{
			string[] lines = File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0];
			return lines.Length >= 4 ? new AccessToken(lines[2], lines[0], lines[3].Split(',')) : null;
		}

		internal static AccessToken SignIn(IEnumerable<string> permissions)
		{
			string[] lines = Lines();
			File.WriteAllLines(FilePath, new[] { lines[0], lines[1], Guid.NewGuid().ToString("N"), string.Join(",", permissions) });
			return SignedIn();
		}

		internal static void SignOut()
		{
			if (File.Exists(FilePath)) File.WriteAllLines(FilePath, Lines().Take(2));
		}

		private static string[] Lines()
		{
			if (!File.Exists(FilePath)) File.WriteAllLines(FilePath, new[] { DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() + new System.Random().Next(1000, 9999), Environment.UserName });
			return File.ReadAllLines(FilePath);
		}
	}

	/// <summary>An answer: its dictionary, or the error that stopped the request.</summary>
	internal class Result : ILoginResult, IGraphResult, IAppRequestResult
	{
		public string Error { get; private set; }
		public bool Cancelled { get { return false; } }
		public IDictionary<string, object> ResultDictionary { get; private set; }

		public Result(IDictionary<string, object> dictionary, string error)
		{
			ResultDictionary = dictionary;
			Error = error;
		}
	}

	/// <summary>
	/// The SDK's own object in the scene: answers arrive from its Update, on a frame after the
	/// request, as the callers expect (they go on after the call before the answer comes).
	/// </summary>
	internal class FacebookCallbacks : MonoBehaviour
	{
		private static FacebookCallbacks m_instance;
		private List<Action> m_pending = new List<Action>();

		public static void Post(Action answer)
		{
			if (m_instance == null)
			{
				GameObject go = new GameObject("FacebookSDK");
				DontDestroyOnLoad(go);
				m_instance = go.AddComponent<FacebookCallbacks>();
			}
			m_instance.m_pending.Add(answer);
		}

		private void Update()
		{
			if (m_pending.Count == 0)
			{
				return;
			}

			Action[] due = m_pending.ToArray();
			m_pending.Clear();
			foreach (Action answer in due)
			{
				answer();
			}
		}
	}
}

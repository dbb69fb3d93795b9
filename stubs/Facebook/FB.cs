// Stand-in for the Facebook SDK for Unity (Facebook.Unity): it initializes, but Facebook can't be reached, so nobody logs in and every request answers with an error.
using System;
using System.Collections.Generic;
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
		/// <summary>The token of the logged-in user; null, as nobody is logged in.</summary>
		public static AccessToken CurrentAccessToken { get; private set; }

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

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			FailedResult result = new FailedResult(NETWORK_ERROR);
			FacebookCallbacks.Post(() => { if (callback != null) callback(result); });
		}

		public static void LogOut()
		{
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			FailedResult result = new FailedResult(NETWORK_ERROR);
			FacebookCallbacks.Post(() => { if (callback != null) callback(result); });
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			FailedResult result = new FailedResult(NETWORK_ERROR);
			FacebookCallbacks.Post(() => { if (callback != null) callback(result); });
		}
	}

	/// <summary>The answer to a request that could not reach Facebook.</summary>
	internal class FailedResult : ILoginResult, IGraphResult, IAppRequestResult
	{
		public string Error { get; private set; }
		public bool Cancelled { get { return false; } }
		public IDictionary<string, object> ResultDictionary { get { return null; } }

		public FailedResult(string error)
		{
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

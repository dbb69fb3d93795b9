// Stand-in for the Hatch SDK (Rcs): the SDK's start and its per-frame pump. Where the device reports no network (this
// machine), every service answers as an unreachable server does. Where it reports one, the services answer as a plain
// working Hatch service: files from the folder ServerFiles names (set by the host that stands in for the service).
using System;
using System.Collections.Generic;
using System.IO;

namespace Rcs
{
	public static class RCSSDK
	{
		/// <summary>Starts the SDK afresh: answers still pending from an earlier start are dropped.</summary>
		public static void Initialize(string appId, string appName)
		{
			Application.Destroy();
		}
	}

	/// <summary>
	/// The SDK answers only from Update, on the main thread, which the game calls once a frame.
	/// </summary>
	public static class Application
	{
		public const string ServerProduction = "production";

		/// <summary>The folder of the files that the service serves (downloads, catalogue, news); null serves none.</summary>
		public static string ServerFiles;

		internal static bool Reachable { get { return UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable; } }

		/// <summary>The path of a file that the service holds, null when it holds none by that name.</summary>
		internal static string ServerFile(string name)
		{
			string path = ServerFiles == null || string.IsNullOrEmpty(name) ? null : Path.Combine(ServerFiles, name);
			return path != null && File.Exists(path) ? path : null;
		}

		internal const int ERROR_NETWORK = -1;
		internal const string NETWORK_MESSAGE = "Hatch server unreachable: no network connection";

		private static List<Action> m_pending = new List<Action>();
		private static bool m_suspended;

		/// <summary>Queues an answer for a later Update.</summary>
		internal static void Post(Action answer)
		{
			m_pending.Add(answer);
		}

		public static void Update()
		{
			if (m_suspended || m_pending.Count == 0)
			{
				return;
			}

			// Answers queued while these run wait for the next Update.
			Action[] due = m_pending.ToArray();
			m_pending.Clear();
			foreach (Action answer in due)
			{
				answer();
			}
		}

		public static void Suspend()
		{
			m_suspended = true;
		}

		public static void Activate()
		{
			m_suspended = false;
		}

		public static void Destroy()
		{
			m_pending.Clear();
			m_suspended = false;
		}
	}
}

// Stand-in for the Hatch SDK (Rcs): the SDK's start and its per-frame pump. No Hatch server can be reached from here.
using System;
using System.Collections.Generic;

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
	/// Every service here answers as an unreachable server does, through its error callback.
	/// </summary>
	public static class Application
	{
		public const string ServerProduction = "production";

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

// Stand-in for the GameSparks SDK (GameSparks.Core): GS, typed requests/responses/messages and the connection.
// The connection is the PlatformBase component that GameSparksUnity adds in its Start: from its first Update
// GS is Available; it answers each request (through GSServer) and delivers messages on a frame after the one
// they were sent in. Requests wait while GS is not available and fail with Errors {"error":"timeout"} once
// their timeout has passed (checked while a platform runs).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameSparks.Core
{
	public static class GS
	{
		public static bool Available { get { return GSConnection.Available; } }

		public static bool Authenticated { get { return GSConnection.Available && GSConnection.userId != null; } }

		public static void ShutDown() { GSConnection.ShutDown(); }
	}

	internal static class GSConnection
	{
		internal const int DEFAULT_TIMEOUT_SECONDS = 10;

		private class Pending
		{
			public int frame;
			public float sendTime;
			public int timeout;
			public string type;
			public GSData request;
			public Action<GSData> deliver;
		}

		private static GameSparks.Platforms.PlatformBase s_platform;
		private static bool s_connected;
		internal static string userId;
		private static List<Pending> s_pending = new List<Pending>();
		private static List<KeyValuePair<int, Action>> s_messages = new List<KeyValuePair<int, Action>>();

		internal static bool Available { get { return s_connected && s_platform != null; } }

		internal static void Initialise(GameSparks.Platforms.PlatformBase platform)
		{
			s_platform = platform;
			s_connected = false;
			userId = null;
		}

		internal static void ShutDown()
		{
			s_platform = null;
			s_connected = false;
			userId = null;
			s_messages.Clear();
		}

		internal static void Reset()
		{
			ShutDown();
			s_pending.Clear();
		}

		internal static void Send(string type, GSData request, int timeoutSeconds, Action<GSData> deliver)
		{
			s_pending.Add(new Pending { frame = Time.frameCount, sendTime = Time.unscaledTime, timeout = timeoutSeconds, type = type, request = GSData.FromJson(request.JSON), deliver = deliver });
		}

		internal static void Post(Action deliver)
		{
			if (Available) s_messages.Add(new KeyValuePair<int, Action>(Time.frameCount, deliver));
		}

		internal static void Pump(GameSparks.Platforms.PlatformBase platform)
		{
			if (platform != s_platform) return;
			s_connected = true;

			int frame = Time.frameCount;
			List<Pending> due = s_pending.FindAll(p => p.frame < frame && (Available || Time.unscaledTime - p.sendTime >= p.timeout));
			foreach (Pending p in due)
			{
				s_pending.Remove(p);
				GSData response = Available ? GSServer.Answer(p.type, p.request) : GSServer.ErrorResponse(p.type, "error", "timeout");
				if (p.deliver == null) continue;
				try { p.deliver(GSData.FromJson(response.JSON)); }
				catch (Exception e) { Debug.LogException(e); }
			}

			List<KeyValuePair<int, Action>> messages = s_messages.FindAll(m => m.Key < frame);
			foreach (KeyValuePair<int, Action> m in messages)
			{
				s_messages.Remove(m);
				if (!Available) continue;
				try { m.Value(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	public class GSTypedResponse
	{
		protected GSTypedResponse(GSData response) { BaseData = response; }

		public GSData BaseData { get; private set; }

		public bool HasErrors { get { return BaseData.ContainsKey("error"); } }

		public GSData Errors { get { return BaseData.GetGSData("error"); } }

		public GSData ScriptData { get { return BaseData.GetGSData("scriptData"); } }
	}

	public abstract class GSTypedRequest<TRequest, TResponse> where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse
	{
		protected readonly GSRequestData request = new GSRequestData();
		private readonly Func<GSData, TResponse> m_wrap;

		protected GSTypedRequest(string type, Func<GSData, TResponse> wrap)
		{
			request.AddString("@class", type);
			m_wrap = wrap;
		}

		public void Send(Action<TResponse> callback)
		{
			Send(callback, GSConnection.DEFAULT_TIMEOUT_SECONDS);
		}

		public void Send(Action<TResponse> callback, int timeoutSeconds)
		{
			GSConnection.Send(request.GetString("@class"), request, timeoutSeconds, callback == null ? (Action<GSData>)null : doc => callback(m_wrap(doc)));
		}
	}

	public class GSMessage
	{
		protected GSMessage(GSData data) { BaseData = data; }

		public GSData BaseData { get; private set; }

		public bool HasErrors { get { return BaseData.ContainsKey("error"); } }

		public GSData ScriptData { get { return BaseData.GetGSData("scriptData"); } }
	}
}

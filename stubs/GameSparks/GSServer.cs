// Stand-in for the GameSparks server (no SDK counterpart): answers the requests that GS sends, with no canned data.
// - DeviceAuthenticationRequest: the device player of this machine, kept in persistentDataPath/gamesparks_device.json
//   (userId, and ScriptData "uuid"); made on first use.
// - LogEventRequest: the handler registered with Handle(eventKey, ...) gets the event attributes and returns the
//   ScriptData (or throws GSServerException for an error response); without a handler: Errors {"eventKey":"INVALID"}.
// - SendTeamChatMessageRequest / ListTeamChatRequest: team chat kept in memory; each message reaches
//   TeamChatMessage.Listener. A handler registered under ".ListTeamChatRequest" adds its ScriptData to that answer, as a
//   server script on the request does. Not signed in: {"authentication":"NOTAUTHORIZED"}.
// - FacebookConnectRequest: the token of the Facebook user signed in on this device (the Facebook stand-in) signs in as the
//   player linked to that Facebook id (links kept in persistentDataPath/gamesparks_facebook.json), linking the current
//   player when it has none and the request allows, else a new player; another token: {"accessToken":"NOTAUTHORIZED"}.
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Api.Messages;
using UnityEngine;

namespace GameSparks.Core
{
	/// <summary>Thrown by an event handler to answer with Errors (e.g. {"message":"-1||No clan||"}).</summary>
	public class GSServerException : Exception
	{
		public GSServerException(string message) : base(message) { Errors = new GSRequestData().AddString("message", message); }

		public GSServerException(GSData errors) : base(errors != null ? errors.JSON : "error") { Errors = errors; }

		public GSData Errors { get; private set; }
	}

	public static class GSServer
	{
		private const string DEVICE_FILE = "/gamesparks_device.json";
		private const string FACEBOOK_FILE = "/gamesparks_facebook.json";

		private static Dictionary<string, Func<GSData, GSData>> s_handlers = new Dictionary<string, Func<GSData, GSData>>();
		private static Dictionary<string, List<GSData>> s_teamChats = new Dictionary<string, List<GSData>>();
		private static string s_uuid;

		/// <summary>Registers the server script for a LogEventRequest event key (null removes it): attributes in, ScriptData out.</summary>
		public static void Handle(string eventKey, Func<GSData, GSData> handler)
		{
			if (handler == null) s_handlers.Remove(eventKey);
			else s_handlers[eventKey] = handler;
		}

		/// <summary>The signed-in player's id, null while not authenticated.</summary>
		public static string UserId { get { return GSConnection.userId; } }

		/// <summary>The Facebook id linked to the signed-in player, null when none is.</summary>
		public static string FacebookId
		{
			get
			{
				if (GSConnection.userId == null) return null;
				GSData links = FacebookLinks();
				foreach (string facebookId in links.BaseData.Keys)
					if (links.GetGSData(facebookId).GetString("userId") == GSConnection.userId) return facebookId;
				return null;
			}
		}

		/// <summary>Pushes a ScriptMessage with this "data" to the connected player on a later frame (dropped when none is connected).</summary>
		public static void SendScriptMessage(GSData data)
		{
			GSData doc = new GSRequestData().AddString("@class", ".ScriptMessage").AddString("messageId", NewId()).AddObject("data", data);
			GSConnection.Post(() => { if (ScriptMessage.Listener != null) ScriptMessage.Listener(new ScriptMessage(GSData.FromJson(doc.JSON))); });
		}

		/// <summary>Posts a team chat message as another player, named "who" (kept for ListTeamChatRequest, pushed to the connected player with ScriptData "name").</summary>
		public static void SendTeamChatMessage(string teamId, string fromId, string who, string message)
		{
			PostChat(teamId, fromId, who, message);
		}

		/// <summary>Forgets handlers, chat, pending requests, listeners and the connection (the device file stays).</summary>
		public static void Reset()
		{
			s_handlers.Clear();
			s_teamChats.Clear();
			GSConnection.Reset();
			ScriptMessage.Listener = null;
			TeamChatMessage.Listener = null;
		}

		//=====================================================================
		// Answers
		//=====================================================================

		internal static GSData ErrorResponse(string requestType, string key, string value)
		{
			return ErrorResponse(requestType, new GSRequestData().AddString(key, value));
		}

		private static GSData ErrorResponse(string requestType, GSData errors)
		{
			return Response(requestType).AddObject("error", errors);
		}

		private static GSRequestData Response(string requestType)
		{
			bool authentication = requestType == ".DeviceAuthenticationRequest" || requestType == ".FacebookConnectRequest";
			return new GSRequestData().AddString("@class", authentication ? ".AuthenticationResponse" : requestType.Replace("Request", "Response"));
		}

		internal static GSData Answer(string type, GSData request)
		{
			if (type == ".DeviceAuthenticationRequest") return AuthenticateDevice(type);
			if (type == ".FacebookConnectRequest") return ConnectFacebook(type, request);
			if (GSConnection.userId == null) return ErrorResponse(type, "authentication", "NOTAUTHORIZED");

			switch (type)
			{
				case ".LogEventRequest": return LogEvent(type, request);
				case ".SendTeamChatMessageRequest":
					PostChat(request.GetString("teamId"), GSConnection.userId, null, request.GetString("message"));
					return Response(type);
				case ".ListTeamChatRequest":
					List<GSData> chat;
					List<GSData> messages = s_teamChats.TryGetValue(request.GetString("teamId") ?? "", out chat) ? new List<GSData>(chat) : new List<GSData>();
					messages.Reverse();
					Func<GSData, GSData> script;
					GSData scriptData = s_handlers.TryGetValue(type, out script) ? script(request) : null;
					GSRequestData list = Response(type).AddObjectList("messages", messages);
					return scriptData != null ? list.AddObject("scriptData", scriptData) : list;
			}
			return ErrorResponse(type, "@class", "UNKNOWN");
		}

		private static GSData AuthenticateDevice(string type)
		{
			string path = Application.persistentDataPath + DEVICE_FILE;
			bool newPlayer = !File.Exists(path);
			GSData device;
			if (newPlayer)
			{
				device = new GSRequestData().AddString("userId", NewId()).AddString("uuid", Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant());
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, device.JSON);
			}
			else
			{
				device = GSData.FromJson(File.ReadAllText(path));
			}
			return SignIn(type, device, newPlayer);
		}

		private static GSData SignIn(string type, GSData player, bool newPlayer)
		{
			GSConnection.userId = player.GetString("userId");
			s_uuid = player.GetString("uuid");
			return Response(type).AddString("userId", GSConnection.userId).AddString("authToken", NewId()).AddBoolean("newPlayer", newPlayer)
				.AddObject("scriptData", new GSRequestData().AddString("uuid", s_uuid));
		}

		private static GSData ConnectFacebook(string type, GSData request)
		{
			string facebookId = Facebook.Unity.FacebookUsers.UserOfToken(request.GetString("accessToken"));
			if (facebookId == null) return ErrorResponse(type, "accessToken", "NOTAUTHORIZED");

			GSData links = FacebookLinks();
			GSData linked = links.GetGSData(facebookId);
			if (linked != null)
			{
				if (GSConnection.userId != null && linked.GetString("userId") != GSConnection.userId && request.GetBoolean("switchIfPossible") != true)
					return ErrorResponse(type, "accessToken", "ACCOUNT_ALREADY_LINKED");
				return SignIn(type, linked, false);
			}
			bool linkCurrent = GSConnection.userId != null && request.GetBoolean("doNotLinkToCurrentPlayer") != true && FacebookId == null;
			linked = linkCurrent ? new GSRequestData().AddString("userId", GSConnection.userId).AddString("uuid", s_uuid)
				: new GSRequestData().AddString("userId", NewId()).AddString("uuid", Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant());
			links.BaseData[facebookId] = linked;
			File.WriteAllText(Application.persistentDataPath + FACEBOOK_FILE, links.JSON);
			return SignIn(type, linked, !linkCurrent);
		}

		private static GSData FacebookLinks()
		{
			string path = Application.persistentDataPath + FACEBOOK_FILE;
			return File.Exists(path) ? GSData.FromJson(File.ReadAllText(path)) : new GSRequestData();
		}

		private static GSData LogEvent(string type, GSData request)
		{
			string eventKey = request.GetString("eventKey");
			Func<GSData, GSData> handler;
			if (eventKey == null || !s_handlers.TryGetValue(eventKey, out handler))
				return ErrorResponse(type, "eventKey", "INVALID");

			GSRequestData attributes = new GSRequestData(request.JSON);
			attributes.BaseData.Remove("@class");
			attributes.BaseData.Remove("eventKey");
			try
			{
				GSData scriptData = handler(attributes);
				GSRequestData response = Response(type);
				if (scriptData != null) response.AddObject("scriptData", scriptData);
				return response;
			}
			catch (GSServerException e)
			{
				return ErrorResponse(type, e.Errors ?? new GSData());
			}
			catch (Exception e)
			{
				Debug.LogError("GSServer: handler for " + eventKey + " failed: " + e);
				return ErrorResponse(type, "scriptError", e.Message);
			}
		}

		private static void PostChat(string teamId, string fromId, string who, string message)
		{
			teamId = teamId ?? "";
			string id = NewId();
			long when = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			GSRequestData entry = new GSRequestData().AddString("id", id).AddString("fromId", fromId).AddString("who", who).AddString("message", message).AddNumber("when", when);
			List<GSData> chat;
			if (!s_teamChats.TryGetValue(teamId, out chat)) s_teamChats[teamId] = chat = new List<GSData>();
			chat.Add(entry);

			GSRequestData doc = new GSRequestData().AddString("@class", ".TeamChatMessage").AddString("chatMessageId", id).AddString("teamId", teamId)
				.AddString("fromId", fromId).AddString("who", who).AddString("message", message).AddNumber("when", when).AddString("messageId", NewId());
			if (who != null) doc.AddObject("scriptData", new GSRequestData().AddString("name", who));
			GSConnection.Post(() => { if (TeamChatMessage.Listener != null) TeamChatMessage.Listener(new TeamChatMessage(GSData.FromJson(doc.JSON))); });
		}

		private static string NewId()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 24);
		}
	}
}

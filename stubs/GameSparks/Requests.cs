// Stand-in for the GameSparks SDK (GameSparks.Api.Requests): the requests src sends; GSServer answers them.
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
	/// <summary>
	/// Each request has fewer setters than the SDK's: DeviceAuthenticationRequest has no
	/// SetDeviceId or SetDeviceOS, and ListTeamChatRequest no SetEntryCount or SetOffset.
	/// </summary>
	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base(".LogEventRequest", data => new LogEventResponse(data)) { }

		public LogEventRequest SetEventKey(string eventKey) { request.AddString("eventKey", eventKey); return this; }

		public LogEventRequest SetEventAttribute(string key, string value) { request.AddString(key, value); return this; }

		public LogEventRequest SetEventAttribute(string key, long value) { request.AddNumber(key, value); return this; }

		public LogEventRequest SetEventAttribute(string key, double value) { request.AddNumber(key, value); return this; }

		public LogEventRequest SetEventAttribute(string key, GSData value) { request.AddObject(key, value); return this; }

		public LogEventRequest SetEventAttribute(string key, List<string> value) { request.AddStringList(key, value); return this; }

		public LogEventRequest SetEventAttribute(string key, List<GSData> value) { request.AddObjectList(key, value); return this; }
	}

	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		/// <summary>
		/// It sends no device id, unlike the SDK; GSServer keys the player to a file on this
		/// machine instead.
		/// </summary>
		public DeviceAuthenticationRequest() : base(".DeviceAuthenticationRequest", data => new AuthenticationResponse(data)) { }
	}

	public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
	{
		public FacebookConnectRequest() : base(".FacebookConnectRequest", data => new AuthenticationResponse(data)) { }

		public FacebookConnectRequest SetAccessToken(string accessToken) { request.AddString("accessToken", accessToken); return this; }

		public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLink) { request.AddBoolean("doNotLinkToCurrentPlayer", doNotLink); return this; }

		public FacebookConnectRequest SetSwitchIfPossible(bool switchIfPossible) { request.AddBoolean("switchIfPossible", switchIfPossible); return this; }
	}

	public class SendTeamChatMessageRequest : GSTypedRequest<SendTeamChatMessageRequest, SendTeamChatMessageResponse>
	{
		public SendTeamChatMessageRequest() : base(".SendTeamChatMessageRequest", data => new SendTeamChatMessageResponse(data)) { }

		public SendTeamChatMessageRequest SetTeamId(string teamId) { request.AddString("teamId", teamId); return this; }

		public SendTeamChatMessageRequest SetMessage(string message) { request.AddString("message", message); return this; }
	}

	public class ListTeamChatRequest : GSTypedRequest<ListTeamChatRequest, ListTeamChatResponse>
	{
		public ListTeamChatRequest() : base(".ListTeamChatRequest", data => new ListTeamChatResponse(data)) { }

		public ListTeamChatRequest SetTeamId(string teamId) { request.AddString("teamId", teamId); return this; }
	}
}

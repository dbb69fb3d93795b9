// Stand-in for the GameSparks SDK (GameSparks.Api.Messages): messages the server pushes, with their static listeners.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
	/// <summary>
	/// TeamChatMessage here lacks the SDK's Who, TeamId and When properties.
	/// </summary>
	public class ScriptMessage : GSMessage
	{
		public static Action<ScriptMessage> Listener;

		public ScriptMessage(GSData data) : base(data) { }

		public GSData Data { get { return BaseData.GetGSData("data"); } }
	}

	public class TeamChatMessage : GSMessage
	{
		public static Action<TeamChatMessage> Listener;

		public TeamChatMessage(GSData data) : base(data) { }

		public string ChatMessageId { get { return BaseData.GetString("chatMessageId"); } }

		public string FromId { get { return BaseData.GetString("fromId"); } }

		public string Message { get { return BaseData.GetString("message"); } }
	}
}

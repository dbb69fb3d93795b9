// Stand-in for the GameSparks SDK (GameSparks.Api.Responses): typed views over the response document.
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	/// <summary>
	/// AuthenticationResponse here omits the SDK's AuthToken, NewPlayer and DisplayName properties.
	/// </summary>
	public class LogEventResponse : GSTypedResponse
	{
		public LogEventResponse(GSData data) : base(data) { }
	}

	public class AuthenticationResponse : GSTypedResponse
	{
		public AuthenticationResponse(GSData data) : base(data) { }

		public string UserId { get { return BaseData.GetString("userId"); } }
	}

	public class SendTeamChatMessageResponse : GSTypedResponse
	{
		public SendTeamChatMessageResponse(GSData data) : base(data) { }
	}

	public class ListTeamChatResponse : GSTypedResponse
	{
		public ListTeamChatResponse(GSData data) : base(data) { }
	}
}

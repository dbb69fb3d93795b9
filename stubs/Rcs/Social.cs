// Stand-in for the Hatch SDK (Rcs): social networks and friends. The server can't be reached, so requests fail.
using System;
using System.Collections.Generic;

namespace Rcs
{
	public class Social
	{
		public enum Service { ServiceFacebook }

		public class AppRequest
		{
			public enum UserInteractionMode { NoConfirmation }

			public UserInteractionMode InteractionMode { get; set; }
			public string Title { get; set; }
			public string Message { get; set; }
		}

		public class Response
		{
			/// <summary>Why the request failed; null when it was sent.</summary>
			public string Error { get; private set; }

			internal Response(string error)
			{
				Error = error;
			}
		}

		private static Social m_instance;
		private Dictionary<string, string> m_globalParameters = new Dictionary<string, string>();

		public static Social GetInstance()
		{
			if (m_instance == null)
			{
				m_instance = new Social();
			}
			return m_instance;
		}

		public void SetSocialNetworkGlobalParameters(Dictionary<string, string> parameters)
		{
			m_globalParameters = new Dictionary<string, string>(parameters);
		}

		public void SendAppRequest(AppRequest request, Service service, Action<Response> onResponse)
		{
			Application.Post(() => onResponse(new Response(Application.NETWORK_MESSAGE)));
		}
	}
}

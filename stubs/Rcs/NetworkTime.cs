// Stand-in for the Hatch SDK (Rcs): server time. The server can't be reached, so every sync fails.
namespace Rcs
{
	public class NetworkTime
	{
		public delegate void SyncSuccessCallback(ulong secondsSinceEpoch);
		public delegate void SyncErrorCallback(int errorCode, string message);

		private IdentitySessionBase m_session;

		public NetworkTime(IdentitySessionBase session)
		{
			m_session = session;
		}

		public void Sync(SyncSuccessCallback onSuccess, SyncErrorCallback onError)
		{
			Application.Post(() => onError(Application.ERROR_NETWORK, Application.NETWORK_MESSAGE));
		}
	}
}

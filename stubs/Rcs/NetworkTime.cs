// Stand-in for the Hatch SDK (Rcs): server time. Unreachable, every sync fails; reachable, the time is this machine's clock.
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
			if (Application.Reachable)
			{
				Application.Post(() => onSuccess((ulong)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
				return;
			}
			Application.Post(() => onError(Application.ERROR_NETWORK, Application.NETWORK_MESSAGE));
		}
	}
}

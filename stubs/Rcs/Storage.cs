// Stand-in for the Hatch SDK (Rcs): cloud key/value storage. The server can't be reached, so every read and write fails.
using System;

namespace Rcs
{
	public class Storage
	{
		public enum ErrorCode { ErrorNoSuchKey, ErrorConflict, ErrorNetworkFailure }
		public enum UploadMode { ModeRaw }

		private IdentitySessionBase m_identity;

		public Storage(IdentitySessionBase identity)
		{
			m_identity = identity;
		}

		public void Get(string key, Action<string, string> onSuccess, Action<string, ErrorCode> onError)
		{
			Application.Post(() => onError(key, ErrorCode.ErrorNetworkFailure));
		}

		public void Set(string key, string value, Action<string> onSuccess, Action<string, ErrorCode> onError, Func<string, string, string, string> onConflict, UploadMode mode)
		{
			Application.Post(() => onError(key, ErrorCode.ErrorNetworkFailure));
		}
	}

}

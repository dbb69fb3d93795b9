// Stand-in for the Hatch SDK (Rcs): the asset download service. The server can't be reached, so nothing is ever downloaded.
using System.Collections.Generic;

namespace Rcs
{
	public class Assets
	{
		public enum ErrorCode { ErrorNetworkFailure }

		public delegate void SuccessCallback(Dictionary<string, string> files);
		public delegate void ErrorCallback(List<string> files, List<string> errorFiles, ErrorCode error, string message);
		public delegate void ProgressCallback(Dictionary<string, string> downloaded, List<string> loading, double totalToDownload, double nowDownloaded);

		private IdentitySessionBase m_identity;

		public Assets(IdentitySessionBase identity)
		{
			m_identity = identity;
		}

		public void Load(List<string> files, SuccessCallback onSuccess, ErrorCallback onError, ProgressCallback onProgress)
		{
			List<string> requested = new List<string>(files);
			Application.Post(() => onError(requested, new List<string>(requested), ErrorCode.ErrorNetworkFailure, Application.NETWORK_MESSAGE));
		}

		/// <summary>Local path of a downloaded file; empty, as none was downloaded.</summary>
		public string Get(string fileName)
		{
			return string.Empty;
		}
	}
}

// Stand-in for the Hatch SDK (Rcs): the asset download service. Unreachable, nothing is ever downloaded; reachable, a file
// the service holds (Application.ServerFiles) is "downloaded" as its own path there, and a missing one fails.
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
		private Dictionary<string, string> m_downloaded = new Dictionary<string, string>();

		public Assets(IdentitySessionBase identity)
		{
			m_identity = identity;
		}

		public void Load(List<string> files, SuccessCallback onSuccess, ErrorCallback onError, ProgressCallback onProgress)
		{
			List<string> requested = new List<string>(files);
			List<string> missing = requested.FindAll(f => !Application.Reachable || Application.ServerFile(f) == null);
			Application.Post(() =>
			{
				if (missing.Count > 0)
				{
					onError(requested, missing, ErrorCode.ErrorNetworkFailure, Application.Reachable ? "File not found on the server" : Application.NETWORK_MESSAGE);
					return;
				}
				Dictionary<string, string> loaded = new Dictionary<string, string>();
				foreach (string f in requested)
				{
					loaded[f] = m_downloaded[f] = Application.ServerFile(f);
				}
				onSuccess(loaded);
			});
		}

		/// <summary>Local path of a downloaded file; empty when it wasn't downloaded.</summary>
		public string Get(string fileName)
		{
			string path;
			return m_downloaded.TryGetValue(fileName, out path) ? path : string.Empty;
		}
	}
}

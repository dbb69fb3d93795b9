/*
 * Queues file download requests and sends them one at a time to the SDK's Assets service, which
 * Init creates from HatchManager.Identity. DownloadFile and DownloadFiles only enqueue. While
 * READY, Update dequeues the next request once at least 0.1 s have passed since the last state
 * change, removes duplicate names and starts the load in DOWNLOADING. The service callbacks report
 * through the current request's handlers and return the manager to READY, with an error passing
 * through ERROR for one frame. LoadLocal and IsDownloaded ask the service for a local path without
 * queuing anything.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rcs;

namespace HatchWrapper
{
	public class HatchFilesDownloadManager : MonoBehaviour
	{
		#region types and constants
    public delegate void GetFileSuccessEventHandler(string fileName, string localPath);
    public delegate void GetFileErrorEventHandler(string error);
    public delegate void GetFilesSuccessEventHandler(Dictionary<string, string> result);
    public delegate void GetFilesErrorEventHandler(string error);
		public delegate void GetFilesProgressEventHandler(float progress);
        /// <summary>
        /// Minimum gap in unscaled seconds between entering READY and starting the next request.
        /// </summary>
        private const float DELAY_BETWEEN_REQUESTS = 0.1f;

        private enum State
        {
            INITIAL,
            DOWNLOADING,
            READY,
            ERROR
        }

        /// <summary>
        /// DownloadFile sets only the single-file success and error handlers and DownloadFiles only
        /// the multi-file pair; both can set the progress handler.
        /// </summary>
        private class PendingRequest
        {

            // Constructor
            public PendingRequest(string[] files, GetFileSuccessEventHandler OnGetFileSuccessCallback = null, GetFileErrorEventHandler OnGetFileErrorCallback = null, GetFilesSuccessEventHandler OnGetFilesSuccessCallback = null, GetFilesErrorEventHandler OnGetFilesErrorCallback = null, GetFilesProgressEventHandler OnGetFilesProgressCallback = null)
            {
                this.files = files;
                OnGetFileSuccess = OnGetFileSuccessCallback;
                OnGetFileError = OnGetFileErrorCallback;
                OnGetFilesSuccess = OnGetFilesSuccessCallback;
                OnGetFilesError = OnGetFilesErrorCallback;
                OnGetFilesProgress = OnGetFilesProgressCallback;
            }

            // Public members
            public string[] files;
            public GetFileSuccessEventHandler OnGetFileSuccess;
            public GetFileErrorEventHandler OnGetFileError;
            public GetFilesSuccessEventHandler OnGetFilesSuccess;
            public GetFilesErrorEventHandler OnGetFilesError;
            public GetFilesProgressEventHandler OnGetFilesProgress;
        }
		#endregion

		#region Singleton Instance

		private static HatchFilesDownloadManager m_instance = null;
		public static HatchFilesDownloadManager Instance {
			get {
				return m_instance;
			}
		}

		#endregion

		#region MonoBehaviour

		/// <summary>
		/// The queue is created here, so requests can be queued after Awake but before Init; they
		/// wait while the state is INITIAL.
		/// </summary>
		public void Awake() {
			if ( m_instance == null ) {
				m_instance = this;
			} else {
				Debug.LogWarning("Multiple instances of HatchFilesDownloadManager found");
			}

            // Initialize members
            m_requests = new Queue<PendingRequest>();
		}

		public void Update()  {
            switch (m_state)
            {
                case State.INITIAL:
                    break;

                case State.READY:
                    // Unscaled time keeps the gap independent of Time.timeScale.
                    m_timer += Time.unscaledDeltaTime;
                    if(m_requests.Count > 0 && m_timer >= DELAY_BETWEEN_REQUESTS)
                    {
                        m_timer = 0f;
                        // The dequeued request stays current until OnSuccess clears it. Duplicate
                        // names are collapsed, so "a", "a", "b" is sent as two files.
                        m_currentRequest = m_requests.Dequeue();

                        // Remove duplicates
                        HashSet<string> hs = new HashSet<string>(m_currentRequest.files);
                        string[] uniqueFiles = hs.ToArray();

                        // Convert to List of strings
                        List<string> docList = new List<string>();
                        for (int i = 0; i < uniqueFiles.Length; i++)
                        {
                            docList.Insert(i, uniqueFiles[i]);
                        }

                        // Perform the request
                        SetState(State.DOWNLOADING);
                        // DOWNLOADING is set before Load, so a callback that arrives during Load
                        // switches to READY or ERROR and is not overwritten.
                        m_assetsService.Load(docList, new Assets.SuccessCallback(OnSuccess), new Assets.ErrorCallback(OnError), new Assets.ProgressCallback(OnProgress));
                    }
                    break;
                    
                case State.DOWNLOADING:
                    break;

                // ERROR lasts one frame. Returning to READY resets the timer, so the next queued
                // request starts after another 0.1 s.
                case State.ERROR:
                    SetState(State.READY);
                    break;
            }		
        }
		#endregion

		#region Public Methods	

        /// <summary>
        /// Calls the handler synchronously and returns true only if the service already has a
        /// non-empty local path; nothing is queued either way.
        /// </summary>
        public bool LoadLocal(string fileName, GetFileSuccessEventHandler OnGetFileSuccessCallback)
        {
            string filePath = m_assetsService.Get(fileName);

            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            else
            {
                OnGetFileSuccessCallback(fileName, filePath);
                return true;
            }
        }

		public void Init() 
		{
			// Needs HatchManager.Start to have created the identity first.
			m_assetsService = new Assets(HatchManager.Identity);
			if (m_assetsService != null) {
				SetState(State.READY);
			} else {
				SetState(State.ERROR);
			}
		}

    public void DownloadFile(string fileName, GetFileSuccessEventHandler OnGetFileSuccessCallback, GetFileErrorEventHandler OnGetFileErrorCallback, GetFilesProgressEventHandler OnGetFilesProgressCallback = null)
    {
      m_requests.Enqueue(new PendingRequest(new string[] { fileName }, OnGetFileSuccessCallback, OnGetFileErrorCallback, null, null, OnGetFilesProgressCallback));
    }

		public void DownloadFiles(string[] fileNames, GetFilesSuccessEventHandler OnGetFilesSuccessCallback, GetFilesErrorEventHandler OnGetFilesErrorCallback, GetFilesProgressEventHandler OnGetFilesProgressCallback = null)
		{
      m_requests.Enqueue(new PendingRequest(fileNames, null, null, OnGetFilesSuccessCallback, OnGetFilesErrorCallback, OnGetFilesProgressCallback));
		}

		/// <summary>
		/// A null or empty path from Get counts as not downloaded, as in LoadLocal.
		/// </summary>
		public bool IsDownloaded(string fileName) {

			string localPath = m_assetsService.Get(fileName);
			if ( !string.IsNullOrEmpty(localPath) ) {
				return true;
			} 

			return false;
		}
		#endregion

		#region Properties
		public float progress {
    	get { return m_progress; }
		}
		#endregion

		#region Internal methods
		private void SetState(State state)
		{
            m_state = state;
            m_timer = 0f;

			switch (m_state) {
			case State.INITIAL:
				break;
			
			case State.READY:
				break;
			
			case State.DOWNLOADING:
                m_progress = 0f;
                break;

            case State.ERROR:
				break;	
			}
		}

		// Service events
		private void OnSuccess(Dictionary<string, string> files)
		{
			// READY is set first, so the next queued request can start after the delay even if a
			// handler throws.
			SetState(State.READY);

      if (m_currentRequest == null)
      {
        return;
      }

		  try
		  {
        // Got a single file
        if (m_currentRequest.OnGetFileSuccess != null)
        {
          // The single-file handler gets the first entry of the result dictionary. If the
          // dictionary is empty, ElementAt throws, the exception is swallowed below and no handler
          // runs.
          m_currentRequest.OnGetFileSuccess(files.Keys.ElementAt(0), files.Values.ElementAt(0));
        }

        // Got multiple files
        if (m_currentRequest.OnGetFilesSuccess != null)
        {
          m_currentRequest.OnGetFilesSuccess(files);
        }

		  }
		  catch (System.Exception)
		  {
		  }

      // Cleared after the handlers run; a later OnSuccess with no current request returns early.
      m_currentRequest = null;
		 }

		/// <summary>
		/// Builds the messages from the requested file list; exceptions from the handlers, or from
		/// indexing an empty list, are swallowed.
		/// </summary>
		private void OnError(List<string> files, List<string> errorFiles, Assets.ErrorCode error, string msg) {
			SetState(State.ERROR);

			try
			{
				// Got a single file
        if (m_currentRequest.OnGetFileError != null)
        {
          m_currentRequest.OnGetFileError(string.Format("HatchFilesDownloadManager :: Error downloading file = {0} :: Error = {1}", files[0], error));
        }

        // Got multiple files
        if (m_currentRequest.OnGetFilesError != null)
        {
          string[] filesArray = new string[files.Count];
          files.CopyTo(filesArray);
          m_currentRequest.OnGetFilesError(string.Format("HatchFilesDownloadManager :: Error downloading files = {0} :: Error = {1}", string.Join(",", filesArray), error));
        }

      }
			catch (System.Exception)
			{
			}
		}

    private void OnProgress(Dictionary<string, string> downloaded, List<string> loading, double totalToDownload, double nowDownloaded)
    {
      // The fraction is nowDownloaded over totalToDownload, so 250 of 1000 gives 0.25. A zero
      // total gives NaN or infinity from double division.
      m_progress = (float)(nowDownloaded / totalToDownload);

      try
			{
        if (m_currentRequest.OnGetFilesProgress != null)
        {
          m_currentRequest.OnGetFilesProgress(m_progress);
        }
			}
			catch (System.Exception)
			{
			}
    }
		#endregion

		#region Internal members
		private State m_state;
    private float m_progress;
    private float m_timer;
    private Queue<PendingRequest> m_requests;
    private PendingRequest m_currentRequest;
		private Assets m_assetsService;
		#endregion
	}
}

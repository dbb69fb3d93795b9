/*
 * Sets up the SDK session used by the other wrappers. Start registers the singleton, initializes
 * the SDK, builds the identity session parameters from constants and inspector fields, and creates
 * the shared Identity and NetworkTime. Update drives the SDK every frame, and pause, resume and
 * quit are forwarded to it. GetTime and IsOnline each run one network time sync and report through
 * static events that hold the latest handler.
 */
using System;
using UnityEngine;
using Rcs;

namespace HatchWrapper
{
	public class HatchManager : MonoBehaviour
	{
		#region Singleton Instance

		private static HatchManager m_instance = null;
		public static HatchManager Instance {
			get {
				return m_instance;
			}
		}

		#endregion

        #region Types and constants
          public delegate void GetTimeFromServerEventHandler(DateTime time, string message);
          public delegate void GetOnlineStatusEventHandler(bool isOnline);
        #endregion

        #region Properties
        /// <summary>
        /// Null until Start has run; HatchFilesDownloadManager.Init reads it.
        /// </summary>
        public static Identity Identity
        {
            get { return m_identity; }
        }
        #endregion

		#region MonoBehaviour

		/// <summary>
		/// Registration happens in Start, not Awake, so Instance and Identity are still null during
		/// any Awake in the same scene load.
		/// </summary>
		public void Start() {

			if ( m_instance == null ) {
				m_instance = this;
			} else {
				Debug.LogWarning("Multiple instances of HatchManager found");
			}

			// Initialize RCS SDK
			RCSSDK.Initialize("com.example.PetHunters", "PetHunters");
			
			// Initialize Identity Subsystem
			IdentitySessionParameters idParams = new IdentitySessionParameters ();
            idParams.ServerUrl = Rcs.Application.ServerProduction;
            idParams.ClientId = "YOUR_CLIENT_ID";
			idParams.ClientVersion = m_clientVersion;
            idParams.ClientSecret = "YOUR_CLIENT_SECRET";
			idParams.DistributionChannel = m_distributionChannel;

			// These are static fields, so a second instance's Start replaces the shared Identity
			// and NetworkTime.
			m_identity = new Identity(idParams);

			m_time = new NetworkTime((IdentitySessionBase)m_identity);

	        Console.WriteLine("CONNECT: Server '" + idParams.ServerUrl + "'");
		}

		public void Update () {
			Rcs.Application.Update();
		}

		public void OnApplicationPause(bool pause) {
			if(pause) {
				Rcs.Application.Suspend();
			} else {
				Rcs.Application.Activate();
			}
		}

		public void OnApplicationQuit () {
			Rcs.Application.Destroy();
		}
        #endregion

        #region Public Methods

		public void GetTime(GetTimeFromServerEventHandler OnGetTimeFromServerCallback) {
            // Assignment replaces any earlier handler instead of adding one. The handler is not
            // cleared after use, so it also fires on later syncs.
            OnGetTimeFromServer = OnGetTimeFromServerCallback;
        m_time.Sync(new NetworkTime.SyncSuccessCallback(OnGetServerTimeSuccess), new NetworkTime.SyncErrorCallback(OnGetServerTimeError));
		}

        public void IsOnline(GetOnlineStatusEventHandler OnGetOnlineStatusCallback)
        {
            OnGetOnlineStatus = OnGetOnlineStatusCallback;
            // Passing null clears the time handler, so a GetTime caller still waiting for a result
            // no longer receives it.
            GetTime(null);
        }

		#endregion

	    #region Internal methods
		private void OnGetServerTimeSuccess(UInt64 time) {

		    // The server time is whole seconds since the Unix epoch in UTC; 86400 becomes exactly
		    // one day after the epoch.
		    m_cachedTime = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc).AddSeconds(time);
            if (OnGetTimeFromServer != null)
            {
				OnGetTimeFromServer(m_cachedTime, "Success");
            }

			if (OnGetOnlineStatus != null)
			{
				OnGetOnlineStatus(true);
			}
		}

        private void OnGetServerTimeError(Int32 errorCode, string errorMsg)
        {
			if (OnGetTimeFromServer != null)
			{
				// On error the time is the default DateTime, and the message carries the error
				// code and text.
				OnGetTimeFromServer(new DateTime(), 
				                    String.Format("Error getting time from server :: Error code = {0} :: Message = {1}", errorCode, errorMsg));
			}

			if (OnGetOnlineStatus != null)
			{
				OnGetOnlineStatus(false);
			}
		}
		#endregion

		#region Events
    public static event GetTimeFromServerEventHandler OnGetTimeFromServer;
    public static event GetOnlineStatusEventHandler OnGetOnlineStatus;
		#endregion

		#region Serialized members

		// Populated in inspector
		[SerializeField]
		private string m_clientVersion;

        [SerializeField]
        private string m_distributionChannel;
    #endregion

		#region Internal members
		private DateTime m_cachedTime;
		private static Identity m_identity;
		// Object to deal with time
		private static NetworkTime m_time;
		#endregion
	}
}

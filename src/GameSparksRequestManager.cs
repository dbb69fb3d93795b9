/*
 * Queues LogEvent requests and sends them only while GameSparksManager reports the backend ready
 * and authenticated. Update moves between NotAvailable and Available each frame. While available,
 * unsent entries are sent in list order up to and including the first blocking one, and each
 * response removes its entry. Platform failures drop the state back to NotAvailable and, depending
 * on the request's resend flag, either fail the request or requeue it at the front.
 */
using UnityEngine;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

public class GameSparksRequestManager : MonoBehaviour
{
	private const int REQUEST_TIMEOUT = 15;

	private class Request
	{
		public System.Action<GameSparksError, LogEventResponse> doneCallback { get; set; }
		public System.Action<int, string> retryCallback { get; set; }

		public int id { get; set; }
		public int retryCount { get; set; }

		public LogEventRequest request { get; set; }

		public bool blocking { get; set; }

		public bool resendOnError { get; set; }

		public bool sent { get; set; }

		public float createTime { get; set; }
	}

	private enum State : int
	{
		Initial = 0,
		NotAvailable,
		Available
	}

	private State m_state;

	/// <summary>
	/// Seconds since the last state change.
	/// </summary>
	private float m_timer;

	public float timer
	{
		get { return m_timer; }
	}

	int m_requestId;

	List<Request> m_requests;
	object m_requestQueueLock;

	/// <summary>
	/// A snapshot taken at the start of each Update, so it does not count SendRequest calls made
	/// later in the same frame.
	/// </summary>
	private int m_queueSize;

	public int queueSize
	{
		get { return m_queueSize; }
	}

	// SINGLETON

	public static GameSparksRequestManager instance { get; private set; }

	void Awake()
	{
		if( instance != null )
		{
			DestroyImmediate( this );
			Debug.LogWarning( "Multiple instances of GameSparksRequestManager!" );
		}
		else
		{
			m_requestId = 0;
			m_requests = new List<Request>();
			m_requestQueueLock = new object();

			instance = this;

			SetState( State.Initial );
		}
	}

	void Update()
	{
		m_queueSize = m_requests.Count;

		m_timer += Time.unscaledDeltaTime;

		switch( m_state )
		{
		case State.Initial:
			// Initial lasts one frame and then always moves to NotAvailable.
			SetState( State.NotAvailable );
			break;

		case State.NotAvailable:
			if( GameSparksManager.instance.ready && GameSparksManager.instance.available )
			{
				SetState( State.Available );
			}
			else
			{
				ProcessQueueNotAvailable();
			}
			break;

		case State.Available:
			if( GameSparksManager.instance.ready == false || GameSparksManager.instance.available == false )
			{
				SetState( State.NotAvailable );
			}
			else
			{
				ProcessQueue();
			}
			break;
		}
	}

	void ProcessQueueNotAvailable()
	{
		if( m_requests == null || m_requests.Count <= 0 ) return;

		lock( m_requestQueueLock )
		{
			// Walks backwards so that RemoveAt does not shift entries not yet visited.
			for( int i = m_requests.Count - 1; i >= 0 ; --i )
			{
				Request req = m_requests[ i ];
				// Entries already sent stay queued until their response arrives.
				if( req.sent ) continue;

				if( req.resendOnError )
				{
					// The retry callback fires only once while unavailable: a count of 0 triggers
					// it and becomes 1, so later frames skip it.
					if( req.retryCount <= 0 )
					{
						string reason = string.Format( "GSRM Not Available! Internet={0}, GS.Available={1}, GS.Authenticated={2}", Application.internetReachability, GameSparks.Core.GS.Available, GameSparks.Core.GS.Authenticated );
						if( req.retryCallback != null )
						{
							req.retryCallback( req.retryCount, reason );
						}

						req.retryCount++;
					}
				}
				else
				{
					// Requests that may not be resent fail at once with a client-timeout error and
					// a null response.
					m_requests.RemoveAt( i );
					
					if( req.doneCallback != null )
					{
						GameSparksError err = new GameSparksError();
						err.clientTimeout = true;
						err.isError = true;
						
						req.doneCallback( err, null );
					}
				}
			}
		}
	}

	void ProcessQueue()
	{
		if( m_requests == null || m_requests.Count <= 0 ) return;

		bool blocking = false;

		lock( m_requestQueueLock )
		{
			// The blocking flag is read before the stop check, so the blocking entry itself is
			// sent and everything after it waits. Example: with [A, B blocking, C], A and B are
			// sent, and C waits until B's response removes B.
			for( int i = 0; i < m_requests.Count && !blocking; ++i )
			{
				Request req = m_requests[ i ];
				blocking = req.blocking;

				if( req.sent == false )
				{
					req.request.Send( ( LogEventResponse resp ) => {
						OnResponse( req, resp );
					}, REQUEST_TIMEOUT );
					
					req.sent = true;
				}
			}
		}
	}

	void OnResponse( Request req, LogEventResponse resp )
	{
		lock( m_requestQueueLock )
		{
			int index = m_requests.IndexOf( req );
			if( index >= 0 ) m_requests.RemoveAt( index );

			bool callback = true;

			// Validate response
			GameSparksError err = new GameSparksError( resp );
			// Only timeout, not-authenticated and not-available errors enter this branch; other
			// errors reach the done callback unchanged.
			if( err.clientTimeout || err.notAuthenticated || err.notAvailable )
			{
				SetState( State.NotAvailable );

				if( req.resendOnError )
				{
					callback = false;

					if( req.retryCallback != null )
					{
						req.retryCallback( req.retryCount, err.rawError );
					}

					req.retryCount++;
					req.sent = false;
					req.createTime = Time.realtimeSinceStartup;

					// put it back on queue front
					m_requests.Insert( 0, req );
				}

				if( err.notAuthenticated ) GameSparksManager.instance.Reauthenticate();
			}

			// Callbacks run inside the lock. C# locks are re-entrant, so a callback may call
			// SendRequest on the same thread.
			if( callback && req.doneCallback != null )
				req.doneCallback( err, resp );
		}
	}

	public void SendRequest( LogEventRequest inputRequest, System.Action<GameSparksError, LogEventResponse> callback, System.Action<int, string> retryCallback = null, bool blocking = false, bool resendOnPlatformError = false )
	{
		// Ids start at 0 and go up by one per request.
		Request inputReq = new Request(){ id = GetIncrementalId(), retryCount = 0, request = inputRequest, doneCallback = callback, retryCallback = retryCallback, blocking = blocking, resendOnError = resendOnPlatformError, sent = false, createTime = Time.realtimeSinceStartup };
		lock( m_requestQueueLock )
		{
			m_requests.Add( inputReq );
		}
	}

	private void SetState( State state )
	{
		m_state = state;
		m_timer = 0f;
	}

	private int GetIncrementalId()
	{
		int ret = m_requestId;
		m_requestId++;
		return ret;
	}
}

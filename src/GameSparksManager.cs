/*
 * Drives connection to and sign-in with the GameSparks backend as a per-frame state machine. Init
 * applies the key, secret and preview flag for the chosen environment and phase, adds the SDK's
 * Unity component and waits for the SDK to become available. It then authenticates by device and,
 * when the Facebook manager is already connected, moves on to a Facebook login. Failures set
 * errorCode, raise an event and shut the SDK down; success ends in Ready, which
 * GameSparksRequestManager polls before it sends anything.
 */
using UnityEngine;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;

public class GameSparksManager : MonoBehaviour
{
	private const string PROD_API_KEY       = "YOUR_PROD_API_KEY";
	private const string PROD_API_SECRET    = "YOUR_PROD_API_SECRET";

	private const string STAGING_API_KEY    = "YOUR_STAGING_API_KEY";
	private const string STAGING_API_SECRET = "YOUR_STAGING_API_SECRET";

	/// <summary>
	/// Compared with GameSparksError.errorCode to tell a rejected Facebook token apart from other
	/// authentication failures.
	/// </summary>
	private const int ERR_FACEBOOK_AUTH_FAILED = -1;
	private const int ERR_GS_AUTHENTICATION = -2;
	private const int ERR_WRITING_IDS       = -3;

	/// <summary>
	/// Measured in unscaled time, so setting timeScale to zero does not stop the countdown.
	/// </summary>
	private const float CONNECTION_TIMEOUT_SECONDS = 15f;

	public enum ErrorCode : int
	{
		NONE = 0,
		CONNECTION_TIMEOUT,
		AUTHENTICATION_FAILED,
		FACEBOOK_ERROR
	}

	public enum GSPhase : int
	{
		Preview = 0,
		Live
	}

	public enum GSEnvironment
	{
		Prod = 0,
		Staging
	}

	private enum State : int
	{
		Initial = 0,
		Connecting,
		/// <summary>
		/// Entered by Reauthenticate, this state waits for availability with no timeout, unlike
		/// Connecting.
		/// </summary>
		AwaitingConnection,
		Authenticating,
		AuthenticatingFacebook,
		Ready
	}

	private GSPhase m_targetPhase;
	private GSEnvironment m_targetEnvironment;
	private State m_state = State.Initial;
	/// <summary>
	/// Seconds since the last state change; SetState resets it.
	/// </summary>
	private float m_timer;

	private GameSparksUnity m_gsUnity;

	public ErrorCode errorCode { get; private set; }

	public string gsid { get; private set; }
	public string uuid { get; private set; }

	private string m_facebookGsid;
	private string m_deviceGsid;

	public bool available 	{ get { return GameSparks.Core.GS.Available && GameSparks.Core.GS.Authenticated;} }
	public bool ready 		{ get { return m_state == State.Ready; } }
	/// <summary>
	/// True only for Connecting and Authenticating; AwaitingConnection and AuthenticatingFacebook
	/// report false.
	/// </summary>
	public bool connecting 	{ get { return m_state == State.Connecting || m_state == State.Authenticating; } }


	public void Init( GSEnvironment environment, GSPhase phase )
	{
		errorCode = ErrorCode.NONE;

		// ENV
		m_targetEnvironment = environment;
		switch( environment )
		{
		case GSEnvironment.Staging:
			{
				GameSparksSettings.ApiKey = STAGING_API_KEY;
				GameSparksSettings.ApiSecret = STAGING_API_SECRET;
			}
			break;

		case GSEnvironment.Prod:
			{
				GameSparksSettings.ApiKey = PROD_API_KEY;
				GameSparksSettings.ApiSecret = PROD_API_SECRET;
			}
			break;

		default:
			break;
		}

		// PHASE
		m_targetPhase = phase;
		switch( phase )
		{
		case GSPhase.Preview:
			{
				GameSparksSettings.PreviewBuild = true;
			}
			break;

		case GSPhase.Live:
			{
				GameSparksSettings.PreviewBuild = false;
			}
			break;

		default:
			break;
		}

		GameSparksSettings.DebugBuild = false;

		// Unity's null check treats a destroyed component as null, so a later Init after Shutdown
		// adds a fresh component.
		if( m_gsUnity == null )
		{
			m_gsUnity = gameObject.AddComponent<GameSparksUnity>();
		}

		SetState( State.Connecting );
		
	}

	/// <summary>
	/// Called by the request manager when a response says the player is not authenticated. Device
	/// authentication runs again as soon as the SDK is available.
	/// </summary>
	public void Reauthenticate()
	{
		SetState( State.AwaitingConnection );
	}

	public void Shutdown()
	{
		GameSparks.Core.GS.ShutDown();

		// destroy underlaying gs components
		if( m_gsUnity != null )
		{
			global::GameSparks.Platforms.PlatformBase platform = FindObjectOfType<global::GameSparks.Platforms.PlatformBase>();
			if( platform != null )
			{
				Destroy( platform );
			}
			Destroy( m_gsUnity );
		}

		// Initial does nothing in Update, so nothing reconnects until Init is called again.
		SetState( State.Initial );
	}

	//-- SINGLETON -------------------

	public static GameSparksManager instance { get; private set; }

	void Awake()
	{
		if( instance != null )
		{
			Debug.LogWarning( "Multiple instancs of GameSparksManager!" );
			// Only this component is destroyed, not its GameObject.
			DestroyImmediate( this );
			return;
		}

		instance = this;
		SetState( State.Initial );
	}

	#region delegates

	public delegate void ConnectionTimedOut();
	public event ConnectionTimedOut OnConnectionTimedOut;


	public delegate void AuthenticationError();
	public event AuthenticationError OnAuthenticationError;

	#endregion

	void Update()
	{
		// Ticks in every state, but only Connecting reads it.
		m_timer += Time.unscaledDeltaTime;

		switch( m_state )
		{
		case State.Connecting:
			{
				if( GameSparks.Core.GS.Available )
				{
					Authenticate();
				}
				else if( m_timer >= CONNECTION_TIMEOUT_SECONDS )
				{
					errorCode = ErrorCode.CONNECTION_TIMEOUT;

					if( OnConnectionTimedOut != null )
						OnConnectionTimedOut();

					Shutdown();
				}
			}
			break;

		case State.AwaitingConnection:
			{
				if( GameSparks.Core.GS.Available )
				{
					Authenticate();
				}
			}
			break;
		}
	}

	void OnGUI()
	{
		// Shows a label for any setting other than Prod and Live, so non-production builds are
		// visible on screen.
		if( m_targetEnvironment == GSEnvironment.Staging || m_targetPhase == GSPhase.Preview )
		{
			GUI.Label( new Rect( 10f, Screen.height - 45f, Screen.width - 10f, 25f ), string.Format( "{0}/{1}", m_targetEnvironment, m_targetPhase ) );
		}
	}

	private void Authenticate()
	{
		DeviceAuthenticationRequest request = new DeviceAuthenticationRequest();

		request.Send(OnDeviceAuthenticationResponse);
		// Moving to Authenticating stops Update from calling Authenticate again on later frames.
		SetState( State.Authenticating );
	}

	private void AuthenticateFacebook()
	{
		// Without the wanted permissions it logs in through the Facebook manager first, and that
		// login comes back here through OnFacebookLoginResponse.
		if( FacebookManager.instance.HasAllWantedPermissions() )
		{
			FacebookConnectRequest req = new FacebookConnectRequest();

			req.SetAccessToken( FacebookManager.instance.accessToken );
			req.SetDoNotLinkToCurrentPlayer( false );
			req.SetSwitchIfPossible( true );
			
			req.Send(OnFacebookAuthenticationResponse);
		}
		else
		{
			FacebookManager.instance.Connect( OnFacebookLoginResponse );
		}

		SetState( State.AuthenticatingFacebook );
	}

	private void SetState( State state )
	{
		m_timer = 0f;
		m_state = state;
	}

	private void OnFacebookLoginResponse( bool success, bool cancelled )
	{
		if( success && !cancelled )
		{
			AuthenticateFacebook();
		}
		else if( cancelled )
		{
			FacebookManager.instance.Disconnect( null );

			SetState( State.Ready );
		}
		else 
		{
			errorCode = ErrorCode.FACEBOOK_ERROR;

			if( OnAuthenticationError != null )
				OnAuthenticationError();


			Shutdown();
		}
	}

	private void OnFacebookAuthenticationResponse( AuthenticationResponse resp )
	{
		GameSparksError err = new GameSparksError( resp );
		if( err.isError )
		{
			// A rejected Facebook token starts a fresh Facebook login, whose result comes back
			// through OnFacebookLoginResponse.
			if( err.errorCode == ERR_FACEBOOK_AUTH_FAILED )
			{
				FacebookManager.instance.Connect( OnFacebookLoginResponse );
			}
			else
			{
				errorCode = ErrorCode.AUTHENTICATION_FAILED;

				if( OnAuthenticationError != null )
					OnAuthenticationError();
				
				Shutdown();
			}
		}
		else
		{
			// "#error" is stored when the response carries no uuid.
			uuid = resp.ScriptData == null || resp.ScriptData.GetString( "uuid" ) == null ? "#error" : resp.ScriptData.GetString( "uuid" );
			gsid = resp.UserId;

			m_facebookGsid = gsid;

			SetState( State.Ready );
		}
	}

	private void OnDeviceAuthenticationResponse( AuthenticationResponse resp )
	{
		GameSparksError err = new GameSparksError( resp );
		if( err.isError )
		{
			errorCode = ErrorCode.AUTHENTICATION_FAILED;

			if( OnAuthenticationError != null )
				OnAuthenticationError();
			
			Shutdown();
		}
		else
		{		
			uuid = resp.ScriptData == null || resp.ScriptData.GetString( "uuid" ) == null ? "#error" : resp.ScriptData.GetString( "uuid" );
			gsid = resp.UserId;

			m_deviceGsid = gsid;

			// An existing Facebook session follows the device login. If the profile is not fetched
			// yet, it is loaded first and the flow continues through OnFacebookLoginResponse.
			if( FacebookManager.instance != null && FacebookManager.instance.connected )
			{
				if( FacebookManager.instance.self == null )
				{
					FacebookManager.instance.GetSelfIfAlreadyConnected( OnFacebookLoginResponse );
				}
				else
				{
					AuthenticateFacebook();
				}
			}
			else
			{
				SetState( State.Ready );
			}
		}
	}
}

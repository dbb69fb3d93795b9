using UnityEngine;

//--------------------------------------

public class Launcher : MonoBehaviour 
{
    //-----------------------------------
    // Types

    // Actions
    private enum State
    {
        IDLE,       // Waiting for a pet to be launched
        READY,      // Pet in position ready to be launched
        AIMING      // Holding down touch, readying a launch or changing the aim
    };

    // Constants
    private const float TOUCH_DISTANCE_MIN               = 0.3f;   // Minumum touch distance (in inches) in order to start aiming
    /// <summary>
    /// Full power is reached at 1.0 inch of drag. At 96 DPI a 60-pixel drag is 0.625 in, which
    /// gives power (0.625-0.3)/0.7 ≈ 0.46.
    /// </summary>
    private const float TOUCH_DISTANCE_MAX               = TOUCH_DISTANCE_MIN + 0.7f; // Touch distance (in inches) to obtain full power

    private const string AIMING_START_SOUND_EFFECT_ID    = "ball-grab";
    private const string LAUNCH_SOUND_EFFECT_ID          = "ball-launch";
    
    //-----------------------------------
    // Members
    private State               m_state;            // Current State
    private float               m_timer;            // Timer used for state

    private AimingArrow         m_aimingArrow;      // Aming Arrow

    private Pet                 m_activePet;        // The pet being launched
    private Vector3             m_launchDirection;  // The launch direction (normailzed vector)
    private float               m_launchPower;      // The launch power [0..1]
    private Vector3             m_touchPosition;    // Current touch
    private int                 m_touchFingerID;
    private float               m_DPI;              // Current screen's DPI
    private int                 m_uiLayerMask;      // Line of sight blocking mask
    private Camera              m_uiCamera;
    
    /// <summary>
    /// Only the first Launcher to wake is stored. Later instances still run but are not reachable
    /// through Instance.
    /// </summary>
    private static Launcher     m_instance;         // Singleton

    //===================================
    // Accessors
    public static Launcher Instance 
    {
        get { return m_instance; }
    }

    //-----------------------------------
    // Public methods

     /// <summary>
    /// Awake this instance.
    /// </summary>
    public void Awake() 
    {
        // Store singleton
        if (m_instance == null)
        {
            m_instance = this;
        }

        // Find the aiming arrow
        m_aimingArrow = GetComponentInChildren<AimingArrow>();

        // Get the ui layer mask
        m_uiLayerMask = LayerMask.GetMask( "UI", "NGUI" );
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    public void Start() 
    {
        // Cache the ui camera
        m_uiCamera = NGUITools.FindCameraForLayer( LayerMask.NameToLayer( "NGUI" ) );
        
        // Store the current DPI
        if( Screen.dpi > 0f )
        {
            m_DPI = Screen.dpi;
        }
        else
        {
            // Screen.dpi reports 0 when the platform cannot tell, and a zero divisor would make
            // every drag distance infinite.
            m_DPI = 96; // use the default DPI value for Android
        }
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    public void OnEnable() 
    {

    }

     /// <summary>
    /// Raises the disable event.
    /// </summary>
    public void OnDisable() 
    {

    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset() 
    {
        // Reset aiming arrow
        m_aimingArrow.Reset();

        // Back to IDLE
        SetState( State.IDLE );
    }
    
    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update() 
    {
        // Check for game paused
        if( Time.timeScale <= 0f )
        {
            return;
        }

        // Cache the ui camera
        if( m_uiCamera == null )
        {
            // The UI camera is looked up again here because it may not exist yet when Start runs.
            // FindTouchPoint needs it for the UI raycast.
            m_uiCamera = NGUITools.FindCameraForLayer( LayerMask.NameToLayer( "NGUI" ) );
        }
        
        // Update depending on state
        switch( m_state )
        {
            //---------------------------
            // Nothing
            case State.IDLE:
            break;

            //---------------------------
            // Waiting to launch a pet
            case State.READY:
            {
                // Check for new touch
                if( FindTouchPoint() && m_activePet.waitingForInput && ProgressGateManager.Instance.IsOpen( "launch-pet" ) )
                {
                    // Start Aiming
                    SetState( State.AIMING );

                    // Let everyone know
                    EventManager.RaiseOnAimingStarted( m_activePet );
                }
            }
            break;

            //---------------------------
            // Aiming a Shot
            case State.AIMING:
            {
                // Update aiming
                bool touching = UpdateAiming();

                // Update the arrow
                m_aimingArrow.Aim( m_launchDirection, m_launchPower );

                // Check for end of launch
                if( !touching || !m_activePet.waitingForInput )
                {
                    // Update the arrow
                    m_aimingArrow.Aim( m_launchDirection, 0f );

                    // Check for launch
                    if( m_launchPower > 0f )
                    {
                        // Play the Ball launch Sound
                        Fabric.EventManager.Instance.PostEvent( LAUNCH_SOUND_EFFECT_ID, Fabric.EventAction.PlaySound, gameObject );
                        
                        // Let everyone know
                        EventManager.RaiseOnAimingEnded( m_activePet, false );

                        // Launch the pet                        
                        m_activePet.Launch( m_launchDirection, m_launchPower );

                        // Back to idle
                        SetState( State.IDLE );
                    }
                    else
                    {
                        // Let everyone know
                        EventManager.RaiseOnAimingEnded( m_activePet, true );
                        
                        // Back to ready
                        SetState( State.READY );
                    }
                }
            }
            break;
        }
    }

    /// <summary>
    /// Activate the Launcher to wait for a pet ready to be launched
    /// </summary>
	public void Activate( Pet pet ) 
    {
        // Store the pet
        m_activePet = pet;

        // Set pet in arrow
        m_aimingArrow.Activate( pet );
        
        // Start a new state
        SetState( State.READY );
	}

    /// <summary>
    /// Is the player aiming a shot
    /// </summary>
    /// <value><c>true</c> if aiming; otherwise, <c>false</c>.</value>
    public bool aiming
    {
        // This reads true only once the drag has passed the dead zone, not merely while the finger
        // is down.
        get { return m_state == State.AIMING && m_launchPower > 0f; }
    }
    
    /// <summary>
    /// Is the the launcher ready to accept shots
    /// </summary>
    /// <value><c>true</c> if ready; otherwise, <c>false</c>.</value>
    public bool ready
    {
        get { return m_state == State.READY; }
    }

    /// <summary>
    /// Gets the launch direction.
    /// </summary>
    /// <value>The launch direction.</value>
    public Vector3 launchDirection
    {
        get { return m_launchDirection; }
    }
    
    /// <summary>
    /// Gets the launch power.
    /// </summary>
    /// <value>The launch power.</value>
    public float launchPower
    {
        get { return m_launchPower; }
    }

    //-----------------------------------
    // Private methods
     
    /// <summary>
    /// Find a touch point in touch list
    /// </summary>
    /// <returns><c>true</c>, if touch point was found, <c>false</c> otherwise.</returns>
    private bool FindTouchPoint()
    {
        // check for modal dialog active
        if( ConnectionErrorNotification.Instance.showing )
        {
            m_touchFingerID = -1;
            m_touchPosition = Vector3.zero;
            // While the connection error notification is showing, no new touch can start aiming.
            return false;
        }

        // Check touch list
        bool touchFound = false;
        
        // Reset values
        m_touchFingerID = -1;
        m_touchPosition = Vector3.zero;
        
        // Check all touches for a match
        for( int touchIndex=0; touchIndex<Input.touches.Length; touchIndex++ )
        {
            // Check the started phase
            if( Input.touches[touchIndex].phase == TouchPhase.Began )
            {
                // Store the touch position
                m_touchPosition = Input.touches[touchIndex].position;
                
                // Touch found
                touchFound = true;
                
                // Store the finger id
                m_touchFingerID = Input.touches[touchIndex].fingerId;
                
                // No more touches will be processed
                break;
            }
        }

        if( touchFound )
        {
            // check for clicking on UI
            Ray ray = m_uiCamera.ScreenPointToRay( m_touchPosition );
            // A touch that lands on an enabled, active collider on the UI/NGUI layers within 100
            // units is given to the UI and never starts aiming.
            RaycastHit[] raycasts = Physics.RaycastAll( ray, 100, m_uiLayerMask );

            // iterate raycasts -- look for colliders
            for( int i = 0; i < raycasts.Length; ++i )
            {
                // discard trigger colliders, discard colliders out of scene heirarchy
                if( raycasts[i].collider.enabled && raycasts[i].collider.gameObject.activeSelf )
                {
                    // found one -- deactivate touch
                    m_touchPosition = Vector3.zero;
                    m_touchFingerID = -1;

                    return false;
                }
            }

            return true;
        }

        // No touch on the gui elements
        return false;
    }

    /// <summary>
    /// Update the aiming state
    /// </summary>
    private bool UpdateAiming()
    {
        // check for modal dialog active
        if( ConnectionErrorNotification.Instance.showing )
        {
            // reset aiming value
            m_launchDirection = Vector3.zero;
            m_launchPower = 0f;

            // Touch not done
            return false;
        }

        // Check to see if the touch is done
        Vector3 currentTouchPos = Vector3.zero;
        bool touchEnded = true;
        // Finger ID -1 means no touch was recorded (for example in the editor), so the held left
        // mouse button drives aiming instead. In that case the start point m_touchPosition is
        // Vector3.zero from FindTouchPoint.
        if( m_touchFingerID == -1 )
        {
            // Check for any touch or mouse presses
            if (Input.GetMouseButton(0))
            {
                currentTouchPos = Input.mousePosition;
                touchEnded = false;
            }
        }
        else
        {
            // Iterate through all the touches, find the one we are using
            for( int touchIndex = 0; touchIndex < Input.touches.Length; touchIndex++)
            {
                // Check the finger id
                if( Input.touches[touchIndex].fingerId == m_touchFingerID &&
                    Input.touches[touchIndex].phase != TouchPhase.Ended &&
                    Input.touches[touchIndex].phase != TouchPhase.Canceled)
                {
                    currentTouchPos = Input.touches[touchIndex].position;
                    touchEnded = false;
                    break;
                }
            }            
        }
        
        // Check for end of aiming
        if( touchEnded )
        {
            return false;
        }
        
        // Get the new Direction
        m_launchDirection = (m_touchPosition - currentTouchPos).normalized;
        
        // Get the Power
        float newLaunchPower = (m_touchPosition - currentTouchPos).magnitude / m_DPI;
        float oldLaunchPower = m_launchPower;
        // Pixels are divided by DPI to give inches, then mapped so that 0.3 in or less gives 0 and
        // 1.0 in or more gives 1.
        m_launchPower = Mathf.Clamp01( ( newLaunchPower - TOUCH_DISTANCE_MIN ) / (TOUCH_DISTANCE_MAX - TOUCH_DISTANCE_MIN ) );
        
        // start aiming anis and sounds on tap
        if( oldLaunchPower <= 0f && m_launchPower > 0f )
        {
            Fabric.EventManager.Instance.PostEvent( AIMING_START_SOUND_EFFECT_ID, Fabric.EventAction.PlaySound, gameObject );
        }

        // Touch not done
        return true;
    }

    /// <summary>
    /// Sets the state
    /// </summary>
    /// <param name="state">State.</param>
    private void SetState( State state )
    {
        // set new state
        m_state = state;
        // m_timer is reset on every state change.
        m_timer = 0;
        
        // Select new state
        switch( m_state )
        {
            //-------------------------------
            // IDLE
            case State.IDLE:
            {
                // Leaving to IDLE drops the pet reference, so Activate must be called again before
                // the next launch.
                m_activePet         = null;
                m_launchDirection   = Vector3.zero;
                m_launchPower       = 0f;
            }
            break;
            
            //-------------------------------
            // Ready
            case State.READY:
            {
                m_launchDirection   = Vector3.zero;
                m_launchPower       = 0f;
            }
            break;

            //-------------------------------
            // Aiming a pet shot
            case State.AIMING:
            {
                // Begin Aiming
                m_launchDirection   = Vector3.zero;
                m_launchPower       = 0f;
            }
            break;
        }
    }
}

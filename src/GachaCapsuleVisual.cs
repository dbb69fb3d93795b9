/*
 * Drives a gacha capsule through a timed state machine: it starts hidden, scales in, waits for a
 * touch, follows a downward drag like a slingshot pull, then flies up to an impact point and plays
 * explosion effects. Show picks or rebuilds the prefab for the mode, Enter starts the scale-in,
 * and Update advances the current state each frame on unscaled time. SetState resets the shared
 * timer and does each state's one-time setup, such as animations and the launch event, while
 * Update does the per-frame movement. Callers poll waitingForInput and flying to follow progress.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaCapsuleVisual : MonoBehaviour
{
    /// <summary>
    /// SmoothDamp smoothing time in seconds for returning the capsule to rest while waiting; at
    /// 0.02 s the return is almost immediate.
    /// </summary>
    private const float POSITION_SMOOTHING_DURATION = 0.02f;

    /// <summary>
    /// Vertical drag length in inches at which launch power starts rising from 0; power reaches 1
    /// at TOUCH_DISTANCE_MAX.
    /// </summary>
    private const float TOUCH_DISTANCE_MIN = 0.3f;
    private const float TOUCH_DISTANCE_MAX = 1f;
    /// <summary>
    /// Power that must be exceeded on release to launch: 0.3 + 0.25 × 0.7 = 0.475 inch of drag,
    /// about 46 pixels at 96 dpi.
    /// </summary>
    private const float PULL_THREHOLD = 0.25f;

    private static readonly Vector3 INITIAL_POSITION = new Vector3(0f, -277f, 0f);
    private static readonly Vector3 IMPACT_POSITION = new Vector3(0f, 406f, 0f);
    private static readonly Vector3 PULL_BACK_OFFSET = new Vector3(0f, -150f, 0f);
    /// <summary>
    /// (0, -277) plus (0, -150) gives (0, -427); aiming moves between INITIAL_POSITION and this
    /// point, and flight starts from it.
    /// </summary>
    private static readonly Vector3 PULLED_BACK_POSITION = INITIAL_POSITION + PULL_BACK_OFFSET;

    /// <summary>
    /// Indexed by the integer value of GachaManager.Mode, so the order here must follow the enum's
    /// order.
    /// </summary>
    private static readonly string[] PREFAB_PATH = new string[]
    {
        "Prefabs/UI/Gacha/UI_Gacha_Capsule_Single",
        "Prefabs/UI/Gacha/UI_Gacha_Capsule_Multi",
    };

    /// <summary>
    /// Indexed by the integer value of State, so entries must stay in enum order; only FLYING and
    /// IMAPCT read this table, since ENTERING uses the Enter duration and the input states end on
    /// input.
    /// </summary>
    private static readonly float[] STATE_DURATION = new float[]
    {
        0f,     //State.INITIAL
        0f,     //State.ENTERING
        0f,     //State.WAITING_FOR_INPUT
        0f,     //State.AIMING
        0.35f,  //State.FLYING
        3.5f,   //State.IMAPCT
        0f,     //State.DONE
    };

    private enum State
    {
        INITIAL,
        ENTERING,
        WAITING_FOR_INPUT,
        AIMING,
        FLYING,
        IMAPCT,
        DONE,
    }

    private State m_state;
    private float m_timer;
    private GachaManager.Mode m_mode;
    private GameObject m_visual;
    private GAFAnimationHandler m_animation;
    private float m_enterDuration;
    private Vector3 m_touchPosition;
    private int m_touchFingerID;
    private Vector3 m_launchDirection;
    private float m_launchPower;
    private Vector3 m_positionSmoothing;

    /// <summary>
    /// Reuses the current visual when the mode is unchanged and one exists; otherwise destroys it
    /// and instantiates the mode's prefab under this transform with a new animation handler. Ends
    /// in INITIAL, which hides the visual until Enter is called.
    /// </summary>
    public void Show(GachaManager.Mode mode)
    {
        // Load new visual if needed
        if(mode != m_mode || m_visual == null)
        {
            // Change capsule mode
            m_mode = mode;

            // Destroy Previous
            if(m_visual != null)
            {
                Destroy(m_visual);
            }

            // Load Visual
            m_visual = Instantiate(Utils.GetResource(PREFAB_PATH[(int)m_mode]) as GameObject) as GameObject;

            m_visual.transform.parent = transform;
            m_visual.transform.localPosition = Vector3.zero;
            m_visual.transform.localScale = Vector3.one;
            m_visual.transform.localRotation = Quaternion.identity;

            // Init Animation
            m_animation = m_visual.AddComponent<GAFAnimationHandler>();

            m_animation.Init(m_visual.transform, OnAnimationSequenceOver, OnAnimationTriggerFired);
        }

        // Set Initial State
        SetState(State.INITIAL);
    }

    /// <summary>
    /// Sets state and timer directly rather than through SetState, because SetState(INITIAL) calls
    /// SetActive on the visual, which is null after this; Update does nothing in INITIAL, so the
    /// capsule stays idle until Show.
    /// </summary>
    public void Hide()
    {
        if(m_visual != null)
        {
            Destroy(m_visual);
            m_visual = null;
            m_animation = null;
            m_state = State.INITIAL;
            m_timer = 0f;
        }
    }

    /// <summary>
    /// Needs a prior Show, since ENTERING positions, scales and activates the visual created there;
    /// duration is the scale-in length in seconds.
    /// </summary>
    public void Enter(float duration)
    {
        m_enterDuration = duration;
        SetState(State.ENTERING);
    }

    public bool waitingForInput
    {
        get { return (m_state == State.WAITING_FOR_INPUT); }
    }

    public bool flying
    {
        get { return (m_state == State.FLYING); }
    }

    public void Update()
    {
        // Timer
        m_timer += Time.unscaledDeltaTime;

        // Doers
        switch(m_state)
        {
            case State.INITIAL:
                {
                    //Nothing to do.
                }
                break;
            case State.ENTERING:
                {
                    // Scale Up
                    m_visual.transform.localScale = Vector3.one * Easing.Apply(0.001f, 1f, m_timer, m_enterDuration, EasingType.OUT_BACK, 1f);

                    // Exit if ready.
                    if(m_timer >= m_enterDuration)
                    {
                        // On to next state.
                        SetState(State.WAITING_FOR_INPUT);
                    }
                }
                break;
            case State.WAITING_FOR_INPUT:
                {
                    // Position smoothing.
                    m_visual.transform.localPosition = Vector3.SmoothDamp(m_visual.transform.localPosition, INITIAL_POSITION, ref m_positionSmoothing, POSITION_SMOOTHING_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);

                    // FindTouchPoint also stores the touch start point and finger ID that
                    // UpdateAimingInput measures from.
                    if(FindTouchPoint())
                    {
                        // On to next state.
                        SetState(State.AIMING);
                    }
                }
                break;
            case State.AIMING:
                {
                    // Update input
                    bool stillGotInput = UpdateAimingInput();

                    // Set offset based on power
                    m_visual.transform.localPosition = Easing.Apply(INITIAL_POSITION, PULLED_BACK_POSITION, m_launchPower, 1f, EasingType.LINEAR, 1f);

                    // Check if done aiming
                    if(!stillGotInput)
                    {
                        // Check if we should launch or abort
                        if(m_launchPower > PULL_THREHOLD)
                        {
                            // On to next state.
                            SetState(State.FLYING);
                        }
                        else
                        {
                            // On to previous state.
                            SetState(State.WAITING_FOR_INPUT);
                        }
                    }
                }
                break;
            case State.FLYING:
                {
                    // Move to impact
                    m_visual.transform.localPosition = Easing.Apply(PULLED_BACK_POSITION, IMPACT_POSITION, m_timer, STATE_DURATION[(int) m_state], EasingType.OUT_BACK, 1f);

                    // Exit if ready.
                    if(m_timer >= STATE_DURATION[(int) m_state])
                    {
                        // On to next state.
                        SetState(State.IMAPCT);
                    }
                }
                break;
            case State.IMAPCT:
                {
                    // Exit if ready.
                    if(m_timer >= STATE_DURATION[(int) m_state])
                    {
                        // On to next state.
                        SetState(State.DONE);
                    }
                }
                break;
            case State.DONE:
                {
                    //Nothing to do.
                }
                break;
        }
    }

    /// <summary>
    /// Takes the first touch in its Began phase this frame and records its screen position and
    /// finger ID; with none, ID and position are reset to -1 and zero, so touches held since
    /// earlier frames never start aiming.
    /// </summary>
    private bool FindTouchPoint()
    {
        if(ConnectionErrorNotification.Instance.showing)
        {
            m_touchFingerID = -1;
            m_touchPosition = Vector3.zero;

            return false;
        }

        // Iterate to find touch
        bool found = false;
        m_touchFingerID = -1;
        m_touchPosition = Vector3.zero;

        for(int i = 0; i < Input.touches.Length; ++i)
        {
            if(Input.touches[i].phase == TouchPhase.Began)
            {
                //Found touch.
                m_touchPosition = Input.touches[i].position;

                //Try to get input.
                found = true;

                //Store ID
                m_touchFingerID = Input.touches[i].fingerId;

                //Done.
                break;
            }
        }

        // Check
        return found;
    }

    /// <summary>
    /// Returns false once the tracked drag has ended; otherwise updates direction and power from
    /// the start point and the current drag point. A stored finger ID is followed through the touch
    /// list, while ID -1 makes the left mouse button the drag.
    /// </summary>
    private bool UpdateAimingInput()
    {
        if(ConnectionErrorNotification.Instance.showing)
        {
            m_launchPower = 0f;

            return false;
        }

        Vector3 dragPosition = Vector3.zero;
        bool dragEnded = true;

        if(m_touchFingerID == -1)
        {
            bool mouseDown = Input.GetMouseButton(0);
            if(mouseDown)
            {
                dragPosition = Input.mousePosition;
                dragEnded = false;
            }
        }
        else
        {
            for(int i = 0; i < Input.touches.Length; ++i)
            {
                if
                (
                    Input.touches[i].fingerId == m_touchFingerID && 
                    Input.touches[i].phase != TouchPhase.Ended && 
                    Input.touches[i].phase != TouchPhase.Canceled
                )
                {
                    //Found still active.
                    dragPosition = Input.touches[i].position;
                    dragEnded = false;

                    //Done.
                    break;
                }
            }
        }

        if(dragEnded)
        {
            return false;
        }

        // Points from the current drag back to the start, so its y is positive when the drag moved
        // down the screen, as screen y grows upward.
        m_launchDirection = (m_touchPosition - dragPosition).normalized;

        float screenHeight = Mathf.Abs(m_touchPosition.y - dragPosition.y);
        // Falls back to 96 dpi when the platform reports 0, so the inch conversion never divides
        // by zero.
        float dpi = Screen.dpi > 0f ? Screen.dpi : 96f;

        float inchHeights = screenHeight / dpi;

        if(m_launchDirection.y > 0f)
        {
            // Maps 0.3 to 1 inch onto 0 to 1: at 96 dpi a 72 pixel downward drag is 0.75 inch,
            // giving (0.75 - 0.3) / 0.7 ≈ 0.64; under 0.3 inch clamps to 0, past 1 inch to 1.
            m_launchPower = Mathf.Clamp01((inchHeights - TOUCH_DISTANCE_MIN)/(TOUCH_DISTANCE_MAX - TOUCH_DISTANCE_MIN));
        }
        else
        {
            // An upward or level drag gives no power, so releasing it aborts the pull.
            m_launchPower = 0f;
        }

        return true;
    }

    private void OnAnimationSequenceOver(GAFAnimationHandler handler, string id)
    {
        //Nothing to do.
    }

    private void OnAnimationTriggerFired(GAFAnimationHandler handler, string id, uint frame, List<string> param)
    {
        //Nothing to do.
    }

    /// <summary>
    /// Every branch uses m_visual or m_animation, so this may only be called while a visual exists.
    /// </summary>
    private void SetState(State state)
    {
        // Set new state
        m_state = state;

        // Setup
        m_timer = 0f;

        switch(m_state)
        {
            case State.INITIAL:
                {
                    m_visual.SetActive(false);
                }
                break;
            case State.ENTERING:
                {
                    m_visual.transform.localPosition = INITIAL_POSITION;
                    m_visual.transform.localScale = Vector3.one * 0.001f;

                    m_visual.SetActive(true);
                    m_animation.Play("idle");
                }
                break;
            case State.WAITING_FOR_INPUT:
                {
                    m_animation.Play("idle");
                    // Sets the scale to exactly 1, whatever the last eased ENTERING frame
                    // produced.
                    m_visual.transform.localScale = Vector3.one;
                }
                break;
            case State.AIMING:
                {
                    m_animation.Play("stretch");
                }
                break;
            case State.FLYING:
                {
                    m_animation.Play("move");
                    // Raised once per launch, on entering FLYING.
                    EventManager.RaiseOnGachaMachineActivated();
                }
                break;
            case State.IMAPCT:
                {
                    m_animation.Play("impact");
                    m_animation.PlayQueued("white");

                    // Both modes play the background and foreground bursts, MULTI adds a third
                    // effect, and any other mode plays none.
                    switch(m_mode)
                    {
                        case GachaManager.Mode.SINGLE:
                            {
                                OSFManager.Instance.Play("osf-gacha-explosion-background", transform);
                                OSFManager.Instance.Play("osf-gacha-explosion-foreground", transform);
                            }
                            break;
                        case GachaManager.Mode.MULTI:
                            {
                                OSFManager.Instance.Play("osf-gacha-explosion-background", transform);
                                OSFManager.Instance.Play("osf-gacha-explosion-foreground", transform);
                                OSFManager.Instance.Play("osf-gacha-explosion-multi-ball", transform);
                            }
                            break;
                    }
                }
                break;
            case State.DONE:
                {
                    // Hides the capsule but keeps it loaded, so a later Show with the same mode
                    // reuses it.
                    m_visual.SetActive(false);
                }
                break;
        }
    }
}

/*
 * Shows a two-part fence, a top and a bottom visual, whose animations and sounds follow a
 * four-state machine. Init instantiates both prefabs as children at fixed offsets, gives each an
 * animation handler and starts HIDDEN, so it must run before Appear or Disappear. SetState
 * activates visuals, plays animations and posts sounds. When the top animation ends, its callback
 * advances APPEARING to IDLE, DISAPPEARING to HIDDEN, and replays idle while IDLE.
 */
using UnityEngine;

public class Fence : MonoBehaviour
{
    #region Constants
    private const string PREFAB_TOP_PATH =                  "Prefabs/General/FenceTopVisual";
    private const string PREFAB_BOTTOM_PATH =               "Prefabs/General/FenceBottomVisual";
    private const string FENCE_OPEN_SOUND_ID =              "Sound/SFX/Ingame/FenceOpen";
    private const string FENCE_CLOSE_SOUND_ID =             "Sound/SFX/Ingame/FenceClose";
    private static readonly Vector3 FENCE_TOP_POSITION =    new Vector3(0f, 6.7f, 0f);
    private static readonly Vector3 FENCE_BOTTOM_POSITION = new Vector3(0f, -4.25f, 0f);
    #endregion

    #region Members
    private State m_state;
    private float m_timer;
    private GameObject m_visualTop;
    private GameObject m_visualBottom;
    private GAFAnimationHandler[] m_animations;
    #endregion
    
    #region Methods
    public void Init()
    {
        try
        {
            m_visualTop = Instantiate(Utils.GetResource(PREFAB_TOP_PATH, true) as GameObject) as GameObject;
            m_visualTop.transform.parent = transform;
            m_visualTop.transform.localPosition = FENCE_TOP_POSITION;
            
            m_visualBottom = Instantiate(Utils.GetResource(PREFAB_BOTTOM_PATH, true) as GameObject) as GameObject;
            m_visualBottom.transform.parent = transform;
            m_visualBottom.transform.localPosition = FENCE_BOTTOM_POSITION;
        }
        catch
        {
        }

        m_animations = new GAFAnimationHandler[2];
        // Only the top handler gets the sequence-over callback, so state changes follow the top
        // animation alone.
        m_animations[0] = m_visualTop.AddComponent<GAFAnimationHandler>();
        m_animations[0].Init(m_visualTop.transform, OnAnimationSequenceOver, null);
        m_animations[1] = m_visualBottom.AddComponent<GAFAnimationHandler>();
        m_animations[1].Init(m_visualBottom.transform, null, null);
        SetState(State.HIDDEN);
    }

    /// <summary>
    /// m_timer counts the time since the last SetState. No state acts on it here.
    /// </summary>
    public void Update()
    {
        m_timer += Time.deltaTime;

        switch(m_state)
        {
            case State.HIDDEN:
                break;
            case State.APPEARING:
                break;
            case State.IDLE:
                break;
            case State.DISAPPEARING:
                break;
        }
    }

    /// <summary>
    /// The immediate path goes straight to IDLE, skipping the appear animation and the open sound.
    /// </summary>
    public void Appear(bool immediate=false)
    {
        if(immediate)
            SetState(State.IDLE);
        else
            SetState(State.APPEARING);
    }

    /// <summary>
    /// This works from any state. It does not activate the visuals, so a hidden fence stays
    /// invisible until the callback sets HIDDEN again.
    /// </summary>
    public void Disappear()
    {
        SetState(State.DISAPPEARING);
    }

    #endregion

    #region Convenience methods
    public bool animating { get { return m_state == State.APPEARING || m_state == State.DISAPPEARING; }}
    #endregion

    #region Convenience methods
    /// <summary>
    /// Fired when a top animation sequence ends. In IDLE both parts replay "idle" so the loop
    /// continues.
    /// </summary>
    private void OnAnimationSequenceOver(GAFAnimationHandler handler, string id)
    {
        switch(m_state)
        {
            case State.HIDDEN:
                break;
            case State.APPEARING:
                SetState(State.IDLE);
                break;
            case State.IDLE:
                for(int i = 0; i < m_animations.Length; i++) m_animations[i].Play("idle");
                break;
            case State.DISAPPEARING:
                SetState(State.HIDDEN);
                break; 
        }
    }

    /// <summary>
    /// Each state change resets m_timer. DISAPPEARING leaves the visuals active while its animation
    /// plays, and they are hidden only when the callback switches to HIDDEN.
    /// </summary>
    private void SetState(State state)
    {
        m_state = state;
        m_timer = 0;

        switch(m_state)
        {
            case State.HIDDEN:
                m_visualTop.SetActive(false);
                m_visualBottom.SetActive(false);
                break;
            case State.APPEARING:
                m_visualTop.SetActive(true);
                m_visualBottom.SetActive(true);
                for(int i = 0; i < m_animations.Length; i++) m_animations[i].Play("appear");
                Fabric.EventManager.Instance.PostEvent(FENCE_OPEN_SOUND_ID, Fabric.EventAction.PlaySound, gameObject);
                break;
            case State.IDLE:
                m_visualTop.SetActive(true);
                m_visualBottom.SetActive(true);
                for(int i = 0; i < m_animations.Length; i++) m_animations[i].Play("idle");
                break;
            case State.DISAPPEARING:
                for(int i = 0; i < m_animations.Length; i++) m_animations[i].Play("disappear");
                Fabric.EventManager.Instance.PostEvent(FENCE_CLOSE_SOUND_ID, Fabric.EventAction.PlaySound, gameObject);
                break;
        }
    }
    #endregion
    
    #region Enumerations
    private enum State
    {
        HIDDEN = 0,
        APPEARING,
        IDLE,
        DISAPPEARING
    }
    #endregion
}

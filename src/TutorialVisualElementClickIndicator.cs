/*
 * Plays a looping tap animation for a tutorial pointer. A finger sprite switches between up and
 * down poses, and each press shows an expanding, fading ring and posts a tap sound event. Create
 * instantiates the prefab and binds its three child sprites. Init must come next: it stores the
 * properties, places the element with TrackLocator, mirrors it when flip is set and enters
 * INITIAL. Each AnimateShow call advances a state machine, INITIAL → FINGER_UP → FINGER_DOWN →
 * FINGER_DOWN_DELAY → FINGER_UP, using unscaled time. Enter and exit only re-track the locator.
 */
using Fabric;
using System;
using UnityEngine;

public class TutorialVisualElementClickIndicator : TutorialVisualElement
{
  private const float HIGHLIGHT_ANIMATION_START_SCALE = 0.01f;
  private const float HIGHLIGHT_ANIMATION_END_SCALE = 1.5f;
  private const float HIGHLIGHT_ANIMATION_DURATION = 0.75f;

  private static readonly Vector3 SCALE_NORMAL = Vector3.one;
  private static readonly Vector3 SCALE_FLIPPED = new Vector3(-1.0f, 1.0f, 1.0f);

  /// <summary>
  /// Seconds spent in each State, indexed by the enum's integer value, so this order must match the
  /// State declaration. For example, FINGER_DOWN (2) lasts 1.25 s. After the first pass, one loop
  /// takes 0.75 + 1.25 + 0.25 = 2.25 s.
  /// </summary>
  private static readonly float[] STATE_DURATION = new float[]
  {
    0.25f,
    0.75f,
    1.25f,
    0.25f
  };

  private const string TAP_SOUND_EFFECT = "Sound/Menus/TutorialFingerTap";
  private const string PREFAB_PATH = "Prefabs/UI/Tutorial/TutorialVisualClickIndicator";

  private TutorialVisualElementClickIndicatorProperties m_properties;

  private State m_state;
  /// <summary>
  /// Time spent in the current state; SetState resets it to zero.
  /// </summary>
  private float m_timer;
  /// <summary>
  /// Age of the current ring animation; it is reset when entering INITIAL or FINGER_DOWN.
  /// </summary>
  private float m_highlightTimer;

  private UISprite m_fingerUp;
  private UISprite m_fingerDown;
  private UISprite m_highlight;

  public static TutorialVisualElementClickIndicator Create(Transform parent)
  {
    GameObject elementObject = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
    elementObject.transform.parent = parent;
    elementObject.transform.localPosition = Vector3.zero;
    elementObject.transform.localScale = Vector3.one;

    TutorialVisualElementClickIndicator element = elementObject.AddComponent<TutorialVisualElementClickIndicator>();
    // Bind has to run before Init, because SetState switches the bound sprites on and off.
    element.Bind();

    return element;
  }

  public override void Init(TutorialVisualElementProperties props, bool animateEnter)
  {
    // A properties object of the wrong type makes Init return without changing anything, so the
    // element keeps whatever state it already had.
    TutorialVisualElementClickIndicatorProperties properties = props as TutorialVisualElementClickIndicatorProperties;
    if (properties == null)
    {
      return;
    }

    m_properties = properties;
    base.Init(props, animateEnter);
    TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    // SCALE_FLIPPED negates only x, which mirrors the finger horizontally.
    transform.localScale = m_properties.flip ? SCALE_FLIPPED : SCALE_NORMAL;

    SetState(State.INITIAL);
  }

  public override void AnimateEnter(float progress)
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }
  }

  public override void AnimateExit(float progress)
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }
  }

  public override void AnimateShow()
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }

    UpdateHighlightAnimation();

    // Unscaled time keeps the loop running when Time.timeScale is zero.
    m_timer += Time.unscaledDeltaTime;

    switch (m_state)
    {
      case State.INITIAL:
        // Any time past the threshold is dropped, because SetState zeroes m_timer.
        if (m_timer >= STATE_DURATION[(int)m_state])
        {
          SetState(State.FINGER_UP);
        }
        break;
      case State.FINGER_UP:
        if (m_timer >= STATE_DURATION[(int)m_state])
        {
          SetState(State.FINGER_DOWN);
        }
        break;
      case State.FINGER_DOWN:
        if (m_timer >= STATE_DURATION[(int)m_state])
        {
          SetState(State.FINGER_DOWN_DELAY);
        }
        break;
      case State.FINGER_DOWN_DELAY:
        if (m_timer >= STATE_DURATION[(int)m_state])
        {
          SetState(State.FINGER_UP);
        }
        break;
    }
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      return Type.CLICK_INDICATOR;
    }
  }

  public void Bind()
  {
    Utils.BindComponent<UISprite>(ref m_fingerDown, "FingerDown", transform);
    Utils.BindComponent<UISprite>(ref m_fingerUp, "FingerUp", transform);
    Utils.BindComponent<UISprite>(ref m_highlight, "Highlight", transform);
  }

  private void UpdateHighlightAnimation()
  {
    // The ring is inactive outside a press, so most calls return here.
    if (m_highlight.gameObject.activeSelf == false)
    {
      return;
    }

    // The ring grows from 0.01 to 1.5 and fades from alpha 1 to 0 over 0.75 s. The timer advances
    // after this, so the first frame of a press shows the start values.
    m_highlight.transform.localScale = Vector3.one * Easing.Apply(HIGHLIGHT_ANIMATION_START_SCALE, HIGHLIGHT_ANIMATION_END_SCALE, m_highlightTimer, HIGHLIGHT_ANIMATION_DURATION, EasingType.OUT_QUADRATIC);
    m_highlight.alpha = Easing.Apply(1.0f, 0.0f, m_highlightTimer, HIGHLIGHT_ANIMATION_DURATION, EasingType.OUT_QUADRATIC);

    m_highlightTimer += Time.unscaledDeltaTime;
    // Hiding the ring after 0.75 s makes later calls return early until the next FINGER_DOWN turns
    // it back on. FINGER_DOWN lasts 1.25 s, so the ring is gone before the finger lifts.
    if (m_highlightTimer >= HIGHLIGHT_ANIMATION_DURATION)
    {
      m_highlight.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Every state change zeroes m_timer. The cases set which sprites are visible; FINGER_DOWN_DELAY
  /// leaves the ring's active flag as it is.
  /// </summary>
  private void SetState(State state)
  {
    m_state = state;
    m_timer = 0.0f;

    switch (m_state)
    {
      case State.INITIAL:
        m_fingerUp.gameObject.SetActive(false);
        m_fingerDown.gameObject.SetActive(true);
        m_highlight.gameObject.SetActive(false);
        // INITIAL shows the finger pressed with no ring, and it clears the ring timer for the
        // first press.
        m_highlightTimer = 0.0f;
        break;
      case State.FINGER_UP:
        m_fingerUp.gameObject.SetActive(true);
        m_fingerDown.gameObject.SetActive(false);
        m_highlight.gameObject.SetActive(false);
        break;
      case State.FINGER_DOWN:
        m_fingerUp.gameObject.SetActive(false);
        m_fingerDown.gameObject.SetActive(true);
        m_highlight.gameObject.SetActive(true);
        m_highlightTimer = 0.0f;
        
        // The sound is posted on this element's GameObject, once for every press.
        Fabric.EventManager.Instance.PostEvent(TAP_SOUND_EFFECT, EventAction.PlaySound, gameObject);
        break;
      case State.FINGER_DOWN_DELAY:
        m_fingerUp.gameObject.SetActive(false);
        m_fingerDown.gameObject.SetActive(true);
        break;
    }
  }

  /// <summary>
  /// The integer values index STATE_DURATION.
  /// </summary>
  private enum  State
  {
    INITIAL,
    FINGER_UP,
    FINGER_DOWN,
    FINGER_DOWN_DELAY
  }
}

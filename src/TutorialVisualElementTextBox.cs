/*
 * Shows a localized tutorial message in a box prefab, with an optional tap-to-continue prompt.
 * Bind looks up the text label, the continue label and its background, the background collider
 * object, and the first Collider in the hierarchy. Init builds coloured text from a string ID,
 * resets the prompt and sets which colliders are active. AnimateEnter and AnimateExit scale the
 * whole box in and out by progress. AnimateShow fades the prompt in after a short delay, then
 * pulses its scale on a repeating cycle.
 */
using Fabric;
using System;
using UnityEngine;

public class TutorialVisualElementTextBox : TutorialVisualElement
{
  private static readonly Color32 TEXT_NORMAL_COLOR = new Color32(30, 65, 93, 255); // #1E415D
  private static readonly Color32 TEXT_HIGHLIGHT_COLOR = new Color32(4, 190, 255, 255); // #04BEFF

  private const float ANIMATION_START_SCALE = 0.01f;
  private const float ANIMATION_END_SCALE = 1.0f;

  /// <summary>
  /// The prompt starts fading in 0.15 s after Init, with a SmoothDamp smoothing time of 0.15 s.
  /// </summary>
  private const float CONTINUE_LABEL_APPEAR_DELAY = 0.15f;
  private const float CONTINUE_LABEL_APPEAR_DURATION = 0.15f;

  /// <summary>
  /// From 3 s onward, the prompt pulses to 1.05× scale for 0.5 s out of every 2.5 s.
  /// </summary>
  private const float CONTINUE_LABEL_PULSE_DELAY = 3.0f;
  private const float CONTINUE_LABEL_PULSE_SCALE = 1.05f;
  private const float CONTINUE_LABEL_PULSE_DURATION = 0.5f;
  private const float CONTINUE_LABEL_PULSE_CYCLE_TIME = 2.5f;

  private const string PREFAB_PATH = "Prefabs/UI/Tutorial/TutorialVisualTextBox";

  private TutorialVisualElementTextBoxProperties m_properties;

  private float m_timer;

  private UILabel m_label;

  private GameObject m_backgroundCollider;
  private UISprite m_continueBackground;
  private UILabel m_continueLabel;
  /// <summary>
  /// Velocity state that SmoothDamp carries between calls. Init zeroes it so a reused box starts
  /// its fade from rest.
  /// </summary>
  private float m_continueLabelAppearVelocity;

  private Collider m_collider;

  public static TutorialVisualElementTextBox Create(Transform parent)
  {
    GameObject elementObject = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
    elementObject.transform.parent = parent;
    elementObject.transform.localPosition = Vector3.zero;
    elementObject.transform.localScale = Vector3.one;

    TutorialVisualElementTextBox element = elementObject.AddComponent<TutorialVisualElementTextBox>();
    element.Bind();

    return element;
  }

  public override void Init(TutorialVisualElementProperties props, bool animateEnter)
  {
    TutorialVisualElementTextBoxProperties properties = props as TutorialVisualElementTextBoxProperties;
    if (properties == null)
    {
      return;
    }

    m_properties = properties;
    base.Init(props, animateEnter);
    TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    // With animateEnter set, the box starts at 0.01 scale so AnimateEnter can grow it. Otherwise
    // it appears at full size at once.
    transform.localScale = Vector3.one * (animateEnter ? ANIMATION_START_SCALE : ANIMATION_END_SCALE);

    string text = StringManager.Instance.GetString(m_properties.stringID);
    // Braces in the localized string mark highlighted words. Each brace becomes [-] to close the
    // current colour, followed by the new colour tag. For example, "Tap {Play}" becomes "[N]Tap
    // [-][H]Play[-][N][-]", where N and H are the normal and highlight colour codes. The inserted
    // markup contains no braces, so the second Replace cannot touch the first one's output.
    text = text.Replace("{", "[-][" + NGUIText.EncodeColor(TEXT_HIGHLIGHT_COLOR) + "]");
    text = text.Replace("}", "[-][" + NGUIText.EncodeColor(TEXT_NORMAL_COLOR) + "]");
    m_label.text = string.Format("[{0}]{1}[-]", NGUIText.EncodeColor(TEXT_NORMAL_COLOR), text);

    //set timer before continue label to 0
    m_timer = 0.0f;

    //reset continue label
    m_continueLabelAppearVelocity = 0.0f;
    // The prompt starts invisible at unit scale, so its fade and pulse begin from a known state
    // even when the box is reused.
    m_continueLabel.alpha = 0;
    m_continueLabel.transform.localScale = Vector3.one;
    m_continueBackground.alpha = 0;
    m_continueBackground.transform.localScale = Vector3.one;

    //hide or show continue label
    m_continueLabel.gameObject.SetActive(m_properties.tapToContinue);
    m_continueBackground.gameObject.SetActive(m_properties.tapToContinue);


    //hide or show collider
    m_collider.enabled = m_properties.collider;
    // The full-screen background collider exists only with tapToContinue, independent of the box's
    // own collider flag.
    m_backgroundCollider.SetActive(m_properties.tapToContinue);
  }

  public override void AnimateEnter(float progress)
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }

    // Progress is passed as time with a duration of 1 (ANIMATION_END_SCALE doubles as the
    // duration), so it is expected to run from 0 to 1. OUT_BACK overshoots past full size before
    // settling; the exit uses OUT_CUBIC from 1 down to 0.01.
    transform.localScale = Vector3.one * Easing.Apply(ANIMATION_START_SCALE, ANIMATION_END_SCALE, progress, ANIMATION_END_SCALE, EasingType.OUT_BACK);
  }

  public override void AnimateExit(float progress)
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }

    transform.localScale = Vector3.one * Easing.Apply(ANIMATION_END_SCALE, ANIMATION_START_SCALE, progress, ANIMATION_END_SCALE, EasingType.OUT_CUBIC);
  }

  public override void AnimateShow()
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }
    
    // Unscaled time keeps the prompt animating while the game is paused.
    m_timer += Time.unscaledDeltaTime;

    if (m_timer >= CONTINUE_LABEL_APPEAR_DELAY)
    {
      // SmoothDamp moves alpha toward 1 with no speed cap. The background copies that alpha so
      // both fade together.
      m_continueLabel.alpha = Mathf.SmoothDamp(m_continueLabel.alpha, 1.0f, ref m_continueLabelAppearVelocity, CONTINUE_LABEL_APPEAR_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);
      m_continueBackground.alpha = m_continueLabel.alpha;
    }

    if (m_timer >= CONTINUE_LABEL_PULSE_DELAY)
    {
      
      // For example, m_timer 5.6 gives t = (5.6 − 3) % 2.5 = 0.1, inside the 0.5 s pulse window,
      // while m_timer 4.0 gives t = 1.0, outside it.
      float t = (m_timer - CONTINUE_LABEL_PULSE_DELAY) % CONTINUE_LABEL_PULSE_CYCLE_TIME;
      m_continueLabel.transform.localScale = Vector3.one * Pulse.Apply(1.0f, CONTINUE_LABEL_PULSE_SCALE, t, CONTINUE_LABEL_PULSE_DURATION, PulseType.SINE, PulseMode.CLAMP);
      // The background gets the same scale as the label, so both pulse as one.
      m_continueBackground.transform.localScale = Vector3.one * Pulse.Apply(1.0f, CONTINUE_LABEL_PULSE_SCALE, t, CONTINUE_LABEL_PULSE_DURATION, PulseType.SINE, PulseMode.CLAMP);
    }
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      return Type.TEXT_BOX;
    }
  }

  public void Bind()
  {
    Utils.BindComponent<UILabel>(ref m_label, "TextLabel", transform);
    Utils.BindComponent<UILabel>(ref m_continueLabel, "ContinueLabel", transform);
    Utils.BindComponent<UISprite>(ref m_continueBackground, "ContinueBackground", transform);
    Utils.BindGameObject(ref m_backgroundCollider, "BackgroundCollider", transform);

    // The true argument also searches inactive children, so the collider is found even when its
    // object is disabled.
    m_collider = GetComponentInChildren<Collider>(true);

    // Flags the label so NGUI rebuilds its geometry.
    m_label.MarkAsChanged();
  }
}

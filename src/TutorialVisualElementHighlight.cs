/*
 * Pulses the alpha of a highlight sprite over a located target. Create instantiates the prefab and
 * binds the "Highlight" child sprite. Init stores the properties, scales that sprite, positions
 * the element and resets the pulse timer. AnimateEnter, AnimateExit and AnimateShow each re-track
 * the locator when trackLocator is set and advance the same pulse. The sprite therefore keeps
 * pulsing through entry and exit instead of fading.
 */
using Fabric;
using System;
using UnityEngine;

public class TutorialVisualElementHighlight : TutorialVisualElement
{
  private const float PULSE_ALPHA_MIN = 0.25f;
  private const float PULSE_ALPHA_MAX = 1.0f;

  private const string PREFAB_PATH = "Prefabs/UI/Tutorial/TutorialVisualHighlight";

  private TutorialVisualElementHighlightProperties m_properties;

  private float m_timer;

  private UISprite m_highlight;

  public static TutorialVisualElementHighlight Create(Transform parent)
  {
    GameObject elementObject = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
    elementObject.transform.parent = parent;
    elementObject.transform.localPosition = Vector3.zero;
    elementObject.transform.localScale = Vector3.one;

    TutorialVisualElementHighlight element = elementObject.AddComponent<TutorialVisualElementHighlight>();
    element.Bind();

    return element;
  }

  public override void Init(TutorialVisualElementProperties props, bool animateEnter)
  {
    TutorialVisualElementHighlightProperties properties = props as TutorialVisualElementHighlightProperties;
    if (properties == null)
    {
      return;
    }

    m_properties = properties;
    base.Init(props, animateEnter);
    // The configured scale goes on the child sprite, not on the element's own transform.
    m_highlight.transform.localScale = Vector3.one * m_properties.scale;
    TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);

    // Resetting the timer makes every Init start the pulse at the same phase, which pulseOffset
    // alone decides.
    m_timer = 0;
  }

  public override void AnimateEnter(float progress)
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }

    UpdateAnimation();
  }

  public override void AnimateExit(float progress)
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }

    UpdateAnimation();
  }

  public override void AnimateShow()
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }

    UpdateAnimation();
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      // The factory builds this class for HIGHLIGHT.
      return Type.HIGHLIGHT;
    }
  }

  public void Bind()
  {
    Utils.BindComponent<UISprite>(ref m_highlight, "Highlight", transform);
  }

  private void UpdateAnimation()
  {
    // Unscaled time keeps the pulse running while game time is paused.
    m_timer += Time.unscaledDeltaTime;
    // Alpha swings between 0.25 and 1.0 in a sine shape, ping-ponging with period pulseDuration.
    // Adding pulseOffset shifts the phase, so highlights with different offsets pulse out of step.
    m_highlight.alpha = Pulse.Apply(PULSE_ALPHA_MIN, PULSE_ALPHA_MAX, m_timer + m_properties.pulseOffset, m_properties.pulseDuration, PulseType.SINE, PulseMode.PING_PONG);
  }
}

/*
 * Shows an arbitrary prefab, named in the properties, as a tutorial element. Create makes an empty
 * GameObject that holds this component. Init positions it with TrackLocator, destroys the visual
 * from any earlier Init, then instantiates the prefab at prefabPath as a child at the local
 * origin. Enter, exit and show only re-track the locator when trackLocator is set.
 */
using System;
using UnityEngine;

public class TutorialVisualElementGeneric : TutorialVisualElement
{
  private const float ANIMATION_START_SCALE = 0.01f;
  private const float ANIMATION_END_SCALE = 1.0f;

  private TutorialVisualElementGenericProperties m_properties;

  private GameObject m_visual;

  public static TutorialVisualElementGeneric Create(Transform parent)
  {
    GameObject elementObject = new GameObject("TutorialVisualGeneric");
    elementObject.transform.parent = parent;
    elementObject.transform.localPosition = Vector3.zero;
    elementObject.transform.localScale = Vector3.one;

    TutorialVisualElementGeneric element = elementObject.AddComponent<TutorialVisualElementGeneric>();
    element.Bind();

    return element;
  }

  public override void Init(TutorialVisualElementProperties props, bool animateEnter)
  {
    TutorialVisualElementGenericProperties properties = props as TutorialVisualElementGenericProperties;
    if (properties == null)
    {
      return;
    }

    m_properties = properties;
    base.Init(props, animateEnter);
    TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);

    // Destroying the previous visual stops prefabs from piling up when Init runs again on the same
    // element.
    if (m_visual != null)
    {
      Destroy(m_visual);
    }

    m_visual = GameObject.Instantiate(Utils.GetResource(m_properties.prefabPath) as GameObject) as GameObject;
    m_visual.transform.parent = transform;
    m_visual.transform.localPosition = Vector3.zero;
    m_visual.transform.localScale = Vector3.one;
  }

  public override void AnimateEnter(float progress)
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }

    // Scale stays at one whatever the progress, so this element appears and disappears without a
    // scale animation.
    transform.localScale = Vector3.one;
  }

  public override void AnimateExit(float progress)
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }

    transform.localScale = Vector3.one;
  }

  public override void AnimateShow()
  {
    if (m_properties.trackLocator)
    {
      TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
    }
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      return Type.GENERIC;
    }
  }

  /// <summary>
  /// There are no child components to look up, because the visual is created in Init.
  /// </summary>
  public void Bind()
  {
    
  }
}

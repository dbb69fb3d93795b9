/*
 * Holds a click indicator's settings. The parameterless constructor builds defaults with locator
 * tracking off, while the XML constructor reads a "flip" flag, false by default, on top of the
 * base attributes.
 */
using System;
using System.Xml;
using UnityEngine;

public class TutorialVisualElementClickIndicatorProperties : TutorialVisualElementProperties
{
  private bool m_flip;

  public TutorialVisualElementClickIndicatorProperties()
  {
    m_trackLocator = false;
    m_flip = false;
  }

  public TutorialVisualElementClickIndicatorProperties(XmlNode xml) : base(xml)
  {
    m_flip = XMLHelper.GetAttributeBool(xml, "flip", false);
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      return TutorialVisualElement.Type.CLICK_INDICATOR;
    }
  }

  public bool flip
  {
    get
    {
      return m_flip;
    }
  }
}

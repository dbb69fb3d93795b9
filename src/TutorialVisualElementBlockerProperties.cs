/*
 * Reads a blocker element's settings from an XML node: the shared locator attributes, plus a
 * rectangle from the "rect" attribute, which is Rect.zero when the attribute is absent.
 */
using System;
using System.Xml;
using UnityEngine;

public class TutorialVisualElementBlockerProperties : TutorialVisualElementProperties
{
  private Rect m_rect;

  public TutorialVisualElementBlockerProperties(XmlNode xml) : base(xml)
  {
    m_rect = XMLHelper.GetAttributeRect(xml, "rect", Rect.zero);
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      return TutorialVisualElement.Type.BLOCKER;
    }
  }

  public Rect rect
  {
    get
    {
      return m_rect;
    }
  }
}

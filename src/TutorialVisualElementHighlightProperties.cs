/*
 * Reads a highlight's settings from XML on top of the shared locator attributes. These are a
 * sprite scale (default 1), a pulse duration in seconds (default 2) and a pulse phase offset in
 * seconds (default 0), all used by TutorialVisualElementHighlight.
 */
using System;
using System.Xml;
using UnityEngine;

public class TutorialVisualElementHighlightProperties : TutorialVisualElementProperties
{
  private float m_scale;
  private float m_pulseDuration;
  private float m_pulseOffset;

  public TutorialVisualElementHighlightProperties(XmlNode xml) : base(xml)
  {
    m_scale = XMLHelper.GetAttributeFloat(xml, "scale", 1.0f);
    m_pulseDuration = XMLHelper.GetAttributeFloat(xml, "pulseDuration", 2.0f);
    m_pulseOffset = XMLHelper.GetAttributeFloat(xml, "pulseOffset", 0.0f);
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      return TutorialVisualElement.Type.HIGHLIGHT;
    }
  }

  public float scale
  {
    get
    {
      return m_scale;
    }
  }

  public float pulseDuration
  {
    get
    {
      return m_pulseDuration;
    }
  }

  public float pulseOffset
  {
    get
    {
      return m_pulseOffset;
    }
  }
}

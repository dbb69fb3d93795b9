/*
 * Reads a text box's settings from XML. "stringID" is the localization key and is empty by
 * default. "tapToContinue" shows the continue prompt and the background collider. "collider"
 * enables the box's own collider. Both flags default to false.
 */
using System;
using System.Xml;
using UnityEngine;

public class TutorialVisualElementTextBoxProperties : TutorialVisualElementProperties
{
  private string m_stringID;
  private bool m_tapToContinue;
  private bool m_collider;

  public TutorialVisualElementTextBoxProperties(XmlNode xml) : base(xml)
  {
    m_stringID = XMLHelper.GetAttributeString(xml, "stringID", string.Empty);
    m_tapToContinue = XMLHelper.GetAttributeBool(xml, "tapToContinue", false);
    m_collider = XMLHelper.GetAttributeBool(xml, "collider", false);
  }

  public string stringID
  {
    get
    {
      return m_stringID;
    }
  }

  public bool tapToContinue
  {
    get
    {
      return m_tapToContinue;
    }
  }

  public bool collider
  {
    get
    {
      return m_collider;
    }
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      return TutorialVisualElement.Type.TEXT_BOX;
    }
  }
}

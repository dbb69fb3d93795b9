/*
 * Reads a generic element's settings from XML, adding the prefab resource path from the "prefab"
 * attribute. The path is empty when absent, and TutorialVisualElementGeneric.Init instantiates it.
 */
using System;
using System.Xml;
using UnityEngine;

public class TutorialVisualElementGenericProperties : TutorialVisualElementProperties
{
  private string m_prefabPath;

  public TutorialVisualElementGenericProperties(XmlNode xml) : base(xml)
  {
    m_prefabPath = XMLHelper.GetAttributeString(xml, "prefab", string.Empty);
  }

  public string prefabPath
  {
    get
    {
      return m_prefabPath;
    }
  }

  public override TutorialVisualElement.Type type
  {
    get
    {
      return TutorialVisualElement.Type.GENERIC;
    }
  }
}

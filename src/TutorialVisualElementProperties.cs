/*
 * Base for every element's settings, describing where the element attaches. It holds a locator
 * name and type, whether to keep following the locator after Init, and the offset and rotation
 * used when tracking. The XML constructor reads these from attributes with defaults, and the
 * parameterless one sets the same defaults for properties built in code. Subclasses add their own
 * fields and report their element type.
 */
using System;
using System.Xml;
using UnityEngine;

public abstract class TutorialVisualElementProperties
{
  protected TutorialVisualElement.Type m_type;
  protected string m_locatorName;
  protected TutorialVisualElement.LocatorType m_locatorType;
  protected bool m_trackLocator;
  protected Vector3 m_offset;
  protected Quaternion m_rotation;

  public TutorialVisualElementProperties()
  {
    m_locatorName = string.Empty;
    m_locatorType = TutorialVisualElement.LocatorType.UI;
    m_trackLocator = true;
    m_offset = Vector3.zero;
    m_rotation = Quaternion.identity;
  }

  public TutorialVisualElementProperties(XmlNode xml)
  {
    m_locatorName = XMLHelper.GetAttributeString(xml, "locator", string.Empty);
    // The text defaults to "ui", which matches LocatorType.UI in the parameterless constructor.
    m_locatorType = TutorialVisualElement.ParseLocatorType(XMLHelper.GetAttributeString(xml, "locatorType", "ui"));
    m_trackLocator = XMLHelper.GetAttributeBool(xml, "trackLocator", true);
    m_offset = XMLHelper.GetAttributeVector3(xml, "offset", Vector3.zero);
    // Only one angle is read, in degrees, about the z axis. For example, rotation="90" gives
    // Quaternion.Euler(0, 0, 90).
    m_rotation = Quaternion.Euler(0.0f, 0.0f, XMLHelper.GetAttributeFloat(xml, "rotation", 0.0f));
  }

  public string locatorName
  {
    get
    {
      return m_locatorName;
    }
  }

  public TutorialVisualElement.LocatorType locatorType
  {
    get
    {
      return m_locatorType;
    }
  }

  public bool trackLocator
  {
    get
    {
      return m_trackLocator;
    }
  }

  public Vector3 offset
  {
    get
    {
      return m_offset;
    }
  }

  public Quaternion rotation
  {
    get
    {
      return m_rotation;
    }
  }

  public abstract TutorialVisualElement.Type type
  {
    get;
  }
}

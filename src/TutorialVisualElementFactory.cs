/*
 * Maps tutorial element kinds to concrete classes in two steps. GetProperties turns an XML node
 * into the matching properties object, and Create builds the matching scene component under a
 * parent transform. Both switches return null for any type they do not list, so both need a new
 * case whenever a type is added.
 */
using System;
using System.Xml;
using UnityEngine;

public class TutorialVisualElementFactory
{
  public static TutorialVisualElementProperties GetProperties(XmlNode xml)
  {
    // The node's tag name, not an attribute, selects the properties class. Any type outside the
    // six cases yields null, which callers must check.
    switch (TutorialVisualElement.ParseType(xml.Name))
    {
      case TutorialVisualElement.Type.TEXT_BOX:
        return new TutorialVisualElementTextBoxProperties(xml);
      case TutorialVisualElement.Type.CLICK_INDICATOR:
        return new TutorialVisualElementClickIndicatorProperties(xml);
      case TutorialVisualElement.Type.ARROW:
        return new TutorialVisualElementArrowProperties(xml);
      case TutorialVisualElement.Type.HIGHLIGHT:
        return new TutorialVisualElementHighlightProperties(xml);
      case TutorialVisualElement.Type.GENERIC:
        return new TutorialVisualElementGenericProperties(xml);
      case TutorialVisualElement.Type.BLOCKER:
        return new TutorialVisualElementBlockerProperties(xml);
      default:
        return null;
    }
  }

  public static TutorialVisualElement Create(TutorialVisualElement.Type type, Transform parent)
  {
    // Passing a properties object's type here builds the element that accepts that object in Init.
    switch (type)
    {
      case TutorialVisualElement.Type.TEXT_BOX:
        return TutorialVisualElementTextBox.Create(parent);
      case TutorialVisualElement.Type.CLICK_INDICATOR:
        return TutorialVisualElementClickIndicator.Create(parent);
      case TutorialVisualElement.Type.ARROW:
        return TutorialVisualElementArrow.Create(parent);
      case TutorialVisualElement.Type.HIGHLIGHT:
        return TutorialVisualElementHighlight.Create(parent);
      case TutorialVisualElement.Type.GENERIC:
        return TutorialVisualElementGeneric.Create(parent);
      case TutorialVisualElement.Type.BLOCKER:
        return TutorialVisualElementBlocker.Create(parent);
      default:
        return null;
    }
  }
}

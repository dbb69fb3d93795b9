/*
 * Arrow element properties: passes the XML node to the base constructor and reports the ARROW
 * type.
 */
using System.Xml;
using UnityEngine;

public class TutorialVisualElementArrowProperties : TutorialVisualElementProperties {
	// C-tors
	public TutorialVisualElementArrowProperties(XmlNode xml) : base(xml) {

	}

	// Properties
	public override TutorialVisualElement.Type type {
		get {
			return TutorialVisualElement.Type.ARROW;
		}
	}
}

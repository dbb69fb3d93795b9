using UnityEngine;
using System.Xml;

/// <summary>
/// Always matches; use it for steps with no precondition.
/// </summary>
public class GameConditionTrue : GameConditionBase
{
	public GameConditionTrue(XmlNode xml) : base(xml) {}

	// Get the type of condition (useful for derived classes that can have C# classes nested)
	public override string GetTypeString() {
		return "true";
	}
	
	public override bool IsMatched() {
		return true;
	}
}

using UnityEngine;
using System.Xml;

/// <summary>
/// Matches on any key, mouse click or new touch once a short delay after activation has passed.
/// </summary>
public class GameConditionTapAnywhere : GameConditionBase
{
	private const float TIME_THRESHOLD = 0.75f;	// Ignore input until X seconds have passed since activation
												//		 Avoid still-held down touch input from previous controls (i.e. button that triggered the activation)
	private float m_activationTime = 0f;		
	
	public GameConditionTapAnywhere(XmlNode xml) : base(xml) {	}

	// Get the type of condition (useful for derived classes that can have C# classes nested)
	public override string GetTypeString() {
		return "tapanywhere";
	}

	public override void Activate() {
		base.Activate();
		// Unscaled real time, so the delay still runs while the game is paused or slowed.
		m_activationTime = Time.realtimeSinceStartup;
	}
	
	// Don't evaluate the condition to true if TIME_THRESHOLD hasn't passed
	public override bool IsMatched() {
		// Ignore input until X seconds have passed since activation
		if(Time.realtimeSinceStartup - m_activationTime < TIME_THRESHOLD) return false;
		
		// Any key pressed this frame?
		if(Input.anyKeyDown || Input.GetMouseButtonDown(0)) return true;
		
		// Any single touch this frame?
		if(Input.touchCount > 0) {
			for(int i = 0; i < Input.touches.Length; i++) {
				// Only touches that began this frame count, so a finger already held down is
				// ignored.
				if(Input.touches[i].phase == TouchPhase.Began) return true;
			}

			return false;
		}	

		return false;
	}
}

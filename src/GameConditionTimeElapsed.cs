/*
 * Matches once enough seconds have accumulated while the condition is in the ACTIVE state. Time is
 * summed from the dt values passed to Update and reset on every state change.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GameConditionTimeElapsed : GameConditionBase
{
	private float m_duration = 0f;
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"duration", true}
	};
	
	private float m_timer = 0f;

	public GameConditionTimeElapsed(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		// The "duration" attribute is required. A duration of 0 matches immediately, even before
		// activation.
		m_duration = XMLHelper.GetAttributeFloat(xml, "duration", 0f);
	}

	public override string GetTypeString() {
		return "timeelapsed";
	}

	public override void Update(float dt)
	{
		base.Update(dt);
		
		switch(m_state) {
			case State.INITIAL: {} break;
			case State.ACTIVE: {
				m_timer += dt;
			} break;
		}
	}
	
	
	protected override void SetState(State state) {
		base.SetState(state);
		// Resetting on each state change means re-entering ACTIVE restarts the count from zero.
		m_timer = 0f;
	}

	public override bool IsMatched() {
		return m_timer >= m_duration;
	}
}

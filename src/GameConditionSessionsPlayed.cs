using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Passes on the total session count, or in RELATIVE mode on sessions played since activation.
/// </summary>
public class GameConditionSessionsPlayed : GameConditionBase
{
	private enum Mode {
		ABSOLUTE,	// Only the specified number of absolute sessions played. NOTE: Not supported by virtual profiles, see notes in Profile.
		RELATIVE	// Completed when any new session is played
	};
	
	private Mode m_mode = Mode.ABSOLUTE;
	private int m_required = 0;
	private int m_current = 0;
	private int m_profileCurrent = 0;
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"required", false},
		{"mode", false}
	};
	
	public GameConditionSessionsPlayed(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		// Case-insensitive; an unknown mode name throws here.
		m_mode = (Mode)System.Enum.Parse(typeof(Mode), XMLHelper.GetAttributeString(xml, "mode", Mode.ABSOLUTE.ToString()), true);
		m_required = XMLHelper.GetAttributeInt(xml, "required", 0);
		m_current = 0;
		// Baseline taken at construction and again on Activate, so RELATIVE counts from
		// activation.
		m_profileCurrent = Profile.Instance.meta.sessions;
	}
	
	public override string GetTypeString() {
		return "sessionsplayed";
	}
	
	public override void Activate() {
		base.Activate();
		m_profileCurrent = Profile.Instance.meta.sessions;
	}
	
	public override bool IsMatched() {
		// In RELATIVE mode just check how many sessions we've played since the condition was activated
		if(m_mode == Mode.RELATIVE) {
			int value = Profile.Instance.meta.sessions - m_profileCurrent;
			// Moves the baseline on every call so each new session is added once. Example:
			// baseline 3, now 5 adds 2.
			m_profileCurrent = Profile.Instance.meta.sessions;
			// A drop in the profile count, such as a reset, never lowers progress.
			if (value > 0) {
				m_current += value;
			}
		} else {
			// Use absolute profile sessions counter
			m_current = Profile.Instance.meta.sessions;
		}

		return m_current >= m_required;
	}
	
	public override void SetEntry(ConditionEntry entry) {
		if(entry != null && entry.type == GetTypeString()) {
			// Restored progress in ABSOLUTE mode is overwritten on the next IsMatched.
			m_current = int.Parse(entry.param, CultureInfo.InvariantCulture);
		}
	}
	
	public override ConditionEntry GetEntry() {
		return new ConditionEntry(GetTypeString(), m_current.ToString());
	}

	public override float GetRequiredCompletion() {
		return m_required;
	}

	public override float GetCurrentCompletion() {
		return m_current;
	}
}

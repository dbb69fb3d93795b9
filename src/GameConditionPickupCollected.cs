/*
 * Counts pickup-collected events whose pickup id contains the configured id, or every pickup when
 * no id is given. It matches once the count reaches the required number. The count also serves as
 * completion progress and can be stored and restored through GetEntry and SetEntry.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

public class GameConditionPickupCollected : GameConditionEventListener
{
	private string m_id = string.Empty;		// Empty string for any pickupID
	private int m_required = 0;
	private int m_current = 0;
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"id", false},
		{"required", false}
	};

	public GameConditionPickupCollected(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
		m_required = XMLHelper.GetAttributeInt(xml, "required", 0);
		m_current = 0;
	}
	
	public override string GetTypeString() {
		return "pickupcollected";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnPickupCollected += OnPickupCollected;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnPickupCollected -= OnPickupCollected;
	}
	
	private void OnPickupCollected(Pickup pickup, Pet pet) {
		// Contains is a substring test, so an id of "gem" also counts "gem_big". With required 0,
		// the first counted pickup matches.
		if(string.IsNullOrEmpty(m_id) || pickup.id.Contains(m_id)) {
			m_current++;
			if(m_current >= m_required) {
				m_matched = true;
			}
		}
	}
	
	public override void SetEntry(ConditionEntry entry) {
		if(entry != null && entry.type == GetTypeString()) {
			// The parameter is parsed with the invariant culture. An entry of another type is
			// ignored, and a non-numeric parameter makes int.Parse throw.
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

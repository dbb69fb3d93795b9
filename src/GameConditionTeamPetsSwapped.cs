/*
 * Sets the match flag whenever the team pets swapped event fires while subscribed; the event
 * carries no data.
 */
using UnityEngine;
using System.Xml;

public class GameConditionTeamPetsSwapped : GameConditionEventListener
{
	public GameConditionTeamPetsSwapped(XmlNode xml) : base(xml) {}

	public override string GetTypeString() {
		return "teampetsswapped";
	}
	
	protected override void RegisterListeners() {
		EventManager.OnTeamPetsSwapped += OnTeamPetsSwapped;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnTeamPetsSwapped -= OnTeamPetsSwapped;
	}
	
	private void OnTeamPetsSwapped() {
		m_matched = true;
	}	
}

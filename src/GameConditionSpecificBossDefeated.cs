/*
 * Matches when a boss enemy whose id equals the configured id dies in campaign mode.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GameConditionSpecificBossDefeated : GameConditionEventListener
{
	/// <summary>
	/// Compared exactly; unlike the wildcard filters in similar conditions, an empty value here is
	/// not treated as "any".
	/// </summary>
	private string m_id;	// Boss pet has to match this id to complete the condition
	
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool> {
		{"id", false}
	};
	
	public GameConditionSpecificBossDefeated(XmlNode xml) : base(xml) {
		VerifyAttributes(xml, EXPECTED_ATTRIBUTES);
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
	}

	public override string GetTypeString() {
		return "specificbossdefeated";
	}
	
	protected override void RegisterListeners() {
		// Every enemy death arrives here; the boss flag, the id and the level mode are all
		// filtered in the handler.
		EventManager.OnEnemyDied += OnEnemyDied;
	}
	
	protected override void ReleaseListeners() {	
		EventManager.OnEnemyDied -= OnEnemyDied;
	}

	//------------------------------------------------------------------//
	// EVENTS															//
	//------------------------------------------------------------------//
	private void OnEnemyDied(Enemy enemy) {
		// Consider boss killed only on CAMPAIGN mode
		if(enemy.isBoss && enemy.id == m_id && LevelManager.Instance.mode == LevelManager.Mode.CAMPAIGN) {
			// All three tests must hold, so a boss with the same id killed in another mode does
			// not count.
			m_matched = true;
		}
	}
}

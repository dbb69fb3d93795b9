/*
 * Groups the four HUD widgets that track one enemy: health bar, damage counter, elemental
 * indicator and turn counter. Each is created from its prefab as a child of this object. Init must
 * run once before Activate or Deactivate, since it creates the widgets and calls their own Init.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class HUDEnemyElement : MonoBehaviour
{
	private HUDEnemyHealthBar m_healthBar;

	private HUDEnemyDamageCounter m_damageCounter;

	private HUDEnemyElementalIndicator m_elementalIndicator;

	private HUDEnemyTurnCounter m_turnCounter;

	public void Init(int index)
	{
		GameObject gameObject = NGUITools.AddChild(base.gameObject, Utils.GetResource("Prefabs/UI/HUD/HUDEnemyHealthBar", true) as GameObject);
		this.m_healthBar = gameObject.GetComponent<HUDEnemyHealthBar>();
		this.m_healthBar.Init();
		// Uses a two-digit index in the name; for example, index 3 gives HUDEnemyHealthBar03.
		gameObject.name = string.Format("HUDEnemyHealthBar{0:00}", index);
		gameObject = NGUITools.AddChild(base.gameObject, Utils.GetResource("Prefabs/UI/HUD/HUDEnemyDamageCounter", true) as GameObject);
		this.m_damageCounter = gameObject.GetComponent<HUDEnemyDamageCounter>();
		this.m_damageCounter.Init();
		gameObject.name = string.Format("HUDEnemyDamageCounter{0:00}", index);
		gameObject = NGUITools.AddChild(base.gameObject, Utils.GetResource("Prefabs/UI/HUD/HUDEnemyElementalIndicator", true) as GameObject);
		this.m_elementalIndicator = gameObject.GetComponent<HUDEnemyElementalIndicator>();
		this.m_elementalIndicator.Init();
		gameObject.name = string.Format("HUDEnemyElementalIndicator{0:00}", index);
		gameObject = NGUITools.AddChild(base.gameObject, Utils.GetResource("Prefabs/UI/HUD/HUDEnemyTurnCounter", true) as GameObject);
		this.m_turnCounter = gameObject.GetComponent<HUDEnemyTurnCounter>();
		this.m_turnCounter.Init();
		gameObject.name = string.Format("HUDEnemyTurnCounter{0:00}", index);
	}

	public void Activate(Enemy enemy)
	{
		// A null enemy leaves every widget as it was.
		if (enemy != null)
		{
			// Bosses get no health bar from this element; the other three widgets still attach.
			if (!enemy.isBoss)
			{
				this.m_healthBar.Activate(enemy);
			}
			this.m_damageCounter.Activate(enemy);
			this.m_elementalIndicator.Activate(enemy);
			this.m_turnCounter.Activate(enemy);
		}
	}

	public void Deactivate()
	{
		// Deactivate reaches all four widgets, including a health bar never activated for a boss.
		// That bar's Deactivate returns early when it holds no subscriptions.
		this.m_healthBar.Deactivate();
		this.m_damageCounter.Deactivate();
		this.m_elementalIndicator.Deactivate();
		this.m_turnCounter.Deactivate();
	}
}

/*
 * Shows and edits the first enemy in the level editor's current selection. Init binds labels,
 * inputs and pickup widgets by child name, hooks the input handlers and starts in the empty state.
 * Show subscribes to the editor's change event and Hide unsubscribes, so Refresh reruns only while
 * the tab is visible. Refresh rebuilds m_selectedEnemies from the selection, and SetEnemy fills
 * the portrait, stats and pickups from its first entry. Most edit handlers parse the field, call
 * PushUndo, write the first enemy's wave properties and redraw the stats; choosing an enemy ID in
 * the popup applies to every selected enemy.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelEditorTabEnemies : MenuTab {
	/// <summary>
	/// Applied after UpdatePortrait normalizes the model to its collider size.
	/// </summary>
	const float ENEMY_VISUAL_SCALE = 0.18f;
	static readonly Vector3 ENEMY_VISUAL_POS = new Vector3(0, -70, 0);
	/// <summary>
	/// Number of pickup widgets, bound to children named Pickup0 up to Pickup{n-1}; with 1, only
	/// "Pickup0" is bound.
	/// </summary>
	const int PICKUP_ELEMENTS = 1;

	GameObject m_enemySelectedContainer;
	GameObject m_enemyEmptyContainer;

	/// <summary>
	/// Compared in SetEnemy so the model is rebuilt only when a different enemy ID is shown.
	/// </summary>
	string m_currentEnemyID;
	GameObject m_enemyVisual;
	UILabel m_enemyIDLabel;
	UISprite m_portraitBackground;
	GameObject m_enemyBossIndicatorLabel;
	UILabel m_elementalLabel;
	UILabel m_damageLabel;
	UILabel m_hitPointsLabel;
	UIInput m_priorityInput;
	UIInput m_positionXInput;
	UIInput m_positionYInput;
	UIInput m_directionInput;
	UIInput m_attackTotalInput;
	UIInput m_attackOffsetInput;

	LevelEditorPickupElement[] m_pickupElements;

	/// <summary>
	/// Rebuilt by Refresh from the editor selection; only index 0 is displayed, and most handlers
	/// edit only that entry.
	/// </summary>
	List<LevelEditorEnemy> m_selectedEnemies;

	public override void Init() {
		m_selectedEnemies = new List<LevelEditorEnemy>();

		Utils.BindGameObject(ref m_enemySelectedContainer, "EnemySelectedContainer", transform);
		Utils.BindGameObject(ref m_enemyEmptyContainer, "EnemyEmptyContainer", transform);
		Utils.BindComponent<UILabel>(ref m_enemyIDLabel, "EnemyIDLabel", transform);
		Utils.BindGameObject(ref m_enemyBossIndicatorLabel, "EnemyBossIndicatorLabel", transform);
		Utils.BindComponent<UISprite>(ref m_portraitBackground, "PortraitBackground", transform);
		Utils.BindComponent<UILabel>(ref m_elementalLabel, "ElementalValueLabel", transform);
		Utils.BindComponent<UILabel>(ref m_damageLabel, "DamageValueLabel", transform);
		Utils.BindComponent<UILabel>(ref m_hitPointsLabel, "HPValueLabel", transform);
		Utils.BindComponent<UIInput>(ref m_priorityInput, "PriorityInput", transform);
		Utils.BindComponent<UIInput>(ref m_positionXInput, "PositionXInput", transform);
		Utils.BindComponent<UIInput>(ref m_positionYInput, "PositionYInput", transform);
		Utils.BindComponent<UIInput>(ref m_directionInput, "DirectionInput", transform);
		Utils.BindComponent<UIInput>(ref m_attackTotalInput, "AttackTotalInput", transform);
		Utils.BindComponent<UIInput>(ref m_attackOffsetInput, "AttackOffsetInput", transform);

		// Priority and direction also write on every change while focused; their submit handlers
		// additionally redraw and, for priority, normalize.
		m_priorityInput.onSubmit.Add(new EventDelegate(OnPrioritySubmit));
		m_priorityInput.onChange.Add(new EventDelegate(OnPriorityChange));
		m_positionXInput.onSubmit.Add(new EventDelegate(OnPositionXSubmit));
		m_positionYInput.onSubmit.Add(new EventDelegate(OnPositionYSubmit));
		m_directionInput.onSubmit.Add(new EventDelegate(OnDirectionSubmit));
		m_directionInput.onChange.Add(new EventDelegate(OnDirectionChange));
		m_attackTotalInput.onSubmit.Add(new EventDelegate(OnAttackTotalSubmit));
		m_attackOffsetInput.onSubmit.Add(new EventDelegate(OnAttackOffsetSubmit));

		m_pickupElements = new LevelEditorPickupElement[PICKUP_ELEMENTS];
		for(int i = 0; i < m_pickupElements.Length; i++) {
			Utils.BindComponent<LevelEditorPickupElement>(ref m_pickupElements[i], string.Format("Pickup{0}", i), transform);
			m_pickupElements[i].Init(i, OnPickupElementChanged);
		}

		SetEnemy(null);

		// The true argument includes inputs on inactive objects, so fields inside the hidden
		// containers get the component too.
		UIInput[] inputs = GetComponentsInChildren<UIInput>(true);
		foreach(UIInput input in inputs) input.gameObject.AddComponent<SubmitOnDeselect>();
	}

	public override void Show(string param = null) {
		// Paired with the unsubscribe in Hide; Refresh runs before activation so the tab never
		// shows stale data.
		LevelEditor.Instance.onChanged += OnLevelEditorChanged;
		Refresh();
		gameObject.SetActive(true);
	}

	public override void Hide() {
		LevelEditor.Instance.onChanged -= OnLevelEditorChanged;
		gameObject.SetActive(false);
	}

	public override void Refresh() {
		// Clear current selection.
		m_selectedEnemies.Clear();

		// Gather selected enemies.
		foreach(LevelEditorEntity entity in LevelEditor.Instance.selection) {
			// Non-enemy entities are skipped; a selection holding only those shows the empty
			// container.
			if(entity.type == LevelEditorEntity.Type.ENEMY) {
				m_selectedEnemies.Add((LevelEditorEnemy)entity);
			}
		}

		if(m_selectedEnemies.Count > 0) SetEnemy(m_selectedEnemies[0]);
		else SetEnemy(null);
	}

	public override void OnButtonPressed(string name) {
		switch(name) {
			case "EnemySelectionButton":
			case "AddEnemyButton": {
				LevelEditorScreen.Instance.ShowPopup(LevelEditorScreen.Popup.SELECT_ENEMY, OnPopupClosed);
			}break;

			case "OpenEnemyXMLButton": {
				if(m_selectedEnemies.Count > 0) {
					// Joins the Unity data path, "Resources" and the enemy's gameProperties.path,
					// then turns every slash into a backslash before handing it to Process.Start.
					string path = string.Format("{0}/Resources/{1}", Application.dataPath, m_selectedEnemies[0].gameProperties.path);
					path = path.Replace("/", "\\");
					System.Diagnostics.Process.Start(path);
				}
			}break;

			case "ResetEnemyButton": {
				if(m_selectedEnemies.Count > 0) {
					// Resets attack direction and offset to 0, the attack total to the enemy's
					// game default, and clears pickups; priority and position are left as they
					// are.
					LevelEditor.Instance.PushUndo();
					m_selectedEnemies[0].waveProperties.attackDirection = 0;
					m_selectedEnemies[0].waveProperties.attackTotal = m_selectedEnemies[0].gameProperties.attackTotal;
					m_selectedEnemies[0].waveProperties.attackOffset = 0;
					m_selectedEnemies[0].waveProperties.pickups.Clear();
					Refresh();
				}
			}break;
		}
	}

	void OnLevelEditorChanged() {
		// Refreshes only when the left button is up, or during a move drag whose rect is longer
		// than 0.05; a press with a drag rect of (0.03, 0.04), magnitude 0.05, does not refresh.
		if(!Input.GetMouseButton(0) || (LevelEditor.Instance.dragMode == LevelEditor.DragMode.MOVE && LevelEditor.Instance.dragRect.size.magnitude > 0.05f)) {
			Refresh();
		}
	}

	void OnPopupClosed(bool canceled, string[] param) {
		if(!canceled && param != null && param.Length > 0) {
			LevelEditor.Instance.PushUndo();

			// With no enemy selected a new enemy with ID param[0] is added at the origin;
			// otherwise every selected enemy takes the new ID and the first is redisplayed, which
			// reloads its portrait.
			if(m_selectedEnemies.Count <= 0) {
				LevelEditor.Instance.AddEnemy(new WaveEnemyProperties(param[0], Vector2.zero, 999, -1, 0, 0, null), Vector3.zero, true, false, true);
			} else {
				foreach(LevelEditorEnemy selectedEnemy in m_selectedEnemies) {
					if(selectedEnemy.id != param[0]) {
						selectedEnemy.id = param[0];
					}
				}
				SetEnemy(m_selectedEnemies[0]);
			}
		}
	}

	/// <summary>
	/// Rebuilds the whole pickup list from the widgets: each entry takes its widget's ID, and only
	/// the changed index uses the passed probability instead of the widget's value.
	/// </summary>
	void OnPickupElementChanged(LevelEditorPickupElement element, int index, string id, float probability) {
		if(m_selectedEnemies.Count > 0) {
			LevelEditor.Instance.PushUndo();
			m_selectedEnemies[0].waveProperties.pickups = new List<WavePickupProperties>();
			for(int i = 0; i < m_pickupElements.Length; i++) {
				m_selectedEnemies[0].waveProperties.pickups.Add(new WavePickupProperties(m_pickupElements[i].id, (i == index) ? probability : m_pickupElements[i].probability));
			}
		}
	}

	void SetEnemy(LevelEditorEnemy enemy) {
		if(enemy == null) {
			m_currentEnemyID = string.Empty;
			m_enemySelectedContainer.SetActive(false);
			m_enemyEmptyContainer.SetActive(true);
			return;
		}

		// The portrait is rebuilt only when the ID changes; stats and pickups are refreshed every
		// time.
		if(enemy.id != m_currentEnemyID) UpdatePortrait(enemy);
		UpdateStats(enemy);
		UpdatePickups(enemy);

		m_currentEnemyID = enemy.id;
		m_enemySelectedContainer.SetActive(true);
		m_enemyEmptyContainer.SetActive(false);
	}

	void UpdatePortrait(LevelEditorEnemy enemy) {
		m_enemyIDLabel.text = enemy.gameProperties.id;
		m_enemyBossIndicatorLabel.SetActive(enemy.gameProperties.type != Enemy.Type.NORMAL);
		// ELEMENTAL_COLORS is indexed directly by the enemy's elemental type.
		m_portraitBackground.color = LevelEditorEnemy.ELEMENTAL_COLORS[enemy.gameProperties.elementalType];

		// Load the enemy model.
		if(m_enemyVisual != null) Destroy(m_enemyVisual);
		// The previous model is destroyed first, so only one visual sits under the container.
		m_enemyVisual = (GameObject)Instantiate(Resources.Load(enemy.gameProperties.resources.model));
		m_enemyVisual.transform.parent = m_enemySelectedContainer.transform;
		m_enemyVisual.transform.localPosition = ENEMY_VISUAL_POS;
		Utils.SetLayer(m_enemyVisual.transform, LayerMask.NameToLayer("NGUI"));

		// Play idle animation in a loop just in case.
		GAF.Core.GAFBakedMovieClip animation = m_enemyVisual.GetComponentInChildren<GAF.Core.GAFBakedMovieClip>(true);
		if(animation != null) animation.setSequence("idle", true);

		// Make sure it renders in the right order.
		ManualRenderQueue renderQueue = m_enemyVisual.AddComponent<ManualRenderQueue>();
		renderQueue.renderQueue = 3005;
		renderQueue.setInUpdate = true;

		// Set the scaling.
		BoxCollider2D boxCollider = m_enemyVisual.GetComponent<BoxCollider2D>();
		if(boxCollider != null) {
			// Scales the largest collider side down to 1, never up: a 4x2 collider gives 0.25, so
			// scale is multiplied by 0.045; a 0.5x0.5 one caps at 1, giving 0.18. Models without a
			// collider keep their scale.
			float factor = Mathf.Min(1, 1/Mathf.Max(boxCollider.size.x, boxCollider.size.y));
			m_enemyVisual.transform.localScale *= factor * ENEMY_VISUAL_SCALE;
		}
	}

	void UpdateStats(LevelEditorEnemy enemy) {
		m_elementalLabel.text = enemy.gameProperties.elementalType.ToString();
		// Shows stats after the current level's modifiers, rounded; damage 10 with modifier 1.26
		// displays 13.
		m_damageLabel.text = string.Format("{0}", Mathf.RoundToInt(enemy.gameProperties.damage * LevelEditor.Instance.currentLevelProperties.enemyDamageModifier));
		m_hitPointsLabel.text = string.Format("{0}", Mathf.RoundToInt(enemy.gameProperties.hitPoints * LevelEditor.Instance.currentLevelProperties.enemyHitPointsModifier));

		m_priorityInput.value = enemy.waveProperties.priority.ToString();
		// These fields read m_selectedEnemies[0] rather than the enemy argument; every caller in
		// this class passes that same entry.
		m_positionXInput.value = string.Format("{0:0.00}", m_selectedEnemies[0].position.x);
		m_positionYInput.value = string.Format("{0:0.00}", m_selectedEnemies[0].position.y);
		m_directionInput.value = string.Format("{0:0.0}", m_selectedEnemies[0].waveProperties.attackDirection);
		m_attackOffsetInput.value = m_selectedEnemies[0].waveProperties.attackOffset.ToString();

		// Bold marks a wave override that differs from the default: default 3 with wave 5 shows
		// bold "5", while wave 0 or 3 shows "3" in normal weight.
		if(enemy.waveProperties.attackTotal > 0 && enemy.waveProperties.attackTotal != enemy.gameProperties.attackTotal) {
			m_attackTotalInput.label.fontStyle = FontStyle.Bold;
			m_attackTotalInput.value = enemy.waveProperties.attackTotal.ToString();
		} else {
			m_attackTotalInput.label.fontStyle = FontStyle.Normal;
			m_attackTotalInput.value = enemy.gameProperties.attackTotal.ToString();
		}
	}

	void UpdatePickups(LevelEditorEnemy enemy) {
		// Pad missing pickups with empty values.
		for(int i = 0; i < m_pickupElements.Length; i++) {
			// A null or too short pickup list pads the remaining widgets with an empty ID and zero
			// probability.
			if(enemy.waveProperties.pickups == null || enemy.waveProperties.pickups.Count <= i) {
				m_pickupElements[i].id = string.Empty;
				m_pickupElements[i].probability = 0;
			} else {
				m_pickupElements[i].id = enemy.waveProperties.pickups[i].id;
				m_pickupElements[i].probability = enemy.waveProperties.pickups[i].probability;
			}
		}
	}

	void OnPrioritySubmit() {
		m_priorityInput.RemoveFocus();

		// Any exception inside the try, including a parse failure, ends the handler with no
		// change.
		try {
			int value = int.Parse(m_priorityInput.value);
			if(m_selectedEnemies.Count > 0) {
				LevelEditor.Instance.PushUndo();
				m_selectedEnemies[0].waveProperties.priority = value;
				// Priorities are normalized after the write, and UpdateStats then shows the
				// normalized value.
				LevelEditor.Instance.NormalizeEnemyPriorities();
				UpdateStats(m_selectedEnemies[0]);
			}
		} catch { }
	}

	void OnPriorityChange() {
		// Writes only while the field is focused, so values set by UpdateStats are not written
		// back; each accepted keystroke pushes its own undo step.
		if(!m_priorityInput.isSelected) return;

		try {
			int value = int.Parse(m_priorityInput.value);
			if(m_selectedEnemies.Count > 0) {
				LevelEditor.Instance.PushUndo();
				m_selectedEnemies[0].waveProperties.priority = value;
			}
		} catch { }
	}

	void OnPositionXSubmit() {
		m_positionXInput.RemoveFocus();

		try {
			float posX = float.Parse(m_positionXInput.value);
			if(m_selectedEnemies.Count > 0) {
				// The delta is taken from the first enemy and applied to the whole selection:
				// first at (2, 3), X entered as 5, every selected entity moves by (3, 0).
				Vector3 origin = m_selectedEnemies[0].position;
				Vector3 destination = new Vector3(posX, m_selectedEnemies[0].position.y, 0);
				LevelEditor.Instance.MoveSelection(destination - origin, false);
				UpdateStats(m_selectedEnemies[0]);
			}
		} catch { }
	}

	void OnPositionYSubmit() {
		m_positionYInput.RemoveFocus();

		try {
			float posY = float.Parse(m_positionYInput.value);
			if(m_selectedEnemies.Count > 0) {
				Vector3 origin = m_selectedEnemies[0].position;
				Vector3 destination = new Vector3(m_selectedEnemies[0].position.x, posY, 0);
				LevelEditor.Instance.MoveSelection(destination - origin, false);
				UpdateStats(m_selectedEnemies[0]);
			}
		} catch { }
	}

	void OnDirectionSubmit() {
		m_directionInput.RemoveFocus();

		try {
			float direction = float.Parse(m_directionInput.value);
			// The remainder keeps the sign of the input: 370 becomes 10, 720 becomes 0, -90 stays
			// -90.
			direction %= 360;
			if(m_selectedEnemies.Count > 0) {
				LevelEditor.Instance.PushUndo();
				m_selectedEnemies[0].waveProperties.attackDirection = direction;
				UpdateStats(m_selectedEnemies[0]);
			}
		} catch { }
	}

	void OnDirectionChange() {
		if(!m_directionInput.isSelected) return;

		try {
			float direction = float.Parse(m_directionInput.value);
			direction %= 360;
			if(m_selectedEnemies.Count > 0) {
				LevelEditor.Instance.PushUndo();
				m_selectedEnemies[0].waveProperties.attackDirection = direction;
			}
		} catch { }
	}

	void OnAttackTotalSubmit() {
		m_attackTotalInput.RemoveFocus();

		// An unparseable value stays 0 and, like any value of 0 or less, falls back to the enemy's
		// game default.
		int total = 0;
		try {
			total = int.Parse(m_attackTotalInput.value);
		} catch { }

		if(m_selectedEnemies.Count > 0) {
			LevelEditor.Instance.PushUndo();
			if(total <= 0) total = m_selectedEnemies[0].gameProperties.attackTotal;
			m_selectedEnemies[0].waveProperties.attackTotal = total;
			UpdateStats(m_selectedEnemies[0]);
		}
	}

	void OnAttackOffsetSubmit() {
		m_attackOffsetInput.RemoveFocus();

		try {
			int offset = int.Parse(m_attackOffsetInput.value);
			// The offset wraps by the effective attack total: total 4 and input 6 give 2. This
			// runs before the count check, so with no selection or a zero total the exception is
			// caught and nothing changes.
			offset %= (m_selectedEnemies[0].waveProperties.attackTotal > 0) ? m_selectedEnemies[0].waveProperties.attackTotal : m_selectedEnemies[0].gameProperties.attackTotal;
			if(m_selectedEnemies.Count > 0) {
				LevelEditor.Instance.PushUndo();
				m_selectedEnemies[0].waveProperties.attackOffset = offset;
				UpdateStats(m_selectedEnemies[0]);
			}
		} catch { }
	}
}

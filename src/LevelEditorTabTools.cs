/*
 * Gathers editor tools: grid snapping and collider display, presets of selected enemies and pets
 * kept in the editor settings, a generator for a ring of enemies, opening level XML files in the
 * operating system, and flipping or mirroring selected enemies. Toggles and the grid size input
 * write straight to LevelEditor.Instance, and Refresh reads them back whenever the editor raises
 * onChanged. Preset actions open a LevelEditorScreen popup and finish in the matching popup-closed
 * callback, which receives a canceled flag and the popup's string results. Edits that create or
 * move entities call PushUndo before changing anything, and creating edits replace the selection
 * with the new entities.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
public class LevelEditorTabTools : MenuTab
{
    //------------------------------------------------------------------------------------------------
    UIToggle m_gridEnabledToggle;
    UIInput m_gridSizeInput;
    UIToggle m_showCollidersToggle;
    /// <summary>
    /// The circle inputs are read only by CreateCircle; Refresh never writes them and they have no
    /// handlers.
    /// </summary>
    UIInput m_circleRadiusInput;
    UIInput m_circleCountInput;

    //------------------------------------------------------------------------------------------------
    public LevelEditorTabTools()
    {
    }

    //------------------------------------------------------------------------------------------------
    public override void Init()
    {
        Utils.BindComponent(ref m_gridEnabledToggle, "GridEnabledToggle", transform);
        Utils.BindComponent(ref m_gridSizeInput, "GridSizeInput", transform);
        Utils.BindComponent(ref m_showCollidersToggle, "ShowCollidersToggle", transform);
        m_gridEnabledToggle.onChange.Add(new EventDelegate(delegate() { OnGridEnabledToggleChanged(); }));
        m_gridSizeInput.onSubmit.Add(new EventDelegate(delegate() { OnGridSizeInputSubmitted(); }));
        m_showCollidersToggle.onChange.Add(new EventDelegate(delegate() { OnShowCollidersToggleChanged(); }));

        Utils.BindComponent(ref m_circleRadiusInput, "CircleRadiusInput", transform);
        Utils.BindComponent(ref m_circleCountInput, "CircleCountInput", transform);

        // Passing true includes inactive children, so every UIInput here gets SubmitOnDeselect.
        UIInput[] inputs = GetComponentsInChildren<UIInput>(true);
        foreach (UIInput input in inputs)
        {
            input.gameObject.AddComponent<SubmitOnDeselect>();
        }
    }

    //------------------------------------------------------------------------------------------------
    public override void Show(string param = null)
    {
        LevelEditor.Instance.onChanged += OnLevelEditorChanged;
        Refresh();
        gameObject.SetActive(true);
    }

    //------------------------------------------------------------------------------------------------
    public override void Hide()
    {
        LevelEditor.Instance.onChanged -= OnLevelEditorChanged;
        gameObject.SetActive(false);
    }

    //------------------------------------------------------------------------------------------------
    public override void Refresh()
    {
        m_gridEnabledToggle.value = LevelEditor.Instance.snapEnabled;
        // Grid size is shown with two decimals, so 0.5 reads "0.50".
        m_gridSizeInput.value = string.Format("{0:0.00}", LevelEditor.Instance.snapGridSize);
        m_showCollidersToggle.value = LevelEditor.Instance.showColliders;
    }

    //------------------------------------------------------------------------------------------------
    public override void OnButtonPressed(string name)
    {
        switch (name)
        {
            case "LoadPresetButton":
            {
                // The third argument differs per popup: "LOAD PRESET" or "DELETE PRESET" for
                // SELECT_PRESET and the generated preset id for NEW_PRESET; what the popup returns
                // arrives in the callback's param array.
                LevelEditorScreen.Instance.ShowPopup(LevelEditorScreen.Popup.SELECT_PRESET, OnLoadPresetPopupClosed, "LOAD PRESET");
            } break;

            case "SavePresetButton":
            {
                // An empty selection saves nothing; the preset built here only supplies the
                // default id, and OnSavePresetPopupClosed builds a new one from the selection when
                // the popup closes.
                if (LevelEditor.Instance.selection.Count > 0)
                {
                    LevelEditorPreset preset = new LevelEditorPreset(LevelEditor.Instance.selection);
                    LevelEditorScreen.Instance.ShowPopup(LevelEditorScreen.Popup.NEW_PRESET, OnSavePresetPopupClosed, preset.id);
                }
            } break;

            case "DeletePresetButton":
            {
                LevelEditorScreen.Instance.ShowPopup(LevelEditorScreen.Popup.SELECT_PRESET, OnDeletePresetPopupClosed, "DELETE PRESET");
            } break;

            case "CreateCircleButton":
            {
                CreateCircle();
            } break;

            case "OpenIndexXMLButton":
            {
                // Application.dataPath is the project's Assets folder in the editor, so this
                // points at the campaign index XML under Resources.
                string path = string.Format("{0}/Resources/{1}", Application.dataPath, "XML/Levels/Campaign/Levels.xml");
                path = path.Replace("/", "\\"); // ensure correct Windows path
                // Process.Start with a file path hands it to the operating system to open with its
                // associated program.
                Process.Start(path);
            } break;

            case "OpenLevelXMLButton":
            {
                // The level's path is taken as relative to the Resources folder.
                string path = Application.dataPath + "/Resources/" + LevelEditor.Instance.currentLevelProperties.path;
                path = path.Replace("/", "\\"); // ensure correct Windows path
                Process.Start(path);
            } break;

            case "FlipDirectionButton":
            {
                FlipDirection();
            } break;

            case "MirrorHorizontalButton":
            {
                // Holding either Shift key mirrors copies of the selected enemies instead of
                // moving them.
                MirrorHorizontal(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
            } break;

            case "MirrorVerticalButton":
            {
                MirrorVertical(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
            } break;
        }
    }

    //------------------------------------------------------------------------------------------------
    void CreateCircle()
    {
        float radius;
        int count;
        try
        {
            // Unparsable text in either field makes CreateCircle return before anything changes.
            radius = float.Parse(m_circleRadiusInput.value);
            count = int.Parse(m_circleCountInput.value);
        }
        catch
        {
            return;
        }

        // make sure it's legit
        if (radius <= 0 || count <= 2)
        {
            // A ring needs at least three enemies and a positive radius, so count 2 or radius 0 is
            // rejected silently.
            return;
        }

        // Undo is pushed after validation, so rejected input leaves no undo entry.
        LevelEditor.Instance.PushUndo();

        // find data of an existing enemy for copying (otherwise choose first one as default)
        string enemyID = string.Empty;
        // The loop does not break, so the last enemy in entities order supplies the id for every
        // new enemy.
        foreach (LevelEditorEntity entity in LevelEditor.Instance.entities)
        {
            if (entity.type == LevelEditorEntity.Type.ENEMY)
            {
                enemyID = ((LevelEditorEnemy)entity).id;
            }
        }
        if (string.IsNullOrEmpty(enemyID))
        {
            List<string> enemyIDs = new List<string>(EnemyManager.Instance.ids);
            // With no enemy in the level, the first id in EnemyManager's enumeration order is
            // used.
            enemyID = enemyIDs[0];
        }

        const float twopi = (Mathf.PI * 2);

        // add enemies
        List<LevelEditorEntity> createdEntities = new List<LevelEditorEntity>();
        for (int i = 0; i < count; i++)
        {
            // Angles start at -π/2 and step by 2π/count; with count 4 they are -π/2, 0, π/2 and π,
            // and C#'s % keeps the sign, so the first angle stays negative.
            float angle = (-Mathf.PI / 2 + twopi * i / count) % twopi;
            // Points lie on a circle of the given radius around the origin: radius 3 puts the
            // first enemy at (0, -3) and, with count 4, the second at (3, 0).
            Vector2 pos = new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
            int waveIndex = 999;
            int cooldown = -1;
            // Attack direction is the angle plus 90 degrees, so each enemy points along the
            // circle: angle -π/2 gives 0° and angle 0 gives 90°.
            float attackDirection = (Mathf.PI / 2 + angle) * Mathf.Rad2Deg;

            WaveEnemyProperties waveProperties = new WaveEnemyProperties(enemyID, pos, waveIndex, cooldown, 0, attackDirection, null);
            // Both the properties and AddEnemy receive pos, and each new entity is collected so
            // the whole ring becomes the selection.
            LevelEditorEntity entity = LevelEditor.Instance.AddEnemy(waveProperties, pos);
            createdEntities.Add(entity);
        }

        // select newly created entities
        LevelEditor.Instance.selection = createdEntities;
    }

    //------------------------------------------------------------------------------------------------
    void FlipDirection()
    {
        // Without a selection nothing happens and no undo entry is pushed.
        if (LevelEditor.Instance.selection.Count > 0)
        {
            LevelEditor.Instance.PushUndo();

            // reverse the attack direction of every selected enemy
            foreach (LevelEditorEntity entity in LevelEditor.Instance.selection)
            {
                if (entity.type == LevelEditorEntity.Type.ENEMY)
                {
                    LevelEditorEnemy enemy = (LevelEditorEnemy)entity;
                    // Adding 180 and wrapping reverses each enemy, so 270 becomes 90 and 90
                    // becomes 270; non-enemy entities are skipped.
                    enemy.waveProperties.attackDirection = (enemy.waveProperties.attackDirection + 180) % 360;
                }
            }
        }
    }

    //------------------------------------------------------------------------------------------------
    void OnLevelEditorChanged()
    {
        // Same rule as the pickups tab: while the left button is held, only a MOVE drag larger
        // than 0.05 triggers a Refresh.
        if (!Input.GetMouseButton(0) || (LevelEditor.Instance.dragMode == LevelEditor.DragMode.MOVE && LevelEditor.Instance.dragRect.size.magnitude > 0.05f))
        {
            Refresh();
        }
    }

    //------------------------------------------------------------------------------------------------
    void OnGridEnabledToggleChanged()
    {
        LevelEditor.Instance.snapEnabled = m_gridEnabledToggle.value;
    }

    //------------------------------------------------------------------------------------------------
    void OnGridSizeInputSubmitted()
    {
        try
        {
            float grid = float.Parse(m_gridSizeInput.value);
            // Grid size is floored at 0.05, so "0" or "-1" stores 0.05 and the field shows "0.05";
            // unparsable text is dropped by the catch.
            grid = Mathf.Max(0.05f, grid);
            LevelEditor.Instance.snapGridSize = grid;
            m_gridSizeInput.value = string.Format("{0:0.00}", LevelEditor.Instance.snapGridSize);
        }
        catch { }
    }

    //------------------------------------------------------------------------------------------------
    void OnShowCollidersToggleChanged()
    {
        LevelEditor.Instance.showColliders = m_showCollidersToggle.value;
    }

    //------------------------------------------------------------------------------------------------
    void OnLoadPresetPopupClosed(bool canceled, string[] param)
    {
        // A cancel or an empty result does nothing; presets are matched on id and the first match
        // wins.
        if (!canceled && param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
        {
            LevelEditorPreset preset = null;
            foreach (LevelEditorPreset p in LevelEditor.Instance.settings.presets)
            {
                if (p.id == param[0])
                {
                    preset = p;
                    break;
                }
            }

            if (preset != null)
            {
                LevelEditor.Instance.PushUndo();

                List<LevelEditorEntity> createdEntities = new List<LevelEditorEntity>();
                foreach (WaveEnemyProperties enemyProperties in preset.enemies)
                {
                    // Preset positions are normalized and converted with NormalizedToWorld, and
                    // the preset's own property objects are passed to AddEnemy and AddPetLocator.
                    createdEntities.Add(LevelEditor.Instance.AddEnemy(enemyProperties, Arena.Instance.NormalizedToWorld(enemyProperties.pos)));
                }
                foreach (WavePetProperties petProperties in preset.pets)
                {
                    createdEntities.Add(LevelEditor.Instance.AddPetLocator(petProperties, Arena.Instance.NormalizedToWorld(petProperties.pos)));
                }

                // Enemies and pet locators from the preset together become the selection.
                LevelEditor.Instance.selection = createdEntities;
            }
        }
    }

    //------------------------------------------------------------------------------------------------
    void OnSavePresetPopupClosed(bool canceled, string[] param)
    {
        if (!canceled)
        {
            // The preset is built from the selection as it is when the popup closes; a non-empty
            // typed name replaces its generated id.
            LevelEditorPreset preset = new LevelEditorPreset(LevelEditor.Instance.selection);

            if (param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
            {
                preset.id = param[0];
            }

            // Presets are appended without checking for an existing id, so duplicates can exist
            // and loading or deleting then acts on the first one; settings are saved after every
            // add.
            LevelEditor.Instance.settings.presets.Add(preset);
            LevelEditor.Instance.settings.Save();
        }
    }

    //------------------------------------------------------------------------------------------------
    void OnDeletePresetPopupClosed(bool canceled, string[] param)
    {
        if (!canceled && param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
        {
            LevelEditorPreset preset = null;
            foreach (LevelEditorPreset p in LevelEditor.Instance.settings.presets)
            {
                if (p.id == param[0])
                {
                    preset = p;
                    break;
                }
            }

            if (preset != null)
            {
                // Only the first preset with the id is removed, and settings are saved right away.
                LevelEditor.Instance.settings.presets.Remove(preset);
                LevelEditor.Instance.settings.Save();
            }
        }
    }

    //------------------------------------------------------------------------------------------------
    void MirrorHorizontal(bool clone)
    {
        if (LevelEditor.Instance.selection.Count > 0)
        {
            // Clone mode copies the WaveEnemyProperties of every selected enemy and adds the
            // mirrored copies as new entities, leaving the originals; non-enemies are ignored, and
            // with no enemy selected nothing is pushed or reselected.
            if (clone)
            {
                List<WaveEnemyProperties> createdEnemyProperties = new List<WaveEnemyProperties>();

                foreach (LevelEditorEntity entity in LevelEditor.Instance.selection)
                {
                    if (entity.type == LevelEditorEntity.Type.ENEMY)
                    {
                        createdEnemyProperties.Add(((LevelEditorEnemy)entity).waveProperties.Clone() as WaveEnemyProperties);
                    }
                }

                if (createdEnemyProperties.Count > 0)
                {
                    LevelEditor.Instance.PushUndo();

                    List<LevelEditorEntity> createdEntities = new List<LevelEditorEntity>();

                    foreach (WaveEnemyProperties enemyProperties in createdEnemyProperties)
                    {
                        // The normalized y flips, so 0.2 becomes 0.8; direction becomes (540 − d)
                        // mod 360, which stays non-negative for d from 0 to 360: 30° becomes 150°,
                        // 0° becomes 180° and 90° stays 90°.
                        enemyProperties.pos = new Vector2(enemyProperties.pos.x, 1.0f - enemyProperties.pos.y);
                        enemyProperties.attackDirection = (540.0f - enemyProperties.attackDirection) % 360.0f;
                        createdEntities.Add(LevelEditor.Instance.AddEnemy(enemyProperties, Arena.Instance.NormalizedToWorld(enemyProperties.pos)));
                    }

                    // The copies become the selection, so pressing the button again mirrors the
                    // copies.
                    LevelEditor.Instance.selection = createdEntities;
                }
            }
            else
            {
                foreach (LevelEditorEntity entity in LevelEditor.Instance.selection)
                {
                    // In place, PushUndo runs once for every selected entity, enemy or not, before
                    // that entity is checked.
                    LevelEditor.Instance.PushUndo();

                    if (entity.type == LevelEditorEntity.Type.ENEMY)
                    {
                        WaveEnemyProperties enemyProperties = ((LevelEditorEnemy)entity).waveProperties;
                        enemyProperties.pos = new Vector2(enemyProperties.pos.x, 1.0f - enemyProperties.pos.y);
                        enemyProperties.attackDirection = (540.0f - enemyProperties.attackDirection) % 360.0f;
                        // The entity's position is set from the mirrored normalized position so
                        // the scene object follows its data.
                        entity.position = Arena.Instance.NormalizedToWorld(enemyProperties.pos);
                    }
                }
            }
        }
    }

    //------------------------------------------------------------------------------------------------
    void MirrorVertical(bool clone)
    {
        if (LevelEditor.Instance.selection.Count > 0)
        {
            if (clone)
            {
                List<WaveEnemyProperties> createdEnemyProperties = new List<WaveEnemyProperties>();

                foreach (LevelEditorEntity entity in LevelEditor.Instance.selection)
                {
                    if (entity.type == LevelEditorEntity.Type.ENEMY)
                    {
                        createdEnemyProperties.Add(((LevelEditorEnemy)entity).waveProperties.Clone() as WaveEnemyProperties);
                    }
                }

                if (createdEnemyProperties.Count > 0)
                {
                    LevelEditor.Instance.PushUndo();

                    List<LevelEditorEntity> createdEntities = new List<LevelEditorEntity>();

                    foreach (WaveEnemyProperties enemyProperties in createdEnemyProperties)
                    {
                        // Here x flips instead, so 0.25 becomes 0.75; direction becomes (360 − d)
                        // mod 360, so 30° becomes 330° and 0° stays 0°.
                        enemyProperties.pos = new Vector2(1.0f - enemyProperties.pos.x, enemyProperties.pos.y);
                        enemyProperties.attackDirection = (360.0f - enemyProperties.attackDirection) % 360.0f;
                        createdEntities.Add(LevelEditor.Instance.AddEnemy(enemyProperties, Arena.Instance.NormalizedToWorld(enemyProperties.pos)));
                    }

                    LevelEditor.Instance.selection = createdEntities;
                }
            }
            else
            {
                foreach (LevelEditorEntity entity in LevelEditor.Instance.selection)
                {
                    LevelEditor.Instance.PushUndo();

                    if (entity.type == LevelEditorEntity.Type.ENEMY)
                    {
                        WaveEnemyProperties enemyProperties = ((LevelEditorEnemy)entity).waveProperties;
                        // Same x flip and direction rule as the clone branch, applied to the
                        // selected enemies themselves.
                        enemyProperties.pos = new Vector2(1.0f - enemyProperties.pos.x, enemyProperties.pos.y);
                        enemyProperties.attackDirection = (360.0f - enemyProperties.attackDirection) % 360.0f;
                        entity.position = Arena.Instance.NormalizedToWorld(enemyProperties.pos);
                    }
                }
            }
        }
    }
}

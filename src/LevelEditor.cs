/*
 * Runs an in-game editor for one wave of a level at a time. Load turns the wave's enemy and pet
 * entries into scene entities, and mouse input and the edit methods change both those entities and
 * the level data behind them. Save writes the level back as XML under the project's Resources
 * folder. Init must run before anything else because it creates the collections every other method
 * uses; Open then shows the editor and pauses the game, and Close hides it and restores the time
 * scale. Edits push a cloned copy of the level onto an undo stack first, Verify queues problems,
 * HandleError repairs them one per call, and listeners set through onChanged are told after most
 * changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelEditor : MonoBehaviour
{
    // PUBLIC ENUMS

    public enum DragMode
    {
        /// <summary>
        /// NONE means no press is being tracked, SELECT draws a selection box from empty arena
        /// space, and MOVE drags the selection after a press on an entity.
        /// </summary>
        NONE,
        SELECT,
        MOVE
    }

    /// <summary>
    /// Set by PreviewLevel or PreviewWave just before the editor closes and reset to NONE by Open;
    /// Close leaves it unchanged, so it can still be read after the editor hides.
    /// </summary>
    public enum PreviewMode
    {
        NONE,
        LEVEL,
        WAVE
    }

    // PUBLIC DELEGATES

    public delegate void OnLevelEditorChanged();

    // CONSTANTS

    public const string PREFAB_PATH      = "LevelEditor/LevelEditor";
    private const string UI_PREFAB_PATH  = "LevelEditor/LevelEditorScreen";

    // PRIVATE MEMBERS

    private LevelEditorSettings m_settings = null;
    private Transform m_entityContainer = null;
    /// <summary>
    /// Holds scene entities of the wave being edited only; Load, Undo and Close rebuild or empty
    /// it.
    /// </summary>
    private List<LevelEditorEntity> m_entities = null;
    private Camera m_camera = null;
    /// <summary>
    /// A subset of m_entities; every path that adds or removes an entry here also sets that
    /// entity's selected flag.
    /// </summary>
    private List<LevelEditorEntity> m_selection = null;
    /// <summary>
    /// Position of each selected entity when the move press began, shifted by the raw mouse delta
    /// each frame; relative moves snap from these values, so small per-frame movements are not lost
    /// to rounding.
    /// </summary>
    private Dictionary<LevelEditorEntity, Vector3> m_selectionPositions = null;
    private DragMode m_dragMode = DragMode.NONE;
    private Vector3 m_dragStart = Vector3.zero;
    private Vector3 m_dragEnd = Vector3.zero;
    /// <summary>
    /// World-space box of the current drag, with x as its left edge and y as its upper edge; it is
    /// filled in the hold branch of HandleMouseInput.
    /// </summary>
    private Rect m_dragRect;
    private Vector3 m_previousMousePos = Vector3.zero;
    /// <summary>
    /// Button state from the last processed frame, so a release is acted on only if its press was
    /// seen here.
    /// </summary>
    private bool m_previousMouseButton = false;
    /// <summary>
    /// True when the current press added its entity to the selection, so the matching release with
    /// Ctrl held does not toggle it straight back off.
    /// </summary>
    private bool m_addedOnPress = false;
    private LevelManager.Mode m_currentMode = LevelManager.Mode.CAMPAIGN;
    private string m_currentRegionID = null;
    private string m_currentLevelID = null;
    private LevelProperties m_currentLevelProperties = null;
    private int m_currentWaveIndex = 0;
    private bool m_inputEnabled = true;
    private bool m_dirty = false;
    private bool m_snapEnabled = true;
    /// <summary>
    /// Cell size in world units, used for snapping and for the search grid in PlaceInValidPosition.
    /// </summary>
    private float m_snapGridSize = 0.5f;
    /// <summary>
    /// Resolved by name in Init and shifted into bit masks, such as 1 &lt;&lt; m_levelEditorLayer,
    /// for physics queries.
    /// </summary>
    private int m_levelEditorLayer = 0;
    private int m_borderLayer = 0;
    private bool m_showColliders = false;
    /// <summary>
    /// Time scale that was in effect when Open paused the game; Close puts it back.
    /// </summary>
    private float m_previousTimeScale = 0f;
    private PreviewMode m_previewMode = PreviewMode.NONE;
    /// <summary>
    /// Each entry holds a cloned LevelProperties and the wave index that was open; Load, Open,
    /// Close and HandleError empty it.
    /// </summary>
    private Stack<LevelEditorUndoState> m_undoStack = null;
    /// <summary>
    /// Filled by Verify, read by GetError and drained one entry at a time by HandleError.
    /// </summary>
    private Queue<LevelEditorError> m_errors = null;

    // SINGLETON

    private static LevelEditor m_instance = null;
    /// <summary>
    /// Set by the first LevelEditor to wake up, and null until then.
    /// </summary>
    public static LevelEditor Instance
    {
        get { return m_instance; }
    }

    // EVENTS

    private event OnLevelEditorChanged m_onLevelEditorChanged;

    // FUNCTIONS

    public void Awake()
    {
        // A later instance leaves the existing one in place.
        if ( m_instance == null) { m_instance = this; }
    }
    /// <summary>
    /// Must run once before Open or Load: it creates the lists, dictionary, stack and queue that
    /// the other methods dereference, finds the camera, the container and the layers, and then
    /// deactivates the object so Update does nothing until Open.
    /// </summary>
    public void Init()
    {
        m_camera = GetComponentInChildren<Camera>();
        m_camera.orthographicSize = 7.5f;
        m_camera.transform.position = CameraManager.BASE_POSITION;
        m_settings = new LevelEditorSettings();
        m_entityContainer = Utils.FindTransform(transform, "Entities");
        m_entities = new List<LevelEditorEntity>();
        m_selection = new List<LevelEditorEntity>();
        m_selectionPositions = new Dictionary<LevelEditorEntity, Vector3>();
        m_levelEditorLayer = LayerMask.NameToLayer("LevelEditor");
        m_borderLayer = LayerMask.NameToLayer("Border");
        m_undoStack = new Stack<LevelEditorUndoState>();
        m_errors = new Queue<LevelEditorError>();

        gameObject.SetActive(false);
    }

    public void Start()
    {

    }

    public void OnEnable()
    {

    }

    public void OnDisable()
    {

    }

    public void Update()
    {
        // Close turns input off, and so can the inputEnabled setter.
        if (m_inputEnabled == false)
        {
            return;
        }

        HandleMouseInput();
    }

    /// <summary>
    /// Replaces whatever is in the scene with the entities of one wave, choosing the level data by
    /// mode: regionID names a campaign region, an event or a raid tier. The entities point at the
    /// level's existing entries, so later edits change that data directly.
    /// </summary>
    public void Load(LevelManager.Mode mode, string regionID, string levelID, int waveIndex = 0, bool silent = false, bool verifyPosition = true)
    {
        m_undoStack.Clear();
        m_currentMode = mode;
        m_currentRegionID = regionID;
        m_currentLevelID = levelID;
        // A mode outside these three cases leaves the previous level properties in place.
        switch (m_currentMode)
        {
            case LevelManager.Mode.CAMPAIGN:
                { m_currentLevelProperties = LevelManager.Instance.campaign.regionsByID[regionID].levelsByID[levelID]; }
                break;
            case LevelManager.Mode.SCHEDULED_EVENT:
                { m_currentLevelProperties = LevelManager.Instance.scheduledEvents.eventsByID[regionID].levelsByID[levelID]; }
                break;
            case LevelManager.Mode.SOLO_RAID:
                { m_currentLevelProperties = LevelManager.Instance.soloRaids.tiersByID[regionID].levelsByID[levelID]; }
                break;
        }

        // Out-of-range wave indices are pulled into the level: with three waves, 5 becomes 2 and
        // -1 becomes 0, which HandleError relies on when it loads the wave before wave 0.
        m_currentWaveIndex = Mathf.Clamp(waveIndex, 0, m_currentLevelProperties.waves.Length - 1);

        m_currentLevelProperties.ResetWaveOrder();

        WaveProperties waveProps = m_currentLevelProperties.waves[m_currentWaveIndex];

        foreach (LevelEditorEntity entity in m_entities)
        {
            Destroy(entity.gameObject);
        }

        m_entities.Clear();
        m_selection.Clear();
        m_inputEnabled = true;
        m_dragMode = DragMode.NONE;
        // Starting the previous mouse position at the current cursor keeps the first move delta
        // from jumping.
        m_previousMousePos = m_camera.ScreenToWorldPoint(Input.mousePosition);
        m_previousMouseButton = false;

        for (int i = 0; i < waveProps.enemies.Count; ++i)
        {
            // Positions are stored normalized and converted to world space here; entityOnly is
            // true, so the entry is not appended to the wave list a second time.
            AddEnemy(waveProps.enemies[i], Arena.Instance.NormalizedToWorld(waveProps.enemies[i].pos), false, true, verifyPosition);
        }

        for (int i = 0; i < waveProps.pets.Length; ++i)
        {
            // Pet slots can be empty, and only filled ones get a locator.
            if (waveProps.pets[i] != null)
            {
                AddPetLocator(waveProps.pets[i], Arena.Instance.NormalizedToWorld(waveProps.pets[i].pos), false, true, verifyPosition);
            }
        }
        // AddEnemy and AddPetLocator mark the editor dirty, so this line must come after the loops
        // for a freshly loaded wave to count as unchanged.
        m_dirty = false;

        // silent only skips this last notification; each AddEnemy and AddPetLocator call above has
        // already raised the event.
        if (m_onLevelEditorChanged != null && silent == false)
        {
            m_onLevelEditorChanged();
        }

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Writes the whole level, every wave included, to Application.dataPath/Resources/ followed by
    /// the level's path, and does nothing when no level is loaded.
    /// </summary>
    public void Save()
    {
        if (m_currentLevelProperties == null)
        {
            return;
        }

        // Only the wave being edited is sorted before writing, using the entries' own comparison.
        m_currentLevelProperties.waves[m_currentWaveIndex].enemies.Sort();

        string path = string.Format("{0}/Resources/{1}", Application.dataPath, m_currentLevelProperties.path);
        // A new level's folder doesn't exist yet.
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        m_currentLevelProperties.SaveXML(path);
        Debug.Log(string.Format("Level saved to '{0}'", path));
        m_dirty = false;

        if (m_onLevelEditorChanged != null)
        {
            m_onLevelEditorChanged();
        }
    }

    /// <summary>
    /// Loads the level first when both IDs are given; otherwise nothing is loaded and the
    /// previously loaded level data, if any, stays current.
    /// </summary>
    public void Open(LevelManager.Mode mode = LevelManager.Mode.CAMPAIGN, string regionID = null, string levelID = null, int waveIndex = 0)
    {
        gameObject.SetActive(true);
        m_inputEnabled = true;
        
        if ((string.IsNullOrEmpty(regionID) == false) &&
            (string.IsNullOrEmpty(levelID) == false))
        {
            Load(mode, regionID, levelID, waveIndex);
        }

        // Load already empties this stack; clearing it again covers the case where nothing was
        // loaded.
        m_undoStack.Clear();
        m_previousTimeScale = Time.timeScale;
        m_previewMode = PreviewMode.NONE;
        // A time scale of 0 pauses gameplay while editing; the old value is kept first so Close
        // can restore it.
        Time.timeScale = 0;
        MenuManager.Instance.SetScreen("LevelEditorScreen", (string[])null, false);
    }

    /// <summary>
    /// Destroys the scene entities but keeps the level data, mode and IDs, so Save and the preview
    /// methods can still use them afterwards.
    /// </summary>
    public void Close()
    {
        foreach (LevelEditorEntity entity in m_entities)
        {
            Destroy(entity.gameObject);
        }

        m_entities.Clear();
        m_selection.Clear();
        m_undoStack.Clear();
        gameObject.SetActive(false);
        Time.timeScale = m_previousTimeScale;
        m_inputEnabled = false;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
    
    /// <summary>
    /// Saves, ends the running level, closes the editor, points the level manager at the edited
    /// level through the same region, event or tier ID that Load used, and opens the loading
    /// screen.
    /// </summary>
    public void PreviewLevel()
    {
        Save();
        m_previewMode = PreviewMode.LEVEL;
        Level.Instance.End(false);
        Close();

        if (m_currentMode == LevelManager.Mode.CAMPAIGN)
        {
            LevelManager.Instance.mode = LevelManager.Mode.CAMPAIGN;
            LevelManager.Instance.campaign.SetRegion(m_currentRegionID);
            LevelManager.Instance.campaign.SetLevel(m_currentLevelID);
        }
        else if (m_currentMode == LevelManager.Mode.SCHEDULED_EVENT)
        {
            LevelManager.Instance.mode = LevelManager.Mode.SCHEDULED_EVENT;
            LevelManager.Instance.scheduledEvents.SetEvent(m_currentRegionID);
            LevelManager.Instance.scheduledEvents.SetLevel(m_currentLevelID);
        }
        else if (m_currentMode == LevelManager.Mode.SOLO_RAID)
        {
            LevelManager.Instance.mode = LevelManager.Mode.SOLO_RAID;
            LevelManager.Instance.soloRaids.SetTier(m_currentRegionID);
            LevelManager.Instance.soloRaids.SetLevel(m_currentLevelID);
        }

        MenuManager.Instance.SetScreen("LevelLoadingScreen", true);
    }

    /// <summary>
    /// Does the same as PreviewLevel and differs only in recording PreviewMode.WAVE.
    /// </summary>
    public void PreviewWave()
    {
        Save();
        m_previewMode = PreviewMode.WAVE;
        Level.Instance.End(false);
        Close();

        if (m_currentMode == LevelManager.Mode.CAMPAIGN)
        {
            LevelManager.Instance.mode = LevelManager.Mode.CAMPAIGN;
            LevelManager.Instance.campaign.SetRegion(m_currentRegionID);
            LevelManager.Instance.campaign.SetLevel(m_currentLevelID);
        }
        else if (m_currentMode == LevelManager.Mode.SCHEDULED_EVENT)
        {
            LevelManager.Instance.mode = LevelManager.Mode.SCHEDULED_EVENT;
            LevelManager.Instance.scheduledEvents.SetEvent(m_currentRegionID);
            LevelManager.Instance.scheduledEvents.SetLevel(m_currentLevelID);
        }
        else if (m_currentMode == LevelManager.Mode.SOLO_RAID)
        {
            LevelManager.Instance.mode = LevelManager.Mode.SOLO_RAID;
            LevelManager.Instance.soloRaids.SetTier(m_currentRegionID);
            LevelManager.Instance.soloRaids.SetLevel(m_currentLevelID);
        }

        MenuManager.Instance.SetScreen("LevelLoadingScreen", true);
    }

    /// <summary>
    /// Lists the level's errors for HandleError: each wave without enemies, and each entity of the
    /// wave being edited that leaves the arena or overlaps another (only that wave has entities).
    /// </summary>
    public bool Verify()
    {
        // Each call starts from an empty queue, so errors from an earlier run are dropped.
        m_errors.Clear();

        for (int i = 0; i < m_currentLevelProperties.waves.Length; ++i)
        {
            if (m_currentLevelProperties.waves[i].enemies.Count == 0)
            {
                m_errors.Enqueue(new LevelEditorError(LevelEditorError.Type.EMPTY_WAVE, i));
            }
        }

        foreach (LevelEditorEntity entity in m_entities)
        {
            // The index is the enemy's position in the current wave's enemy list, or the pet
            // locator's slot number, which is how HandleError later removes the entry.
            int index = entity.type == LevelEditorEntity.Type.ENEMY ? currentWaveProperties.enemies.IndexOf(((LevelEditorEnemy)entity).waveProperties) : ((LevelEditorPetLocator)entity).waveProperties.index;
            // Pet locators have no id here, so their object name, such as pet-locator-2, is used.
            string id = entity.type == LevelEditorEntity.Type.ENEMY ? ((LevelEditorEnemy)entity).id : entity.name;
            // An entity without a collider is treated as a point at its position.
            Bounds bounds = entity.collider != null ? entity.collider.bounds : new Bounds(entity.position, Vector3.zero);

            // Both corners of the bounds must lie inside the arena, and an entity reported out of
            // bounds is not also tested for overlap.
            if (Arena.Instance.bounds.Contains(bounds.min) == false || Arena.Instance.bounds.Contains(bounds.max) == false)
            {
                m_errors.Enqueue(new LevelEditorError(LevelEditorError.Type.ENTITY_OUT_OF_BOUNDS, m_currentWaveIndex, entity.type, index, id));
            }
            else if (entity.IsValidPosition(entity.position, 1 << m_levelEditorLayer) == false)
            {
                // Overlap is tested against the editor layer only, whereas placement in AddEnemy
                // also counts the border layer.
                m_errors.Enqueue(new LevelEditorError(LevelEditorError.Type.ENTITY_OVERLAP, m_currentWaveIndex, entity.type, index, id));
            }
        }

        return m_errors.Count == 0;
    }

    /// <summary>
    /// Repairs only the oldest queued error on each call, by deleting the offending data: one
    /// entity's entry or a whole empty wave. GetError shows which error the next call will handle.
    /// </summary>
    public void HandleError()
    {
        if (m_errors == null ||
            m_errors.Count <= 0)
        {
            return;
        }

        LevelEditorError error = m_errors.Dequeue();

        switch (error.type)
        {
            case LevelEditorError.Type.ENTITY_OUT_OF_BOUNDS:
            case LevelEditorError.Type.ENTITY_OVERLAP:
                {
                    // Stored undo states predate the repair, and the selection may hold entities
                    // that are about to be rebuilt, so both are dropped first.
                    m_undoStack.Clear();
                    ClearSelection();

                    if (error.entityType == LevelEditorEntity.Type.ENEMY)
                    {
                        m_currentLevelProperties.waves[error.waveIndex].enemies.RemoveAt(error.entityIndex);
                    }
                    else if (error.entityType == LevelEditorEntity.Type.PET_LOCATOR)
                    {
                        // A pet slot is emptied but kept, so the pets array keeps its length.
                        m_currentLevelProperties.waves[error.waveIndex].pets[error.entityIndex] = null;
                    }

                    if (m_currentWaveIndex == error.waveIndex)
                    {
                        // Reloading rebuilds the entities from the repaired data and raises
                        // onChanged.
                        Instance.Load(Instance.currentMode, Instance.currentRegionID, Instance.currentLevelID, error.waveIndex, false, true); // reload wave if it's the current one
                    }
                }
                break;
            case LevelEditorError.Type.EMPTY_WAVE:
                {
                    m_undoStack.Clear();
                    ClearSelection();

                    // The array cannot shrink, so the waves are copied to a list, the empty wave
                    // is removed, and a new array is stored.
                    List<WaveProperties> waves = new List<WaveProperties>(m_currentLevelProperties.waves);
                    waves.RemoveAt(error.waveIndex);
                    m_currentLevelProperties.waves = waves.ToArray();

                    // load previous wave
                    if (m_currentWaveIndex == error.waveIndex)
                    {
                        // Loading index minus one shows the wave before the removed one; when wave
                        // 0 is removed, Load clamps -1 to 0 and shows the wave that moved into its
                        // place.
                        Instance.Load(Instance.currentMode, Instance.currentRegionID, Instance.currentLevelID, error.waveIndex - 1, false, true);
                    }
                    else if (error.waveIndex < m_currentWaveIndex)
                    {
                        // Removing an earlier wave shifts the current one down: with the current
                        // index 3 and wave 1 removed, the same wave is now at index 2.
                        --m_currentWaveIndex;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Peeks without removing, so repeated calls return the same error until HandleError consumes
    /// it; returns null when the queue is empty or Init has not run.
    /// </summary>
    public LevelEditorError GetError()
    {
        if (m_errors == null ||
            m_errors.Count <= 0)
        {
            return null;
        }

        return m_errors.Peek();
    }

    // GETTERS / SETTERS

    public LevelEditorSettings settings
    {
        get { return m_settings; }
    }

    public bool inputEnabled
    {
        get { return m_inputEnabled; }
        set { m_inputEnabled = value; }
    }

    public OnLevelEditorChanged onChanged
    {
        get { return m_onLevelEditorChanged; }
        set { m_onLevelEditorChanged = value; }
    }

    public List<LevelEditorEntity> entities
    {
        get { return m_entities; }
    }

    public Queue<LevelEditorError> errors
    {
        get { return m_errors; }
    }

    public bool dirty
    {
        get { return m_dirty; }
    }

    public List<LevelEditorEntity> selection
    {
        get { return m_selection; }
        set
        {
            // Clears the old selection's flags before taking the new list; the caller's list
            // object itself becomes the selection.
            ClearSelection();
            m_selection = value;

            foreach (LevelEditorEntity entity in m_selection)
            {
                entity.selected = true;
            }

            // Changing the selection through this setter also marks the level dirty.
            m_dirty = true;

            if (m_onLevelEditorChanged != null)
            {
                m_onLevelEditorChanged();
            }
        }
    }

    public Camera camera
    {
        get { return m_camera; }
    }

    public DragMode dragMode
    {
        get { return m_dragMode; }
    }

    public Rect dragRect
    {
        get { return m_dragRect; }
    }

    public LevelManager.Mode currentMode
    {
        get { return m_currentMode; }
    }

    public string currentRegionID
    {
        get { return m_currentRegionID; }
    }

    public string currentLevelID
    {
        get { return m_currentLevelID; }
    }

    public LevelProperties currentLevelProperties
    {
        get { return m_currentLevelProperties; }
    }

    /// <summary>
    /// Returns null instead of throwing when no level is loaded or the index lies outside the wave
    /// array.
    /// </summary>
    public WaveProperties currentWaveProperties
    {
        get
        {
            if (m_currentLevelProperties == null ||
                m_currentLevelProperties.waves == null ||
                m_currentWaveIndex < 0 ||
                m_currentWaveIndex >= m_currentLevelProperties.waves.Length)
            {
                return null;
            }

            return m_currentLevelProperties.waves[m_currentWaveIndex];
        }
    }

    public int currentWaveIndex
    {
        get { return m_currentWaveIndex; }
    }

    /// <summary>
    /// These view settings notify listeners but do not mark the level dirty.
    /// </summary>
    public bool snapEnabled
    {
        get { return m_snapEnabled; }
        set
        {
            m_snapEnabled = value;

            if (m_onLevelEditorChanged != null)
            {
                m_onLevelEditorChanged();
            }
        }
    }

    public bool showColliders
    {
        get { return m_showColliders; }
        set
        {
            m_showColliders = value;

            if (m_onLevelEditorChanged != null)
            {
                m_onLevelEditorChanged();
            }
        }
    }

    public float snapGridSize
    {
        get { return m_snapGridSize; }
        set
        {
            m_snapGridSize = value;

            if (m_onLevelEditorChanged != null)
            {
                m_onLevelEditorChanged();
            }
        }
    }

    public PreviewMode previewMode
    {
        get { return m_previewMode; }
    }

    /// <summary>
    /// Handles the left mouse button frame by frame: the press frame chooses between moving and
    /// box-selecting, held frames update the drag, and the release frame ends it. Every branch ends
    /// by recording the button state and cursor position for the next frame.
    /// </summary>
    private void HandleMouseInput()
    {
        // Presses over the UI return early and leave the previous button state and position
        // unrecorded.
        if (ShouldProcessMouse() == false)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            m_addedOnPress = false;
            LevelEditorEntity hitEntity = GetEntityAtScreenPosition(Input.mousePosition);

            if (hitEntity != null)
            {
                m_dragMode = DragMode.MOVE;

                // Undo is pushed on the press, before anything moves, because the relative moves
                // made during the drag push nothing.
                PushUndo();

                if (m_selection.Contains(hitEntity) == false)
                {
                    m_addedOnPress = true;

                    // Without Ctrl, a press on an unselected entity replaces the selection; with
                    // Ctrl it is added.
                    if ((Input.GetKey(KeyCode.LeftControl) == false) && (Input.GetKey(KeyCode.RightControl) == false))
                    {
                        ClearSelection();
                    }

                    m_selection.Add(hitEntity);
                    hitEntity.selected = true;
                }

                // Start positions of the whole selection are recorded so MoveSelection can keep
                // the entities' spacing while dragging.
                m_selectionPositions.Clear();

                foreach(LevelEditorEntity entity in m_selection)
                {
                    m_selectionPositions.Add(entity, entity.position);
                }
            }
            else if (Arena.Instance.bounds.Contains(m_camera.ScreenToWorldPoint(Input.mousePosition)) == true)
            {
                // A press on empty space inside the arena starts a box selection; anywhere else,
                // m_dragMode is not changed here.
                m_dragMode = DragMode.SELECT;
            }

            if (m_dragMode != DragMode.NONE)
            {
                // Setting the end equal to the start makes a release without movement count as a
                // click.
                m_dragStart = m_camera.ScreenToWorldPoint(Input.mousePosition);
                m_dragEnd = m_dragStart;
                m_dragRect.width = 0.0f;
                m_dragRect.height = 0.0f;
            }
        }
        else if (Input.GetMouseButtonUp(0) && m_previousMouseButton == true)
        {
            // This branch runs only when the press was seen on an earlier processed frame.
            m_dragMode = DragMode.NONE;

            // A release with no movement counts as a click. Without Ctrl it replaces the
            // selection. With Ctrl it toggles the clicked entity, unless the press just added it.
            if ((m_dragEnd - m_dragStart).sqrMagnitude <= 0.0f)
            {
                if ((Input.GetKey(KeyCode.LeftControl) == false) && (Input.GetKey(KeyCode.RightControl) == false))
                {
                    ClearSelection();
                }

                LevelEditorEntity entity = GetEntityAtScreenPosition(Input.mousePosition);

                if (entity != null)
                {
                    if (m_selection.Contains(entity))
                    {
                        if (m_addedOnPress == false)
                        {
                            m_selection.Remove(entity);
                            entity.selected = false;
                        }
                    }
                    else
                    {
                        m_selection.Add(entity);
                        entity.selected = true;
                    }
                }
            }

            if (m_onLevelEditorChanged != null)
            {
                m_onLevelEditorChanged();
            }
        }
        else if (Input.GetMouseButton(0) == true)
        {
            m_dragEnd = m_camera.ScreenToWorldPoint(Input.mousePosition);
            // The rect's y is the larger of the two, so it is the upper edge: dragging from (1, 2)
            // to (3, 0) gives x 1, y 2, width 2 and height 2.
            m_dragRect = new Rect(Mathf.Min(m_dragStart.x, m_dragEnd.x), Mathf.Max(m_dragStart.y, m_dragEnd.y), Mathf.Abs(m_dragStart.x - m_dragEnd.x), Mathf.Abs(m_dragStart.y - m_dragEnd.y));

            if (m_dragMode == DragMode.SELECT)
            {
                // Box selection is rebuilt from scratch each held frame, so shrinking the box
                // drops entities again.
                ClearSelection();

                Collider2D[] hits = Physics2D.OverlapAreaAll(m_dragStart, m_dragEnd, 1 << m_levelEditorLayer);

                foreach (Collider2D col in hits)
                {
                    if (col != null &&
                        col.gameObject != null)
                    {
                        // Colliders can sit on child objects, so the entity is found up the parent
                        // chain; the Contains check keeps an entity with several colliders from
                        // being added twice.
                        LevelEditorEntity entity = col.gameObject.GetComponentInParent<LevelEditorEntity>();

                        if (entity != null &&
                            m_selection.Contains(entity) == false)
                        {
                            m_selection.Add(entity);
                            entity.selected = true;
                        }
                    }
                }
            }
            else if (m_dragMode == DragMode.MOVE)
            {
                // The delta is the world-space movement since the last frame, and relative mode
                // applies it to the press-time positions.
                MoveSelection(m_camera.ScreenToWorldPoint(Input.mousePosition) - m_previousMousePos, true);
            }
        }

        m_previousMouseButton = Input.GetMouseButton(0);
        m_previousMousePos = m_camera.ScreenToWorldPoint(Input.mousePosition);
    }

    private LevelEditorEntity GetEntityAtScreenPosition(Vector3 screenPos)
    {
        return GetEntityAtWorldPosition(m_camera.ScreenToWorldPoint(screenPos));
    }

    /// <summary>
    /// Only colliders on the editor layer are tested, and where entities overlap, the one
    /// OverlapPoint returns wins.
    /// </summary>
    private LevelEditorEntity GetEntityAtWorldPosition(Vector3 worldPos)
    {
        Collider2D hit = Physics2D.OverlapPoint(worldPos, 1 << m_levelEditorLayer);

        if (hit != null &&
            hit.gameObject != null)
        {
            return hit.gameObject.GetComponentInParent<LevelEditorEntity>();
        }

        return null;
    }

    /// <summary>
    /// Builds an enemy entity under the entity container. With entityOnly true it only creates the
    /// scene object for an entry already in the wave, as Load and Undo do; with false it also
    /// appends the entry to the current wave. Returns null for null properties.
    /// </summary>
    public LevelEditorEnemy AddEnemy(WaveEnemyProperties props, Vector3 pos, bool setSelection = false, bool entityOnly = false, bool verifyPosition = true, bool animateSpawn = false)
    {
        if (props == null)
        {
            return null;
        }

        GameObject gameObj = new GameObject(props.id);
        gameObj.transform.parent = m_entityContainer;

        LevelEditorEnemy entity = gameObj.AddComponent<LevelEditorEnemy>();
        entity.Init(props, animateSpawn);
        entity.position = pos;

        // The spot is checked against editor entities and border colliders, and an invalid spot is
        // replaced by the nearest valid grid cell.
        if (verifyPosition == true &&
            entity.IsValidPosition(entity.position, (1 << m_levelEditorLayer) | (1 << m_borderLayer)) == false)
        {
            PlaceInValidPosition(entity);
        }

        m_entities.Add(entity);
        // int.MaxValue makes the new enemy sort after all others, so normalizing gives it the next
        // value: with priorities 10 and 20 present, it gets 30.
        entity.waveProperties.priority = int.MaxValue;
        NormalizeEnemyPriorities();

        if (entityOnly == false)
        {
            m_currentLevelProperties.waves[m_currentWaveIndex].enemies.Add(entity.waveProperties);
        }

        if (setSelection)
        {
            ClearSelection();

            m_selection.Add(entity);
            entity.selected = true;
        }

        m_dirty = true;

        if (m_onLevelEditorChanged != null)
        {
            m_onLevelEditorChanged();
        }

        return entity;
    }

    /// <summary>
    /// Given properties, it works like AddEnemy for a pet slot. Given null, it takes the first
    /// empty slot of four, or slot 0 when the wave has no pet array, places the locator at the
    /// arena's starting position for that slot, and selects it. Returns null when all four slots
    /// are filled.
    /// </summary>
    public LevelEditorPetLocator AddPetLocator(WavePetProperties props = null, Vector3 pos = default(Vector3), bool setSelection = false, bool entityOnly = false, bool verifyPosition = true, bool animateSpawn = false)
    {
        if (props == null)
        {
            int index = -1;

            for (int i = 0; i < 4; ++i)
            {
                if (currentWaveProperties.pets == null ||
                    currentWaveProperties.pets[i] == null)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
            {
                return null;
            }

            props = new WavePetProperties(index, Arena.Instance.WorldToNormalized(Arena.Instance.GetPetInitialPosition(index, 4)));
            pos = Arena.Instance.GetPetInitialPosition(index, 4);
            setSelection = true;
        }

        GameObject gameObj = new GameObject(string.Format("pet-locator-{0}", props.index));
        gameObj.transform.parent = m_entityContainer;

        LevelEditorPetLocator entity = gameObj.AddComponent<LevelEditorPetLocator>();
        entity.Init(props, animateSpawn);
        entity.position = pos;

        if (verifyPosition == true &&
            entity.IsValidPosition(entity.position, (1 << m_levelEditorLayer) | (1 << m_borderLayer)) == false)
        {
            PlaceInValidPosition(entity);
        }

        m_entities.Add(entity);

        if (entityOnly == false)
        {
            if (m_currentLevelProperties.waves[m_currentWaveIndex].pets == null)
            {
                // The array is created on first use with four slots, matching the slot search
                // above.
                m_currentLevelProperties.waves[m_currentWaveIndex].pets = new WavePetProperties[4];
            }
            
            // The locator fills the slot named by its own index and replaces any entry already
            // there.
            m_currentLevelProperties.waves[m_currentWaveIndex].pets[props.index] = entity.waveProperties;
        }

        if (setSelection)
        {
            ClearSelection();

            m_selection.Add(entity);
            entity.selected = true;
        }

        m_dirty = true;

        if (m_onLevelEditorChanged != null)
        {
            m_onLevelEditorChanged();
        }

        return entity;
    }

    /// <summary>
    /// Only the flags and the list are cleared; m_selectionPositions keeps its entries.
    /// </summary>
    public void ClearSelection()
    {
        foreach (LevelEditorEntity entity in m_selection)
        {
            entity.selected = false;
        }

        m_selection.Clear();

        if (m_onLevelEditorChanged != null)
        {
            m_onLevelEditorChanged();
        }
    }

    /// <summary>
    /// Moves every selected entity by delta, ignoring z. With relative false, each entity snaps on
    /// its own and an undo state is pushed. With relative true, used while dragging, the first
    /// selected entity snaps from its press-time position plus the accumulated delta, and the
    /// others keep their original offsets from it, so the group snaps as one.
    /// </summary>
    public void MoveSelection(Vector3 delta, bool relative = false)
    {
        delta.z = 0.0f;
        Dictionary<LevelEditorEntity, Vector3> desiredPositions = new Dictionary<LevelEditorEntity, Vector3>();

        foreach (LevelEditorEntity entity in m_selection)
        {
            if (m_snapEnabled == true)
            {
                if (relative == true)
                {
                    Vector3 newPos;

                    if (entity == m_selection[0])
                    {
                        // With a grid of 0.5, a press-time x of 1.0 plus an accumulated 0.3 gives
                        // 1.3; 1.3 / 0.5 = 2.6 rounds to 3, so x becomes 1.5.
                        newPos = m_selectionPositions[entity] + delta;
                        newPos.x = Mathf.RoundToInt(newPos.x / m_snapGridSize) * m_snapGridSize;
                        newPos.y = Mathf.RoundToInt(newPos.y / m_snapGridSize) * m_snapGridSize;
                    }
                    else
                    {
                        // The loop handles m_selection[0] first, so its desired position is
                        // already present when the other entities read it.
                        newPos = desiredPositions[m_selection[0]] + (m_selectionPositions[entity] - m_selectionPositions[m_selection[0]]);
                    }

                    desiredPositions[entity] = newPos;
                }
                else
                {
                    Vector3 desiredPosition = entity.position + delta;
                    desiredPosition.x = Mathf.RoundToInt(desiredPosition.x / m_snapGridSize) * m_snapGridSize;
                    desiredPosition.y = Mathf.RoundToInt(desiredPosition.y / m_snapGridSize) * m_snapGridSize;
                    desiredPositions[entity] = desiredPosition;
                }
            }
            else
            {
                desiredPositions[entity] = entity.position + delta;
            }
        }

        if (relative == false)
        {
            // Undo is pushed after the targets are computed but before any entity moves.
            PushUndo();
        }

        foreach (LevelEditorEntity entity in m_selection)
        {
            if (m_selectionPositions.ContainsKey(entity))
            {
                // The stored start positions collect the raw, unsnapped delta, so slow drags still
                // add up across frames.
                m_selectionPositions[entity] += delta;
            }

            entity.position = desiredPositions[entity];
            m_dirty = true;
        }

        if (m_dirty &&
            m_onLevelEditorChanged != null)
        {
            m_onLevelEditorChanged();
        }
    }

    /// <summary>
    /// Takes one undo state for the whole deletion and removes each selected entity from the scene
    /// and from the wave data. It then renumbers priorities to close the gaps: 10, 20 and 30 with
    /// the middle one deleted become 10 and 20.
    /// </summary>
    public void DeleteSelection()
    {
        if (m_selection.Count > 0)
        {
            PushUndo();

            foreach (LevelEditorEntity entity in m_selection)
            {
                m_dirty = true;
                // DeleteEntity changes m_entities and the wave data but not m_selection, which is
                // cleared after the loop.
                DeleteEntity(entity);
            }

            m_selection.Clear();
            NormalizeEnemyPriorities();
            m_dirty = true;

            if (m_onLevelEditorChanged != null)
            {
                m_onLevelEditorChanged();
            }
        }
    }

    /// <summary>
    /// Removes an enemy from the wave's list by reference, and empties a pet slot only when the
    /// locator's index lies inside the pets array. In both cases the entity leaves m_entities and
    /// its object is destroyed; other types are ignored.
    /// </summary>
    private void DeleteEntity(LevelEditorEntity entity)
    {
        if (entity == null)
        {
            return;
        }

        if (entity.type == LevelEditorEntity.Type.ENEMY)
        {
            LevelEditorEnemy enemyEntity = (LevelEditorEnemy)entity;
            m_currentLevelProperties.waves[m_currentWaveIndex].enemies.Remove(enemyEntity.waveProperties);
            m_entities.Remove(entity);
            Destroy(entity.gameObject);
        }
        else if (entity.type == LevelEditorEntity.Type.PET_LOCATOR)
        {
            LevelEditorPetLocator petLocatorEntity = (LevelEditorPetLocator)entity;

            if (petLocatorEntity.waveProperties.index >= 0 &&
                petLocatorEntity.waveProperties.index < m_currentLevelProperties.waves[m_currentWaveIndex].pets.Length)
            {
                m_currentLevelProperties.waves[m_currentWaveIndex].pets[petLocatorEntity.waveProperties.index] = null;
            }

            m_entities.Remove(entity);
            Destroy(entity.gameObject);
        }
    }

    /// <summary>
    /// Copies only the selected enemies and skips pet locators. Each copy gets cloned properties
    /// and is added to the wave with a spawn animation, at the position stored in those properties.
    /// Position checking is on only for a single selected entity, so a lone copy moves to the
    /// nearest free cell while a copied group keeps its layout. The copies then become the
    /// selection.
    /// </summary>
    public void DuplicateSelection()
    {
        if (m_selection.Count > 0)
        {
            PushUndo();

            List<LevelEditorEntity> duplicatedEntities = new List<LevelEditorEntity>();

            foreach (LevelEditorEntity entity in m_selection)
            {
                if (entity.type == LevelEditorEntity.Type.ENEMY)
                {
                    WaveEnemyProperties props = ((LevelEditorEnemy)entity).waveProperties.Clone() as WaveEnemyProperties;
                    duplicatedEntities.Add(AddEnemy(props, Arena.Instance.NormalizedToWorld(props.pos), false, false, m_selection.Count == 1, true));
                }
            }

            NormalizeEnemyPriorities();
            ClearSelection();

            foreach (LevelEditorEntity entity in duplicatedEntities)
            {
                m_selection.Add(entity);
                entity.selected = true;
            }

            m_dirty = true;

            if (m_onLevelEditorChanged != null)
            {
                m_onLevelEditorChanged();
            }
        }
    }

    /// <summary>
    /// Sorts m_entities with SortEntities and numbers the enemies in that order as 10, 20, 30 and
    /// so on, leaving pet locators untouched. Enemies sort by their current priority, so their
    /// order is kept and only the numbering is reset.
    /// </summary>
    public void NormalizeEnemyPriorities()
    {
        m_entities.Sort(SortEntities);

        int index = 1;

        for (int i = 0; i < m_entities.Count; ++i)
        {
            if (m_entities[i].type == LevelEditorEntity.Type.ENEMY)
            {
                ((LevelEditorEnemy)m_entities[i]).waveProperties.priority = index * 10;
                ++index;
            }
        }

        m_dirty = true;
    }

    /// <summary>
    /// Makes the level copy on top of the stack the current level data and rebuilds the entities of
    /// the wave it recorded. The copy replaces m_currentLevelProperties rather than being written
    /// into it. An empty stack does nothing.
    /// </summary>
    public void Undo()
    {
        if (m_undoStack.Count > 0)
        {
            m_currentLevelProperties = m_undoStack.Peek().levelProperties;
            m_currentWaveIndex = m_undoStack.Peek().waveIndex;
            m_undoStack.Pop();

            WaveProperties waveProps = m_currentLevelProperties.waves[m_currentWaveIndex];

            foreach (LevelEditorEntity entity in m_entities)
            {
                Destroy(entity.gameObject);
            }

            m_entities.Clear();
            m_selection.Clear();

            for (int i = 0; i < waveProps.enemies.Count; ++i)
            {
                // Entities are rebuilt with position checking on, so any stored entry on an
                // invalid spot is moved on the way back.
                AddEnemy(waveProps.enemies[i], Arena.Instance.NormalizedToWorld(waveProps.enemies[i].pos), false, true, true);
            }

            for (int i = 0; i < waveProps.pets.Length; ++i)
            {
                if (waveProps.pets[i] != null)
                {
                    AddPetLocator(waveProps.pets[i], Arena.Instance.NormalizedToWorld(waveProps.pets[i].pos), false, true, true);
                }
            }

            m_dirty = true;

            if (m_onLevelEditorChanged != null)
            {
                m_onLevelEditorChanged();
            }
        }
    }

    /// <summary>
    /// Keeps a copy of the level as it is, for Undo to go back to.
    /// </summary>
    public void PushUndo()
    {
        // The wave index is stored with the clone so Undo returns to the wave that was open when
        // the state was taken.
        m_undoStack.Push(new LevelEditorUndoState(m_currentWaveIndex, m_currentLevelProperties.Clone() as LevelProperties));
    }

    /// <summary>
    /// Searches a grid over the arena for the valid cell nearest the entity's current position.
    /// Candidates start one cell in from the lower-left corner: an arena 10 wide with a grid of 0.5
    /// gives 20 columns, from xMin + 0.5 to xMin + 10. If no cell is valid, the entity stays where
    /// it is.
    /// </summary>
    private void PlaceInValidPosition(LevelEditorEntity entity)
    {
        Vector3 currentPos = entity.position;
        float minDistance = float.PositiveInfinity;
        Vector3 newPos = currentPos;

        int numCellsX = Mathf.RoundToInt(Arena.Instance.bounds.width / m_snapGridSize);
        int numCellsY = Mathf.RoundToInt(Arena.Instance.bounds.height / m_snapGridSize);

        for (int i = 0; i < numCellsX; ++i)
        {
            for (int j = 0; j < numCellsY; ++j)
            {
                Vector3 pos = new Vector3(Arena.Instance.bounds.xMin + m_snapGridSize + (i * m_snapGridSize), Arena.Instance.bounds.yMin + m_snapGridSize + (j * m_snapGridSize), 0.0f);

                if (m_snapEnabled == true)
                {
                    // Candidates are snapped again when snapping is on, so an arena whose corner
                    // is off the grid still yields grid-aligned positions.
                    pos.x = Mathf.RoundToInt(pos.x / m_snapGridSize) * m_snapGridSize;
                    pos.y = Mathf.RoundToInt(pos.y / m_snapGridSize) * m_snapGridSize;
                }

                float distance = (pos - currentPos).magnitude;

                // Validity is checked only for cells nearer than the best one found so far, which
                // skips most physics queries.
                if (distance < minDistance)
                {
                    if (entity.IsValidPosition(pos, (1 << m_levelEditorLayer) | (1 << m_borderLayer)) == true)
                    {
                        newPos = pos;
                        minDistance = distance;
                    }
                }
            }
        }

        entity.position = newPos;
    }

    private bool ShouldProcessMouse()
    {
        // Returns false whenever the UI camera hits something under the cursor, so clicks on the
        // editor UI do not reach the scene.
        return UICamera.Raycast(Input.mousePosition) == false;
    }

    /// <summary>
    /// Orders entities by type first, then enemies by priority and pet locators by slot index; any
    /// other type falls back to its y position. A null entry compares equal to anything.
    /// </summary>
    private int SortEntities(LevelEditorEntity e1, LevelEditorEntity e2)
    {
        if (e1 == null ||
            e2 == null)
        {
            return 0;
        }

        if (e1.type != e2.type)
        {
            return e1.type.CompareTo(e2.type);
        }

        if (e1.type == LevelEditorEntity.Type.ENEMY)
        {
            LevelEditorEnemy enemy1 = (LevelEditorEnemy)e1;
            LevelEditorEnemy enemy2 = (LevelEditorEnemy)e2;
            return enemy1.waveProperties.priority.CompareTo(enemy2.waveProperties.priority);
        }
        else if (e1.type == LevelEditorEntity.Type.PET_LOCATOR)
        {
            LevelEditorPetLocator petLocator1 = (LevelEditorPetLocator)e1;
            LevelEditorPetLocator petLocator2 = (LevelEditorPetLocator)e2;
            return petLocator1.waveProperties.index.CompareTo(petLocator2.waveProperties.index);
        }

        return e1.transform.position.y.CompareTo(e2.transform.position.y);
    }
}

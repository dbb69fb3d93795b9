using UnityEngine;
using System;

/// <summary>
/// Most basic component for an arena: need to define the bounds and generate borders based on screen resolution.
/// </summary>
[SelectionBase]
public class Arena : MonoBehaviour {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private readonly Vector2 PET_INITIAL_POSITION_MIN = new Vector2(0.2f, 0.1f);
	private readonly Vector2 PET_INITIAL_POSITION_MAX = new Vector2(0.8f, 0.1f);

	private const float ARENA_TOP_Y = 6.7f;
	private const float ARENA_BOTTOM_Y = -4.1f;
	private const float BORDER_WIDTH = 0.1f;
	private const float PADDING_WIDTH = 5f;

	private const float ANIMATION_DISTANCE = 18.5f;

	private const float OBJECT_Z_OFFSET_MIN = 0f;
	private const float OBJECT_Z_OFFSET_MAX = 250f;

	private const int TILE_OFFSET = -50;

	

	private readonly Vector3 VISUAL_OFFSET = new Vector3(0f, -10f, 400f);
	
	private enum State {
		INITIAL = 0,
		IDLE,
		ANIMATING,
		HIDDEN
	};

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// State machine
	private State m_state;
	private float m_timer;

	// Visuals
	private GameObject m_visual;
	private Transform m_visualAnimation;
	private GameObject m_visualFog;

	// Misc
	private Rect m_bounds;

	// Animation
	private float m_animationDuration;
	private Vector3 m_animationStartPos;
	private Vector3 m_animationEndPos;

	// Singleton "pattern"
	private static Arena m_instance;
	public static Arena Instance {
		get { return m_instance; }
	}

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	public void Awake() {
		// Because we can't trust Unity
		if(m_instance == null) {
			// The first Arena to wake keeps the static slot. Later instances do not replace it.
			m_instance = this;
		}
	}

	/// <summary>
	/// Component initialization.
	/// </summary>
	public void Start() {
		// Retrieve screen dimensions based on camera - adapt HORIZONTAL_PADDING to aspect ratio
        m_bounds.xMin = -Camera.main.orthographicSize * (9f / 16f) + BORDER_WIDTH;
        // The width follows the camera's orthographic size at a fixed 9:16 ratio rather than the
        // real screen aspect. With orthographicSize 8, xMin is -4.5 + 0.1 = -4.4 and xMax is 4.4,
        // so the width is 8.8.
        m_bounds.xMax = Camera.main.orthographicSize * (9f / 16f) - BORDER_WIDTH;
        // The height ignores the camera. yMax is 6.6 and yMin is -4.0, so the height is always
        // 10.6.
        m_bounds.yMax = ARENA_TOP_Y - 0.1f;
		m_bounds.yMin = ARENA_BOTTOM_Y + 0.1f;
        
        // Create borders
        // Create a container gameobject
        GameObject bordersContainer = new GameObject("Borders");
        bordersContainer.transform.parent = this.transform;
        bordersContainer.transform.localPosition = Vector3.zero;

        // Each border is PADDING_WIDTH thick and sits outside the bounds, with its inner edge
        // BORDER_WIDTH/2 inside the edge. For Top, the centre is yMax - 0.05 + 2.5, so the lower
        // face is at yMax - 0.05. The length adds 2 * PADDING_WIDTH so the borders overlap at the
        // corners.
        CreateBorder(
            "Top",
            new Vector3(m_bounds.center.x, m_bounds.yMax - BORDER_WIDTH/2 + PADDING_WIDTH/2,0),
            new Vector3(m_bounds.width + 2 * PADDING_WIDTH, PADDING_WIDTH, 10),
            bordersContainer.transform
        );

        CreateBorder(
            "Bottom",
            new Vector3(m_bounds.center.x, m_bounds.yMin + BORDER_WIDTH/2 - PADDING_WIDTH/2, 0),
            new Vector3(m_bounds.width + 2 * PADDING_WIDTH, PADDING_WIDTH, 10),
            bordersContainer.transform
        );

		CreateBorder(
			"Left",
			new Vector3(m_bounds.xMin + BORDER_WIDTH/2 - PADDING_WIDTH/2, m_bounds.center.y, 0),
			new Vector3(PADDING_WIDTH, m_bounds.height + 2 * PADDING_WIDTH, 10),
			bordersContainer.transform
		);

        CreateBorder(
			"Right",
            new Vector3(m_bounds.xMax - BORDER_WIDTH/2 + PADDING_WIDTH/2,m_bounds.center.y,0),
			new Vector3(PADDING_WIDTH, m_bounds.height + 2 * PADDING_WIDTH, 10),
			bordersContainer.transform
		);

		// The arena stays in INITIAL, with no visual, until Load is called.
		SetState(State.INITIAL);
	}

	/// <summary>
	/// Called on object enabled/disabled.
	/// </summary>
	public void OnEnable() {
	}

	public void OnDisable() {
	}

    /// <summary>
    /// Update loop.
    /// </summary>
    public void Update() {
		// Timer
		m_timer += Time.deltaTime;

		// Depends on current state
		switch(m_state) {
			case State.INITIAL: {

			} break;

			case State.IDLE: {

			} break;

			case State.ANIMATING: {
				// Use easing to update the arena's vertical position
				m_visualAnimation.localPosition = Easing.Apply(m_animationStartPos, m_animationEndPos, m_timer, m_animationDuration, EasingType.IN_OUT_QUADRATIC, 1f);

				// Is animation done?
				if(m_timer >= m_animationDuration) {
					// The last Apply call happens with m_timer at or past the duration before the
					// state switches to IDLE.
					SetState(State.IDLE);
				}
			} break;
		}
	}

	public void Load(string id, int length) {
		// Destroy visual object if there is one
		if(m_visual != null) {
			// GameObject.Destroy takes effect at the end of the frame, so the old and new visuals
			// coexist for the rest of this frame.
			GameObject.Destroy(m_visual);
			m_visual = null;
			m_visualAnimation = null;
		}

		// Destroy fog visual object if there is one
		if(m_visualFog != null) {
			GameObject.Destroy(m_visualFog);
			m_visualFog = null;
		}

		// Generate visual
		m_visual = new GameObject( id );
		m_visual.transform.parent = this.transform;
		m_visual.transform.localPosition = VISUAL_OFFSET;
		GenerateVisual(m_visual, id, length);
		m_visualAnimation = m_visual.transform;

		// Load also fog visual
		ArenaProperties props = ArenaManager.Instance.GetProperties(id);
		if(props != null && !string.IsNullOrEmpty(props.fogVisual)) {
			// Fog is only created when the properties name a fog resource. Otherwise m_visualFog
			// stays null.
			m_visualFog = GameObject.Instantiate(Utils.GetResource(props.fogVisual, true)  as GameObject);
			m_visualFog.transform.parent = this.transform;
			// The fog is placed one unit lower in z than the tile visual (399 against 400).
			m_visualFog.transform.localPosition = new Vector3(0, 0, VISUAL_OFFSET.z - 1);
        }

		// Change state
		SetState(State.IDLE);
	}

	public void Unload() {
		// Destroy visual object if there is one
		if(m_visual != null) {
			GameObject.Destroy(m_visual);
			m_visual = null;
			m_visualAnimation = null;
		}

		// Destroy fog visual object if there is one
		if(m_visualFog != null) {
			GameObject.Destroy(m_visualFog);
			m_visualFog = null;
		}

		// Change state
		SetState(State.INITIAL);
	}
	
	public void Animate( float duration ) {
		// Store animation duration and target position
		m_animationDuration = duration;
		// This must only be called after Load, because m_visualAnimation is null until then. The
		// start is the current position, so repeated calls keep scrolling further down.
		m_animationStartPos = m_visualAnimation.localPosition;
		// Each animation moves the visual down by exactly ANIMATION_DISTANCE, which is one arena
		// length unit as used in GenerateVisual.
		m_animationEndPos	= m_animationStartPos + new Vector3(0f, -ANIMATION_DISTANCE, 0f);

		// Activate visuals and change state
		SetState(State.ANIMATING);
	}

	public void Hide() { 
		SetState(State.HIDDEN);
	}

    /// <summary>
    /// Converts a 2D position from normalized space to local arena coordinates.
    /// Normalized space is defined as (0, 0) at bottom left corner, (1, 1) at top right corner.
    /// Local arena coordinates are defined as (xMin, yMin) at bottom left corner and (xMax, yMax) at top rightones.
    /// </summary>
    /// <returns>The resulting position in local arena space. Sets z coordinate to 0.</returns>
    /// <param name="x">Normalized, clamped.</param>
    /// <param name="y">Normalized, clamped.</param>
    public Vector3 NormalizedToWorld(float x, float y) {
		return new Vector3(
			m_bounds.xMin + Mathf.Clamp01(x) * m_bounds.width,
			m_bounds.yMin + Mathf.Clamp01(y) * m_bounds.height,
			0
		);
	}

	/// <summary>
	/// Converts a 2D position from normalized space to local arena coordinates.
	/// Normalized space is defined as (0, 0) at bottom left corner, (1, 1) at top right corner.
	/// Local arena coordinates are defined as (xMin, yMin) at bottom left corner and (xMax, yMax) at top right ones.
	/// </summary>
	/// <returns>The resulting position in local arena space. Sets z coordinate to 0.</returns>
	/// <param name="pos">Normalized, clamped.</param>
	public Vector3 NormalizedToWorld(Vector2 pos) {
        return NormalizedToWorld(pos.x, pos.y);
    }

	/// <summary>
	/// Reverse of NormalizedToWorld(). Given a 2D world position, retrieves the normalized position.
	/// Normalized space is defined as (0, 0) at bottom left corner, (1, 1) at top right corner.
	/// Local arena coordinates are defined as (xMin, yMin) at bottom left corner and (xMax, yMax) at top right ones.
	/// </summary>
	/// <returns>The normalized position in arena space, clamped.</returns>
	/// <param name="pos">World position.</param>
	public Vector2 WorldToNormalized(Vector3 pos) {
		// The bounds are zero-sized until Start runs, and this check avoids dividing by zero in
		// that case.
		if(m_bounds.width <= 0 || m_bounds.height <= 0) return Vector2.zero;
		return new Vector2(
			Mathf.Clamp01((pos.x - m_bounds.xMin) / m_bounds.width),
			Mathf.Clamp01((pos.y - m_bounds.yMin) / m_bounds.height)
		);
	}

	/// <summary>
	/// Returns the initial position for a pet in the arena.
	/// </summary>
	/// <returns>The pet initial position.</returns>
	/// <param name="index">Index of the pet to be spawned.</param>
	/// <param name="totalPets">Total amount of pets to be spawned in the initial spawn spot.</param>
	public Vector3 GetPetInitialPosition(int index, int totalPets) {
		// Ignore index is there is only one pet
		if (totalPets <= 1) {
			// A single pet, or a count of zero or less, goes to the lane centre at (0.5, 0.1).
			return NormalizedToWorld((PET_INITIAL_POSITION_MIN + PET_INITIAL_POSITION_MAX) / 2);
		}

		// Initial position is horizontally sorted across initial position lane depending on the number of pets
		return NormalizedToWorld(Vector2.Lerp(PET_INITIAL_POSITION_MIN, PET_INITIAL_POSITION_MAX, index/(totalPets - 1f)));
	}

	/// <summary>
	/// Sorting layer order for a given position in the arena.
	/// The higher y, the more layer, the more towards the top the furthest the side the more.
	/// Makes sure a INT_MAX_VALUE never gets returned.
	/// </summary>
	/// <returns>A sorting layer index.</returns>
	/// <param name="pos">Position to evaluate.</param>
	public int GetSortingLayerOrder(Vector3 pos) {
		// Use normalized position instead
		pos = WorldToNormalized(pos);

		// Multiply y by x amount of possible layers and add the equivalent in the x
		return Mathf.RoundToInt((1f - pos.y) * 500) * 50 + Mathf.RoundToInt(pos.x * 50);
    }
	
	/// <summary>
	/// Sorting layer order for a position that should always be in front of all the rest.
	/// Should be similar to what GetSortingLayerOrder() returns for normalized position (1, 0).
	/// </summary>
	/// <returns>The max sorting layer order.</returns>
	public int GetMaxSortingLayerOrder() {
		// Multiply y by x amount of possible layers and add the equivalent in the x
		return
			Mathf.RoundToInt((1f - 0f) * 500) * 50
			+ Mathf.RoundToInt(1f * 50);
	}

	/// <summary>
	/// Arena bounds.
	/// </summary>
	public Rect bounds {
		get { return m_bounds; }
	}

	/// <summary>
	/// Whether the arena is animating or not.
	/// </summary>
	public bool animating {
		get { return m_state == State.ANIMATING; }
	}

	/// <summary>
	/// Get the distance the arena is intended to be animated.
	/// </summary>
	public float animationDistance {
		get { 
			// If animating, use timer to determine current animation progress
			if(m_state == State.ANIMATING) {
				// While animating, this returns the eased part of the scroll covered so far.
				// Otherwise it returns the full signed distance of the last Animate call (-18.5),
				// or 0 if Animate was never called.
				return Easing.Apply(0f, m_animationEndPos.y - m_animationStartPos.y, m_timer, m_animationDuration, EasingType.IN_OUT_QUADRATIC, 1f);
			}

			// Otherwise, directly go to the end
			return m_animationEndPos.y - m_animationStartPos.y;
		}
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Utility method to easily create borders for the arena.
	/// Will use the 2D collider to create a trigger.
	/// </summary>
	/// <param name="_name">Name for the border object.</param>
	/// <param name="_pos">Target position of the border.</param>
	/// <param name="_size">Size of the border (scale).</param>
	/// <param name="_parent">The parent this border should have.</param>
	private void CreateBorder(string _name, Vector3 _pos, Vector3 _size, Transform _parent) {
		// Create a new gameobjec
		GameObject obj = new GameObject(_name);
		obj.isStatic = true;
		obj.transform.parent = _parent;
		obj.transform.localPosition = _pos;
		// Borders use the "Border" layer so other objects can filter their trigger contacts by
		// layer.
		obj.layer = LayerMask.NameToLayer("Border");
		
		// Adjust width and create collider
		BoxCollider2D box = obj.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		// BoxCollider2D size is a Vector2, so the z component of _size (10) is dropped here.
		box.size = _size;
    }

	/// <summary>
	/// Iterate over the file system looking for matching visual arena objects that can be instantiated.
	/// </summary>
	/// <param name="parent">The parent object for the generated visual.</param>
	/// <param name="id">The id of the arena to be visualized.</param>
	/// <param name="length">The lenght parameter of the arena.</param>
	private void GenerateVisual(GameObject parent, string id, int length) {
		ArenaProperties props = ArenaManager.Instance.GetProperties(id);

		// Don't do anything if no properties found
		if (props == null) return;

		// Use random selection
		float lengthTarget = (length * ANIMATION_DISTANCE - VISUAL_OFFSET.y);
		string lastTileModel = string.Empty;
		float lengthAccum = 0;
		int index = 0;
		int sortingLayerOffset = 0;
		while(lengthAccum < lengthTarget) {
			// Select a tile among those available and store its id and length to be used next loop all
			ArenaTileProperties selectedTile;
			do {
				selectedTile = props.tiles[UnityEngine.Random.Range(0, props.tiles.Length)];

				// Try again if the new tile and the last one are the same, and there are more than 1 options
			} while(selectedTile.model == lastTileModel && props.tiles.Length > 1);

			// We have our tile! Instantiate it in the target length
			#region TEST
			GameObject clone = GameObject.Instantiate(Utils.GetResource(selectedTile.model, true) as GameObject);
			clone.transform.parent = parent.transform;
			// Tiles are placed end to end along y, each starting where the previous tile's length
			// ended.
			clone.transform.localPosition = new Vector3(0, lengthAccum, 0);

			// Setup all renderers to use an offset in sorting order depending on the position in the arena
			SpriteRenderer[] renderers = clone.GetComponentsInChildren<SpriteRenderer>();
			if(renderers != null) {
				foreach(SpriteRenderer r in renderers) {
					// Each tile further up is pushed 50 sorting orders lower than the one before
					// it (tile 0 gets +0, tile 2 gets -100), so lower tiles draw over higher ones
					// where they overlap.
					r.sortingOrder += sortingLayerOffset * TILE_OFFSET;
				}
			}
			sortingLayerOffset++; // We need to increase the offset every tile
			#endregion TEST

			// Store current tile model and length - to be used in next iteration
			lastTileModel = selectedTile.model;
			lengthAccum += selectedTile.length;
			index++;
		}
	}

	/// <summary>
	/// Change state and reset internal values.
	/// </summary>
	/// <param name="_state">The state to be set.</param>
	private void SetState(State _state) {
		m_state = _state;
		// Every state change, including re-entering the same state, restarts the timer.
		m_timer = 0f;

		switch(m_state) {
			case State.INITIAL: {

			} break;

			case State.IDLE: {
				// Activate ONLY the corresponding visual instance
				if(m_visual != null) {
					// IDLE reactivates whatever Hide deactivated, so calling Load or finishing an
					// animation makes the arena visible again.
					m_visual.SetActive(true);
				}

				// Same with fog
				if(m_visualFog != null) {
					m_visualFog.SetActive(true);
				}
			} break;

			case State.ANIMATING: {

			} break;
   
			case State.HIDDEN: {
				// Deactivate visual
				if(m_visual != null) {
					// Hiding only deactivates the objects. They are kept, so IDLE can show them
					// again without regenerating.
					m_visual.SetActive(false);
				}

				// Same with fog
				if(m_visualFog != null) {
					m_visualFog.SetActive(false);
				}
			} break;
		}
	}
}

using UnityEngine;

/// <summary>
/// Room where the player's pets live, including their platform setup.
/// </summary>
public class SingleCreatureRoom : MonoBehaviour {
    
    public const float PET_ZOOM_FACTOR = 2f;

    private static readonly Color32 BACKGROUND_COLOR_LIGHT  = Color.white;
    private static readonly Color32 BACKGROUND_COLOR_DARK   = Color.black;
    private static readonly Vector3 PAN_POSITION_MIN        = new Vector3(0f, 0f, 0f);
    private static readonly Vector3 PAN_POSITION_MAX        = new Vector3(0f, -450f, 0f);

    // References
    private MenuPetPlatform m_petPlatform;
    private UITexture m_background;
    private UITexture m_spotlight;

    // Singleton
    private static SingleCreatureRoom m_instance;
    public static SingleCreatureRoom Instance {
        get { return m_instance; }
    }

    //------------------------------------------------------------------------//
    // GENERIC METHODS                                                        //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Awake method.
    /// </summary>
    public void Awake() {
        // The first instance becomes the singleton and is the only one to bind references. Any
        // later instance keeps null references, and its setters would fail.
        if (m_instance == null) {
            m_instance = this;

            // Find external references
            Utils.BindComponent<MenuPetPlatform>(ref m_petPlatform, "PetPlatform", transform);
            Utils.BindComponent<UITexture>(ref m_background, "Background", transform);
            Utils.BindComponent<UITexture>(ref m_spotlight, "Spotlight", transform);

            // Initialize components
            m_petPlatform.Init();
        }
    }

    /// <summary>
    /// The first frame the component is enabled.
    /// </summary>
    public void Start() {}

    /// <summary>
    /// Reset to default values and show.
    /// </summary>
    public void Show() {
        // Only if not already active
        if (!gameObject.activeSelf) {
            // Reset to default values
            platform.height = 0f;
            // These setters reset the visuals to full brightness, no spotlight and no pan before
            // each showing. This happens only on the inactive-to-active transition, so a repeated
            // Show keeps the current values.
            brightness = 1f;
            spotlight = 0f;
            panning = 0f;

            // Show!
            gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Hide.
    /// </summary>
    public void Hide() {
        // Only if not already hidden
        if (gameObject.activeSelf) {
            // Tell current pet to hide
            if(m_petPlatform != null && m_petPlatform.petAnimation != null) {
                // The pet is told to hide before the room is deactivated, while its objects are
                // still active.
                m_petPlatform.petAnimation.Hide();
            }

            // Hide!
            gameObject.SetActive(false);
        }
    }

    //------------------------------------------------------------------------//
    // GETTERS & SETTERS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Get the platform instance.
    /// </summary>
    public MenuPetPlatform platform {
        get { return m_petPlatform; }
    }

    /// <summary>
    /// Background brightness [0..1].
    /// </summary>
    public float brightness {
        // The value is clamped, so out-of-range input gives black or white. For example, 0.5 gives
        // mid grey.
        set { m_background.color = Color32.Lerp(BACKGROUND_COLOR_DARK, BACKGROUND_COLOR_LIGHT, Mathf.Clamp01(value)); }
    }

    /// <summary>
    /// Spotlight opacity [0..1].
    /// </summary>
    public float spotlight {
        // Values outside 0..1 are clamped rather than rejected.
        set { m_spotlight.alpha = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// Panning lerp factor [0..1].
    /// </summary>
    public float panning {
        // Panning moves the whole room on Y from 0 down to -450; for example, 0.5 gives -225. This
        // overwrites any other local position the room had.
        set { transform.localPosition = Vector3.Lerp(PAN_POSITION_MIN, PAN_POSITION_MAX, Mathf.Clamp01(value)); }
    }
}

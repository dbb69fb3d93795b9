using UnityEngine;

/* Draws pet locators in the level editor. */
public class LevelEditorPetLocator : LevelEditorEntity
{
    /// <summary>
    /// Resources path of the locator prefab, loaded on every Init.
    /// </summary>
    public const string PREFAB_PATH = "LevelEditor/LevelEditorPetLocator";

    private GameObject m_visual;                        /* The visual prefab for the pet in game. It gets stripped down and displayed in the editor. */
    private WavePetProperties m_waveProperties;         /* Direct reference to the wave data. */

    /* Init. */
    public void Init(WavePetProperties props, bool animateSpawn = false)
    {
        m_timer = animateSpawn ? 0f : SPAWN_ANIMATION_DURATION;         /* Trigger an animation if specified. */
        m_type = Type.PET_LOCATOR;
        // Pets are named by their index and enemies by their id, so names are unique only within
        // one type.
        m_name = props.index.ToString();                                /* Separate entity types have different, independent names. */
        m_waveProperties = props;

        /* Instantiate the visual prefab which is deformed into an editor thingie. */
        m_visual = (GameObject)GameObject.Instantiate(Resources.Load(PREFAB_PATH) as GameObject);
        m_visual.transform.parent = transform;
        m_visual.transform.localPosition = Vector3.zero;

        /* Tweak the label. */
        TextMesh label = m_visual.GetComponentInChildren<TextMesh>();
        if (label != null)
        {
            label.text = string.Format("P{0}", m_waveProperties.index);
        }

        /* Get the collider. */
        m_collider = m_visual.GetComponentInChildren<Collider2D>();

        /* Override layer settings. */
        Utils.SetLayer(transform, "LevelEditor");
    }

    /* Getters. */
    public WavePetProperties waveProperties
    {
        get
        {
            return m_waveProperties;
        }
    }

    /* Overrides. */
    protected override void SetHighlight(float val)
    {
        // The base scale is 0.8; the highlight adds up to 0.075.
        m_visual.transform.localScale = Vector3.one * 0.8f + Vector3.one * 0.075f * val;
    }

    protected override void SetNormalizedPosition()
    {
        if (m_waveProperties != null)
        {
            m_waveProperties.pos = Arena.Instance.WorldToNormalized(transform.position);
        }
    }

}

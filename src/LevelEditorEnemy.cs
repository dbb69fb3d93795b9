/*
 * Shows one wave enemy in the level editor. Init looks up the enemy's game properties from its
 * wave id, loads and parents the model prefab, takes its box collider, removes any circle
 * collider, and builds a hidden line outline of the collider. Each frame, Update runs the base
 * pulse and highlight, shows the outline when the editor's collider toggle is on, and flips the
 * model to match the attack direction. Setting id rewrites the wave id and runs Init again, which
 * replaces the visual.
 */
using UnityEngine;
using System.Collections.Generic;

/* Draws enemies in the level editor. */
public class LevelEditorEnemy : LevelEditorEntity
{
    private const int COLLIDER_RENDERER_SEGMENTS = 32;
    private const float COLLIDER_RENDERER_OUTLINE_WIDTH = 0.035f;

    private GameObject m_visual;                                /* The visual prefab for the enemy in game. It gets stripped down and displayed in the editor. */
    private GAF.Core.GAFBakedMovieClip m_movieClip;             /* Enemy animation clip, will loop the idle animation. */

    private WaveEnemyProperties m_waveProperties;               /* Properties from the wave data. */
    private EnemyProperties m_gameProperties;                   /* Properties from the enemy manager. */
    private LineRenderer m_colliderRenderer;                    /* Used to show the collider */

    private static readonly Quaternion ROTATION_NORMAL = Quaternion.Euler(0f, 0f, 0f);
    private static readonly Quaternion ROTATION_FLIPPED = Quaternion.Euler(0f, 180f, 0f);

    public static readonly Dictionary<Character.ElementalType, Color32> ELEMENTAL_COLORS = new Dictionary<Character.ElementalType, Color32>()
    {
        { Character.ElementalType.WATER, new Color32(52, 152, 219, 255) },
        { Character.ElementalType.FIRE, new Color32(231, 76, 60, 255) },
        { Character.ElementalType.NATURE, new Color32(46, 204, 113, 255) },
        { Character.ElementalType.LIGHT, new Color32(241, 196, 15, 255) },
        { Character.ElementalType.DARK, new Color32(155, 89, 182, 255) },
    };

    /* Init. */
    public void Init(WaveEnemyProperties props, bool animate = false)
    {
        // With animate false the timer starts at the full duration, so after the base Update adds
        // a frame's delta it is past 0.25 and no pulse plays.
        m_timer = animate ? 0f : SPAWN_ANIMATION_DURATION;                          /* Trigger an animation if specified. */
        m_type = Type.ENEMY;
        gameObject.name = props.id;                                                 /* So we can debug the parent object easily. */
        m_name = props.id;
        m_waveProperties = props;
        // Game properties are looked up from the wave id, so the model path and the id getter both
        // come from the enemy manager's entry.
        m_gameProperties = EnemyManager.Instance.GetProperties(props.id);           /* Bind game properties. */

        /* Destroy old visual. */
        if (m_visual != null)
        {
            // Init is run again by the id setter, so the previous model is destroyed to keep only
            // one visual under this entity.
            Destroy(m_visual);
        }

        /* Load new visual. */
        m_visual = (GameObject)GameObject.Instantiate(Resources.Load(m_gameProperties.resources.model) as GameObject);
        m_visual.transform.parent = transform;
        m_visual.transform.localPosition = Vector3.zero;
        // Runs after m_visual is assigned, because UpdateVisualDirection does nothing while the
        // visual or the wave properties are null.
        UpdateVisualDirection();

        /* Set the collider. */
        m_collider = m_visual.GetComponentInChildren<BoxCollider2D>();
        CircleCollider2D circle = m_visual.GetComponentInChildren<CircleCollider2D>();
        if (circle != null)
        {
            // Any circle collider is destroyed, leaving the box collider found above as the only
            // collider this entity uses.
            Destroy(circle);
        }

        /* Add the collider renderer. */
        m_colliderRenderer = m_visual.AddComponent<LineRenderer>();
        m_colliderRenderer.useWorldSpace = false;
        m_colliderRenderer.sharedMaterial = new Material(Shader.Find("Particles/Additive"));

        if (m_collider.GetType() == typeof(CircleCollider2D))
        {
            // The radius is pulled in by half the line width so the outline's outer edge sits on
            // the collider edge. For example, radius 0.5 becomes 0.4825.
            float radius = ((CircleCollider2D)m_collider).radius - COLLIDER_RENDERER_OUTLINE_WIDTH / 2;
            Vector3 offset = (Vector3)((CircleCollider2D)m_collider).offset;

            m_colliderRenderer.SetVertexCount(COLLIDER_RENDERER_SEGMENTS);
            m_colliderRenderer.SetWidth(COLLIDER_RENDERER_OUTLINE_WIDTH, COLLIDER_RENDERER_OUTLINE_WIDTH);

            for (int i = 0; i < COLLIDER_RENDERER_SEGMENTS; ++i)
            {
                // Dividing by segments minus one (31) makes i = 0 and i = 31 both land at angle 0
                // and 2π, so the last point repeats the first and the circle closes.
                Vector3 pos = new Vector3(offset.x + radius * Mathf.Cos(2 * Mathf.PI * i / (COLLIDER_RENDERER_SEGMENTS - 1)),
                                            offset.y + radius * Mathf.Sin(2 * Mathf.PI * i / (COLLIDER_RENDERER_SEGMENTS - 1)), -1f);
                m_colliderRenderer.SetPosition(i, pos);
            }
        }
        else if (m_collider.GetType() == typeof(BoxCollider2D))
        {
            Vector2 size = ((BoxCollider2D)m_collider).size;
            Vector3 offset = (Vector3)((BoxCollider2D)m_collider).offset;

            m_colliderRenderer.SetVertexCount(5);
            m_colliderRenderer.SetWidth(COLLIDER_RENDERER_OUTLINE_WIDTH, COLLIDER_RENDERER_OUTLINE_WIDTH);
            // Five points trace the box corners counter-clockwise from bottom-left and return to
            // it. For example, size (2, 1) at offset zero gives (-1, -0.5), (1, -0.5), (1, 0.5),
            // (-1, 0.5), then (-1, -0.5) again.
            m_colliderRenderer.SetPosition(0, new Vector3(offset.x - size.x / 2, offset.y - size.y / 2, -1f));
            m_colliderRenderer.SetPosition(1, new Vector3(offset.x + size.x / 2, offset.y - size.y / 2, -1f));
            m_colliderRenderer.SetPosition(2, new Vector3(offset.x + size.x / 2, offset.y + size.y / 2, -1f));
            m_colliderRenderer.SetPosition(3, new Vector3(offset.x - size.x / 2, offset.y + size.y / 2, -1f));
            m_colliderRenderer.SetPosition(4, new Vector3(offset.x - size.x / 2, offset.y - size.y / 2, -1f));
        }
        // The outline starts hidden; Update sets its visibility every frame from the editor's
        // show-colliders flag.
        m_colliderRenderer.enabled = false;

        /* Play animation. */
        m_movieClip = m_visual.GetComponentInChildren<GAF.Core.GAFBakedMovieClip>();
        m_movieClip.setSequence("idle", true);

        /* Override layer settings. */
        Utils.SetLayer(transform, "LevelEditor");
    }

    /* Update. */
    public override void Update()
    {
        base.Update();

        // Collider visibility is synced every frame, so toggling the editor flag takes effect on
        // the next frame with no extra call.
        m_colliderRenderer.enabled = LevelEditor.Instance.showColliders;
        UpdateVisualDirection();
    }

    /* Getters and setters. */
    public string id
    {
        get 			
        {
            return m_gameProperties.id;
        }
        
        set 			
        {
            // Only the wave id is changed before the re-init, so the game properties, model and
            // collider are all reloaded for the new id.
            m_waveProperties.id = value;
            Init(m_waveProperties, false);
        }
    }

    public WaveEnemyProperties waveProperties
    {
        get
        {
            return m_waveProperties;
        }
    }

    public EnemyProperties gameProperties
    {
        get
        {
            return m_gameProperties;
        }
    }

    public Vector3 center
    {
        get
        {
            // World-space center of the collider bounds; the screen-space UI element follows this
            // point.
            return m_collider.bounds.center;
        }
    }

    /* Overrides. */
    protected override void SetHighlight(float val)
    {
        // The base Update passes a value from 0 to 1 while selected and 0 otherwise, so the clip
        // scales between 1 and 1.075.
        m_movieClip.transform.localScale = Vector3.one + Vector3.one * 0.075f * val;
    }

    protected override void SetNormalizedPosition()
    {
        if (m_waveProperties != null)
        {
            // Called by the base position setter, so moving the entity writes its arena-normalized
            // position back into the wave data.
            m_waveProperties.pos = Arena.Instance.WorldToNormalized(transform.position);
        }
    }

    private void UpdateVisualDirection()
    {
        if (m_waveProperties != null && m_visual != null)
        {
            // Directions strictly between -180 and 0, or strictly between 180 and 360, turn the
            // model 180 degrees about Y. For example, -90 and 270 flip, while 0, 90, 180, -180 and
            // 360 do not.
            if ((m_waveProperties.attackDirection < 0 && m_waveProperties.attackDirection > -180) ||
                (m_waveProperties.attackDirection > 180 && m_waveProperties.attackDirection < 360))
            {
                m_visual.transform.localRotation = ROTATION_FLIPPED;
            }
            else
            {
                m_visual.transform.localRotation = ROTATION_NORMAL;
            }
        }
    }
}

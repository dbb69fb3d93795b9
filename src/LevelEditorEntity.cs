using UnityEngine;

/// <summary>
/// Clicking a child in the Unity scene view selects this root object instead.
/// </summary>
[SelectionBase]
/* Base class for all entities which can be placed in the level editor. */
public abstract class LevelEditorEntity : MonoBehaviour
{
    /// <summary>
    /// The spawn pulse runs while the timer is at or below this value; subclasses set the timer to
    /// it to skip the pulse.
    /// </summary>
    protected const float SPAWN_ANIMATION_DURATION = 0.25f;     /* How long the little spawn pulse goes for. */
    protected const float SPAWN_ANIMATION_SCALE = 1.25f;        /* How big the spawning pulses. */
    public const float HIGHLIGHT_BLINK_FREQUENCY = 0.25f;

    public enum Type
    {
        ENEMY,
        PET_LOCATOR
    }

    /// <summary>
    /// Indexed by the Type enum values, so the order must match the enum.
    /// </summary>
    public static readonly string[] TypeStrings = new string[] { "Enemy", "Pet Locator" };
    protected float m_timer;
    protected Type m_type;
    protected string m_name;
    protected bool m_selected;
    protected Collider2D m_collider;

    /* Update. */
    public virtual void Update()
    {
        // Unscaled time keeps the pulse running when the time scale is zero.
        m_timer += Time.unscaledDeltaTime;

        /* Update animations. */
        if (m_timer <= SPAWN_ANIMATION_DURATION)
        {
            transform.localScale = Vector3.one * Pulse.Apply(1, SPAWN_ANIMATION_SCALE, m_timer, SPAWN_ANIMATION_DURATION);
        }
        else
        {
            transform.localScale = Vector3.one;
        }

        /* Update the highlight color. */
        if (m_selected)
        {
            // The sine maps to a range of 0 to 1; dividing by 0.25 gives a period of about 1.57
            // seconds.
            SetHighlight(0.5f + 0.5f * Mathf.Sin(Time.realtimeSinceStartup / HIGHLIGHT_BLINK_FREQUENCY));
        }
        else
        {
            SetHighlight(0f);
        }
    }

    /* Checks if this entity doesn't intersect another at a certain position. */
    public virtual bool IsValidPosition(Vector3 pos, int layerMask)
    {
        /* Special case for entities without a collider. */
        if (m_collider == null)
        {
            // Entities without a collider never count as overlapping.
            return true;
        }

        if (m_collider.GetType() == typeof(CircleCollider2D))
        {
            float radius = ((CircleCollider2D)m_collider).radius;
            // Checks a circle centred on the candidate position, which ignores the collider
            // offset.
            foreach (Collider2D collider in Physics2D.OverlapCircleAll(pos, radius, layerMask))
            {
                // Its own collider is skipped, so an entity does not block itself.
                if (collider != null && collider != m_collider)
                {
                    return false;
                }
            }

            return true;
        }
        else
        {
            // Box colliders use the current bounds shifted to the candidate position passed in.
            foreach (Collider2D collider in Physics2D.OverlapAreaAll(m_collider.bounds.min + pos - transform.position, m_collider.bounds.max + pos - transform.position, layerMask))
            {
                if (collider != null && collider != m_collider)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /* Getters and setters. */
    public Type type
    {
        get
        {
            return m_type;
        }
    }

    public string name
    {
        get
        {
            return m_name;
        }
    }

    public bool selected
    {
        get
        {
            return m_selected;
        }
        
        set
        {
            m_selected = value;
        }
    }

    public Vector3 position
    {
        get
        {
            return transform.position;
        }

        set
        {
            transform.position = value;
            // Moving an entity writes the normalized arena position back into its wave data.
            SetNormalizedPosition();
        }
    }

    public Collider2D collider
    {
        get
        {
            return m_collider;
        }
    }

    protected virtual void SetHighlight(float val)
    {
    }

    /* Based on the transform position in world space, updates the wave properties. */
    protected abstract void SetNormalizedPosition();
}

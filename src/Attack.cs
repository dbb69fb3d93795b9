/*
 * Abstract base shared by every attack type. It runs a lifecycle in which Arm sets ARMED,
 * subclasses move to EXECUTING, Stop or Abort set DONE, and Reset returns to READY. It records
 * when each character was last hit, to enforce a per-target cooldown within one arming. GetTargets
 * fills m_targets from a Physics2D circle query, with an optional line-of-sight cast and optional
 * sorting. It also parses type and sorting names from strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Attack
{
    #region Enumerations
    public enum Type
    {
        NONE = -1,
        PIERCE,
        AREA_OF_EFFECT,
        PROJECTILE,
        BEAM,
        HIT_AND_RUN,
        DASH,
        HEALTH_DRAIN
    }

    public enum TargetSorting
    {
        NONE = -1,
        RANDOM,
        NEAREST,
        FARTHEST,
        MOST_HITPOINTS_LEFT,
        LEAST_HITPOINTS_LEFT,
        MOST_INITIAL_HITPOINTS,
        LEAST_INITIAL_HITPOINTS,
        MOST_DAMAGE,
        LEAST_DAMAGE
    }

    /// <summary>
    /// DONE is left only through Reset. Arm in subclasses such as the area attack requires READY.
    /// </summary>
    protected enum State
    {
        READY = 0,
        ARMED,
        EXECUTING,
        DONE
    }
    #endregion

    #region Members
    protected State m_state;
    protected float m_timer;

    protected Character m_attacker;
    protected Transform m_locator;
    protected int m_petLayer;
    protected int m_enemyLayer;
    protected int m_borderLayer;
    protected List<Target> m_targets;
    protected TargetSorting m_targetSorting;
    /// <summary>
    /// Maps each character to the realtimeSinceStartup value of its last hit. It is cleared on Arm,
    /// Stop, Abort and Reset, so cooldowns never carry over between armings.
    /// </summary>
    protected Dictionary<Character,float> m_history;
    protected VisualEffect m_activeVisualEffect;
    #endregion

    #region Constructors
    public Attack()
    {
        m_targets = new List<Target>();
        m_history = new Dictionary<Character, float>();
        
        // Layer indices are looked up once per instance. NameToLayer returns -1 for an unknown
        // name.
        m_petLayer = LayerMask.NameToLayer("Pet");
        m_enemyLayer = LayerMask.NameToLayer("Enemy");
        m_borderLayer = LayerMask.NameToLayer("Border");
    }
    #endregion

    #region Methods
    /// <summary>
    /// Takes the locator from the attacker when there is one. It then asks VisualEffectManager to
    /// cache the effects named in the given properties, with different pool arguments for
    /// player-side attackers than for others.
    /// </summary>
    public virtual void Init(Character attacker, AttackProperties props)
    {
        m_attacker = attacker;
        if(m_attacker != null)
        {
            m_locator = m_attacker.attackLocator;
        }

        if(m_attacker != null && m_attacker.side == Character.Side.PLAYER)
        {
            VisualEffectManager.Instance.Cache(props.startVisualEffect, 1, false, 1);
            VisualEffectManager.Instance.Cache(props.activeVisualEffect, 1, false, 1);
            VisualEffectManager.Instance.Cache(props.endVisualEffect, 1, false, 1);
            VisualEffectManager.Instance.Cache(props.targetVisualEffect, 4, false, 20);
            VisualEffectManager.Instance.Cache(props.executeVisualEffect, 4, false, 12);
        }
        else
        {
            VisualEffectManager.Instance.Cache(props.startVisualEffect, 1, false, 8);
            VisualEffectManager.Instance.Cache(props.activeVisualEffect, 1, false, 8);
            VisualEffectManager.Instance.Cache(props.endVisualEffect, 1, false, 8);
            VisualEffectManager.Instance.Cache(props.targetVisualEffect, 4, false, 8);
            VisualEffectManager.Instance.Cache(props.executeVisualEffect, 1, false, 8);
        }
    }

    public virtual void Reset()
    {
        m_history.Clear();
        m_state = State.READY;
    }

    public virtual void Activate()
    {
    }

    /// <summary>
    /// This method has no state guard of its own. It clears the hit history and raises the
    /// attack-started event.
    /// </summary>
    public virtual void Arm()
    {
        m_state = State.ARMED;
        m_history.Clear();

        EventManager.RaiseOnAttackStarted(this,m_attacker);
    }

    /// <summary>
    /// Only an ARMED or EXECUTING attack can stop, so the ended event is raised at most once per
    /// arming.
    /// </summary>
    public virtual void Stop()
    {
        if(m_state == State.ARMED || m_state == State.EXECUTING)
        {
            m_history.Clear();
            m_state = State.DONE;

            EventManager.RaiseOnAttackEnded(this,m_attacker);
        }
    }

    /// <summary>
    /// Abort ends the attack in the same way as Stop but raises the aborted event instead.
    /// </summary>
    public virtual void Abort()
    {
        if(m_state == State.ARMED || m_state == State.EXECUTING)
        {
            m_history.Clear();
            m_state = State.DONE;

            EventManager.RaiseOnAttackAborted(this,m_attacker);
        }
    }

    /// <summary>
    /// The base version always allows execution, and subclasses narrow it.
    /// </summary>
    public virtual bool CanExecute()
    {
        return true;
    }

    public virtual void Execute(Character target = null, Vector3 position = default(Vector3))
    {
    }
    
    public virtual void Update()
    {
    }

    public virtual void OnLaunch()
    {
    }
    #endregion

    #region Convenience methods
    public Character attacker { get { return m_attacker; } set { m_attacker = value; }}
    public Transform locator { get { return m_locator; } set { m_locator = value; }}

    public virtual bool ready { get { return m_state == State.READY; }}
    public virtual bool active { get { return m_state == State.ARMED || m_state == State.EXECUTING; }}
    /// <summary>
    /// The base version reports false whatever the state.
    /// </summary>
    public virtual bool executing { get { return false; }}
    
    public virtual float speed { get { return 1.0f; }}
    public virtual float bounceDamageFactor { get { return 1.0f; } }
    /// <summary>
    /// The config value is read on every access, with a fallback of 0.
    /// </summary>
    public virtual float hittingEnemyVelocityPenalty { get { return Config.Instance.GetValue("PetHittingEnemyVelocityPenalty", 0.0f); }}
    
    public abstract Type type { get; }
    public abstract float cooldown { get; }

    /// <summary>
    /// Returns true for a null target or null properties, for a character not hit yet, or for a
    /// cooldown ≤ 0. Otherwise it needs strictly more than the cooldown to have passed. For
    /// example, with cooldown 0.5 and a last hit at 10.0, a check at 10.4 fails and one at 10.6
    /// passes.
    /// </summary>
    protected virtual bool CanHit(Character target, AttackProperties props)
    {
        return target == null || props == null || !m_history.ContainsKey(target) || props.cooldown <= 0 || Time.realtimeSinceStartup - m_history[target] > props.cooldown;
    }

    /// <summary>
    /// Records the hit time before calling Character.Hit and returns the damage that call reports.
    /// A null target returns 0.
    /// </summary>
    protected virtual float HitTarget(Character target, float damage)
    {
        if(target != null)
        {
            m_history[target] = Time.realtimeSinceStartup;
            float damageDealt = target.Hit(m_attacker,damage,Vector3.zero);
            return damageDealt;
        }

        return 0;
    }

    /// <summary>
    /// Player-side attackers target enemies and everyone else targets pets. Without an attacker the
    /// mask defaults to enemies.
    /// </summary>
    protected virtual int GetTargetLayerMask()
    {
        if(m_attacker == null)
            return 1 << m_enemyLayer;

        return m_attacker.side == Character.Side.PLAYER ? 1 << m_enemyLayer : 1 << m_petLayer;
    }

    /// <summary>
    /// The normalized string is matched against the aliases below. An unrecognized name returns
    /// NONE.
    /// </summary>
    public static Type ParseType(string s)
    {
        string type = Utils.NormalizedString(s);
        switch(type)
        {
            case "pierce":
            case "piercing":
                return Type.PIERCE;
            case "projectile":
                return Type.PROJECTILE;
            case "beam":
                return Type.BEAM;
            case "areaofeffect":
            case "aoe":
                return Type.AREA_OF_EFFECT;
            case "hitandrun":
            case "melee":
                return Type.HIT_AND_RUN;
            case "dash":
                return Type.DASH;
            case "healthdrain":
            case "drain":
                return Type.HEALTH_DRAIN;
        }

        return Type.NONE;
    }
    
    /// <summary>
    /// Both "none" and unknown names map to RANDOM, so this method never returns NONE.
    /// </summary>
    public static TargetSorting ParseTargetSorting(string s)
    {
        string type = Utils.NormalizedString(s);
        switch(type)
        {
            case "random": case "none": return TargetSorting.RANDOM;
            case "nearest": return TargetSorting.NEAREST;
            case "furthest": case "farthest": return TargetSorting.FARTHEST;
            case "mosthitpoints": case "mosthitpointsleft": return TargetSorting.MOST_HITPOINTS_LEFT;
            case "leasthitpoints": case "leasthitpointsleft": return TargetSorting.LEAST_HITPOINTS_LEFT;
            case "mostinitialhitpoints": return TargetSorting.MOST_INITIAL_HITPOINTS;
            case "leastinitialhitpoints": return TargetSorting.LEAST_INITIAL_HITPOINTS;
            case "mostdamage": return TargetSorting.MOST_DAMAGE;
            case "leastdamage": return TargetSorting.LEAST_DAMAGE;
        }

        return TargetSorting.RANDOM;
    }

    /// <summary>
    /// This buffer is shared by every query of this attack. A query fills at most 32 colliders, so
    /// any overlaps beyond that are left out.
    /// </summary>
    protected Collider2D[] m_preAllocatedColliders = new Collider2D[32];
    /// <summary>
    /// Clears and refills m_targets, one Target per overlapping collider, with a snapshot of the
    /// character's distance, layer, damage and hit points. The distance is measured to the
    /// character's transform, not to the collider.
    /// </summary>
    protected virtual void GetTargets(Vector3 position, float maxDistance = Mathf.Infinity, TargetSorting targetSorting=TargetSorting.NONE, float lineOfSightRadius = 0)
    {
        m_targetSorting = targetSorting;
        m_targets.Clear();

        var overlapCircleNonAllocSize = Physics2D.OverlapCircleNonAlloc(position, maxDistance, m_preAllocatedColliders, GetTargetLayerMask());
        for(int i = 0; i < overlapCircleNonAllocSize; i++)
        {
            Target t = new Target();
            t.character = m_preAllocatedColliders[i].gameObject.GetComponentInParent<Character>();
            t.distance = (t.character.transform.position - position).magnitude;
            t.layer = m_preAllocatedColliders[i].gameObject.layer;
            t.damage = t.character.damage;
            t.initialHitPoints = t.character.initialHitPoints;
            t.currentHitPoints = t.character.currentHitPoints;
            // The circle cast runs toward the character against border, enemy and pet layers. The
            // target is kept if nothing is hit, or if the first collider hit is the character's
            // own first child collider. Anything in between blocks it.
            if(lineOfSightRadius > 0)
            {
                RaycastHit2D hit = Physics2D.CircleCast(position,lineOfSightRadius,t.character.transform.position-position,t.distance,1 << m_borderLayer | 1 << m_enemyLayer | 1 << m_petLayer);
                if(hit.collider != null)
                {
                    if(hit.collider == t.character.GetComponentInChildren<Collider2D>())
                    {
                        m_targets.Add(t);
                    }
                }
                else
                    m_targets.Add(t);
            }
            else
                m_targets.Add(t);
        }

        // With the default NONE the list keeps overlap order. Otherwise each target gets a fresh
        // random key, which is used for RANDOM and for breaking ties.
        if(m_targetSorting != TargetSorting.NONE)
        {
            foreach(Target t in m_targets) t.randomKey = UnityEngine.Random.value;
            m_targets.Sort(SortTargets);
        }
    }

    /// <summary>
    /// Comparator for List.Sort in ascending order. The MOST_ and FARTHEST cases swap the operands
    /// so that larger values come first.
    /// </summary>
    protected virtual int SortTargets(Target target1, Target target2)
    {
        // A null entry compares as equal to anything.
        if(target1 == null || target2 == null) return 0;

        switch(m_targetSorting)
        {
            // Random and tie-break comparisons use a per-target random key, so List.Sort gives an
            // arbitrary order and never a stable one.
            default: case TargetSorting.RANDOM: return target1.randomKey.CompareTo(target2.randomKey);
            case TargetSorting.NEAREST: return target1.distance.CompareTo(target2.distance);
            case TargetSorting.FARTHEST: return target2.distance.CompareTo(target1.distance);
            case TargetSorting.MOST_HITPOINTS_LEFT: return target1.currentHitPoints == target2.currentHitPoints ? target1.randomKey.CompareTo(target2.randomKey) : target2.currentHitPoints.CompareTo(target1.currentHitPoints);
            case TargetSorting.LEAST_HITPOINTS_LEFT: return target1.currentHitPoints == target2.currentHitPoints ? target1.randomKey.CompareTo(target2.randomKey) : target1.currentHitPoints.CompareTo(target2.currentHitPoints);
            case TargetSorting.MOST_INITIAL_HITPOINTS: return target1.initialHitPoints == target2.initialHitPoints ? target1.randomKey.CompareTo(target2.randomKey) : target2.initialHitPoints.CompareTo(target1.initialHitPoints);
            case TargetSorting.LEAST_INITIAL_HITPOINTS: return target1.initialHitPoints == target2.initialHitPoints ? target1.randomKey.CompareTo(target2.randomKey) : target1.initialHitPoints.CompareTo(target2.initialHitPoints);
            case TargetSorting.MOST_DAMAGE: return target1.damage == target2.damage ? target1.randomKey.CompareTo(target2.randomKey) : target2.damage.CompareTo(target1.damage);
            case TargetSorting.LEAST_DAMAGE: return target1.damage == target2.damage ? target1.randomKey.CompareTo(target2.randomKey) : target1.damage.CompareTo(target2.damage);
        }
    }
    #endregion

    #region Classes
    /// <summary>
    /// A per-query snapshot, so its values do not follow later changes to the character.
    /// </summary>
    protected class Target
    {
        public Character character;
        public int layer;
        public float distance;
        public float damage;
        public float initialHitPoints;
        public float currentHitPoints;
        public float randomKey;
    }
    #endregion
}

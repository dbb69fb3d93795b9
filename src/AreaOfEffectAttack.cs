/*
 * Drives an attack that hits every valid character inside a circle, optionally narrowed to a cone,
 * around the attacker's locator. Arm moves the base state from READY to ARMED and starts the
 * looping "active" effect, either at once or after a start effect ends. Execute then gathers the
 * targets, damages those of the other side and pushes player-side characters. Stop and Abort end
 * the attack and clear the active effect. Execute does nothing unless the attack is ARMED or
 * EXECUTING, so Arm must run first.
 */
using UnityEngine;

public class AreaOfEffectAttack : Attack
{
    #region Members
    private AreaOfEffectAttackProperties m_properties;
    #endregion

    #region Constructors
    public AreaOfEffectAttack(AreaOfEffectAttackProperties properties)
    {
        m_properties = properties;
    }
    #endregion
    
    #region Methods
    public override void Init(Character attacker, AttackProperties props)
    {
        base.Init(attacker, props);
    }

    public override void Activate()
    {   
        Fabric.EventManager.Instance.PostEvent(m_properties.startSoundEffect, Fabric.EventAction.PlaySound, attacker.gameObject);
    }

    public override void Arm()
    {
        // Arming only works from READY, so a second Arm while active, or after Stop, does nothing
        // until Reset.
        if(m_state != State.READY) return;

        base.Arm();
        
        // With no start effect, the active loop starts now, parented to the attacker so it follows
        // it. Otherwise the start effect plays unparented, and OnStartVisualEffectFinished starts
        // the loop when it ends.
        if(string.IsNullOrEmpty(m_properties.startVisualEffect))
        {
            m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.activeVisualEffect, m_locator.position, m_attacker.transform.rotation, Vector3.one, m_attacker.transform);
            Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.PlaySound, attacker.gameObject);
        }
        else
        {
            VisualEffectManager.Instance.Play(m_properties.startVisualEffect, m_locator.position, Quaternion.identity, Vector3.one, null, OnStartVisualEffectFinished);
        }
    }

    public override void Stop()
    {
        // This guard makes a second Stop a no-op, because base.Stop switches the state to DONE.
        if(m_state == State.ARMED || m_state == State.EXECUTING)
        {
            base.Stop();
            VisualEffectManager.Instance.Play(m_properties.endVisualEffect, m_locator.position);
            Fabric.EventManager.Instance.PostEvent(m_properties.endSoundEffect, Fabric.EventAction.PlaySound, attacker.gameObject);
            // The active effect may still be null if the start effect has not finished yet.
            if(m_activeVisualEffect != null)
            {
                m_activeVisualEffect.Stop();
                m_activeVisualEffect = null;
            }
            Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.StopSound, attacker.gameObject);
        }
    }

    /// <summary>
    /// Does the same cleanup as Stop but plays no end effect or end sound.
    /// </summary>
    public override void Abort()
    {
        if(m_state == State.ARMED || m_state == State.EXECUTING)
        {
            base.Abort();
            if(m_activeVisualEffect != null)
            {
                m_activeVisualEffect.Stop();
                m_activeVisualEffect = null;
            }
            Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.StopSound, attacker.gameObject);
        }
    }
    
    public override void Update()
    {
    }

    /// <summary>
    /// Refreshes m_targets as a side effect. The count is of every character on the mask layers
    /// within the radius, before the cone, side and cooldown checks that Execute applies.
    /// </summary>
    public override bool CanExecute()
    {
        GetTargets(m_locator.position, m_properties.radius);
        return m_targets.Count > 0;
    }
    
    public override void Execute(Character target=null, Vector3 position=default(Vector3))
    {
        if(m_state != State.ARMED && m_state != State.EXECUTING) return;

        // Marks the attack as EXECUTING so that repeated Execute calls pass the guard above.
        m_state = State.EXECUTING;

        VisualEffectManager.Instance.Play(m_properties.executeVisualEffect, m_locator.position,Quaternion.identity,Vector3.one * m_properties.visualEffectScale);
        Fabric.EventManager.Instance.PostEvent(m_properties.executeSoundEffect, Fabric.EventAction.PlaySound, attacker.gameObject);

        // Targets are queried again rather than reusing CanExecute's list. With the default NONE
        // sorting they stay in overlap order.
        GetTargets(m_locator.position,m_properties.radius);
        foreach(Attack.Target t in m_targets)
        {
            // CanHit skips characters already hit within the cooldown of this arming.
            if(t == null || t.character == null || !CanHit(t.character, m_properties))
                continue;
            // Angles are measured in the XY plane. For example, a facing of (1,0) gives 0°, and a
            // target straight above the locator gives 90°. With angle 180 the half-width is 90, so
            // that target is included. With the default 360 every target passes, because
            // DeltaAngle never exceeds 180.
            float angle = Mathf.Atan2(t.character.transform.position.y-m_locator.position.y,t.character.transform.position.x-m_locator.position.x);
            float directionAngle = Mathf.Atan2(m_attacker.direction.y,m_attacker.direction.x);
            if(Mathf.Abs(Mathf.DeltaAngle(Mathf.Rad2Deg*directionAngle,Mathf.Rad2Deg*angle)) <= m_properties.angle/2.0f)
            {
                // Characters of the same side pass the cone but are only pushed, never damaged.
                if(attacker.side != t.character.side)
                {
                    VisualEffectManager.Instance.Play(m_properties.targetVisualEffect,t.character.transform.position);
                    // The damage is the attacker's base damage times the property multiplier, for
                    // example 10 × 1.5 = 15.
                    HitTarget(t.character,m_attacker.damage * m_properties.damage);
                }
                // Pushing depends only on side and pushSpeed, not on whether the target was
                // damaged. The velocity points away from the locator: with pushSpeed 5 and an
                // offset of (3,4), the normalized vector (0.6,0.8) gives (3,4).
                if(m_properties.pushSpeed > 0 && t.character.side == Character.Side.PLAYER)
                {
                    Vector3 pushSpeed = (t.character.transform.position - m_locator.position).normalized * m_properties.pushSpeed;
                    (t.character as Pet).Push(pushSpeed);
                }
            }
        }
    }
    #endregion

    #region Convenience methods
    public override Type type { get { return Type.AREA_OF_EFFECT; }}
    public override float speed { get { return m_properties.speed; }}
    public override float cooldown { get { return m_properties.cooldown; }}
    #endregion

    #region Convenience methods
    /// <summary>
    /// The state check stops the active loop from starting if the attack was stopped or aborted
    /// while the start effect was still playing.
    /// </summary>
    private void OnStartVisualEffectFinished(VisualEffect effect)
    {
        if(m_state != State.ARMED && m_state != State.EXECUTING) return;
        m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.activeVisualEffect, m_locator.position,m_attacker.transform.rotation, Vector3.one, m_attacker.transform);
        Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.PlaySound, attacker.gameObject);
    }

    /// <summary>
    /// Enemy-side attackers query only pets. Any other attacker queries both enemies and pets, so
    /// pets inside the area are found and can be pushed. Shift binds tighter than |, so the mask is
    /// the union of both layers.
    /// </summary>
    protected override int GetTargetLayerMask()
    {
        if(m_attacker == null)
            return 1 << m_enemyLayer;
            
        return m_attacker.side == Character.Side.ENEMY ? 1 << m_petLayer : 1 << m_enemyLayer | 1 << m_petLayer;
    }
    #endregion
}

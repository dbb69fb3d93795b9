/*
 * Drives a dash attack through its life. Init preloads effects, Arm starts a charge effect and
 * sound, OnLaunch swaps that for a flying effect tied to the direction locator and sets the pet's
 * trail, Execute damages a target, and Stop or Abort tear the effects and looping sound down. The
 * single m_activeVisualEffect field holds whichever looping effect is current, and each step that
 * stores a new one first stops the old one. Arm, Stop, Abort and Execute check the inherited
 * m_state, so calls made in the wrong state do nothing.
 */
using System;
using UnityEngine;

public class DashAttack : Attack
{
    private DashAttackProperties m_properties;
    /// <summary>
    /// Set only when the attacker carries a Pet component; while it is null, Init caches no bounce
    /// effect and OnLaunch leaves the trail alone.
    /// </summary>
    private Pet m_pet;

    public DashAttack(DashAttackProperties properties)
    {
        m_properties = properties;
    }

    public override void Init(Character attacker, AttackProperties props)
    {
        base.Init(attacker, props);

        // Preloads one instance of the flying effect, which OnLaunch plays; the pet's bounce
        // effect gets six instances when a Pet is present.
        VisualEffectManager.Instance.Cache(m_properties.flyingVisualEffect, 1, false, 1);

        m_pet = attacker.GetComponent<Pet>();

        if (m_pet != null)
        {
            VisualEffectManager.Instance.Cache(m_pet.properties.resources.bounceVisualEffect, 6, false, 6);
        }
    }

    public override void Activate()
    {
        Fabric.EventManager.Instance.PostEvent(m_properties.startSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);
    }
    
    public override void Arm()
    {
        // Arming proceeds only from READY, so a repeated Arm on an armed attack restarts no
        // effects.
        if (m_state != State.READY)
            return;

        base.Arm();

        // Drops any effect still held from an earlier cycle, so it is not left running once the
        // field is overwritten.
        if (m_activeVisualEffect != null)
        {
			m_activeVisualEffect.Stop();
			m_activeVisualEffect = null;
        }

        // With no start effect configured, the looping active effect and sound begin at once,
        // attached to the attacker; otherwise the start effect plays detached and
        // OnStartVisualEffectFinished brings in the active effect when it ends.
        if (String.IsNullOrEmpty(m_properties.startVisualEffect))
        {
			m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.activeVisualEffect, m_attacker.attackLocator.position, m_attacker.transform.rotation, Vector3.one * m_properties.visualEffectScale, m_attacker.transform, null, true);
            Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);
        }
        else
        {
            VisualEffectManager.Instance.Play(m_properties.startVisualEffect, m_attacker.attackLocator.position, Quaternion.identity, Vector3.one * m_properties.visualEffectScale, null, OnStartVisualEffectFinished, true);
        }
    }

    public override void OnLaunch()
    {
        if (m_activeVisualEffect != null)
        {
			m_activeVisualEffect.Stop();
			m_activeVisualEffect = null;
        }
        if (m_pet != null && m_pet.trailRenderer != null)
        {
            m_pet.trailRenderer.time = m_properties.trailTime;
            m_pet.trailRenderer.startWidth = m_properties.trailStartWidth;
            m_pet.trailRenderer.endWidth = m_properties.trailEndWidth;
        }
		// Passing directionLocator as the parent makes the flying effect follow it during the
		// dash.
		m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.flyingVisualEffect, m_attacker.directionLocator.position, m_attacker.directionLocator.rotation, Vector3.one*m_properties.visualEffectScale, m_attacker.directionLocator, null, true);
    }

    public override void Stop()
    {
        // Only a running attack (ARMED or EXECUTING) is wound down; in any other state Stop posts
        // no end effect or sound.
        if (m_state == State.ARMED || m_state == State.EXECUTING)
        {
            base.Stop();
            VisualEffectManager.Instance.Play(m_properties.endVisualEffect, m_attacker.attackLocator.position, new Quaternion(), new Vector3(), null, null, true);
			Fabric.EventManager.Instance.PostEvent(m_properties.endSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);

            if (m_activeVisualEffect != null)
            {
                m_activeVisualEffect.Stop();
                m_activeVisualEffect = null;
            }

			// The active sound was started with PlaySound in Arm or the callback, so it has to be
			// stopped explicitly here.
			Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.StopSound, m_attacker.gameObject);
        }
    }

    public override void Abort()
    {
        if (m_state == State.ARMED || m_state == State.EXECUTING)
        {
            base.Abort();

            if (m_activeVisualEffect != null)
            {
                m_activeVisualEffect.Stop();
                m_activeVisualEffect = null;
            }

			Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.StopSound, m_attacker.gameObject);
        }
    }

    public override void Execute(Character target, Vector3 position)
    {
        // Only an ARMED attack hits; other states ignore the call.
        if (m_state != State.ARMED)
            return;

        VisualEffectManager.Instance.Play(m_properties.executeVisualEffect, m_attacker.attackLocator.position, new Quaternion(), new Vector3(), null, null, true);
        Fabric.EventManager.Instance.PostEvent(m_properties.executeSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);

        VisualEffectManager.Instance.Play(m_properties.targetVisualEffect, target.transform.position, new Quaternion(), new Vector3(), null, null, true);

        // Damage is the attacker's damage times the property value, which Load raised by 1:
        // attacker damage 10 and a value of 2 give 20.
        HitTarget(target, m_attacker.damage * m_properties.damage);
    }

    public override Type type { get { return Type.DASH; } }
    public override float speed { get { return m_properties.speed; } }
    public override float cooldown { get { return m_properties.cooldown; } }
    public override float hittingEnemyVelocityPenalty { get { return m_properties.hittingEnemyVelocityPenalty; } }
    public override float bounceDamageFactor { get { return 0.0f; } }

    void OnStartVisualEffectFinished(VisualEffect effect)
    {
        // If the attack has reached DONE, or OnLaunch has already stored the flying effect,
        // nothing starts, so a start effect that finishes late cannot replace the flying effect.
        if (m_state != State.DONE && m_activeVisualEffect == null)
        {
            m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.activeVisualEffect, m_attacker.attackLocator.position, m_attacker.transform.rotation, Vector3.one * m_properties.visualEffectScale, m_attacker.transform, null, true);
            Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);
        }
    }
}

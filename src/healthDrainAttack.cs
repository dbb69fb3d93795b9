/*
 * Runs a health-draining attack. Arm plays a start effect or the looping active effect, OnLaunch
 * replaces it with a scaled flying effect on the attack locator, and Execute damages a target,
 * then heals the level by a share of the damage dealt. m_activeVisualEffect holds the current
 * looping effect; it is stopped before a new one is stored and again on Stop or Abort. The
 * inherited m_state decides which calls have any effect.
 */
using System;
using UnityEngine;

public class HealthDrainAttack : Attack
{
    private HealthDrainAttackProperties m_properties;
    private Pet m_pet;

    public HealthDrainAttack(HealthDrainAttackProperties properties)
    {
        m_properties = properties;
    }

    public override void Init(Character attacker, AttackProperties props)
    {
        base.Init(attacker, props);

        // Preloads one instance of the flying effect, which OnLaunch plays.
        VisualEffectManager.Instance.Cache(m_properties.flyingVisualEffect, 1, false, 1);

        m_pet = attacker.GetComponent<Pet>();
    }

    public override void Activate()
    {
        Fabric.EventManager.Instance.PostEvent(m_properties.startSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);
    }
    
    public override void Arm()
    {
        // Arming proceeds only from READY.
        if (m_state != State.READY)
            return;

        base.Arm();

        if (m_activeVisualEffect != null)
        {
			m_activeVisualEffect.Stop();
			m_activeVisualEffect = null;
        }

        // Start and active effects play at unit scale and ignore visualEffectScale. Without a
        // start effect the active one begins at once; otherwise OnStartVisualEffectFinished starts
        // it when the start effect ends.
        if (String.IsNullOrEmpty(m_properties.startVisualEffect))
        {
			m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.activeVisualEffect, m_attacker.attackLocator.position, m_attacker.transform.rotation, Vector3.one, m_attacker.transform, null, true);
			Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);
        }
        else
        {
            VisualEffectManager.Instance.Play(m_properties.startVisualEffect, m_attacker.attackLocator.position, Quaternion.identity, Vector3.one, null, OnStartVisualEffectFinished, true);
        }
    }

    public override void OnLaunch()
    {
        if (m_activeVisualEffect != null)
        {
			m_activeVisualEffect.Stop();
			m_activeVisualEffect = null;
        }
		// Parented to attackLocator, so the flying effect follows that point.
		m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.flyingVisualEffect, m_attacker.attackLocator.position, m_attacker.transform.rotation, Vector3.one * m_properties.visualEffectScale, m_attacker.attackLocator, null, true);
    }

    public override void Stop()
    {
        // Only an ARMED or EXECUTING attack plays the end effect and stops the active effect and
        // its looping sound.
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

			Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.StopSound, m_attacker.gameObject);
        }
    }

    public override void Abort()
    {
        // Same teardown as Stop, but without the end effect and end sound.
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

		VisualEffectManager.Instance.Play(m_properties.executeVisualEffect, m_attacker.attackLocator.position, m_attacker.transform.rotation, Vector3.one * m_properties.visualEffectScale, m_attacker.attackLocator, null, true);
        Fabric.EventManager.Instance.PostEvent(m_properties.executeSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);

        VisualEffectManager.Instance.Play(m_properties.targetVisualEffect, target.transform.position, new Quaternion(), new Vector3(), null, null, true);

        // The value HitTarget returns is treated as the damage dealt, and the heal is a fraction
        // of it: 8 damage with healFactor 0.5 heals 4, and the same 4 is passed with the executed
        // event.
        float damage = HitTarget(target, m_attacker.damage * m_properties.damage);

        Level.Instance.Heal(damage * m_properties.healFactor);
        EventManager.RaiseOnAttackExecuted(this, m_attacker, damage * m_properties.healFactor);
    }

    public override Type type { get { return Type.HEALTH_DRAIN; } }
    public override float speed { get { return m_properties.speed; } }
    public override float cooldown { get { return m_properties.cooldown; } }
    public override float bounceDamageFactor { get { return 0.0f; } }

    void OnStartVisualEffectFinished(VisualEffect effect)
    {
        // Starts nothing once the attack has reached DONE, or when OnLaunch has already stored the
        // flying effect.
        if (m_state != State.DONE && m_activeVisualEffect == null)
        {
			m_activeVisualEffect = VisualEffectManager.Instance.Play(m_properties.activeVisualEffect, m_attacker.attackLocator.position, m_attacker.transform.rotation, Vector3.one, m_attacker.transform, null, true);
			Fabric.EventManager.Instance.PostEvent(m_properties.activeSoundEffect, Fabric.EventAction.PlaySound, m_attacker.gameObject);
        }
    }
}

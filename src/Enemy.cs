/*
 * Runs one enemy in a turn-based arena as a timer-driven state machine. Init builds the model from
 * its properties and finds or creates its locator transforms, then calls Reset, which scales hit
 * points and damage and enters INITIAL. Update advances the shared m_timer and checks the current
 * state's exit condition. SetState zeroes that timer and does each state's entry work. Outside
 * code moves the enemy through NextTurn, Signal, the Execute methods, Hit and Die. The animation
 * handler's sequence-over and trigger callbacks, plus global attack and boss-death events, finish
 * the transitions that animations begin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GAF;
using GAF.Core;
using Object = UnityEngine.Object;

public class Enemy : Character
{
    const float ATTACK_DURATION = 0.75f;
    /// <summary>
    /// The pain recoil takes this long in total: the first half moves out to the recoil point and
    /// the second half eases back.
    /// </summary>
    const float PAIN_DURATION = 0.25f;
    /// <summary>
    /// Seconds spent in DYING before DEAD. A boss with a "death" sequence does not use this and
    /// waits for that sequence to end instead.
    /// </summary>
    const float DYING_DURATION = 1.25f;
    /// <summary>
    /// Multiplied by m_bossIndex to stagger entries. For example, index 2 waits 0.5 s in
    /// ENTERING_DELAY, while index 0 enters on the first check.
    /// </summary>
    const float ENTERING_INTERVAL = 0.25f;
    /// <summary>
    /// Multiplied by m_bossIndex to stagger exits in the same way as entries.
    /// </summary>
    const float EXITING_INTERVAL = 0.25f;
    /// <summary>
    /// Pickups spawn on the single DYING frame whose timer crosses this value.
    /// </summary>
    const float PICKUP_GENERATION_DELAY = 0.35f;
    /// <summary>
    /// The recoil distance is interpolated linearly between this minimum and the maximum below, as
    /// impact speed goes from 2 to 10. For example, a speed of 6 gives (6-2)/8 = 0.5 of the range,
    /// which is 0.3.
    /// </summary>
    const float PAIN_ANIMATION_DISTANCE_MIN = 0.1f;
    const float PAIN_ANIMATION_DISTANCE_MAX = 0.5f;
    const float PAIN_ANIMATION_IMPACT_VELOCITY_MIN = 2f;
    const float PAIN_ANIMATION_IMPACT_VELOCITY_MAX = 10f;
    /// <summary>
    /// Pets at distance 0 from an entering boss are pushed at 2.5. The push speed falls linearly to
    /// 0 at this radius, so a pet 3 units away gets 1.25.
    /// </summary>
    const float BOSS_ENTER_SHOCKWAVE_RADIUS = 6f;
    const float BOSS_ENTER_SHOCKWAVE_PUSH_SPEED = 2.5f;
    /// <summary>
    /// Used when the properties give no enter-arena effect id. The death effect falls back to the
    /// same id.
    /// </summary>
    public const string DEFAULT_APPEAR_VISUAL_EFFECT_ID = "general-enemy-death";
    const string DEFAULT_DEATH_VISUAL_EFFECT_ID = "general-enemy-death";
    const string SHADOW_VISUAL_EFFECT_PATH = "Prefabs/VisualEffects/General/VFX_General_Drop_Shadow";
    /// <summary>
    /// Divides the shadow clip's pixelsPerUnit by collider width times this factor, so a wider
    /// collider gives a larger shadow.
    /// </summary>
    const float SHADOW_VISUAL_EFFECT_SCALE_FACTOR = 1.28f;
    /// <summary>
    /// The signal effect is scaled uniformly to the collider width times this factor.
    /// </summary>
    const float SIGNAL_VISUAL_EFFECT_SCALE_FACTOR = 1.11f;
    const string CRITICAL_HIT_VISUAL_EFFECT_ID = "general-critical-hit";
    const string ENEMY_SPAWN_SOUND_ID = "Sound/SFX/Ingame/EnemySpawn";

    /// <summary>
    /// Each state is entered through SetState, which zeroes m_timer and runs that state's entry
    /// actions. The declaration order roughly follows the lifecycle, from spawn through attack
    /// cycles to removal.
    /// </summary>
    private enum State { INITIAL, ENTERING_DELAY, ENTERING, IDLE, SIGNALING, ATTACKING_SECONDARY, ATTACKING_PRIMARY, ATTACKING_PRIMARY_END, PAIN, EXITING_DELAY, EXITING, DYING, DEAD }
    /// <summary>
    /// isBoss is true for both MINI_BOSS and BOSS.
    /// </summary>
    public enum Type { NORMAL, MINI_BOSS, BOSS }

    State m_state;
    /// <summary>
    /// Seconds since the last SetState. Update adds Time.deltaTime to it before checking the
    /// current state.
    /// </summary>
    float m_timer;
    EnemyProperties m_properties;
    /// <summary>
    /// The hit points after the level and difficulty modifiers in Reset. INITIAL restores
    /// m_currentHitPoints to this value.
    /// </summary>
    float m_initialHitPoints;
    float m_currentHitPoints;
    float m_damage;
    GameObject m_visual;
    GAFAnimationHandler m_animation;
    EnemyTranslationAnimation m_translationAnimation;
    Collider2D m_collider;
    GAFRendererFlash m_rendererFlash;

    /// <summary>
    /// Captured on entering ENTERING. Every pain recoil snaps back to this point, not to where the
    /// hit happened.
    /// </summary>
    Vector3 m_painAnimationStartPosition;
    /// <summary>
    /// The recoil target. Each Hit computes it from the position at the time of the hit and the
    /// impact velocity.
    /// </summary>
    Vector3 m_painAnimationEndPosition;

    Transform m_attackLocator;
    Transform m_secondaryAttackLocator;
    Transform m_healthBarLocator;
    Transform m_turnCounterLocator;
    Transform m_directionLocator;

    Attack m_primaryAttack;
    /// <summary>
    /// Counts turns toward m_primaryAttackTotal. NextTurn raises it, ATTACKING_PRIMARY resets it to
    /// 0, and INITIAL sets it to m_primaryAttackOffset.
    /// </summary>
    int m_primaryAttackCounter;
    int m_primaryAttackTotal;
    int m_primaryAttackOffset;
    /// <summary>
    /// When its y component is negative, the visual is flipped in INITIAL and on every IDLE frame.
    /// </summary>
    Vector3 m_primaryAttackDirection;
    Attack m_secondaryAttack;

    Transform m_signalLocator;
    VisualEffect m_signalVisualEffect;
    GameObject m_shadowVisual;
    Transform m_deathLocator;

    /// <summary>
    /// When set, Die goes to EXITING_DELAY instead of DYING. It also lets a dying boss keep taking
    /// hits.
    /// </summary>
    bool m_shouldExit;
    /// <summary>
    /// Staggers entry and exit timing. Only index 0 raises the exited event.
    /// </summary>
    int m_bossIndex;
    /// <summary>
    /// Set by Die. Only the DYING path reads it, through GeneratePickup.
    /// </summary>
    bool m_shouldGeneratePickups;
    List<WavePickupProperties> m_pickups;

	public Enemy()
	{
    }

    /// <summary>
    /// Must run before Update, since Update relies on the animation handler, the attacks, the
    /// translation animation and the collider that are created here. Any exception while
    /// instantiating the model is caught and ignored.
    /// </summary>
    public void Init(EnemyProperties props)
    {
        m_properties = props;
        try
        {
            m_visual = Object.Instantiate(Utils.GetResource(props.resources.model)) as GameObject;
            m_visual.transform.parent = transform;
            m_visual.transform.localPosition = Vector3.zero;
            m_visual.transform.localScale = Vector3.one * m_properties.resources.scale;
        }
        catch
        {
        }

        gameObject.name = props.id;
        // Any circle collider on the model is removed, so the BoxCollider2D becomes the single
        // collider. Bounds, locator placement, shadow size and depth sorting all read that box.
        CircleCollider2D bodyCollider = m_visual.GetComponent<CircleCollider2D>();
        if (bodyCollider != null)
        {
            Destroy(bodyCollider);
        }
        m_collider = m_visual.GetComponent<BoxCollider2D>();
        BoxCollider2D m_boxCollider = m_collider as BoxCollider2D;
        // The health bar locator is either found in the model or created under the root. In both
        // cases its local position is then set to the top centre of the box. For example, offset.y
        // 0.5 and size.y 2 give y = 1.5.
        m_healthBarLocator = Utils.FindTransform(m_visual.transform, "HealthBarLocator", false);
        bool isGeneratedHealthbarLocator = m_healthBarLocator == null;
        if (isGeneratedHealthbarLocator)
        {
            m_healthBarLocator = new GameObject("HealthBarLocator").transform;
            m_healthBarLocator.parent = transform;
        }
        m_healthBarLocator.localPosition = new Vector3(0f, m_boxCollider.offset.y + m_boxCollider.size.y / 2f, 0f);
        // The turn counter locator always ends up under the root transform, even when the model
        // supplies one. It is placed at the box's bottom-right corner.
        m_turnCounterLocator = Utils.FindTransform(m_visual.transform, "TurnCounterLocator", false);
        bool isGeneratedTurnCounterLocator = m_turnCounterLocator == null;
        if (isGeneratedTurnCounterLocator)
        {
            m_turnCounterLocator = new GameObject("TurnCounterLocator").transform;
        }
        m_turnCounterLocator.parent = transform;
        m_turnCounterLocator.localPosition = new Vector3(m_boxCollider.offset.x + m_boxCollider.size.x / 2f, m_boxCollider.offset.y - m_boxCollider.size.y / 2f, 0f);
        // A created attack locator starts at the box offset under the root. Both found and created
        // locators are then reparented under the visual, so they follow its flip. Unity's parent
        // setter keeps the world position.
        m_attackLocator = Utils.FindTransform(m_visual.transform, "AttackLocator", false);
        bool isGeneratedAttackLocator = m_attackLocator == null;
        if (isGeneratedAttackLocator)
        {
            m_attackLocator = new GameObject("AttackLocator").transform;
            m_attackLocator.parent = transform;
            m_attackLocator.localPosition = m_boxCollider.offset;
        }
        m_attackLocator.parent = m_visual.transform;
        // When the model has no secondary attack locator, a new one copies the attack locator's
        // current local position. It is then moved under the visual like the primary one.
        m_secondaryAttackLocator = Utils.FindTransform(m_visual.transform, "SecondaryAttackLocator", false);
        bool isGeneratedSecondaryAttackLocatorAttack = m_secondaryAttackLocator == null;
        if (isGeneratedSecondaryAttackLocatorAttack)
        {
            m_secondaryAttackLocator = new GameObject("SecondaryAttackLocator").transform;
            m_secondaryAttackLocator.parent = transform;
            m_secondaryAttackLocator.localPosition = m_attackLocator.localPosition;
        }
        m_secondaryAttackLocator.parent = m_visual.transform;
        // A created signal locator sits directly under the visual at the box offset. The SIGNALING
        // effect attaches to it.
        m_signalLocator = Utils.FindTransform(m_visual.transform, "SignalLocator", false);
        bool isGeneratedSignalLocator = m_signalLocator == null;
        if (isGeneratedSignalLocator)
        {
            m_signalLocator = new GameObject("SignalLocator").transform;
            m_signalLocator.parent = m_visual.transform;
            m_signalLocator.localPosition = m_boxCollider.offset;
        }
        // Without a death locator in the model, one is created at the visual's origin. DYING
        // places death effects here.
        m_deathLocator = Utils.FindTransform(m_visual.transform, "DeathLocator", false);
        bool isGeneratedDeathLocator = m_deathLocator == null;
        if (isGeneratedDeathLocator)
        {
            m_deathLocator = new GameObject("DeathLocator").transform;
            m_deathLocator.parent = m_visual.transform;
            m_deathLocator.localPosition = Vector3.zero;
        }
        // The primaryAttackDirection setter rotates this locator. It stays under the visual so it
        // also follows the flip.
        m_directionLocator = Utils.FindTransform(m_visual.transform, "DirectionLocator", false);
        bool isGeneratedDirectionLocator = m_directionLocator == null;
        if (isGeneratedDirectionLocator)
        {
            m_directionLocator = new GameObject("DirectionLocator").transform;
            m_directionLocator.parent = transform;
            m_directionLocator.localPosition = m_attackLocator.localPosition;
        }
        m_directionLocator.parent = m_visual.transform;
        // assigned animations are: enter_arena, idle, special_attack_start, special_attack_loop, special_attack_end, pain, death
        m_animation = gameObject.AddComponent<GAFAnimationHandler>();
        // Sequence-end and trigger callbacks go to OnAnimationSequenceOver and
        // OnSequenceTriggerFired. Those two methods drive the animation-dependent transitions.
        m_animation.Init(m_visual.transform, OnAnimationSequenceOver, OnSequenceTriggerFired);
        // A primary attack is always built from the properties. The secondary attack is optional
        // and, when present, fires from its own locator.
        m_primaryAttack = AttackFactory.GetAttack(m_properties.primaryAttack);
        m_primaryAttack.Init(this, m_properties.primaryAttack);
        if (m_properties.secondaryAttack != null)
        {
            m_secondaryAttack = AttackFactory.GetAttack(m_properties.secondaryAttack);
            m_secondaryAttack.Init(this, m_properties.secondaryAttack);
            m_secondaryAttack.locator = m_secondaryAttackLocator;
        }
        m_visual.layer = LayerMask.NameToLayer("Enemy");
        // Hit uses this to flash the model for 0.25 s.
        m_rendererFlash = m_visual.AddComponent<GAFRendererFlash>();
        m_rendererFlash.Init(m_animation);
        // Loads every effect id this enemy may play ahead of use. The death effect uses the same
        // default fallback that DYING uses.
        VisualEffectManager.Instance.Cache(CRITICAL_HIT_VISUAL_EFFECT_ID);
        VisualEffectManager.Instance.Cache(string.IsNullOrEmpty(m_properties.resources.deathVisualEffect) ? DEFAULT_DEATH_VISUAL_EFFECT_ID : m_properties.resources.deathVisualEffect);
        VisualEffectManager.Instance.Cache(m_properties.resources.deathVisualEffect2);
        VisualEffectManager.Instance.Cache(m_properties.resources.signalVisualEffect);
        VisualEffectManager.Instance.Cache(m_properties.resources.enterArenaVisualEffect);
        VisualEffectManager.Instance.Cache(m_properties.resources.exitArenaVisualEffect);
        // The drop shadow is parented to the visual. It is moved to the root only while a
        // translation animation runs.
        m_shadowVisual = Object.Instantiate(Utils.GetResource(SHADOW_VISUAL_EFFECT_PATH)) as GameObject;
        m_shadowVisual.transform.parent = m_visual.transform;
        m_shadowVisual.transform.localPosition = Vector3.zero;
        GAFBakedMovieClip shadowControler = m_shadowVisual.GetComponentInChildren<GAFBakedMovieClip>();
        // Picks a random sprite layer value inside the shadow's thousand-wide band. For example,
        // layer ID 3 gives 3000 to 3999.
        shadowControler.settings.spriteLayerValue = UnityEngine.Random.Range(shadowControler.settings.spriteLayerID * 1000, (shadowControler.settings.spriteLayerID + 1) * 1000);
        // Lowering pixelsPerUnit in proportion to collider width enlarges the shadow. State
        // caching is turned off and the clip is reloaded so the new settings apply.
        shadowControler.settings.pixelsPerUnit = shadowControler.settings.pixelsPerUnit / (m_collider.bounds.size.x * SHADOW_VISUAL_EFFECT_SCALE_FACTOR);
        shadowControler.settings.cacheStates = false;
        shadowControler.reload();
        // Moves the enemy in and out for bosses that have no enter_arena or exit_arena sequence.
        // Update ticks it every frame.
        m_translationAnimation = new EnemyTranslationAnimation(this, m_shadowVisual);
        // Called last, because Reset reads the properties and the visual that were set up above.
        Reset();
    }

    /// <summary>
    /// Can be called again to reuse the enemy. Base hit points and damage are each multiplied by
    /// the level modifier and the power-rating difficulty modifier. For example, 100 HP × 1.5 × 1.2
    /// gives 180.
    /// </summary>
    public void Reset()
    {
        m_visual.transform.localPosition = Vector3.zero;
        m_visual.transform.localScale = Vector3.one * m_properties.resources.scale;
        m_initialHitPoints = m_properties.hitPoints * LevelManager.Instance.currentLevel.enemyHitPointsModifier * Level.Instance.powerRatingDifficultyModifier;
        m_currentHitPoints = m_initialHitPoints;
        m_damage = m_properties.damage * LevelManager.Instance.currentLevel.enemyDamageModifier * Level.Instance.powerRatingDifficultyModifier;
        UpdateVisualDepth();
        SetState(State.INITIAL);
    }

    /// <summary>
    /// Subscriptions follow enable and disable. An enemy in DEAD deactivates its GameObject and so
    /// stops receiving attack and boss-death events.
    /// </summary>
    public void OnEnable()
    {
        EventManager.OnAttackExecuted += OnAttackExecuted;
        EventManager.OnBossDeathAnimationFinished += OnBossDeathAnimationFinished;
    }

    public void OnDisable()
    {
        EventManager.OnAttackExecuted -= OnAttackExecuted;
        EventManager.OnBossDeathAnimationFinished -= OnBossDeathAnimationFinished;
    }

    /// <summary>
    /// Only a few states time out here. The others leave through SetState calls from the public
    /// methods and the animation callbacks.
    /// </summary>
    public void Update()
    {
        m_timer += Time.deltaTime;
        m_translationAnimation.Update();
        switch (m_state)
        {
            // INITIAL lasts one frame. It restores the counter from the offset, full hit points,
            // scale and facing, then starts the entry delay.
            case State.INITIAL:
                m_primaryAttackCounter = m_primaryAttackOffset;
                m_currentHitPoints = m_initialHitPoints;
                m_visual.transform.localScale = Vector3.one * m_properties.resources.scale;
                Utils.FlipTransform(m_visual.transform, m_primaryAttackDirection.y < 0);
                SetState(State.ENTERING_DELAY);
            break;

            case State.ENTERING_DELAY:
                if (m_timer >= m_bossIndex * ENTERING_INTERVAL)
                {
                    SetState(State.ENTERING);
                }
            break;

            // This branch finishes only the translation entry used by bosses without an
            // enter_arena sequence. In that case the enter effects play without their visuals or
            // sound. With the sequence, the sequence-over callback finishes the entry instead.
            // Other enemies leave ENTERING inside SetState.
            case State.ENTERING:
                if (!m_animation.HasSequence("enter_arena") && !m_translationAnimation.animating)
                {
                    m_shadowVisual.transform.parent = m_visual.transform;
                    m_shadowVisual.transform.localPosition = Vector3.zero;
                    OnEnterEffects(false);
                    OnEnterLogic();
                }
            break;

            case State.IDLE:
                // The facing is re-checked every idle frame, so a direction change made through
                // the setter shows up.
                Utils.FlipTransform(m_visual.transform, m_primaryAttackDirection.y < 0);
                if (m_primaryAttack != null && m_primaryAttack.active)
                {
                    m_primaryAttack.Update();
                }
            break;

            case State.SIGNALING:
                if (m_primaryAttack != null && m_primaryAttack.active)
                {
                    m_primaryAttack.Update();
                }
            break;

            // The attack keeps updating while active. The state ends once the attack stops
            // executing and the start animation is no longer current. It then goes to SIGNALING if
            // the enemy is alive and at most one turn short of its primary attack, and otherwise
            // to IDLE.
            case State.ATTACKING_SECONDARY:
                if (m_secondaryAttack != null && m_secondaryAttack.active)
                {
                    m_secondaryAttack.Update();
                    UpdateVisualDepth();
                }
                if (m_secondaryAttack != null && !m_secondaryAttack.executing && m_animation.currentSequenceID != "secondary_attack_start")
                {
                    if (m_primaryAttackCounter >= m_primaryAttackTotal - 1 && m_currentHitPoints > 0f)
                    {
                        SetState(State.SIGNALING);
                    }
                    else
                    {
                        SetState(State.IDLE);
                    }
                }
            break;

            case State.ATTACKING_PRIMARY:
                if (m_primaryAttack != null && m_primaryAttack.active)
                {
                    m_primaryAttack.Update();
                    UpdateVisualDepth();
                }

                // ATTACKING_PRIMARY reset the counter to 0. The signaling branch therefore applies
                // only when the total is 1 or less (0 >= 1-1). An end sequence takes priority and
                // defers the choice to its callback.
                if (m_primaryAttack != null && !m_primaryAttack.executing && m_animation.currentSequenceID != "special_attack_start")
                {
                    if (m_animation.HasSequence("special_attack_end"))
                    {
                        SetState(State.ATTACKING_PRIMARY_END);
                    }
                    else if (m_primaryAttackCounter >= m_primaryAttackTotal - 1 && m_currentHitPoints > 0f)
                    {
                        SetState(State.SIGNALING);
                    }
                    else
                    {
                        SetState(State.IDLE);
                    }
                }
            break;

            // Waits for the "special_attack_end" sequence-over callback.
            case State.ATTACKING_PRIMARY_END:
            break;

            // The enemy eases out to the recoil point over the first half and back over the
            // second. At the full duration it snaps to the entry position. A boss at zero hit
            // points that is not set to exit stays in PAIN until Die or another caller changes
            // state.
            case State.PAIN:
                if (m_timer >= PAIN_DURATION)
                {
                    transform.position = m_painAnimationStartPosition;
                    if (isBoss && !m_shouldExit && m_currentHitPoints <= 0f)
                    {}
                    else if (m_primaryAttackCounter >= m_primaryAttackTotal - 1 && m_currentHitPoints > 0f)
                    {
                        SetState(State.SIGNALING);
                    }
                    else
                    {
                        SetState(State.IDLE);
                    }
                }
                else if (m_timer > PAIN_DURATION / 2f)
                {
                    transform.position = Easing.Apply(m_painAnimationEndPosition, m_painAnimationStartPosition, m_timer - (PAIN_DURATION / 2f), PAIN_DURATION / 2f, EasingType.IN_CUBIC);
                }
                else
                {
                    transform.position = Easing.Apply(m_painAnimationStartPosition, m_painAnimationEndPosition, m_timer, PAIN_DURATION / 2f, EasingType.OUT_QUADRATIC);
                }
            break;

            case State.EXITING_DELAY:
                if (m_timer >= m_bossIndex * EXITING_INTERVAL)
                {
                    SetState(State.EXITING);
                }
            break;

            // Without an exit_arena sequence this finishes once no translation is running. Only
            // bosses start one, so others reach DEAD on the next frame. With the sequence, its
            // callback sets DEAD.
            case State.EXITING:
                if (!m_animation.HasSequence("exit_arena") && !m_translationAnimation.animating)
                {
                    m_shadowVisual.transform.parent = m_visual.transform;
                    m_shadowVisual.transform.localPosition = Vector3.zero;
                    SetState(State.DEAD);
                }
            break;

            case State.DYING:
                // The previous frame's timer was below the delay and the current one is not, so
                // pickups spawn exactly once. For example, 0.34 then 0.36.
                if (m_timer >= PICKUP_GENERATION_DELAY && m_timer - Time.deltaTime < PICKUP_GENERATION_DELAY)
                {
                    GeneratePickup();
                }
                // Non-bosses, and bosses without a death sequence, become DEAD after
                // DYING_DURATION. Bosses with the sequence wait for its sequence-over callback.
                if (!m_animation.HasSequence("death") || !isBoss)
                {
                    if (m_timer >= DYING_DURATION)
                    {
                        SetState(State.DEAD);
                    }
                }
            break;

            case State.DEAD:
            break;

        }
    }

    /// <summary>
    /// Returns the damage after modifiers, applied in this order: elemental, then the pet's active
    /// leader skill, then the critical hit. For example, 10 × 1.5 × 1.2 × 2 = 36. Bosses lose no
    /// hit points here. Every non-rejected hit ends in PAIN, even at zero hit points; removal goes
    /// through Die.
    /// </summary>
    public override float Hit(Character attacker, float damage, Vector3 impactVelocity)
    {
        if (damage <= 0f)
        {
            return 0f;
        }
        // A boss in DYING that is not exiting ignores the hit entirely: it returns 0 with no
        // flash, sound or event.
        if (isBoss && !m_shouldExit && m_state == State.DYING)
        {
            return 0f;
        }
        float elementalDamageModifier = 1f;
        if (attacker != null)
        {
            elementalDamageModifier = GetElementalDamageModifier(attacker.elementalType, elementalType);
            damage *= elementalDamageModifier;
        }
        float supportLeaderSkillDamageModifier = 1f;
        if (attacker != null && attacker.side == Side.PLAYER)
        {
            Pet pet = attacker as Pet;
            if (pet != null && pet.activeLeaderSkill != null)
            {
                supportLeaderSkillDamageModifier = pet.activeLeaderSkill.GetAttackModifier(this);
                damage *= supportLeaderSkillDamageModifier;
            }
        }
        float criticalHitDamageModifier = 1f;
        if (attacker != null && attacker.side == Side.PLAYER)
        {
            Pet pet = attacker as Pet;
            if (pet != null)
            {
                criticalHitDamageModifier = pet.GetCriticalHitDamageModifier();
                damage *= criticalHitDamageModifier;
                if (criticalHitDamageModifier > 1)
                {
                    VisualEffectManager.Instance.Play(CRITICAL_HIT_VISUAL_EFFECT_ID, transform.position);
                }
            }
        }
        if (!isBoss)
        {
            m_currentHitPoints = Mathf.Max(m_currentHitPoints - damage, 0f);
        }
        if (!ProgressGateManager.Instance.IsOpen("kill-enemies"))
        {
            m_currentHitPoints = Mathf.Max(m_currentHitPoints, 1f); // enemies cannot be killed until this progress gate is open
        }
        m_rendererFlash.Flash(0.25f);
        Fabric.EventManager.Instance.PostEvent(m_properties.resources.painSoundEffect, Fabric.EventAction.PlaySound, gameObject);
        EventManager.RaiseOnEnemyHit(this, attacker, damage, elementalDamageModifier, supportLeaderSkillDamageModifier, criticalHitDamageModifier);
        // The recoil point is the current position moved against the impact velocity by a distance
        // scaled from its magnitude. A zero velocity normalizes to zero, so there is no recoil.
        m_painAnimationEndPosition = transform.position - impactVelocity.normalized * Easing.Apply(PAIN_ANIMATION_DISTANCE_MIN, PAIN_ANIMATION_DISTANCE_MAX, impactVelocity.magnitude - PAIN_ANIMATION_IMPACT_VELOCITY_MIN, PAIN_ANIMATION_IMPACT_VELOCITY_MAX - PAIN_ANIMATION_IMPACT_VELOCITY_MIN, EasingType.LINEAR);
        SetState(State.PAIN);
        return damage;
    }

    /// <summary>
    /// Has no effect once dying, exiting or dead. An exiting enemy skips death effects. immediate
    /// jumps to DEAD without the death event or pickups. Only the normal DYING path can spawn
    /// pickups.
    /// </summary>
    public void Die(bool generatePickups = false, bool immediate = false)
    {
        if (m_state != State.DEAD && m_state != State.DYING && m_state != State.EXITING && m_state != State.EXITING_DELAY)
        {
            m_currentHitPoints = 0f;
            m_shouldGeneratePickups = generatePickups;
            if (m_shouldExit)
            {
                SetState(State.EXITING_DELAY);
            }
            else if (!immediate)
            {
                SetState(State.DYING);
            }
            else
            {
                SetState(State.DEAD);
            }
        }
    }

    /// <summary>
    /// Caps the counter at the total, so extra turns do not push it past the attack threshold.
    /// </summary>
    public void NextTurn()
    {
        if (m_primaryAttackCounter < m_primaryAttackTotal)
        {
            m_primaryAttackCounter++;
        }
    }

    /// <summary>
    /// Returns true only when this call starts signaling. It returns false if the enemy is already
    /// signaling, has no hit points, or is two or more turns short of the total.
    /// </summary>
    public bool Signal()
    {
        if (m_primaryAttackCounter >= m_primaryAttackTotal - 1 && m_state != State.SIGNALING && m_currentHitPoints > 0f)
        {
            SetState(State.SIGNALING);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fires only once the counter has reached the total and the enemy is alive. Entering
    /// ATTACKING_PRIMARY zeroes the counter.
    /// </summary>
    public bool ExecutePrimaryAttack()
    {
        if (m_primaryAttackCounter >= m_primaryAttackTotal && m_currentHitPoints > 0f)
        {
            SetState(State.ATTACKING_PRIMARY);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs only a secondary attack and a living enemy, with no turn check. Callers can test
    /// willAttackSecondary, which also asks the attack's CanExecute.
    /// </summary>
    public bool ExecuteSecondaryAttack()
    {
        if (m_secondaryAttack != null && m_currentHitPoints > 0f)
        {
            SetState(State.ATTACKING_SECONDARY);
            return true;
        }
        return false;
    }

    public override string          id { get { return m_properties.id; } }
    public override Side            side { get { return Side.ENEMY; } }
    public override ElementalType   elementalType { get { return m_properties.elementalType; } }
    public override float           damage { get { return m_damage; } }
    public override GameObject      visual { get { return m_visual; } }
    /// <summary>
    /// LookRotation with Vector3.forward as forward and the value as up turns the direction
    /// locator's up axis toward the attack direction.
    /// </summary>
    public Vector3                  primaryAttackDirection { get { return m_primaryAttackDirection; } set { m_primaryAttackDirection = value; m_directionLocator.localRotation = Quaternion.LookRotation(Vector3.forward, value); } }
    public List<WavePickupProperties>                   pickups { set { m_pickups = value; } }
    public bool                                         shouldExit { set { m_shouldExit = value; } }
    public int                                          bossIndex { set { m_bossIndex = value; } }
    public override Vector3         direction { get { return m_primaryAttackDirection; } }
    public override Vector3         center { get { return m_collider.bounds.center; } }
    /// <summary>
    /// This and the other locator getters fall back to the visual transform when their locator is
    /// null.
    /// </summary>
    public override Transform       attackLocator { get { return m_attackLocator == null ? m_visual.transform : m_attackLocator; } }
    public override Transform       directionLocator { get { return m_directionLocator == null ? m_visual.transform : m_directionLocator; } }
    public override GAFAnimationHandler animationHandler { get { return m_animation; } }
    /// <summary>
    /// True while an attack, pain, dying or exit is running. IDLE, SIGNALING, the entry states and
    /// DEAD report false.
    /// </summary>
    public bool                     animating { get { return m_state == State.ATTACKING_PRIMARY || m_state == State.ATTACKING_SECONDARY || m_state == State.ATTACKING_PRIMARY_END || m_state == State.PAIN || m_state == State.DYING || m_state == State.EXITING || m_state == State.EXITING_DELAY; } }
    public override float           initialHitPoints { get { return m_initialHitPoints; } }
    public override float           currentHitPoints { get { return m_currentHitPoints; } set { m_currentHitPoints = value; } }
    /// <summary>
    /// Clamped to the range 0 to the total, so the total should be set first. For example, with a
    /// total of 3, setting 5 stores 3.
    /// </summary>
    public int                      primaryAttackCounter { get { return m_primaryAttackCounter; } set { m_primaryAttackCounter = Mathf.Clamp(value, 0, primaryAttackTotal); } }
    /// <summary>
    /// A value of 0 or below falls back to the attack total from the properties.
    /// </summary>
    public int                      primaryAttackTotal { get { return m_primaryAttackTotal; } set { m_primaryAttackTotal = value > 0 ? value : m_properties.attackTotal; } }
    public int                      primaryAttackOffset { get { return m_primaryAttackOffset; } set { m_primaryAttackOffset = value; } }
    /// <summary>
    /// Uses the same counter test as ExecutePrimaryAttack. It also requires an active GameObject
    /// and a primary attack.
    /// </summary>
    public bool                     willAttackPrimary { get { return m_currentHitPoints > 0f && gameObject.activeSelf && m_primaryAttack != null && !(m_primaryAttackCounter < m_primaryAttackTotal); } }
    public bool                     willAttackSecondary { get { return m_currentHitPoints > 0f && gameObject.activeSelf && m_secondaryAttack != null && m_secondaryAttack.CanExecute(); } }
    public Transform                healthBarLocator { get { return m_healthBarLocator == null ? m_visual.transform : m_healthBarLocator; } }
    public Transform                turnCounterLocator { get { return m_turnCounterLocator == null ? m_visual.transform : m_turnCounterLocator; } }
    public bool                     isBoss { get { return m_properties.type == Type.BOSS || m_properties.type == Type.MINI_BOSS; } }
    public bool                     isMiniBoss { get { return m_properties.type == Type.MINI_BOSS; } }
    public EnemyProperties          properties { get { return m_properties; } }

    /// <summary>
    /// For bosses, every pet is pushed away from the enemy, with speed falling linearly with
    /// distance. A pet exactly on the enemy has a zero direction and is not pushed. The entered
    /// event is always raised, while the effect and sound play only when playVisuals is true.
    /// </summary>
    void OnEnterEffects(bool playVisuals = true)
    {
        if (isBoss)
        {
            foreach (Pet pet in Level.Instance.pets)
            {
                Vector3 diff = pet.transform.position - transform.position;
                pet.Push(diff.normalized * Easing.Apply(BOSS_ENTER_SHOCKWAVE_PUSH_SPEED, 0f, diff.magnitude, BOSS_ENTER_SHOCKWAVE_RADIUS, EasingType.LINEAR));
            }
        }
        if (playVisuals)
        {
            VisualEffectManager.Instance.Play(string.IsNullOrEmpty(m_properties.resources.enterArenaVisualEffect) ? DEFAULT_APPEAR_VISUAL_EFFECT_ID : m_properties.resources.enterArenaVisualEffect, transform.position, transform.rotation);
            Fabric.EventManager.Instance.PostEvent(m_properties.resources.enterArenaSoundEffect, Fabric.EventAction.PlaySound, gameObject);
        }
        EventManager.RaiseOnEnemyEntered(this, isBoss);
    }

    /// <summary>
    /// Signals right away when one turn or less is left before the primary attack. Unlike the other
    /// signaling checks, it does not look at hit points.
    /// </summary>
    void OnEnterLogic()
    {
        if (m_primaryAttackCounter >= m_primaryAttackTotal - 1)
        {
            SetState(State.SIGNALING);
        }
        else
        {
            SetState(State.IDLE);
        }
    }

    void OnAnimationSequenceOver(GAFAnimationHandler handler, string id)
    {
        switch (id)
        {
            case "enter_arena":
                // When the sequence has an enter_arena trigger, OnSequenceTriggerFired already
                // played the effects during ENTERING. They are played here only otherwise, so they
                // never run twice.
                if (!m_animation.HasTrigger("enter_arena"))
                {
                    OnEnterEffects();
                }
                OnEnterLogic();
            break;

            case "special_attack_start":
                // For hit-and-run attacks, OnAttackExecuted played this sequence and queued
                // "move", so nothing more happens here. Otherwise the loop (or idle) plays. The
                // primary attack is executed here only if no trigger frame already executed it.
                if (m_state == State.ATTACKING_PRIMARY && m_primaryAttack.type == Attack.Type.HIT_AND_RUN)
                {}
                else if (m_state == State.ATTACKING_SECONDARY && m_secondaryAttack != null && m_secondaryAttack.type == Attack.Type.HIT_AND_RUN)
                {}
                else
                {
                    if (m_animation.HasSequence("special_attack_loop"))
                    {
                        m_animation.Play("special_attack_loop");
                    }
                    else
                    {
                        m_animation.Play("idle", true);
                    }
                    if (!m_animation.HasTrigger("special_attack_start"))
                    {
                        m_primaryAttack.Reset();
                        m_primaryAttack.Arm();
                        m_primaryAttack.Execute(null);
                    }
                }
            break;

            case "secondary_attack_start":
                // Mirrors the primary case for the secondary attack's start sequence and its loop.
                if (m_state == State.ATTACKING_PRIMARY && m_primaryAttack.type == Attack.Type.HIT_AND_RUN)
                {}
                else if (m_state == State.ATTACKING_SECONDARY && m_secondaryAttack != null && m_secondaryAttack.type == Attack.Type.HIT_AND_RUN)
                {}
                else
                {
                    if (m_animation.HasSequence("secondary_attack_loop"))
                    {
                        m_animation.Play("secondary_attack_loop");
                    }
                    else
                    {
                        m_animation.Play("idle", true);
                    }
                    if (!m_animation.HasTrigger("secondary_attack_start"))
                    {
                        m_secondaryAttack.Reset();
                        m_secondaryAttack.Arm();
                        m_secondaryAttack.Execute(null);
                    }
                }
            break;

            case "special_attack_end":
                // Makes the same signal-or-idle choice as the end of ATTACKING_PRIMARY, now that
                // the end animation has finished.
                if (m_primaryAttackCounter >= m_primaryAttackTotal - 1 && m_currentHitPoints > 0f)
                {
                    SetState(State.SIGNALING);
                }
                else
                {
                    SetState(State.IDLE);
                }
            break;

            case "exit_arena":
                SetState(State.DEAD);
            break;

            case "death":
                // A boss broadcasts the end of its death animation, and
                // OnBossDeathAnimationFinished then removes every other enemy.
                if (isBoss)
                {
                    EventManager.RaiseOnBossDeathAnimationFinished(this);
                }
                SetState(State.DEAD);
            break;
        }
    }

    /// <summary>
    /// Any trigger that fires while in ENTERING or an attack state acts, whatever the sequence or
    /// frame. A non-hit-and-run attack is reset, armed and executed each time such a trigger fires.
    /// Triggers are ignored while the GameObject is inactive.
    /// </summary>
    void OnSequenceTriggerFired(GAFAnimationHandler handler, string sequenceID, uint frame, List<string> param)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        switch (m_state)
        {
            case State.ENTERING:
                OnEnterEffects();
            break;

            case State.ATTACKING_PRIMARY:
                if (m_state == State.ATTACKING_PRIMARY && m_primaryAttack.type != Attack.Type.HIT_AND_RUN)
                {
                    m_primaryAttack.Reset();
                    m_primaryAttack.Arm();
                    m_primaryAttack.Execute(null);
                }
            break;

            case State.ATTACKING_SECONDARY:
                if (m_state == State.ATTACKING_SECONDARY && m_secondaryAttack.type != Attack.Type.HIT_AND_RUN)
                {
                    m_secondaryAttack.Reset();
                    m_secondaryAttack.Arm();
                    m_secondaryAttack.Execute(null);
                }
            break;

        }
    }

    /// <summary>
    /// Shuffles the list in place, then rolls each entry in turn and spawns the first one whose
    /// probability is at least the roll. At most one pickup appears, and a probability of 1 always
    /// passes. It returns false when pickups were not requested or the list is null or empty.
    /// </summary>
    bool GeneratePickup()
    {
        if (m_pickups == null || m_pickups.Count <= 0 || !m_shouldGeneratePickups)
        {
            return false;
        }
        Utils.ShuffleList(ref m_pickups);
        foreach (WavePickupProperties pickup in m_pickups)
        {
            if (pickup.probability >= UnityEngine.Random.value)
            {
                PickupManager.Instance.Spawn(pickup.id, Pickup.Source.ENEMY, Level.Instance.pickupsContainer, transform.position);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every enemy receives this event, but only the attacker reacts. It plays the start sequence
    /// for whichever of its attacks matches by reference, then queues "move".
    /// </summary>
    void OnAttackExecuted(Attack attack, Character attacker, float damage)
    {
        if (attacker == this && attack.type == Attack.Type.HIT_AND_RUN)
        {
            m_animation.Play(attack == m_primaryAttack ? "special_attack_start" : "secondary_attack_start");
            m_animation.PlayQueued("move");
        }
    }

    void OnBossDeathAnimationFinished(Enemy boss)
    {
        // When another boss's death animation ends, each remaining enemy dies without pickups.
        // Bosses go straight to DEAD and others go to DYING. An enemy set to exit leaves by the
        // exit path instead.
        if (boss != this && m_state != State.DYING && m_state != State.DEAD && m_state != State.EXITING)
        {
            Die(false, isBoss);
        }
    }

    void UpdateVisualDepth()
    {
        // The sorting order comes from the collider's minimum bounds corner. It is refreshed on
        // entry, idle, signaling and every active attack frame.
        m_animation.UpdateVisualDepth(Arena.Instance.GetSortingLayerOrder(m_collider.bounds.min));
    }

    /// <summary>
    /// Empty or unrecognised input gives NORMAL. Matching is done on the string returned by
    /// Utils.NormalizedString.
    /// </summary>
    public static Type ParseType(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return Type.NORMAL;
        }
        switch (Utils.NormalizedString(s))
        {
            case "boss":    return Type.BOSS;
            case "miniboss": return Type.MINI_BOSS;
            case "normal":  return Type.NORMAL;
            default:        return Type.NORMAL;
        }
    }

    /// <summary>
    /// Every transition passes through here. The timer restarts at 0 before the new state's entry
    /// actions run. Some actions (ENTERING and the attack states) can call SetState again within
    /// the same call.
    /// </summary>
    private void SetState(State state)
    {
        m_state = state;
        m_timer = 0f;
        switch (m_state)
        {
            // The visual stays hidden until ENTERING. Both attacks are reset and any signal effect
            // is removed.
            case State.INITIAL:
                if (m_secondaryAttack != null)
                {
                    m_secondaryAttack.Reset();
                }
                m_primaryAttack.Reset();
                VisualEffectManager.Instance.Clear(ref m_signalVisualEffect);
                m_visual.SetActive(false);
            break;

            case State.ENTERING_DELAY:
            break;

            // The pain return position is recorded here. There are three entry paths: an
            // enter_arena sequence, a translation for bosses without one, or an immediate entry
            // for everyone else. The spawn sound plays in all three.
            case State.ENTERING:
                UpdateVisualDepth();
                m_painAnimationStartPosition = transform.position;
                if (m_animation.HasSequence("enter_arena"))
                {
                    m_animation.Play("enter_arena");
                    m_visual.SetActive(true);
                }
                else if (isBoss)
                {
                    m_translationAnimation.Enter();
                    m_shadowVisual.transform.parent = transform;
                    m_shadowVisual.transform.localPosition = Vector3.zero;
                    m_visual.SetActive(true);
                }
                else
                {
                    m_visual.SetActive(true);
                    OnEnterEffects();
                    OnEnterLogic();
                }
                Fabric.EventManager.Instance.PostEvent(ENEMY_SPAWN_SOUND_ID, Fabric.EventAction.PlaySound, gameObject);
            break;

            case State.IDLE:
                m_animation.Play("idle", true);
                VisualEffectManager.Instance.Clear(ref m_signalVisualEffect);
                UpdateVisualDepth();
            break;

            // The old signal effect is cleared before a new one is attached to the signal locator,
            // so only one exists at a time. The sound is posted only if it is not already playing,
            // so signals that begin together do not stack it.
            case State.SIGNALING:
                m_animation.Play("signal", true);
                VisualEffectManager.Instance.Clear(ref m_signalVisualEffect);
                m_signalVisualEffect = VisualEffectManager.Instance.Play(m_properties.resources.signalVisualEffect, transform.position, transform.rotation, m_collider.bounds.size.x * SIGNAL_VISUAL_EFFECT_SCALE_FACTOR * Vector3.one, m_signalLocator, null, true);
                UpdateVisualDepth();
                // The new effect's renderer sorting order and sprite layer value are forced to 0.
                var cachedController = m_signalVisualEffect.GetComponentInChildren<GAFBakedMovieClip>();
                if (cachedController != null && cachedController.cachedRenderer != null)
                {
                    cachedController.cachedRenderer.sortingOrder = 0;
                    cachedController.settings.spriteLayerValue = 0;
                }
                if (!FabricUtils.IsAlreadyPlaying(m_properties.resources.signalSoundEffect))
                {
                    Fabric.EventManager.Instance.PostEvent(m_properties.resources.signalSoundEffect, Fabric.EventAction.PlaySound, gameObject);
                }
            break;

            case State.ATTACKING_SECONDARY:
                // A hit-and-run attack executes at once, and its executed event then replaces
                // "move" with the start sequence. Otherwise execution waits for a trigger or the
                // end of the start sequence, or happens now when there is no start sequence. The
                // turn counter is not touched.
                if (m_secondaryAttack.type == Attack.Type.HIT_AND_RUN)
                {
                    m_secondaryAttack.Reset();
                    m_secondaryAttack.Arm();
                    m_secondaryAttack.Execute(null);
                    m_animation.Play("move");
                }
                else if (m_animation.HasSequence("secondary_attack_start"))
                {
                    m_animation.Play("secondary_attack_start");
                }
                else
                {
                    m_secondaryAttack.Reset();
                    m_secondaryAttack.Arm();
                    m_secondaryAttack.Execute(null);
                }
            break;

            case State.ATTACKING_PRIMARY:
                // Zeroing the counter here starts the next countdown toward the primary attack.
                // The signal effect is removed because the attack it announced is now happening.
                VisualEffectManager.Instance.Clear(ref m_signalVisualEffect);
                m_primaryAttackCounter = 0;
                if (m_primaryAttack.type == Attack.Type.HIT_AND_RUN)
                {
                    m_primaryAttack.Reset();
                    m_primaryAttack.Arm();
                    m_primaryAttack.Execute(null);
                    m_animation.Play("move");
                }
                else if (m_animation.HasSequence("special_attack_start"))
                {
                    m_animation.Play("special_attack_start");
                }
                else
                {
                    m_primaryAttack.Reset();
                    m_primaryAttack.Arm();
                    m_primaryAttack.Execute(null);
                }
            break;

            case State.ATTACKING_PRIMARY_END:
                m_animation.Play("special_attack_end");
            break;

            case State.PAIN:
            break;

            case State.EXITING_DELAY:
            break;

            // Only bosses animate out, either by sequence or by translation. Other enemies finish
            // on the next Update. Only the enemy with index 0 raises the exited event.
            case State.EXITING:
                VisualEffectManager.Instance.Clear(ref m_signalVisualEffect);
                if (isBoss)
                {
                    if (m_animation.HasSequence("exit_arena"))
                    {
                        m_animation.Play("exit_arena");
                    }
                    else
                    {
                        m_translationAnimation.Exit();
                        m_shadowVisual.transform.parent = transform;
                        m_shadowVisual.transform.localPosition = Vector3.zero;
                    }
                }
                if (m_bossIndex == 0)
                {
                    EventManager.RaiseOnEnemyExited(this, true);
                }
            break;

            case State.DYING:
                VisualEffectManager.Instance.Clear(ref m_signalVisualEffect);
                Fabric.EventManager.Instance.PostEvent(m_properties.resources.deathSoundEffect, Fabric.EventAction.PlaySound, gameObject);
                // A boss with a death sequence plays both death effects at the death locator and
                // waits for the sequence. Otherwise a boss announces its death finished right
                // away, each effect plays at the death locator only when its id is non-empty, and
                // the visual hides at once. The died event is raised on both paths.
                if (m_animation.HasSequence("death") && isBoss)
                {
                    VisualEffectManager.Instance.Play(string.IsNullOrEmpty(m_properties.resources.deathVisualEffect) ? DEFAULT_DEATH_VISUAL_EFFECT_ID : m_properties.resources.deathVisualEffect, m_deathLocator.position, transform.rotation);
                    VisualEffectManager.Instance.Play(m_properties.resources.deathVisualEffect2, m_deathLocator.position, transform.rotation);
                    m_animation.Play("death");
                }
                else
                {
                    if (isBoss)
                    {
                        EventManager.RaiseOnBossDeathAnimationFinished(this);
                    }
                    VisualEffectManager.Instance.Play(string.IsNullOrEmpty(m_properties.resources.deathVisualEffect) ? DEFAULT_DEATH_VISUAL_EFFECT_ID : m_properties.resources.deathVisualEffect, string.IsNullOrEmpty(m_properties.resources.deathVisualEffect) ? transform.position : m_deathLocator.position, transform.rotation);
                    VisualEffectManager.Instance.Play(m_properties.resources.deathVisualEffect2, string.IsNullOrEmpty(m_properties.resources.deathVisualEffect2) ? transform.position : m_deathLocator.position, transform.rotation);
                    m_visual.SetActive(false);
                }
                EventManager.RaiseOnEnemyDied(this);
            break;

            // Deactivating the GameObject stops Update and, through OnDisable, removes the event
            // subscriptions. Hit points are forced to 0 even on the immediate path.
            case State.DEAD:
                m_currentHitPoints = 0f;
                m_visual.SetActive(false);
                VisualEffectManager.Instance.Clear(ref m_signalVisualEffect);
                gameObject.SetActive(false);
            break;

        }
    }
}

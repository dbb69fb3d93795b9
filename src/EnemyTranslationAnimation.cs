/*
 * Plays an enemy's arrival and departure as a small state machine that moves and squashes the
 * enemy's visual child while fading its shadow. Enter runs falling, then squashing, then idle;
 * Exit runs squashing, then jumping, then idle. SetState zeroes the shared timer and, on entry to
 * each state, captures the start and end positions, the scale and the duration. Update must be
 * called every frame by the owner; it advances the timer and drives the current state until its
 * duration elapses.
 */
using UnityEngine;
using GAF.Core;

public class EnemyTranslationAnimation 
{
	/// <summary>
	/// Extra height above the arena's top edge where the fall starts and the jump ends.
	/// </summary>
	private const float TRANSLATION_ANIMATION_OFFSET_Y = 2f;
	/// <summary>
	/// Units per second. Durations are distance divided by this, so the speed is the same at any
	/// height.
	/// </summary>
	private const float TRANSLATION_ANIMATION_VELOCITY = 15f;
	private const float TRANSLATION_ANIMATION_SQUASH_DURATION = 0.25f;
	private const float TRANSLATION_ANIMATION_SQUASH_SCALE = 0.75f;
	/// <summary>
	/// The shadow fades over at most this many units, or over the whole drop if the drop is
	/// shorter.
	/// </summary>
	private const float SHADOW_FADE_DISTANCE = 5f;
	
	private enum State
	{
		IDLE,
		ENTERING_FALLING,
		ENTERING_SQUASHING,
		EXITING_SQUASHING,
		EXITING_JUMPING,
	}
	
	private State 				m_state							= State.IDLE;
	private float 				m_timer 						= 0f;
	private Enemy 				m_enemy							= null;
	
	// Translation Animation
	private float				m_translationAnimationDuration	= 0f;
	private Vector3				m_translationAnimationStartPosition;
	private Vector3				m_translationAnimationEndPosition;
	private Vector3 			m_translationAnimationStartScale;
	private GAFBakedMovieClip	m_shadowMovieClip;
	
	/// <summary>
	/// shadowVisual must not be null. If none of its children has a GAFBakedMovieClip, the shadow
	/// calls do nothing.
	/// </summary>
	public EnemyTranslationAnimation(Enemy enemy, GameObject shadowVisual)
	{
		m_enemy 				= enemy;
		m_shadowMovieClip 		= shadowVisual.GetComponentInChildren<GAFBakedMovieClip>();


		SetState(State.IDLE);
	}
	
	public void Update()
	{
		m_timer += Time.deltaTime;
		if(m_enemy == null)
		{
			return;
		}
		
		switch(m_state)
		{
			case State.IDLE:
			{
				// inactive
			}
			break;
			case State.ENTERING_FALLING:
			{
				// IN_CUBIC gives an accelerating fall from the start height down to local zero.
				m_enemy.visual.transform.localPosition = Easing.Apply(m_translationAnimationStartPosition,
				                                                       m_translationAnimationEndPosition,
				                                                       m_timer,
				                                                       m_translationAnimationDuration,
				                                                       EasingType.IN_CUBIC,
					                                                   1f);
				
				// Time here is the remaining distance and duration is the fade distance, so alpha
				// reaches 1 as the visual lands. For example, with a 9-unit drop the fade distance
				// is 5, and the shadow builds up over the last 5 units.
				SetShadowAlpha(Easing.Apply(1f,
				                            0f,			// Y-axis is top to bottom so change based on reverse distance to final position.
				                            Mathf.Abs(m_enemy.visual.transform.localPosition.y - m_translationAnimationEndPosition.y),
				                            Mathf.Min(SHADOW_FADE_DISTANCE,Mathf.Abs(m_translationAnimationStartPosition.y - m_translationAnimationEndPosition.y)),
				                            EasingType.LINEAR,
				                            1f));
				
				if(m_timer >= m_translationAnimationDuration)
				{
					// Snaps to the exact end, because on the final frame the timer has passed the
					// duration.
					m_enemy.visual.transform.localPosition = m_translationAnimationEndPosition;

					//Shadow is only recalculated when the material is read, so I set it here before we do the squashing.
					SetShadowAlpha(1f);
					
					SetState(State.ENTERING_SQUASHING);
				}
			}
			break;
			case State.ENTERING_SQUASHING:
			{
				// Only Y is scaled, relative to the scale captured when the fall began, so the
				// squash does not compound frame to frame.
				Vector3 vector = m_translationAnimationStartScale;
				vector.y *= Pulse.Apply(1f,
				                        TRANSLATION_ANIMATION_SQUASH_SCALE,
				                        m_timer,
				                        TRANSLATION_ANIMATION_SQUASH_DURATION,
				                        PulseType.BLIP_EARLY,
				                        PulseMode.CLAMP,
					                    1f);
				m_enemy.visual.transform.localScale = vector;
				// The squash always lasts 0.25 s, whatever the drop height.
				if(m_timer >= TRANSLATION_ANIMATION_SQUASH_DURATION)
				{
					SetState(State.IDLE);
				}
			}
			break;
			case State.EXITING_SQUASHING:
			{
				Vector3 vector = m_translationAnimationStartScale;
				vector.y *= Pulse.Apply(1f,
				                        TRANSLATION_ANIMATION_SQUASH_SCALE,
				                        m_timer,
				                        TRANSLATION_ANIMATION_SQUASH_DURATION,
				                        PulseType.BLIP_LATE,
				                        PulseMode.CLAMP,
					                    1f);
				m_enemy.visual.transform.localScale = vector;
				if(m_timer >= TRANSLATION_ANIMATION_SQUASH_DURATION)
				{
					SetState(State.EXITING_JUMPING);
				}
			}
			break;
			case State.EXITING_JUMPING:
			{
				// OUT_CUBIC makes the jump decelerate as it rises to the end position.
				m_enemy.visual.transform.localPosition = Easing.Apply(m_translationAnimationStartPosition,
			                                                       m_translationAnimationEndPosition,
			                                                       m_timer,
			                                                       m_translationAnimationDuration,
			                                                       EasingType.OUT_CUBIC,
				                                                   1f);
				
				// Distance is measured from the ground, so the shadow fades out as the visual
				// rises.
				SetShadowAlpha(Easing.Apply(1f,
				                            0f,			// Change based on distance from the start position on the ground.
				                            Mathf.Abs(m_enemy.visual.transform.localPosition.y - m_translationAnimationStartPosition.y),
				                            Mathf.Min(SHADOW_FADE_DISTANCE,Mathf.Abs(m_translationAnimationStartPosition.y - m_translationAnimationEndPosition.y)),
				                            EasingType.LINEAR,
				                            1f));
				
				if(m_timer >= m_translationAnimationDuration)
				{
					// Leaves the visual raised and the shadow hidden; a later Enter sets its own
					// start position.
					m_enemy.visual.transform.localPosition = m_translationAnimationEndPosition;
					SetShadowAlpha(0f);
					SetState(State.IDLE);
				}
			}
			break;
		}
	}
	
	public void Enter()
	{
		SetState(State.ENTERING_FALLING);
	}
	
	public void Exit()
	{
		SetState(State.EXITING_SQUASHING);
	}

	/// <summary>
	/// True from Enter or Exit until the last state returns to IDLE, so callers can poll it to know
	/// when the animation is done.
	/// </summary>
	public bool animating{ get{ return m_state != State.IDLE; } }
	
	//Shadow
	public void SetShadowAlpha(float alpha)
	{
		if(m_shadowMovieClip != null)
		{
			// An individual material is used only while alpha is below 1, and the clip is reloaded
			// before the colour multiplier is set.
			m_shadowMovieClip.settings.hasIndividualMaterial = (alpha < 1f);
			m_shadowMovieClip.reload();
			
			Color32 colorMultiplier = (Color32)Color.white;
			// Alpha is clamped to 0..1 and scaled to a byte. For example, 0.2 gives 51, and
			// anything above 1 gives 255.
			colorMultiplier.a = (byte)Mathf.RoundToInt(255f * Mathf.Clamp01(alpha));
			m_shadowMovieClip.settings.animationColorMultiplier = colorMultiplier;
		}
	}
	
	// Helpers
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0f;
		switch(m_state)
		{
			case State.IDLE:
			{
				// Empty
			}
			break;
			case State.ENTERING_FALLING:
			{
				// Shadow
				SetShadowAlpha(0f);
				
				// Translation Animation
				m_translationAnimationStartScale 			= m_enemy.visual.transform.localScale;
				m_translationAnimationEndPosition 			= Vector3.zero;
				// The local start height is the gap from the enemy up to the arena top plus 2. For
				// example, a top at 10 and an enemy at 3 give 9, so the duration is 9 / 15 = 0.6
				// s.
				m_translationAnimationStartPosition 		= new Vector3(
				                                                          0.0f,
				                                                          Arena.Instance.bounds.max.y - m_enemy.transform.position.y + TRANSLATION_ANIMATION_OFFSET_Y,
				                                                          0.0f);
				m_translationAnimationDuration				= (m_translationAnimationStartPosition - m_translationAnimationEndPosition).magnitude / TRANSLATION_ANIMATION_VELOCITY;
				
				m_enemy.visual.transform.localPosition 		= m_translationAnimationStartPosition;
			}
			break;
			case State.ENTERING_SQUASHING:
			{			
				// Falls back to the general-enemy-death effect when no enter effect is set. The
				// effect plays at the enemy's root position, not at the squashing visual.
				VisualEffectManager.Instance.Play(
					string.IsNullOrEmpty(m_enemy.properties.resources.enterArenaVisualEffect) == false ? m_enemy.properties.resources.enterArenaVisualEffect : "general-enemy-death",
					m_enemy.transform.position,
					m_enemy.transform.rotation);
				
				Fabric.EventManager.Instance.PostEvent(m_enemy.properties.resources.enterArenaSoundEffect, Fabric.EventAction.PlaySound, m_enemy.gameObject);
			}
			break;
			case State.EXITING_SQUASHING:
			{
				m_translationAnimationStartScale				= m_enemy.visual.transform.localScale;
				// Mirrors the fall: the jump rises from zero to the same height above the arena
				// top, at the same speed.
				m_translationAnimationEndPosition 				= new Vector3(
					0.0f,
					Arena.Instance.bounds.max.y - m_enemy.transform.position.y + TRANSLATION_ANIMATION_OFFSET_Y,
					0.0f);
				m_translationAnimationStartPosition				= Vector3.zero;
				m_translationAnimationDuration					= (m_translationAnimationStartPosition - m_translationAnimationEndPosition).magnitude / TRANSLATION_ANIMATION_VELOCITY;
			}
			break;
			case State.EXITING_JUMPING:
			{			
				VisualEffectManager.Instance.Play(
					m_enemy.properties.resources.exitArenaVisualEffect,
					m_enemy.transform.position,
					m_enemy.transform.rotation);
				
				// Restores the pre-squash scale so the visual leaves at its normal size.
				m_enemy.visual.transform.localScale = m_translationAnimationStartScale;
			}
			break;
		}
	}
}

/*
 * Runs the gacha machine's visuals as a state machine. Init adds the input handler and binds the
 * rays and dark-background widgets; it must run before Show, because SetState uses them. Show
 * rebuilds five animation handlers when given new properties and resets to INITIAL, and Enter
 * plays the intro. Update polls the input handler's progress to scrub the "input" frames and to
 * move between waiting, input and animating. Background sequence-end callbacks advance ENTERING to
 * WAITING_FOR_INPUT and ANIMATING to DONE. Hide destroys the handlers, deactivates the object and
 * clears the properties, so the next Show rebuilds everything.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaMachineVisual : MonoBehaviour
{
	private const string MACHINE_FOREGROUND_PREFAB_PATH = "Prefabs/UI/Gacha/UI_Portal_Machine_Common";
	private const string MACHINE_EYE_PREFAB_PATH = "Prefabs/UI/Gacha/UI_Portal_Eye";
	private const string MACHINE_EEFFECTS_PREFAB_PATH = "Prefabs/UI/Gacha/UI_Portal_Machine_Effects";
	private const string MACHINE_CAPSULES_PREFAB_PATH = "Prefabs/UI/Gacha/UI_Portal_Machine_Capsules";
	/// <summary>
	/// These angle and radius limits go to the input handler in Show, together with the eye's local
	/// position.
	/// </summary>
	private const float INPUT_ANGLE_RANGE = 45f;
	private const float INPUT_RADIUS_MIN = 300f;
	private const float INPUT_RADIUS_MAX = 600f;
	private const float RAYS_APPEAR_DURATION = 0.5f;
	private const float RAYS_DISAPPEAR_DURATION = 0.1f;
	private const float BACKGROUND_DARK_FADE_DURATION = 1f;

	/// <summary>
	/// The ANIMATING state eases between these two tints. Alpha 0 leaves the overlay invisible,
	/// while 170 of 255 covers the scene at about two thirds opacity.
	/// </summary>
	private static readonly Color32 BACKGROUND_DARK_BRIGHT_TINT = new Color32(0, 0, 0, 0);
	private static readonly Color32 BACKGROUND_DARK_DARK_TINT = new Color32(0, 0, 0, 170);

	private GachaMachineProperties m_properties;
	private GachaManager.Mode m_mode;

	private State m_state = State.INITIAL;
	private float m_timer;
	private GachaInputHandler m_inputHandler;
	private GAFAnimationHandler m_machineBackground;
	private GAFAnimationHandler m_machineForeground;
	private GAFAnimationHandler m_machineEye;
	private GAFAnimationHandler m_machineEffects;
	private GAFAnimationHandler m_machineCapsules;
	/// <summary>
	/// Any trigger from any of the five handlers sets this flag, and only entering INITIAL clears
	/// it. Once it is set, `animating` reports false even though the state is still ANIMATING.
	/// </summary>
	private bool m_spinTriggerFired;
	private UITexture m_raysTexture;
	/// <summary>
	/// Holds the SmoothDamp velocity between frames. It is zeroed on entering WAITING_FOR_INPUT so
	/// that each fade-in starts from rest.
	/// </summary>
	private float m_raysFadeVelocity;
	private UITexture m_backgroundDark;

	public void Init()
	{
		m_inputHandler = gameObject.AddComponent<GachaInputHandler>();

		Utils.BindComponent(ref m_raysTexture, "Rays", transform);
		Utils.BindComponent(ref m_backgroundDark, "BackgroundDark", transform);
	}

	public void Show(GachaMachineProperties props, GachaManager.Mode mode)
	{
		// The handlers are rebuilt only for a different properties object. Showing again with the
		// same one just updates the mode and resets the state, and Hide nulls m_properties so a
		// later Show always rebuilds.
		if(m_properties != props)
		{
			m_properties = props;
			
			if(m_machineBackground != null)
			{
				Destroy(m_machineBackground.gameObject);
				m_machineBackground = null;
			}
			
			// Only the background handler gets OnAnimationSequenceOver, so the length of its intro
			// and spin sequences decides when the state advances.
			m_machineBackground = GAFAnimationHandler.Create(props.visual, transform, OnAnimationSequenceOver, OnSequenceTriggerFired);

			if(m_machineForeground != null)
			{
				Destroy(m_machineForeground.gameObject);
				m_machineForeground = null;
			}
			
			m_machineForeground = GAFAnimationHandler.Create(MACHINE_FOREGROUND_PREFAB_PATH, transform, null, OnSequenceTriggerFired);

			if(m_machineEye != null)
			{
				Destroy(m_machineEye.gameObject);
				m_machineEye = null;
			}
			
			m_machineEye = GAFAnimationHandler.Create(MACHINE_EYE_PREFAB_PATH, transform, null, OnSequenceTriggerFired);

			if(m_machineEffects != null)
			{
				Destroy(m_machineEffects.gameObject);
				m_machineEffects = null;
			}
			
			m_machineEffects = GAFAnimationHandler.Create(MACHINE_EEFFECTS_PREFAB_PATH, transform, null, OnSequenceTriggerFired);

			if(m_machineCapsules != null)
			{
				Destroy(m_machineCapsules.gameObject);
				m_machineCapsules = null;
			}
			
			m_machineCapsules = GAFAnimationHandler.Create(MACHINE_CAPSULES_PREFAB_PATH, transform, null, OnSequenceTriggerFired);

			// This must come after the eye is created, because the input area is centred on the
			// eye's local position.
			m_inputHandler.Init(m_machineEye.transform.localPosition, INPUT_ANGLE_RANGE, INPUT_RADIUS_MIN, INPUT_RADIUS_MAX);
		}

		m_mode = mode;

		SetState(State.INITIAL);
	}

	public void Hide()
	{
		if(m_machineBackground != null)
		{
			Destroy(m_machineBackground.gameObject);
			m_machineBackground = null;
		}

		if(m_machineForeground != null)
		{
			Destroy(m_machineForeground.gameObject);
			m_machineForeground = null;
		}

		if(m_machineEye != null)
		{
			Destroy(m_machineEye.gameObject);
			m_machineEye = null;
		}

		if(m_machineEffects != null)
		{
			Destroy(m_machineEffects.gameObject);
			m_machineEffects = null;
		}

		if(m_machineCapsules != null)
		{
			Destroy(m_machineCapsules.gameObject);
			m_machineCapsules = null;
		}

		gameObject.SetActive(false);

		m_properties = null;
	}

	private void Update()
	{
		// Unscaled time keeps the fades and timers running even when Time.timeScale is 0.
		m_timer += Time.unscaledDeltaTime;
		
		switch(m_state)
		{
			case State.INITIAL:
				break;
				
			case State.ENTERING:
				break;
				
			case State.WAITING_FOR_INPUT:
			{
				// Fade-in rays
				m_raysTexture.alpha = Mathf.SmoothDamp(m_raysTexture.alpha, 1f, ref m_raysFadeVelocity, RAYS_APPEAR_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);

				// Any progress above zero means the player has started the gesture.
				if(m_inputHandler.progress > 0f)
				{
					SetState(State.USER_INPUT);
				}
				break;
			}
				
			case State.USER_INPUT:
			{
				// Fade-in rays
				m_raysTexture.alpha = Mathf.SmoothDamp(m_raysTexture.alpha, 1f, ref m_raysFadeVelocity, RAYS_APPEAR_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);

				// The current input progress is passed as the position within the "input"
				// sequence, so the background and foreground follow the player's drag.
				m_machineBackground.ShowFrame("input", m_inputHandler.progress);
				m_machineForeground.ShowFrame("input", m_inputHandler.progress);

				// Proceed to animation
				if(m_inputHandler.progress >= 1f)
				{
					SetState(State.ANIMATING);
				}
				else if(m_inputHandler.progress <= 0f)
				{
					// Falling back to zero re-enters WAITING_FOR_INPUT. That restarts idle, sets
					// the rays to alpha 0 so they fade in again, and resets the input handler.
					SetState(State.WAITING_FOR_INPUT);
				}
				break;
			}
				
			case State.ANIMATING:
			{
				// Fade-out rays
				m_raysTexture.alpha = Easing.Apply(1f, 0f, m_timer, RAYS_DISAPPEAR_DURATION, EasingType.IN_CUBIC);
				// m_timer starts at 0 on entering ANIMATING. The rays therefore fade out over 0.1
				// s while the overlay darkens over 1 s, so after 0.1 s the rays are gone and the
				// tint is still easing.
				m_backgroundDark.color = Easing.Apply(BACKGROUND_DARK_BRIGHT_TINT, BACKGROUND_DARK_DARK_TINT, m_timer, BACKGROUND_DARK_FADE_DURATION, EasingType.OUT_CUBIC);
				break;
			}
				
			case State.DONE:
				break;
		}
	}

	/// <summary>
	/// Plays "intro" on all five handlers. The state stays ENTERING until the background's intro
	/// sequence reports its end.
	/// </summary>
	public void Enter(float duration)
	{
		SetState(State.ENTERING);
	}

	public bool waitingForInput
	{
		get { return m_state == State.WAITING_FOR_INPUT; }
	}

	public bool animating
	{
		// True from the start of the spin until the first sequence trigger fires, even though the
		// state stays ANIMATING until the background sequence ends.
		get { return m_state == State.ANIMATING && !m_spinTriggerFired; }
	}

	//------------------------------------------------------------------//
	// INTERNAL															//
	//------------------------------------------------------------------//
	private void OnAnimationSequenceOver(GAFAnimationHandler handler, string id)
	{
		// Sequence ends that arrive in any other state are ignored.
		switch(m_state)
		{
			case State.ENTERING:
				SetState(State.WAITING_FOR_INPUT);
				break;
			
			case State.ANIMATING:
				SetState(State.DONE);
				break;
		}
	}

	private void OnSequenceTriggerFired(GAFAnimationHandler handler, string id, uint frame, List<string> param)
	{
		m_spinTriggerFired = true;
	}

	//------------------------------------------------------------------//
	// STATES															//
	//------------------------------------------------------------------//
	private enum State
	{
		INITIAL,
		ENTERING,
		WAITING_FOR_INPUT,
		USER_INPUT,
		ANIMATING,
		DONE
	}

	// Unified method meant to do all the state change logic
	private void SetState(State state)
	{
		// Reset state attributes
		m_state = state;
		// Clearing m_timer here makes each state's easing in Update start from zero.
		m_timer = 0f;
		
		switch(m_state)
		{
			case State.INITIAL:
				m_backgroundDark.color = BACKGROUND_DARK_BRIGHT_TINT;
				// This re-activates the object after Hide has deactivated it.
				gameObject.SetActive(true);
				m_spinTriggerFired = false;
				m_raysTexture.gameObject.SetActive(false);
				break;

			case State.ENTERING:
				m_backgroundDark.color = BACKGROUND_DARK_BRIGHT_TINT;
				m_machineBackground.Play("intro");
				m_machineForeground.Play("intro");
				m_machineEffects.Play("intro");
				m_machineCapsules.Play("intro");
				m_machineEye.Play("intro");
				break;
				
			case State.WAITING_FOR_INPUT:
				m_raysFadeVelocity = 0f;
				m_raysTexture.alpha = 0f;
				m_raysTexture.gameObject.SetActive(true);
				m_machineBackground.Play("idle");
				m_machineForeground.Play("idle");
				m_machineEye.Play("idle");
				m_inputHandler.Reset();
				break;
				
			case State.USER_INPUT:
				break;
				
			case State.ANIMATING:
				// The activation event is raised before the spin sequences start.
				EventManager.RaiseOnGachaMachineActivated();
				// MULTI mode always plays "spin multi". Otherwise the pet in the first entry of
				// GachaManager's lastResults picks the variant: RARE or higher plays premium,
				// anything lower plays regular. lastResults must therefore be filled before
				// progress reaches 1.
				if(m_mode == GachaManager.Mode.MULTI)
				{
					m_machineBackground.Play("spin multi");
					m_machineForeground.Play("spin multi");
					m_machineEffects.Play("spin multi");
					m_machineCapsules.Play("spin multi");
				}
				else
				{
					PetProperties pet = PetManager.Instance.GetProperties(Profile.Instance.roster.GetSlot(GachaManager.Instance.lastResults[0].rosterSlotID).petID);

					if(pet.rarity >= Pet.Rarity.RARE)
					{
						m_machineBackground.Play("spin premium");
						m_machineForeground.Play("spin premium");
						m_machineEffects.Play("spin premium");
						m_machineCapsules.Play("spin premium");
					}
					else
					{
						m_machineBackground.Play("spin regular");
						m_machineForeground.Play("spin regular");
						m_machineEffects.Play("spin regular");
						m_machineCapsules.Play("spin regular");
					}
				}
				break;
				
			case State.DONE:
				m_backgroundDark.color = BACKGROUND_DARK_BRIGHT_TINT;
				m_raysTexture.alpha = 0f;
				m_raysTexture.gameObject.SetActive(false);
				m_machineBackground.Play("idle");
				m_machineEffects.Play("idle");
				m_machineCapsules.Play("idle");
				// The foreground and eye are told to play "result" and are stopped at once, while
				// the other three handlers return to "idle".
				m_machineForeground.Play("result");
				m_machineForeground.Stop();
				m_machineEye.Play("result");
				m_machineEye.Stop();
				break;
		}
	}
}

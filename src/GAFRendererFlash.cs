/*
 * Tints a baked GAF movie clip with a colour for a short time. After Init takes the clip from a
 * GAFAnimationHandler, Flash stores a colour and duration. SetState(FLASHING) then writes the
 * colour multiplier and offset into the clip's settings and reloads the clip. LateUpdate advances
 * a timer and returns to IDLE, which restores a white multiplier, a zero offset and no individual
 * material. Flash requests are ignored during a running flash or before Init.
 */
using UnityEngine;
using GAF.Core;
using GAFInternal.Core;
using GAFInternal.Assets;
using GAFInternal.Data;

public class GAFRendererFlash : MonoBehaviour
{
	//==============================================================================
	//	Private Vars
	//==============================================================================
	private enum State
	{
		IDLE,
		FLASHING
	}
	private State m_state = State.IDLE;
	private float m_timer = 0;
	private float m_flashDuration = 0f;
	private Color m_flashColor;
	private Color m_flashColorOffset;
	private GAFBakedMovieClip m_movie = null;
	private bool m_initialized = false;

	//==============================================================================
	//	Constants
	//==============================================================================
	private readonly Color IDLE_COLOR = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private readonly Color IDLE_OFFEST = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	private readonly Color DEFAULT_FLASHING_COLOR = new Color(1.0f, 0f, 0f, 1.0f);

	//==============================================================================
	//	Mono
	//==============================================================================
	public void Awake()
	{
		m_state = State.IDLE;
		m_initialized = false;
	}

	//==============================================================================
	//	API
	//==============================================================================
	
	public void Init(GAFAnimationHandler animationHandler)
	{
		m_movie = animationHandler.movieClip;
		m_initialized = true;
	}
	
	public void LateUpdate()
	{
		if(!m_initialized)
		{
			return;
		}


		// Uses unscaled delta, so a flash still ends on time when timeScale is 0.
		m_timer += Time.unscaledDeltaTime;

		switch (m_state)
		{
			case State.IDLE:
			{
				break;
			}
			case State.FLASHING:
			{
				if (m_timer >= m_flashDuration)
				{
					SetState(State.IDLE);
				}
				break;
			}
			default:
				break;
		}
	}

	public void Flash(float duration = 0.25f)
	{
		// A running flash is neither restarted nor extended by a new request.
		if ((m_state == State.FLASHING) || !m_initialized)
		{
			return;
		}

		m_flashDuration = duration;
		m_flashColor = DEFAULT_FLASHING_COLOR;
		// The offset is the colour premultiplied by its alpha, with zero alpha. Example: (1, 0, 0,
		// 0.5) gives (0.5, 0, 0, 0).
		m_flashColorOffset = new Color(m_flashColor.r * m_flashColor.a, m_flashColor.g * m_flashColor.a, m_flashColor.b * m_flashColor.a, 0);

		SetState(State.FLASHING);
	}

	public void Flash(Color c, float duration = 0.1f)
	{
		if ((m_state == State.FLASHING) || !m_initialized)
		{
			return;
		}

		m_flashDuration = duration;
		m_flashColor = c;
		m_flashColorOffset = new Color(m_flashColor.r * m_flashColor.a, m_flashColor.g * m_flashColor.a, m_flashColor.b * m_flashColor.a, 0);
		
		SetState(State.FLASHING);
	}

	/// <summary>
	/// Ends a flash at once and reapplies the idle colours even when already idle. With no clip set
	/// it only resets the state.
	/// </summary>
	public void Reset()
	{
		SetState(State.IDLE);
	}

	//==============================================================================
	//	Misc.
	//==============================================================================
	private void SetState(State state)
	{
		m_state = state;
		// Resetting the timer on every state change makes the duration count from the start of the
		// flash.
		m_timer = 0;
		switch (m_state)
		{
			case State.IDLE:
			{
				SetColor(IDLE_COLOR, IDLE_OFFEST, false);
				break;
			}
			case State.FLASHING:
			{
				SetColor(m_flashColor, m_flashColorOffset, true);
				break;
			}
			default:
				break;
		}
	}

	public void SetColor(Color color, Color offset, bool individualMaterial)
	{
		if (m_movie != null)
		{
			m_movie.settings.animationColorMultiplier = color;
			m_movie.settings.animationColorOffset =offset;
			m_movie.settings.hasIndividualMaterial = individualMaterial;
			m_movie.reload();
		}
	}
}

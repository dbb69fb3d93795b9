/*
 * Animates one star in the spotlight's rarity row with its own timed state machine, run in Update
 * on unscaled time. Appear gives the star its index, the star count and the active count. Stars
 * within the count fade in their off sprite. Active stars then wait a staggered delay, drop the on
 * sprite in from 6x with a sound, wait again, flash the glow and rest in IDLE_ACTIVE; the others
 * rest in IDLE_INACTIVE. Disappear fades a star out, and Hide deactivates it at once.
 */
using Fabric;
using System;
using UnityEngine;

public class MenuPetRewardSpotlightRarityStar : MonoBehaviour
{
	private enum State
	{
		HIDDEN = 0,
		FADING_IN = 1,
		FADING_IN_DELAY = 2,
		PRE_APPEARING_DELAY = 3,
		APPEARING = 4,
		POST_APPEARING_DELAY = 5,
		IDLE_ACTIVE = 6,
		FLASHING = 7,
		FADING_OUT = 8,
		IDLE_INACTIVE = 9
	}

	private const float DEFAULT_SCALE = 0.66f;

	private const float ANIMATION_SCALE_MAX = 6f;

	private const float ANIMATION_SCALE_MIN = 1f;

	private const float APPEARING_OFFSET_DELAY = 0.1f;

	private const string APPEARING_SOUND_EFFECT = "Sound/Menus/RewardStar";

	private const string PREFAB_PATH = "Prefabs/UI/Spotlight/MenuPetRewardSpotlightRarityStar";

	private State m_state;

	private float m_timer;

	private UISprite m_inactiveSprite;

	private UISprite m_activeSprite;

	private UISprite m_glowSprite;

	private int m_starIndex;

	private int m_totalStars;

	private int m_totalActiveStars;

	private float m_preAppearingDelayDuration;

	private float m_postAppearingDelayDuration;

	private static readonly float[] STATE_DURATION = new float[10]
	{
		0f,
		0.25f,
		0.1f,
		0f,
		0.35f,
		0f,
		0f,
		0.85f,
		0.5f,
		0f
	};

	/// <summary>
	/// Returns false in HIDDEN, IDLE_ACTIVE, IDLE_INACTIVE and FLASHING, so the spotlight treats a
	/// star as finished once its glow starts.
	/// </summary>
	public bool animating
	{
		get
		{
			if (m_state != State.HIDDEN && m_state != State.IDLE_ACTIVE && m_state != State.IDLE_INACTIVE)
			{
				return m_state != State.FLASHING;
			}
			return false;
		}
	}

	public static MenuPetRewardSpotlightRarityStar Create(Transform parent)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(Utils.GetResource("Prefabs/UI/Spotlight/MenuPetRewardSpotlightRarityStar") as GameObject);
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		gameObject.name = "PetRewardSpotlightRarityStar";
		MenuPetRewardSpotlightRarityStar menuPetRewardSpotlightRarityStar = gameObject.AddComponent<MenuPetRewardSpotlightRarityStar>();
		menuPetRewardSpotlightRarityStar.Init();
		return menuPetRewardSpotlightRarityStar;
	}

	public void Hide()
	{
		SetState(State.HIDDEN);
	}

	/// <summary>
	/// Each active star waits index × 0.1 s before appearing and totalStars × 0.1 s minus that
	/// afterwards, so all of them flash together. With 3 stars, star 1 waits 0.1 s before and 0.2 s
	/// after, and star 2 waits 0.2 s and 0.1 s. Depth index + 10 draws later stars over earlier
	/// ones, with the glow one above.
	/// </summary>
	public void Appear(int index, int totalStars, int totalActiveStars)
	{
		m_starIndex = index;
		m_totalStars = totalStars;
		m_totalActiveStars = totalActiveStars;
		m_activeSprite.depth = index + 10;
		m_glowSprite.depth = m_activeSprite.depth + 1;
		m_preAppearingDelayDuration = (float)index * 0.1f;
		float totalDelay = (float)totalStars * 0.1f;
		m_postAppearingDelayDuration = totalDelay - m_preAppearingDelayDuration;
		// A star whose index is at or past the star count is hidden at once.
		if (index < totalStars)
		{
			SetState(State.FADING_IN);
		}
		else
		{
			SetState(State.HIDDEN);
		}
	}

	public void Disappear()
	{
		// An already hidden star stays hidden instead of being activated to fade.
		if (m_state != State.HIDDEN)
		{
			SetState(State.FADING_OUT);
		}
	}

	public void Update()
	{
		m_timer += Time.unscaledDeltaTime;
		switch (m_state)
		{
		case State.HIDDEN:
			break;
		case State.FADING_IN:
			m_inactiveSprite.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.FADING_IN_DELAY);
			}
			break;
		case State.FADING_IN_DELAY:
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				// Stars below the active count go on to light up; the rest rest showing only the
				// off sprite.
				if (m_starIndex < m_totalActiveStars)
				{
					SetState(State.PRE_APPEARING_DELAY);
				}
				else
				{
					SetState(State.IDLE_INACTIVE);
				}
			}
			break;
		case State.PRE_APPEARING_DELAY:
			if (m_timer >= m_preAppearingDelayDuration)
			{
				SetState(State.APPEARING);
			}
			break;
		case State.APPEARING:
			// Shrinks the on sprite from 6x to normal size while it fades in over 0.35 s.
			m_activeSprite.transform.localScale = Vector3.one * Easing.Apply(6f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
			m_activeSprite.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.POST_APPEARING_DELAY);
			}
			break;
		case State.POST_APPEARING_DELAY:
			if (m_timer >= m_postAppearingDelayDuration)
			{
				SetState(State.FLASHING);
			}
			break;
		case State.FLASHING:
			m_glowSprite.alpha = Pulse.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], PulseType.BLIP_EARLY, PulseMode.CLAMP);
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.IDLE_ACTIVE);
			}
			break;
		case State.IDLE_ACTIVE:
			break;
		case State.FADING_OUT:
			m_inactiveSprite.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
			// The off sprite always fades; the on sprite fades only for stars that lit up.
			if (m_starIndex < m_totalActiveStars)
			{
				m_activeSprite.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);
			}
			if (m_timer >= STATE_DURATION[(int)m_state])
			{
				SetState(State.HIDDEN);
			}
			break;
		}
	}

	private void Init()
	{
		Utils.BindComponent(ref m_inactiveSprite, "StarOff", base.transform);
		Utils.BindComponent(ref m_activeSprite, "StarOn", base.transform);
		Utils.BindComponent(ref m_glowSprite, "StarGlow", base.transform);
		// Stars are scaled to 0.66 and start hidden, which keeps them inactive until Appear.
		base.transform.localScale = 0.66f * Vector3.one;
		SetState(State.HIDDEN);
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0f;
		switch (m_state)
		{
		case State.HIDDEN:
			// Deactivating also stops Update, so a hidden star's timer does not advance.
			base.gameObject.SetActive(false);
			break;
		case State.FADING_IN:
			m_inactiveSprite.alpha = 0f;
			m_activeSprite.alpha = 0f;
			m_glowSprite.alpha = 0f;
			base.gameObject.SetActive(true);
			break;
		case State.FADING_IN_DELAY:
			m_inactiveSprite.alpha = 1f;
			m_activeSprite.alpha = 0f;
			m_glowSprite.alpha = 0f;
			break;
		case State.APPEARING:
			m_activeSprite.transform.localScale = Vector3.one * 6f;
			m_activeSprite.alpha = 0f;
			Fabric.EventManager.Instance.PostEvent("Sound/Menus/RewardStar", EventAction.PlaySound, base.gameObject);
			break;
		case State.POST_APPEARING_DELAY:
			m_activeSprite.transform.localScale = Vector3.one * 1f;
			m_inactiveSprite.alpha = 0f;
			m_activeSprite.alpha = 1f;
			m_glowSprite.alpha = 0f;
			break;
		case State.FLASHING:
			m_inactiveSprite.alpha = 0f;
			m_activeSprite.alpha = 1f;
			m_glowSprite.alpha = 0f;
			break;
		case State.FADING_OUT:
			break;
		case State.IDLE_INACTIVE:
			m_inactiveSprite.alpha = 1f;
			m_activeSprite.alpha = 0f;
			m_glowSprite.alpha = 0f;
			break;
		}
	}
}

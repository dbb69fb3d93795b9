/*
 * Shows a full-screen spotlight for the pet in a roster slot, with rarity stars, title, effects
 * and a profile panel. Create instantiates the prefab and Init binds its named children, builds
 * seven stars and leaves everything hidden. Show loads the pet, lays out the stars and either
 * starts the animated sequence or jumps to IDLE. SetState resets the shared timer and does each
 * state's one-time entry work, and Update runs the per-frame tweens and moves on when
 * STATE_DURATION elapses. From IDLE the continue button or Escape fades out to DONE.
 */
using Fabric;
using UnityEngine;

public class MenuPetRewardSpotlight : MonoBehaviour
{
	private enum State
	{
		FADING_IN = 0,
		FADING_IN_DELAY = 1,
		RARITY_STARS_APPEARING = 2,
		RARITY_STARS_APPEARING_DELAY = 3,
		PET_ANIMATION = 4,
		PET_ANIMATION_DELAY = 5,
		PANNING = 6,
		PROFILE_APPEARING = 7,
		IDLE = 8,
		FADING_OUT = 9,
		DONE = 10
	}

	private const float SHORT_FADE_IN_DURATION = 0.25f;

	private const float RARITY_STAR_ANGLE_DELTA = 15f;

	private const float RARITY_STAR_RADIUS = 600f;

	private const float RARITY_STAR_FLAT_DELTA_X = 194f;

	private const float RARITY_STAR_SCALE_MAX = 3f;

	private const float RARITY_STAR_SCALE_MIN = 0.66f;

	private const string PREFAB_PATH = "Prefabs/UI/Spotlight/MenuPetRewardSpotlight";

	private const string SILVER_BACKGROUND_EFFECT_PREFAB_PATH = "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Silver_Background";

	private const string SILVER_FOREGROUND_EFFECT_PREFAB_PATH = "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Silver_Foreground";

	private const string GOLD_BACKGROUND_EFFECT_PREFAB_PATH = "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Gold_Background";

	private const string GOLD_FOREGROUND_EFFECT_PREFAB_PATH = "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Gold_Foreground";

	private const int PET_ANIMATION_LAYER = 1000;

	private const int BACKGROUND_EFFECT_LAYER = 990;

	private const int FOREGROUND_EFFECT_LAYER = 1010;

	private const float TITLE_APPEARING_DURATION = 0.25f;

	private const float TITLE_APPEARING_SCALE = 4f;

	/// <summary>
	/// Changed only through SetState, so the timer reset and the entry work always happen together
	/// with a state change.
	/// </summary>
	private State m_state;

	/// <summary>
	/// Counts unscaled seconds since the last SetState, so the sequence runs at normal speed
	/// whatever Time.timeScale is.
	/// </summary>
	private float m_timer;

	private int m_slotID;

	private PetProperties m_petProperties;

	private bool m_animate;

	private Transform m_externalPanningTransform;

	/// <summary>
	/// Added to the panned position, so the external transform follows the same path as the panning
	/// container, shifted by this amount.
	/// </summary>
	private Vector3 m_externalPanningTransformOffset;

	/// <summary>
	/// Captured in Init and written back when the state reaches DONE.
	/// </summary>
	private Vector3 m_externalPanningTransformOrigin;

	private UIPanel m_panel;

	private Transform m_rarityStarsContainer;

	protected MenuPetRewardSpotlightRarityStar[] m_rarityStars;

	private UILabel m_titleLabel;

	private MenuPetAnimation m_petAnimation;

	private GameObject m_panningContainer;

	private GameObject m_backgroundContainer;

	private GAFAnimationHandler m_foregroundEffect;

	private GAFAnimationHandler m_backgroundEffect;

	private GameObject m_profileContainer;

	private UIPanel m_profileContainerPanel;

	private CreatureProfileElement m_profileElement;

	private static readonly Vector3 RARITY_STAR_ORIGIN = new Vector3(0f, 260f, 0f);

	private static readonly Vector3 RARITY_STAR_FLAT_ORIGIN = new Vector3(0f, -280f, 0f);

	private static readonly Vector3 PANNING_START_POSITION = new Vector3(0f, -100f, 0f);

	private static readonly Vector3 PANNING_END_POSITION = new Vector3(0f, 180f, 0f);

	private static readonly Vector3 PROFILE_START_POSITION = new Vector3(0f, -1450f, 0f);

	private static readonly Vector3 PROFILE_END_POSITION = new Vector3(0f, -430f, 0f);

	private static readonly Vector3 PROFILE_ELEMENT_POSITION = new Vector3(0f, -60f, 0f);

	/// <summary>
	/// Seconds per State, indexed by its integer value, so the order must match the enum.
	/// RARITY_STARS_APPEARING ignores its entry and waits for the stars instead, and IDLE and DONE
	/// have no timed exit.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[11]
	{
		0.5f,
		0.25f,
		0f,
		0f,
		0.35f,
		1.25f,
		0.25f,
		0.2f,
		0f,
		0.25f,
		0f
	};

	/// <summary>
	/// Reaching DONE does not hide or deactivate the spotlight.
	/// </summary>
	public bool done => m_state == State.DONE;

	public int slotID
	{
		get
		{
			return m_slotID;
		}
		set
		{
			m_slotID = value;
		}
	}

	public bool animate
	{
		get
		{
			return m_animate;
		}
		set
		{
			m_animate = value;
		}
	}

	/// <summary>
	/// Init leaves the object hidden, so Show must follow. panelDepth sets this panel, and the
	/// profile panels are drawn one and two above it.
	/// </summary>
	public static MenuPetRewardSpotlight Create(Transform parent, int panelDepth, bool showBackgroud = true, Transform externalPanningTransform = null, Vector3 externalPanningTransformOffset = default(Vector3))
	{
		GameObject gameObject = Object.Instantiate(Utils.GetResource("Prefabs/UI/Spotlight/MenuPetRewardSpotlight") as GameObject);
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		gameObject.name = "PetRewardSpotlight";
		MenuPetRewardSpotlight menuPetRewardSpotlight = gameObject.AddComponent<MenuPetRewardSpotlight>();
		menuPetRewardSpotlight.Init(panelDepth, showBackgroud, externalPanningTransform, externalPanningTransformOffset);
		return menuPetRewardSpotlight;
	}

	/// <summary>
	/// Outside IDLE and FADING_OUT, any key, touch or held left mouse button hides the stars and
	/// jumps to IDLE. IDLE's entry writes every final value, so a skip leaves no half-finished
	/// tween. The branches are exclusive, so the timer does not advance on a frame that skips or
	/// starts the fade out.
	/// </summary>
	public void Update()
	{
		if (m_state != State.IDLE && m_state != State.FADING_OUT && (Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButton(0)))
		{
			for (int i = 0; i < m_rarityStars.Length; i++)
			{
				m_rarityStars[i].Hide();
			}
			SetState(State.IDLE);
		}
		else if (m_state == State.IDLE && Input.GetKeyDown(KeyCode.Escape) && TutorialManager.Instance.IsButtonAllowed("ContinueButton"))
		{
			SetState(State.FADING_OUT);
		}
		else
		{
			m_timer += Time.unscaledDeltaTime;
			switch (m_state)
			{
			case State.FADING_IN:
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.FADING_IN_DELAY);
				}
				break;
			case State.FADING_IN_DELAY:
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.RARITY_STARS_APPEARING);
				}
				break;
			case State.RARITY_STARS_APPEARING:
			{
				// Stars stop reporting animating once they start flashing, so the sequence moves
				// on while their glow is still playing.
				bool allStarsDone = true;
				for (int j = 0; j < m_rarityStars.Length; j++)
				{
					if (m_rarityStars[j].animating)
					{
						allStarsDone = false;
						break;
					}
				}
				if (allStarsDone)
				{
					SetState(State.RARITY_STARS_APPEARING_DELAY);
				}
				break;
			}
			case State.RARITY_STARS_APPEARING_DELAY:
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.PET_ANIMATION);
				}
				break;
			case State.PET_ANIMATION:
				// The pet colour's alpha eases from 1 to 0 over 0.35 s, ending at the value IDLE
				// sets. Meanwhile the title shrinks from 4x to normal size and fades in over its
				// own 0.25 s.
				m_petAnimation.color = new Color(1f, 1f, 1f, Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC));
				m_titleLabel.transform.localScale = Vector3.one * Easing.Apply(4f, 1f, m_timer, 0.25f, EasingType.OUT_CUBIC);
				m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, 0.25f, EasingType.OUT_CUBIC);
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.PET_ANIMATION_DELAY);
				}
				break;
			case State.PET_ANIMATION_DELAY:
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.PANNING);
				}
				break;
			case State.PANNING:
				// Pan clamps its input. On entry, PROFILE_APPEARING calls Pan(1), which snaps to
				// the end position whatever this frame's value was.
				Pan(Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_OUT_QUADRATIC));
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.PROFILE_APPEARING);
				}
				break;
			case State.PROFILE_APPEARING:
				// Slides the profile from y -1450 up to y -430 over 0.2 s.
				m_profileContainer.transform.localPosition = Easing.Apply(PROFILE_START_POSITION, PROFILE_END_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.IDLE);
				}
				break;
			case State.IDLE:
				break;
			case State.FADING_OUT:
				if (m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.DONE);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Uses the stored slotID and animate values, so set those properties before calling this
	/// overload.
	/// </summary>
	public void Show()
	{
		Show(m_slotID, m_animate);
	}

	public void Show(bool animate)
	{
		Show(m_slotID, animate);
	}

	/// <summary>
	/// Loads the slot's pet, its animation, localized name and profile, and places the stars. It
	/// then rebuilds the effects and activates the object. With animate it starts at FADING_IN;
	/// otherwise it fades in for 0.25 s and goes straight to IDLE.
	/// </summary>
	public void Show(int slotID, bool animate)
	{
		m_slotID = slotID;
		m_petProperties = PetManager.Instance.GetProperties(Profile.Instance.roster.GetSlot(slotID).petID);
		m_petAnimation.Show(m_petProperties, 1000);
		m_titleLabel.text = StringManager.Instance.GetString(m_petProperties.resources.name);
		for (int i = 0; i < m_rarityStars.Length; i++)
		{
			m_rarityStars[i].Hide();
			// Only stars 0 to rarityCap get a position. Appear later hides the rest, because their
			// index is not below rarityCap + 1.
			if (i <= (int)m_petProperties.rarityCap)
			{
				// Stars sit 15 degrees apart on a 600-unit circle around RARITY_STAR_ORIGIN,
				// centred straight below it. For rarityCap 2: span 30, startAngle -75, so stars 0,
				// 1 and 2 get -105, -90 and -75 degrees. Star 1 lands at (0, 260 - 600) = (0,
				// -340).
				float angleSpan = (float)((int)m_petProperties.rarityCap * 15);
				float startAngle = -90f + angleSpan / 2f;
				float angle = startAngle - (float)(((int)m_petProperties.rarityCap - i) * 15);
				m_rarityStars[i].transform.localPosition = RARITY_STAR_ORIGIN + new Vector3(Mathf.Cos(angle * ((float)System.Math.PI / 180f)) * 600f, Mathf.Sin(angle * ((float)System.Math.PI / 180f)) * 600f, 0f);
			}
		}
		m_profileElement.Show(m_slotID, true);
		// Effects from an earlier Show are destroyed first, so repeated calls never stack
		// duplicates.
		if (m_backgroundEffect != null)
		{
			UnityEngine.Object.Destroy(m_backgroundEffect.gameObject);
			m_backgroundEffect = null;
		}
		if (m_foregroundEffect != null)
		{
			UnityEngine.Object.Destroy(m_foregroundEffect.gameObject);
			m_foregroundEffect = null;
		}
		if (animate)
		{
			// SUPER or higher uses the gold effects, lower rarities use silver. The background
			// effect is layered below the pet at 1000 and the foreground effect above it.
			m_backgroundEffect = GAFAnimationHandler.Create((m_petProperties.rarity >= Pet.Rarity.SUPER) ? "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Gold_Background" : "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Silver_Background", m_petAnimation.transform, OnAnimationSequenceOver, null, "Default", 990);
			m_foregroundEffect = GAFAnimationHandler.Create((m_petProperties.rarity >= Pet.Rarity.SUPER) ? "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Gold_Foreground" : "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Silver_Foreground", m_petAnimation.transform, OnAnimationSequenceOver, null, "Default", 1010);
			// Both effects play "results", and OnAnimationSequenceOver then moves each one on.
			m_backgroundEffect.Play("results", false);
			m_foregroundEffect.Play("results", false);
		}
		else if (m_petProperties.rarity >= Pet.Rarity.SUPER)
		{
			m_backgroundEffect = GAFAnimationHandler.Create("Prefabs/UI/Spotlight/UI_Pet_Spotlight_Gold_Background", m_petAnimation.transform, OnAnimationSequenceOver, null, "Default", 990);
			m_foregroundEffect = GAFAnimationHandler.Create((m_petProperties.rarity >= Pet.Rarity.SUPER) ? "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Gold_Foreground" : "Prefabs/UI/Spotlight/UI_Pet_Spotlight_Silver_Foreground", m_petAnimation.transform, OnAnimationSequenceOver, null, "Default", 1010);
			m_backgroundEffect.Play("idle", false);
			m_foregroundEffect.Play("idle", false);
		}
		// Activated before SetState so that Update runs and drives the state machine.
		base.gameObject.SetActive(true);
		if (animate)
		{
			SetState(State.FADING_IN);
		}
		else
		{
			MenuFader.Instance.FadeIn(0.25f);
			SetState(State.IDLE);
		}
	}

	/// <summary>
	/// Deactivating also stops Update. The state and timer are left unchanged, and the next Show
	/// sets a fresh state.
	/// </summary>
	public void Hide()
	{
		if (m_backgroundEffect != null)
		{
			UnityEngine.Object.Destroy(m_backgroundEffect.gameObject);
			m_backgroundEffect = null;
		}
		if (m_foregroundEffect != null)
		{
			UnityEngine.Object.Destroy(m_foregroundEffect.gameObject);
			m_foregroundEffect = null;
		}
		for (int i = 0; i < m_rarityStars.Length; i++)
		{
			m_rarityStars[i].Hide();
		}
		m_petAnimation.Hide();
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Moves the panning container from y -100 to y 180 as val goes from 0 to 1. It also moves the
	/// external transform, if any, along the same path shifted by its offset.
	/// </summary>
	private void Pan(float val)
	{
		val = Mathf.Clamp01(val);
		m_panningContainer.transform.localPosition = Vector3.Lerp(PANNING_START_POSITION, PANNING_END_POSITION, val);
		if (m_externalPanningTransform != null)
		{
			m_externalPanningTransform.localPosition = m_externalPanningTransformOffset + Vector3.Lerp(PANNING_START_POSITION, PANNING_END_POSITION, val);
		}
	}

	/// <summary>
	/// This is the callback handed to both effects in Show. A handler that has an "idle" sequence
	/// plays it; one without it is deactivated.
	/// </summary>
	private void OnAnimationSequenceOver(GAFAnimationHandler handler, string id)
	{
		if (handler.HasSequence("idle"))
		{
			handler.Play("idle", false);
		}
		else
		{
			handler.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The profile container panel sits one above panelDepth and the profile element two above, so
	/// they draw over the spotlight. Every UIButton, including inactive ones, is routed to
	/// OnButtonClicked. The final Hide makes a new spotlight start inactive.
	/// </summary>
	private void Init(int panelDepth, bool showBackgroud = true, Transform externalPanningTransform = null, Vector3 externalPanningTransformOffset = default(Vector3))
	{
		m_panel = GetComponent<UIPanel>();
		Utils.BindGameObject(ref m_panningContainer, "PanningContainer", base.transform);
		Utils.BindGameObject(ref m_backgroundContainer, "BackgroundContainer", base.transform);
		Utils.BindComponent(ref m_titleLabel, "Title", base.transform);
		Utils.BindComponent(ref m_petAnimation, "PetAnimation", base.transform);
		Utils.BindTransform(ref m_rarityStarsContainer, "RarityStars", base.transform);
		m_rarityStars = new MenuPetRewardSpotlightRarityStar[7];
		for (int i = 0; i < m_rarityStars.Length; i++)
		{
			m_rarityStars[i] = MenuPetRewardSpotlightRarityStar.Create(m_rarityStarsContainer);
		}
		m_panel.depth = panelDepth;
		Utils.BindGameObject(ref m_profileContainer, "ProfileContainer", base.transform);
		m_profileContainerPanel = m_profileContainer.GetComponent<UIPanel>();
		m_profileContainerPanel.depth = panelDepth + 1;
		m_profileElement = CreatureProfileElement.Create(m_profileContainer.transform, panelDepth + 2);
		m_profileElement.transform.localPosition = PROFILE_ELEMENT_POSITION;
		UIButton[] componentsInChildren = GetComponentsInChildren<UIButton>(true);
		foreach (UIButton button in componentsInChildren)
		{
			button.onClick.Add(new EventDelegate(OnButtonClicked));
		}
		m_backgroundContainer.SetActive(showBackgroud);
		m_externalPanningTransform = externalPanningTransform;
		// The origin is captured only when an external transform is given, and DONE restores it
		// behind the same null check.
		if (m_externalPanningTransform != null)
		{
			m_externalPanningTransformOffset = externalPanningTransformOffset;
			m_externalPanningTransformOrigin = m_externalPanningTransform.localPosition;
		}
		Hide();
	}

	/// <summary>
	/// Buttons act only in IDLE and only when the tutorial allows their name. Only ContinueButton
	/// does anything: it starts the fade out.
	/// </summary>
	private void OnButtonClicked()
	{
		string name = UIButton.current.name;
		if (m_state != State.IDLE || !TutorialManager.Instance.IsButtonAllowed(name))
		{
			return;
		}
		switch (name)
		{
		case "ContinueButton":
			SetState(State.FADING_OUT);
			break;
		}
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0f;
		switch (m_state)
		{
		// Resets everything the sequence animates: stars hidden, pan at its start, title
		// invisible, pet opaque on "idle", profile at its start position. A replay therefore
		// always begins from the same layout.
		case State.FADING_IN:
			MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
			for (int j = 0; j < m_rarityStars.Length; j++)
			{
				m_rarityStars[j].Hide();
			}
			Pan(0f);
			m_titleLabel.alpha = 0f;
			m_petAnimation.color = Color.white;
			m_petAnimation.Play("idle", false);
			m_profileContainer.transform.localPosition = PROFILE_START_POSITION;
			break;
		case State.FADING_IN_DELAY:
			break;
		case State.RARITY_STARS_APPEARING:
			for (int k = 0; k < m_rarityStars.Length; k++)
			{
				// Each star gets its index, the star count rarityCap + 1 and the active count
				// rarity + 1.
				m_rarityStars[k].Appear(k, (int)(m_petProperties.rarityCap + 1), (int)(m_petProperties.rarity + 1));
			}
			break;
		case State.RARITY_STARS_APPEARING_DELAY:
			break;
		case State.PET_ANIMATION:
			m_petAnimation.Play("wake_up", false);
			m_titleLabel.transform.localScale = Vector3.one * 4f;
			break;
		case State.PET_ANIMATION_DELAY:
			break;
		case State.PANNING:
			for (int l = 0; l < m_rarityStars.Length; l++)
			{
				m_rarityStars[l].Disappear();
			}
			break;
		case State.PROFILE_APPEARING:
			Pan(1f);
			break;
		case State.IDLE:
			// Writing every final value here makes a skip, a non-animated Show and the full
			// sequence end in the same layout. The shown event is raised on each entry to IDLE.
			Pan(1f);
			m_titleLabel.alpha = 1f;
			m_titleLabel.transform.localScale = Vector3.one;
			m_petAnimation.color = new Color(1f, 1f, 1f, 0f);
			m_profileContainer.transform.localPosition = PROFILE_END_POSITION;
			EventManager.RaiseOnPetRewardSpotlightShown(this);
			break;
		case State.FADING_OUT:
			// The hidden event is raised as the fade starts, not when it ends.
			Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", EventAction.PlaySound, base.gameObject);
			MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state]);
			EventManager.RaiseOnPetRewardSpotlightHidden(this);
			break;
		case State.DONE:
			if (m_externalPanningTransform != null)
			{
				m_externalPanningTransform.localPosition = m_externalPanningTransformOrigin;
			}
			break;
		}
	}
}

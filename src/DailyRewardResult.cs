/*
 * Plays an animated pop-up that shows one reward's icon and amount, then closes itself. Init must
 * run first: it binds the child widgets by name and enters HIDDEN, which deactivates the object so
 * Update stops. Show looks the reward up and fills the icon and counter, from its display list or,
 * when there is none, from its own amounts. It then starts the sequence. Update walks a state
 * machine on unscaled time: the panel fades in while an effect grows, the icon and then the
 * counter pulse in, and the result holds for three seconds before fading out. DONE then
 * deactivates the object again.
 */
using UnityEngine;

public class DailyRewardResult : MonoBehaviour
{
	private const string GOLD_ICON_NAME = "UI_Store_Icon_Gold";
	private const string CREDITS_ICON_NAME = "UI_Store_Icon_Credits";
	private const string STAMINA_ICON_NAME = "UI_Store_Icon_Stamina";

	private const float ICON_PULSE_SCALE = 1.5f;
	private const float COUNTER_PULSE_SCALE = 1.5f;

	/// <summary>
	/// Where each icon type sits in its container; only the credits icon is raised, by 18 units.
	/// </summary>
	private static readonly Vector3 GOLD_ICON_POSITION = new Vector3(0.0f, 0.0f, 0.0f);
	private static readonly Vector3 CREDITS_ICON_POSITION = new Vector3(0.0f, 18.0f, 0.0f);
	private static readonly Vector3 STAMINA_ICON_POSITION = new Vector3(0.0f, 0.0f, 0.0f);

	private static readonly Vector3 GOLD_ICON_SCALE = new Vector3(2.25f, 2.25f, 2.25f);
	private static readonly Vector3 CREDITS_ICON_SCALE = new Vector3(2.25f, 2.25f, 2.25f);
	private static readonly Vector3 STAMINA_ICON_SCALE = new Vector3(2.25f, 2.25f, 2.25f);

	/// <summary>
	/// The values index STATE_DURATION, and the appearing states run in the listed order from
	/// APPEARING to IDLE.
	/// </summary>
	private enum State
	{
		HIDDEN,
		APPEARING,
		APPEARING_DELAY,
		ICON_APPEARING,
		ICON_APPEARING_DELAY,
		COUNTER_APPEARING,
		COUNTER_APPEARING_DELAY,
		IDLE,
		DISAPPEARING,
		DONE,
	};

	/// <summary>
	/// The effect container grows from almost nothing to 1.25 times its size during APPEARING.
	/// </summary>
	private static readonly Vector3 EFFECT_SCALE_START = new Vector3(0.001f, 0.001f, 0.001f);
	private static readonly Vector3 EFFECT_SCALE_END = new Vector3(1.25f, 1.25f, 1.25f);

	/// <summary>
	/// Seconds per state, indexed by (int)State, so entries must follow any change to the enum. The
	/// intro takes 0.25 + 0.1 + 0.25 + 0.1 + 0.25 = 0.95 s, then 3 s idle and a 0.5 s fade, about
	/// 4.45 s in all if nothing is pressed.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[]
		{
			0.0f,  // HIDDEN,
			0.25f, // APPEARING,
			0.100f, // APPEARING_DELAY,
			0.25f, // ICON_APPEARING,
			0.1f, // ICON_APPEARING_DELAY,
			0.25f, // COUNTER_APPEARING,
			0.0f, // COUNTER_APPEARING_DELAY,
			3.0f,  // IDLE,
			0.50f, // DISAPPEARING,
			0.0f   // DONE,
		};

	private State m_state = State.HIDDEN;
	/// <summary>
	/// Seconds spent in the current state; SetState sets it back to zero.
	/// </summary>
	private float m_timer = 0.0f;

	private GameObject m_effectContainer;
	private GameObject m_iconContainer;
	private GameObject m_counterContainer;

	private UIPanel m_panel;
	private UISprite m_currencyIcon;
	private UISprite m_evoMaterialIcon;
	private UISprite m_counterBackground;
	private UILabel m_counterLabel;

	// Init ===========================================================================
	public void Init()
	{
		Utils.BindGameObject(ref m_effectContainer, "EffectContainer", transform);
		Utils.BindGameObject(ref m_iconContainer, "IconContainer", transform);
		Utils.BindGameObject(ref m_counterContainer, "CounterContainer", transform);
		m_panel = GetComponent<UIPanel>();
		Utils.BindComponent(ref m_currencyIcon, "CurrencyIcon", transform);
		Utils.BindComponent(ref m_evoMaterialIcon, "EvoMaterialIcon", transform);
		Utils.BindComponent(ref m_counterBackground, "CounterBackground", transform);
		Utils.BindComponent(ref m_counterLabel, "CounterLabel", transform);

		SetState(State.HIDDEN);
	}

	// Start ==========================================================================
	public void Start()
	{

	}

	// Update =========================================================================
	public void Update()
	{
		// Unscaled time keeps the animation running while Time.timeScale is zero or slowed.
		m_timer += Time.unscaledDeltaTime;

		switch (m_state)
		{
			case State.HIDDEN:
				break;
			case State.APPEARING:
				{
					// Uses the timer as progress through the 0.25 s to fade the panel in and grow
					// the effect from EFFECT_SCALE_START to EFFECT_SCALE_END.
					m_panel.alpha = Easing.Apply(0.0f, 1.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1.0f);
					m_effectContainer.transform.localScale = Easing.Apply(EFFECT_SCALE_START, EFFECT_SCALE_END, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);

					// A press during any appearing state jumps straight to IDLE. The same press
					// cannot also close the pop-up, since CheckSkip sees it only on the frame it
					// begins.
					if (CheckSkip() == true)
					{
						SetState(State.IDLE);
					}
					else if (m_timer >= STATE_DURATION[(int)m_state])
					{
						SetState(State.APPEARING_DELAY);
					}
				}
				break;
			case State.APPEARING_DELAY:
				{
					if (CheckSkip() == true)
					{
						SetState(State.IDLE);
					}
					else if (m_timer >= STATE_DURATION[(int)m_state])
					{
						SetState(State.ICON_APPEARING);
					}
				}
				break;
			case State.ICON_APPEARING:
				{
					// Scales the icon by a factor Pulse computes from 1.0 and 1.5 over the state's
					// 0.25 s; ICON_APPEARING_DELAY sets it back to 1 afterwards.
					m_iconContainer.transform.localScale = Vector3.one * Pulse.Apply(1.0f, 1.5f, m_timer, STATE_DURATION[(int)m_state], PulseType.SINE, PulseMode.CLAMP, 1.0f);

					if (CheckSkip() == true)
					{
						SetState(State.IDLE);
					}
					else if (m_timer >= STATE_DURATION[(int)m_state])
					{
						SetState(State.ICON_APPEARING_DELAY);
					}
				}
				break;
			case State.ICON_APPEARING_DELAY:
				{
					if (CheckSkip() == true)
					{
						SetState(State.IDLE);
					}
					else if (m_timer >= STATE_DURATION[(int)m_state])
					{
						SetState(State.COUNTER_APPEARING);
					}
				}
				break;
			case State.COUNTER_APPEARING:
				{
					m_counterContainer.transform.localScale = Vector3.one * Pulse.Apply(1.0f, 1.5f, m_timer, STATE_DURATION[(int)m_state], PulseType.SINE, PulseMode.CLAMP, 1.0f);

					if (CheckSkip() == true)
					{
						SetState(State.IDLE);
					}
					else if (m_timer >= STATE_DURATION[(int)m_state])
					{
						SetState(State.COUNTER_APPEARING_DELAY);
					}
				}
				break;
			case State.COUNTER_APPEARING_DELAY:
				{
					if (CheckSkip() == true)
					{
						SetState(State.IDLE);
					}
					else if (m_timer >= STATE_DURATION[(int)m_state])
					{
						// With a zero duration this state passes to IDLE on the next frame whether
						// or not anything is pressed.
						SetState(State.IDLE);
					}
				}
				break;
			case State.IDLE:
				{
					// Input is checked every frame, and only a new press ends IDLE early. The
					// pop-up then closes after the 0.5 s fade.
					if (CheckSkip() == true)
					{
						SetState(State.DISAPPEARING);
					}
					else if (m_timer >= STATE_DURATION[(int)m_state])
					{
						SetState(State.DISAPPEARING);
					}
				}
				break;
			case State.DISAPPEARING:
				{
					// The fade-out never checks input, so once started it runs its full 0.5 s.
					m_panel.alpha = Easing.Apply(1.0f, 0.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1.0f);

					if (m_timer >= STATE_DURATION[(int)m_state])
					{
						SetState(State.DONE);
					}
				}
				break;
			// HIDDEN and DONE do nothing here; SetState deactivates the object in both, so Update
			// is not called in them anyway.
			case State.DONE:
				break;
		}
	}

	// Show ===========================================================================
	public void Show(string rewardID)
	{
		// An unknown reward ID returns before any state change, so nothing is shown and showing
		// keeps its previous value.
		RewardProperties props = RewardsManager.Instance.GetProperties(rewardID);

		if (props == null)
		{
			return;
		}
		else
		{
			// Rewards without display entries are shown from their own amounts; otherwise the
			// display entries decide.
			if (props.display == null)
			{
				ShowImplicit(props);
			}
			else
			{
				ShowExplicit(props);
			}
		}

		// Start the UI animation
		SetState(State.APPEARING);
	}

	// showing =======================================================================
	public bool showing
	{
		get
		{
			// True from APPEARING until the fade ends; false before the first Show and after DONE.
			return (m_state != State.HIDDEN && m_state != State.DONE);
		}
	}

	private const string APPEAR_SOUND_EFFECT = "Sound/Menus/GenericAppear";
	private const string DISAPPEAR_SOUND_EFFECT = "Sound/Menus/GenericDisappear";

	// ShowExplicit ===================================================================
	private void ShowExplicit(RewardProperties props)
	{
		int count = 0;
		// Only the first display entry is shown; any further entries are ignored.
		RewardDisplayProperties displayProps = props.display[0];

		if (displayProps.type == RewardDisplayProperties.Type.EVOLUTION_MATERIAL)
		{
			EvolutionMaterialProperties evoMaterialProps = EvolutionMaterialManager.Instance.GetProperties(displayProps.id);

			// If the material is unknown, count stays 0, so the counter is hidden and both icons
			// keep the visibility the previous Show left.
			if (evoMaterialProps != null)
			{
				m_evoMaterialIcon.gameObject.SetActive(true);
				m_currencyIcon.gameObject.SetActive(false);
				m_evoMaterialIcon.spriteName = evoMaterialProps.menuImage;
				count = displayProps.count;
			}
		}
		else if (displayProps.type == RewardDisplayProperties.Type.CREDITS)
		{
			count = displayProps.count;

			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = CREDITS_ICON_NAME;
			m_currencyIcon.MakePixelPerfect();
			m_currencyIcon.transform.localPosition = CREDITS_ICON_POSITION;
			m_currencyIcon.transform.localScale = CREDITS_ICON_SCALE;
		}
		else if (displayProps.type == RewardDisplayProperties.Type.STAMINA)
		{
			count = displayProps.count;

			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = STAMINA_ICON_NAME;
			m_currencyIcon.MakePixelPerfect();
			m_currencyIcon.transform.localPosition = STAMINA_ICON_POSITION;
			m_currencyIcon.transform.localScale = STAMINA_ICON_SCALE;
		}
		else if (displayProps.type == RewardDisplayProperties.Type.GOLD)
		{
			count = displayProps.count;

			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = GOLD_ICON_NAME;
			m_currencyIcon.MakePixelPerfect();
			m_currencyIcon.transform.localPosition = GOLD_ICON_POSITION;
			m_currencyIcon.transform.localScale = GOLD_ICON_SCALE;
		}
		else
		{
			// Any other display type shows no icon, and with count still 0 the counter is hidden
			// as well.
			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(false);
		}

		// The counter appears only for a positive amount; zero or less hides both its label and
		// its background.
		if (count > 0)
		{
			m_counterLabel.text = Utils.CurrencyString(count);
			m_counterBackground.gameObject.SetActive(true);
			m_counterLabel.gameObject.SetActive(true);
		}
		else
		{
			m_counterBackground.gameObject.SetActive(false);
			m_counterLabel.gameObject.SetActive(false);
		}
	}

	// ShowImplicit ===================================================================
	private void ShowImplicit(RewardProperties props)
	{
		int count = 0;

		// Types are tried in a fixed order: evolution material, credits, stamina, gold. The first
		// that applies wins, so a reward with 50 credits and 100 gold shows only the 50 credits.
		// The material branch needs a non-empty list, a positive minimum and a non-empty first ID.
		if (props.evolutionMaterials != null && props.evolutionMaterials.Count > 0 && props.minEvolutionMaterials > 0 && !string.IsNullOrEmpty(props.evolutionMaterials[0].evolutionMaterialId))
		{
			EvolutionMaterialProperties evoMaterialProps = EvolutionMaterialManager.Instance.GetProperties(props.evolutionMaterials[0].evolutionMaterialId);

			if (evoMaterialProps != null)
			{
				m_evoMaterialIcon.gameObject.SetActive(true);
				m_currencyIcon.gameObject.SetActive(false);
				m_evoMaterialIcon.spriteName = evoMaterialProps.menuImage;
				// The counter shows the maximum material amount, not the minimum that the check
				// above tests.
				count = props.maxEvolutionMaterials;
			}
		}
		else if (props.credits > 0)
		{
			count = props.credits;

			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = CREDITS_ICON_NAME;
			m_currencyIcon.MakePixelPerfect();
			m_currencyIcon.transform.localPosition = CREDITS_ICON_POSITION;
			m_currencyIcon.transform.localScale = CREDITS_ICON_SCALE;
		}
		else if (props.staminaPoints > 0)
		{
			count = props.staminaPoints;

			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = STAMINA_ICON_NAME;
			m_currencyIcon.MakePixelPerfect();
			m_currencyIcon.transform.localPosition = STAMINA_ICON_POSITION;
			m_currencyIcon.transform.localScale = STAMINA_ICON_SCALE;
		}
		else if (props.gold > 0)
		{
			count = props.gold;

			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = GOLD_ICON_NAME;
			m_currencyIcon.MakePixelPerfect();
			m_currencyIcon.transform.localPosition = GOLD_ICON_POSITION;
			m_currencyIcon.transform.localScale = GOLD_ICON_SCALE;
		}
		else
		{
			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(false);
		}

		if (count > 0)
		{
			m_counterLabel.text = Utils.CurrencyString(count);
			m_counterBackground.gameObject.SetActive(true);
			m_counterLabel.gameObject.SetActive(true);
		}
		else
		{
			m_counterBackground.gameObject.SetActive(false);
			m_counterLabel.gameObject.SetActive(false);
		}
	}

	// CheckSkip ======================================================================
	private bool CheckSkip()
	{
		// Mouse button, touch and Escape only count on the frame they go down.
		if ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Escape))
		{
			return true;
		}

		return false;
	}

	// SetState =======================================================================
	private void SetState(State state)
	{
		m_state = state;
		// Every transition restarts the timer, so each state's duration counts from its own start.
		m_timer = 0.0f;

		switch (m_state)
		{
			case State.HIDDEN:
				m_panel.alpha = 0.0f;
				// Deactivating stops Update until Show reactivates the object through APPEARING.
				gameObject.SetActive(false);
				break;
			case State.APPEARING:
				// Resets every part to its starting look, since the object can be shown again
				// after DONE; icon and counter stay hidden until their own states.
				m_panel.alpha = 0.0f;
				m_effectContainer.transform.localScale = EFFECT_SCALE_START;
				m_effectContainer.SetActive(true);
				m_iconContainer.SetActive(false);
				m_counterContainer.SetActive(false);
				gameObject.SetActive(true);
				break;
			case State.APPEARING_DELAY:
				// Snaps the fade and the effect to their end values, since the last APPEARING
				// frame may have stopped short of them.
				m_effectContainer.transform.localScale = EFFECT_SCALE_END;
				m_panel.alpha = 1.0f;
				break;
			case State.ICON_APPEARING:
				Fabric.EventManager.Instance.PostEvent(APPEAR_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);
				m_iconContainer.transform.localScale = Vector3.one;
				m_iconContainer.SetActive(true);
				break;
			case State.ICON_APPEARING_DELAY:
				// Sets the icon back to full size after its pulse.
				m_iconContainer.transform.localScale = Vector3.one;
				break;
			case State.COUNTER_APPEARING:
				m_counterContainer.transform.localScale = Vector3.one;
				m_counterContainer.SetActive(true);
				break;
			case State.COUNTER_APPEARING_DELAY:
				m_counterContainer.transform.localScale = Vector3.one;
				break;
			case State.IDLE:
				// Puts every part in its final look, which lets a press skip here from any
				// appearing state without leaving parts hidden or half-faded.
				m_panel.alpha = 1.0f;
				m_effectContainer.transform.localScale = EFFECT_SCALE_END;
				m_iconContainer.transform.localScale = Vector3.one;
				m_iconContainer.SetActive(true);
				m_counterContainer.transform.localScale = Vector3.one;
				m_counterContainer.SetActive(true);
				break;
			case State.DISAPPEARING:
				Fabric.EventManager.Instance.PostEvent(DISAPPEAR_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);
				break;
			case State.DONE:
				// Leaves the object inactive with showing false; a later Show starts it again.
				gameObject.SetActive(false);
				break;
		}
	}
}

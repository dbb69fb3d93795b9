/*
 * Draws the player's health bar from the Level's currentHitPoints / initialHitPoints ratio and
 * animates changes to it. Level events (start, turn end, wave panning, revive) call SetState,
 * which snaps the sprites to their starting values. Update then animates them over unscaled time:
 * SmoothDamp for fills that chase the live ratio, and out-cubic easing over 0.25 s for the
 * trailing Damage strip or the rising Fill. Below a quarter of initial hit points, Fill is hidden
 * and FillCritical and GlowCritical pulse together. Update does nothing until OnLevelStarted
 * supplies a level.
 */
using UnityEngine;

public class HUDPlayerHealthBar : MonoBehaviour
{
	private const string SOUND_EFFECT_ID = "player-health-bar-drain";

	private const float FILL_SMOOTHING_DURATION = 0.2f;
	private const float DEFAULT_FILL_VALUE_THRESHOLD = 0.001f;
	private const float CRITICAL_THRESHOLD = 0.25f;
	private const float CRITICAL_GLOW_ALPHA_MIN = 0.5f;
	private const float CRITICAL_GLOW_ALPHA_MAX = 1.0f;
	private const float CRITICAL_GLOW_CYCLE_TIME = 2.0f;
	private const float ANIMATION_DURATION = 0.25f;

	private enum State
	{
		DISABLED,
		IDLE,
		ANIMATING_DRAIN,
		ANIMATING_GAIN
	}

	/// <summary>
	/// Starts DISABLED so Update does nothing before Start moves the bar to IDLE.
	/// </summary>
	private State m_state = State.DISABLED;
	private float m_timer = 0.0f;

	private Level m_level = null;

	private GameObject m_container;
	private UISprite m_fill;
	private UISprite m_fillCritical;
	private UISprite m_damage;
	private UISprite m_gain;
	private UISprite m_glowCritical;
	private UILabel m_valueLabel;

	private float m_animationStartValue = 0.0f;
	private float m_animationEndValue = 0.0f;

	/// <summary>
	/// Smallest fill-fraction difference treated as a real change; set in OnLevelStarted and used
	/// by every comparison and by the label's zero test.
	/// </summary>
	private float m_fillValueThreshold;
	/// <summary>
	/// Velocity shared by every SmoothDamp call in Update; level start and revive reset it to zero.
	/// </summary>
	private float m_fillSmoothing = 0.0f;
	/// <summary>
	/// Advances only while critical and goes back to zero once health is at or above the threshold,
	/// so each critical spell starts a fresh pulse cycle.
	/// </summary>
	private float m_glowTimer = 0.0f;

	// UNITY INTERFACE

	public void Awake()
	{
		Utils.BindGameObject(ref m_container, "Container", transform);
		Utils.BindComponent<UISprite>(ref m_fill, "Fill", transform);
		Utils.BindComponent<UISprite>(ref m_fillCritical, "FillCritical", transform);
		Utils.BindComponent<UISprite>(ref m_damage, "Damage", transform);
		Utils.BindComponent<UISprite>(ref m_gain, "Gain", transform);
		Utils.BindComponent<UISprite>(ref m_glowCritical, "GlowCritical", transform);
		Utils.BindComponent<UILabel>(ref m_valueLabel, "ValueLabel", transform);
	}

	public void Start()
	{
		SetState(State.IDLE);
	}

	public void OnEnable()
	{
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelTurnEnded += OnLevelTurnEnded;
		EventManager.OnLevelWaveTransitionPanningStarted += OnLevelWaveTransitionPanningStarted;
		EventManager.OnLevelPlayerRevived += OnLevelPlayerRevived;
	}

	public void OnDisable()
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnLevelTurnEnded -= OnLevelTurnEnded;
		EventManager.OnLevelWaveTransitionPanningStarted -= OnLevelWaveTransitionPanningStarted;
		EventManager.OnLevelPlayerRevived -= OnLevelPlayerRevived;
	}

	public void Update()
	{
		if (m_level == null || m_state == State.DISABLED)
		{
			return;
		}

		// With 1000 initial hit points, 250 or more is normal and 249 is critical, because the
		// test uses >=.
		if (m_level.currentHitPoints >= CRITICAL_THRESHOLD * m_level.initialHitPoints)
		{
			m_fill.alpha = 1.0f;
			m_fillCritical.alpha = 0.0f;
			m_glowCritical.alpha = 0.0f;
			m_glowTimer = 0.0f;
		}
		else
		{
			m_glowTimer += Time.unscaledDeltaTime;

			m_fill.alpha = 0.0f;
			m_glowCritical.alpha = Pulse.Apply(CRITICAL_GLOW_ALPHA_MIN, CRITICAL_GLOW_ALPHA_MAX, m_glowTimer, CRITICAL_GLOW_CYCLE_TIME, PulseType.SINE, PulseMode.PING_PONG, 1.0f);
			// Critical fill copies the glow alpha so both pulse in step between 0.5 and 1 over the
			// 2 s cycle.
			m_fillCritical.alpha = m_glowCritical.alpha;
		}

		// Time since the last SetState, which drives the 0.25 s eases. Unscaled time keeps it
		// running when Time.timeScale is changed.
		m_timer += Time.unscaledDeltaTime;

		switch (m_state)
		{
		case State.IDLE:
			// In IDLE, a rise only grows the Gain sprite; Fill waits for an event to start
			// ANIMATING_GAIN. A fall drains Fill smoothly, with Gain and FillCritical following it
			// and the label tracking it.
			if (m_level.currentHitPoints / m_level.initialHitPoints - m_fill.fillAmount >= m_fillValueThreshold)
			{
				m_gain.fillAmount = Mathf.SmoothDamp(m_gain.fillAmount, m_level.currentHitPoints / m_level.initialHitPoints, ref m_fillSmoothing, FILL_SMOOTHING_DURATION, Mathf.Infinity, Time.unscaledDeltaTime);
			}
			else if (m_fill.fillAmount - m_level.currentHitPoints / m_level.initialHitPoints >= m_fillValueThreshold)
			{
				m_fill.fillAmount = Mathf.SmoothDamp(m_fill.fillAmount, m_level.currentHitPoints / m_level.initialHitPoints, ref m_fillSmoothing, FILL_SMOOTHING_DURATION, Mathf.Infinity, Time.unscaledDeltaTime);

				m_fillCritical.fillAmount = m_fill.fillAmount;
				m_gain.fillAmount = m_fill.fillAmount;

				UpdateValueLabel();
			}
			break;
		case State.ANIMATING_DRAIN:
			// Fill has already been set to the target in SetState. The Damage strip eases from its
			// old value down to the target, leaving a shrinking band that shows the damage just
			// taken.
			m_fill.fillAmount = Mathf.SmoothDamp(m_fill.fillAmount, m_level.currentHitPoints / m_level.initialHitPoints, ref m_fillSmoothing, FILL_SMOOTHING_DURATION, Mathf.Infinity, Time.unscaledDeltaTime);

			m_fillCritical.fillAmount = m_fill.fillAmount;
			m_damage.fillAmount = Easing.Apply(m_animationStartValue, m_animationEndValue, m_timer, ANIMATION_DURATION, EasingType.OUT_CUBIC);

			UpdateValueLabel();

			if (m_timer >= ANIMATION_DURATION)
			{
				SetState(State.IDLE);
			}
			break;
		case State.ANIMATING_GAIN:
			// The Gain sprite leads at the new ratio while Fill eases up from its old value to
			// meet it.
			m_gain.fillAmount = Mathf.SmoothDamp(m_gain.fillAmount, m_level.currentHitPoints / m_level.initialHitPoints, ref m_fillSmoothing, FILL_SMOOTHING_DURATION, Mathf.Infinity, Time.unscaledDeltaTime);

			m_fill.fillAmount = Easing.Apply(m_animationStartValue, m_animationEndValue, m_timer, ANIMATION_DURATION, EasingType.OUT_CUBIC);
			m_fillCritical.fillAmount = m_fill.fillAmount;

			UpdateValueLabel();

			if (m_timer >= ANIMATION_DURATION)
			{
				SetState(State.IDLE);
			}
			break;
		}
	}

	// PRIVATE

	private void UpdateValueLabel()
	{
		// && binds tighter than ||, so the label reads 0 if fill is about zero, or if fill is
		// within the threshold and hit points are really 0 or less. Otherwise at least 1 is shown:
		// fill 0.0004 with 1000 HP gives 0.4, raised to 1, so "1/1,000" with a thousands
		// separator.
		if (Mathf.Approximately(m_fill.fillAmount, 0.0f) || m_fill.fillAmount <= m_fillValueThreshold && m_level.currentHitPoints <= 0.0f)
		{
			m_valueLabel.text = string.Format("0/{0:n0}", m_level.initialHitPoints);
		}
		else
		{
			m_valueLabel.text = string.Format("{0:n0}/{1:n0}", Mathf.RoundToInt(Mathf.Max(1.0f, m_fill.fillAmount * m_level.initialHitPoints)), m_level.initialHitPoints);
		}
	}

	// EVENT HANDLERS

	private void OnLevelStarted(Level level)
	{
		m_level = level;

		m_fill.fillAmount = 1.0f;
		m_fillCritical.fillAmount = 1.0f;
		m_fillSmoothing = 0.0f;
		m_gain.fillAmount = 0.0f;

		// Threshold is the smaller of 0.001 and half of one hit point as a fraction. 2000 HP gives
		// 1/2000/2 = 0.00025; 100 HP gives 0.005, so 0.001 is used.
		m_fillValueThreshold = Mathf.Min(DEFAULT_FILL_VALUE_THRESHOLD, 1.0f / level.initialHitPoints / 2.0f);

		UpdateValueLabel();

		SetState(State.IDLE);
	}

	private void OnLevelTurnEnded(Level level, Character.Side side)
	{
		if (m_state == State.DISABLED)
		{
			return;
		}

		// After an enemy turn, a Damage strip above the live ratio starts a drain. After a player
		// turn, a live ratio above Fill starts a gain.
		if (side == Character.Side.ENEMY && m_damage.fillAmount - m_level.currentHitPoints / m_level.initialHitPoints >= m_fillValueThreshold)
		{
			SetState(State.ANIMATING_DRAIN);
		}
		else if (side == Character.Side.PLAYER && m_level.currentHitPoints / m_level.initialHitPoints - m_fill.fillAmount >= m_fillValueThreshold)
		{
			SetState(State.ANIMATING_GAIN);
		}
	}

	private void OnLevelWaveTransitionPanningStarted(Level level, int index)
	{
		if (m_state == State.DISABLED)
		{
			return;
		}

		// Plays any healing still pending, shown so far only by the Gain sprite, when the camera
		// pans to the next wave.
		if (m_level.currentHitPoints / m_level.initialHitPoints - m_fill.fillAmount >= m_fillValueThreshold)
		{
			SetState(State.ANIMATING_GAIN);
		}
	}

	/// <summary>
	/// Resets the bar to full like OnLevelStarted, but keeps the threshold computed at level start.
	/// </summary>
	private void OnLevelPlayerRevived(Level level)
	{
		m_level = level;

		m_fill.fillAmount = 1.0f;
		m_fillCritical.fillAmount = 1.0f;
		m_fillSmoothing = 0.0f;
		m_gain.fillAmount = 0.0f;

		UpdateValueLabel();

		SetState(State.IDLE);
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
		case State.DISABLED:
			m_container.SetActive(false);
			break;
		case State.IDLE:
			m_container.SetActive(true);
			// Collapses the Damage and Gain strips onto Fill so no band stays visible in IDLE.
			m_damage.fillAmount = m_fill.fillAmount;
			m_gain.fillAmount = m_fill.fillAmount;
			break;
		case State.ANIMATING_DRAIN:
			m_container.SetActive(true);

			// Drain begins from the Damage strip's current value. Fill, FillCritical and Gain jump
			// straight to the new ratio, and the drain sound plays.
			m_animationStartValue = m_damage.fillAmount;
			m_animationEndValue = m_level.currentHitPoints / m_level.initialHitPoints;

			m_damage.fillAmount = m_animationStartValue;
			m_fill.fillAmount = m_animationEndValue;
			m_fillCritical.fillAmount = m_fill.fillAmount;
			m_gain.fillAmount = m_animationEndValue;

			UpdateValueLabel();

			Fabric.EventManager.Instance.PostEvent(SOUND_EFFECT_ID, Fabric.EventAction.PlaySound, gameObject);
			break;
		case State.ANIMATING_GAIN:
			m_container.SetActive(true);

			// Gain starts from the current Fill. The Gain sprite jumps to the target and Fill
			// rises toward it in Update.
			m_animationStartValue = m_fill.fillAmount;
			m_animationEndValue = m_level.currentHitPoints / m_level.initialHitPoints;

			m_fill.fillAmount = m_animationStartValue;
			m_gain.fillAmount = m_animationEndValue;
			m_fillCritical.fillAmount = m_fill.fillAmount;

			UpdateValueLabel();
			break;
		}
	}
}

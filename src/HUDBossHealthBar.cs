using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Boss health bar. The bar is split into one segment per boss wave; the current wave fills only
/// its segment, between m_fillStart and m_fillEnd. m_fill tracks live health, and m_damage trails
/// behind it to show damage taken.
/// </summary>
public class HUDBossHealthBar : MonoBehaviour {
	// Constants
	private const float FILL_SMOOTHING_DURATION = 0.25f;
	private const float FADING_IN_DURATION = 0.5f;
	private const float FADING_OUT_DURATION = 0.5f;
	private const float ANIMATING_DURATION = 0.75f;

	/// <summary>
	/// A living boss never shows an empty bar; 1% stays visible until its hit points reach zero.
	/// </summary>
	private const float MIN_FILL_AMOUNT = 0.01f;

	// Internal
	enum State {
		HIDDEN,
		FADING_IN,
		IDLE,
		ANIMATING,
		FADING_OUT,
		DONE
	}

	// Attributes
	private State m_state;
	private float m_timer;

	private List<Enemy> m_bosses;

	// Components
	private UIPanel m_panel;
	private UISprite m_fill;
	private UISprite m_damage;
	private UILabel m_nameLabel;
	private UIGrid m_markersGrid;
	private UISprite[] m_markers;

	// Animation attributes
	private float m_fillStart;
	private float m_fillEnd;
	private float m_fillDelta;

	private float m_animationStartValue;
	private float m_animationEndValue;

	// Attributes
	private float m_fillSmoothing;

	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	public void Awake() {
		// Get components
		m_panel = GetComponent<UIPanel>();
		
		Utils.BindComponent(ref m_fill, "Fill", transform);
		Utils.BindComponent(ref m_damage, "Damage", transform);
		Utils.BindComponent(ref m_nameLabel, "NameLabel", transform);
		Utils.BindComponent(ref m_markersGrid, "MarkersGrid", transform);
		m_markers = m_markersGrid.gameObject.GetComponentsInChildren<UISprite>();
	}
	
	// Use this for initialization
	public void Start() {
	}

	public void OnEnable() {
		EventManager.OnLevelStarted		+= OnLevelStarted;
		EventManager.OnLevelWaveStarted += OnLevelWaveStarted;
		EventManager.OnLevelWaveEnded	+= OnLevelWaveEnded;
		EventManager.OnLevelTurnEnded	+= OnLevelTurnEnded;
		EventManager.OnLevelBossIntroStarted+= OnLevelBossIntroStarted;
		EventManager.OnEnemyDied		+= OnEnemyDied;
	}
	
	public void OnDisable() {
		EventManager.OnLevelStarted		-= OnLevelStarted;
		EventManager.OnLevelWaveStarted -= OnLevelWaveStarted;
		EventManager.OnLevelWaveEnded	-= OnLevelWaveEnded;
		EventManager.OnLevelTurnEnded	-= OnLevelTurnEnded;
		EventManager.OnLevelBossIntroStarted-= OnLevelBossIntroStarted;
		EventManager.OnEnemyDied		-= OnEnemyDied;
	}

	// Update is called once per frame
	public void Update() {
		// Update timer
		m_timer += Time.unscaledDeltaTime;
		
		switch(m_state) {
			case State.FADING_IN: {
				m_panel.alpha = Easing.Apply(0f, 1f, m_timer, FADING_IN_DURATION, EasingType.IN_CUBIC);
				if(m_timer >= FADING_IN_DURATION) {
					SetState(State.IDLE);
				}
			} break;


			case State.IDLE: {
				// Smooth fill color
				if(m_bosses != null) {
					// SmoothDamp eases the fill toward the live health value over about 0.25s
					// instead of jumping.
					m_fill.fillAmount = Mathf.SmoothDamp(m_fill.fillAmount, GetFillAmount(GetCurrentHitPoints()), ref m_fillSmoothing, FILL_SMOOTHING_DURATION, float.PositiveInfinity, Time.unscaledDeltaTime);
				}
			} break;

			case State.ANIMATING: {
				// Animate fill
				m_damage.fillAmount = Easing.Apply(m_animationStartValue, m_animationEndValue, m_timer, ANIMATING_DURATION, EasingType.OUT_CUBIC);
				if(m_timer >= ANIMATING_DURATION) {
					// After the damage animation, the bar fades out only once the bosses' hit
					// points reach zero.
					if(GetCurrentHitPoints() > 0) {
						SetState(State.IDLE);
					} else {
						SetState(State.FADING_OUT);
					}
				}
			} break;

			case State.FADING_OUT: {
				// Fade out
				m_panel.alpha = Easing.Apply(1f, 0f, m_timer, FADING_OUT_DURATION, EasingType.IN_CUBIC);
				if(m_timer >= FADING_OUT_DURATION) {
					SetState(State.HIDDEN);
				}
			} break;
		}
	}

	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//

	/// <summary>
	/// A new level has started.
	/// </summary>
	/// <param name="level">The level that just started.</param>
	private void OnLevelStarted(Level level) {
		// Reset components
		m_fill.fillAmount = 0f;
		m_bosses = null;
		
		// Hide health bar
		SetState(State.HIDDEN);
	}

	/// <summary>
	/// A new wave has started.
	/// </summary>
	/// <param name="index">Index of the new wave.</param>
	/// <param name="boss">Is it the last wave of this level?</param>
	private void OnLevelWaveStarted(Level level, int index, bool boss) {
		// Only apply to boss waves
		if(boss == false) return;
		
		// Get all bosses from current level
		m_bosses = new List<Enemy>();
		foreach(Enemy pet in level.enemies) {
			if(pet.isBoss) m_bosses.Add(pet);
		}
		
		// If no bosses, hide
		if(m_bosses == null || m_bosses.Count <= 0) {
			SetState(State.HIDDEN);
			return;
		} else {
			// Calculate fill param
			if(Level.Instance.totalBossWaves > 1) {	// Don't consider if there's only one boss left since fillAmount must keep the previous value
				// Example: with 3 boss waves and currentBossWave 0, delta is 1/3, start is 0.667
				// and end is 1.0; wave 1 uses 0.333 to 0.667.
				m_fillDelta = 1f / (float)Level.Instance.totalBossWaves;
				m_fillStart = 1f - (Level.Instance.currentBossWave + 1) * m_fillDelta;
				m_fillEnd = 1f - (Level.Instance.currentBossWave) * m_fillDelta;
			} else {
				m_fillStart = 0f;
				m_fillEnd = 1f;
				m_fillDelta = 1f;
			}
		}

		// Setup texts
		EnemyProperties properties = EnemyManager.Instance.GetProperties(m_bosses[0].id);
		if(properties != null && !string.IsNullOrEmpty(properties.resources.displayName)) {
			m_nameLabel.text = StringManager.Instance.GetString(properties.resources.displayName);
		} else {
			m_nameLabel.text = string.Empty;
		}
		
		// Apply markers
		for(int i = 0; i < m_markers.Length; i++) {
			// N segments need N-1 dividers, so with 3 waves markers 0 and 1 are shown.
			m_markers[i].gameObject.SetActive(i < Level.Instance.totalBossWaves - 1);		// -1 because we don't need a marker for the last bar
		}
		
		// Special case, markers container width depends on how many participants we have
		m_markersGrid.cellWidth = (float)m_fill.width / (float)Level.Instance.totalBossWaves;
		m_markersGrid.repositionNow = true;

		// Always reset to max
		m_fill.fillAmount = m_fillEnd;

		// Show the feckin' thing
		SetState(State.FADING_IN);
	}

	/// <summary>
	/// A new wave has ended.
	/// </summary>
	private void OnLevelWaveEnded(Level level, int index) {
		// If the player did not managed to kill the boss, consider it done (fail).
		if(m_state == State.IDLE) {
			SetState(State.FADING_OUT);
		}
	}

	private void OnLevelTurnEnded(Level level, Character.Side side) {
		// The damage animation starts after the PLAYER side's turn, when the boss has taken its
		// hits.
		if(side == Character.Side.PLAYER) {
			if(m_bosses != null && m_state == State.IDLE) {
				SetState(State.ANIMATING);
			}
		}
	}

	/// <summary>
	/// Boss introduction sequence has started.
	/// </summary>
	private void OnLevelBossIntroStarted(Level level) {
	}

	/// <summary>
	/// A pet has been killed.
	/// </summary>
	/// <param name="pet">The death pet.</param>
	private void OnEnemyDied(Enemy pet) {
		if(pet.isBoss) {
			// A hidden bar is not animated, so a boss dying outside a boss wave has no effect.
			if(m_state != State.HIDDEN) {
				SetState(State.ANIMATING);
			}
		}
	}
	
	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//

	private float GetFillAmount(float hitPoints) {
		// At zero hit points the fill lands exactly on the segment's start, with no 1% minimum.
		if(hitPoints <= 0) return m_fillStart;
		// Example: start 0.333, delta 0.333, at half health gives 0.333 + 0.333 * 0.5 = 0.5.
		return Mathf.Max(MIN_FILL_AMOUNT, m_fillStart + m_fillDelta * (hitPoints / this.GetInitialHitPoints()));
	}

	private float GetCurrentHitPoints() {
		return Level.Instance.bossesCurrentHitPoints;
	}

	private float GetInitialHitPoints() {
		return Level.Instance.bossesInitialHitPoints;
	}

	private void SetState(State state) {
		m_state = state;
		// Every state change restarts the timer, which the fades and the animation read as elapsed
		// time.
		m_timer = 0f;

		switch(m_state) {
			case State.HIDDEN: {
				m_panel.alpha = 0f;
			} break;

			case State.FADING_IN: {
				m_fillSmoothing = 0f;
				m_fill.fillAmount = m_fillEnd;
				m_damage.fillAmount = m_fillEnd;
			} break;

			case State.IDLE: {
				m_panel.alpha = 1f;
				// In IDLE the damage layer matches the fill, so the next ANIMATING starts from
				// what is shown.
				m_damage.fillAmount = m_fill.fillAmount;
			} break;

			case State.ANIMATING: {
				m_animationStartValue = m_damage.fillAmount;
				m_animationEndValue = GetFillAmount(GetCurrentHitPoints());
				// The fill jumps to the new value right away, while damage eases from the old one,
				// showing the lost part.
				m_damage.fillAmount = m_animationStartValue;
				m_fill.fillAmount = m_animationEndValue;
			} break;

			case State.FADING_OUT: {
				// Reset sprites
				m_fillSmoothing = 0f;
				m_fill.fillAmount = m_fillStart;
			} break;
		}
	}
}

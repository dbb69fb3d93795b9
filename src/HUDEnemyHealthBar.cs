/*
 * Draws a health bar over one enemy that stays hidden during play and appears while the player
 * aims at a damaged enemy. After the player's turn, it replays the drop from the hit points at
 * launch to the current ones. Unlike the sibling widgets, it attaches its event handlers in
 * Activate and detaches them in Deactivate, so they stay attached while the object is inactive.
 * For bosses with several waves, the bar is split into equal segments and each wave fills only its
 * own. LateUpdate runs fade-in, drain, hold and fade-out in order, each set up by SetState.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class HUDEnemyHealthBar : MonoBehaviour
{
	private const float ALPHA_SMOOTHING_DURATION = 0.1f;

	private const float MIN_FILL_AMOUNT = 0.01f;

	private const float FADING_IN_DURATION = 0.1f;

	private const float ANIMATION_DURATION = 0.35f;

	private const float SHOW_DURATION = 0.1f;

	private const float FADING_OUT_DURATION = 0.1f;

	private const string SOUND_EFFECT_ID = "enemy-health-bar-drain";

	public const string PREFAB_PATH = "Prefabs/UI/HUD/HUDEnemyHealthBar";

	private static readonly Vector3 OFFSET = new Vector3(0f, 20f, 0f);

	private HUDEnemyHealthBar.State m_state;

	private float m_timer;

	private Enemy m_enemy;

	private UISprite m_background;

	private UISprite m_fill;

	private Camera m_gameCamera;

	private Camera m_uiCamera;

	private Vector3 m_uiCameraScale;

	/// <summary>
	/// Fill amount at 0 hit points. Together with m_fillDelta and m_fillEnd, it defines the segment
	/// this enemy's health maps onto.
	/// </summary>
	private float m_fillStart;

	private float m_fillEnd;

	private float m_fillDelta;

	/// <summary>
	/// Hit points recorded at the last pet launch. The drain animates from this value to the
	/// current hit points.
	/// </summary>
	private float m_previousHitPoints;

	private float m_alphaSmoothing;

	/// <summary>
	/// Guards Deactivate so handlers are removed once, and only after Activate has added them.
	/// </summary>
	private bool m_subscribed;

	public void Awake()
	{
		Utils.BindComponent<UISprite>(ref this.m_background, "Background", base.transform);
		Utils.BindComponent<UISprite>(ref this.m_fill, "Fill", base.transform);
	}

	public void Init()
	{
		this.m_uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		this.m_uiCameraScale = this.m_uiCamera.transform.parent.localScale;
		this.SetState(HUDEnemyHealthBar.State.DISABLED);
	}

	public void Activate(Enemy enemy)
	{
		this.m_enemy = enemy;
		this.m_gameCamera = Camera.main;
		// Example: with 3 boss waves at wave index 1, delta is 1/3, start is 1 - 2/3 = 1/3 and end
		// is 1 - 1/3 = 2/3, so this wave fills the middle third. Wave 0 gets 2/3 to 1.
		if (enemy.isBoss && Level.Instance.totalBossWaves > 1)
		{
			this.m_fillDelta = 1f / (float)Level.Instance.totalBossWaves;
			this.m_fillStart = 1f - ((float)Level.Instance.currentBossWave + 1f) * this.m_fillDelta;
			this.m_fillEnd = 1f - (float)Level.Instance.currentBossWave * this.m_fillDelta;
		}
		else
		{
			this.m_fillStart = 0f;
			this.m_fillEnd = 1f;
			this.m_fillDelta = 1f;
		}
		// Starts full for its segment.
		this.m_fill.fillAmount = this.m_fillEnd;
		this.SetState(HUDEnemyHealthBar.State.HIDDEN);
		base.gameObject.SetActive(true);
		EventManager.OnLevelEnded += new EventManager.LevelEndedEventHandler(this.OnLevelEnded);
		EventManager.OnLevelTurnStarted += new EventManager.LevelTurnStartedEventHandler(this.OnLevelTurnStarted);
		EventManager.OnLevelTurnEnded += new EventManager.LevelTurnEndedEventHandler(this.OnLevelTurnEnded);
		EventManager.OnPetLaunched += new EventManager.PetLaunchedEventHandler(this.OnPetLaunched);
		this.m_subscribed = true;
	}

	public void Deactivate()
	{
		// When not subscribed, SetState is skipped as well, so a bar that Init left DISABLED
		// simply stays that way.
		if (!this.m_subscribed)
		{
			return;
		}
		this.m_subscribed = false;
		EventManager.OnLevelEnded -= new EventManager.LevelEndedEventHandler(this.OnLevelEnded);
		EventManager.OnLevelTurnStarted -= new EventManager.LevelTurnStartedEventHandler(this.OnLevelTurnStarted);
		EventManager.OnLevelTurnEnded -= new EventManager.LevelTurnEndedEventHandler(this.OnLevelTurnEnded);
		EventManager.OnPetLaunched -= new EventManager.PetLaunchedEventHandler(this.OnPetLaunched);
		this.SetState(HUDEnemyHealthBar.State.DISABLED);
	}

	public void LateUpdate()
	{
		// The timer advances before the state runs, so eased values already include this frame's
		// time.
		this.m_timer += Time.unscaledDeltaTime;
		switch (this.m_state)
		{
		case HUDEnemyHealthBar.State.DISABLED:
			break;
		case HUDEnemyHealthBar.State.FADING_IN:
			if (this.m_enemy == null || !this.m_enemy.gameObject.activeSelf)
			{
				this.SetState(HUDEnemyHealthBar.State.DISABLED);
			}
			else
			{
				this.UpdatePosition();
				// Alpha rises from 0 to 1 over 0.1 s. The fill already shows the hit points at
				// launch, set in SetState.
				this.m_background.alpha = Easing.Apply(0f, 1f, this.m_timer, 0.1f, EasingType.IN_CUBIC);
				this.m_fill.alpha = Easing.Apply(0f, 1f, this.m_timer, 0.1f, EasingType.IN_CUBIC);
				if (this.m_timer >= 0.1f)
				{
					this.SetState(HUDEnemyHealthBar.State.ANIMATING);
				}
			}
			break;
		case HUDEnemyHealthBar.State.ANIMATING:
			this.UpdatePosition();
			// Fill eases from the hit points at launch to the current ones over 0.35 s. For a
			// single segment, going from 80 to 50 of 100 moves the fill from 0.8 to 0.5.
			this.m_fill.fillAmount = Easing.Apply(this.GetFillAmount(this.m_previousHitPoints), this.GetFillAmount(this.m_enemy.currentHitPoints), this.m_timer, 0.35f, EasingType.OUT_CUBIC);
			if (this.m_timer >= 0.35f)
			{
				this.SetState(HUDEnemyHealthBar.State.SHOWING);
			}
			break;
		case HUDEnemyHealthBar.State.SHOWING:
			this.UpdatePosition();
			// Holds the final fill for 0.1 s before fading out.
			if (this.m_timer >= 0.1f)
			{
				this.SetState(HUDEnemyHealthBar.State.FADING_OUT);
			}
			break;
		case HUDEnemyHealthBar.State.FADING_OUT:
			this.UpdatePosition();
			this.m_background.alpha = Easing.Apply(1f, 0f, this.m_timer, 0.1f, EasingType.IN_CUBIC);
			this.m_fill.alpha = Easing.Apply(1f, 0f, this.m_timer, 0.1f, EasingType.IN_CUBIC);
			if (this.m_timer >= 0.1f)
			{
				this.SetState(HUDEnemyHealthBar.State.HIDDEN);
			}
			break;
		case HUDEnemyHealthBar.State.HIDDEN:
			if (this.m_enemy == null || !this.m_enemy.gameObject.activeSelf)
			{
				this.SetState(HUDEnemyHealthBar.State.DISABLED);
			}
			break;
		case HUDEnemyHealthBar.State.AIMING:
			this.UpdatePosition();
			// Shows only for an enemy below its starting hit points, or for any boss after the
			// first wave, so untouched enemies stay hidden while aiming.
			if (this.m_enemy.currentHitPoints < this.m_enemy.initialHitPoints || (this.m_enemy.isBoss && Level.Instance.currentBossWave > 0))
			{
				if (Launcher.Instance.aiming)
				{
					// Both sprites take the background's smoothed alpha so they fade in step.
					float alpha = Mathf.SmoothDamp(this.m_background.alpha, 1f, ref this.m_alphaSmoothing, 0.1f, float.PositiveInfinity, Time.unscaledDeltaTime);
					this.m_background.alpha = alpha;
					this.m_fill.alpha = alpha;
				}
				else
				{
					float alpha = Mathf.SmoothDamp(this.m_background.alpha, 0f, ref this.m_alphaSmoothing, 0.1f, float.PositiveInfinity, Time.unscaledDeltaTime);
					this.m_background.alpha = alpha;
					this.m_fill.alpha = alpha;
				}
			}
			break;
		}
	}

	private void OnLevelEnded(Level level)
	{
		this.SetState(HUDEnemyHealthBar.State.DISABLED);
	}

	private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack)
	{
		if (side == Character.Side.PLAYER)
		{
			this.SetState(HUDEnemyHealthBar.State.AIMING);
		}
	}

	private void OnLevelTurnEnded(Level level, Character.Side side)
	{
		// Replays the drain only after the player's turn, for an enemy that is still active and
		// whose hit points differ from those recorded at launch.
		if (side == Character.Side.PLAYER && this.m_enemy != null && this.m_enemy.gameObject.activeSelf && this.m_previousHitPoints != this.m_enemy.currentHitPoints)
		{
			this.SetState(HUDEnemyHealthBar.State.FADING_IN);
		}
	}

	private void OnPetLaunched(Pet pet)
	{
		// Records hit points at launch before hiding. An inactive enemy keeps the previous record.
		if (this.m_enemy != null && this.m_enemy.gameObject.activeSelf)
		{
			this.m_previousHitPoints = this.m_enemy.currentHitPoints;
		}
		this.SetState(HUDEnemyHealthBar.State.HIDDEN);
	}

	private void UpdatePosition()
	{
		if (this.m_enemy == null || this.m_gameCamera == null || this.m_uiCamera == null)
		{
			return;
		}
		Vector3 vector = this.m_gameCamera.WorldToScreenPoint(this.m_enemy.healthBarLocator.position);
		vector = this.m_uiCamera.ScreenToWorldPoint(vector);
		vector.x /= this.m_uiCameraScale.x;
		vector.y /= this.m_uiCameraScale.y;
		base.transform.localPosition = vector + HUDEnemyHealthBar.OFFSET;
	}

	private float GetFillAmount(float hitPoints)
	{
		// Zero or negative hit points map to the bottom of the segment, which is empty.
		if (hitPoints <= 0f)
		{
			return this.m_fillStart;
		}
		// Other values scale into the segment with a floor of 0.01, so a nearly dead enemy still
		// shows a sliver. For example, 0.5 of 1000 hit points gives 0.0005, which is raised to
		// 0.01. With start 1/3 and delta 1/3, 50 of 100 gives 0.5.
		return Mathf.Max(0.01f, this.m_fillStart + this.m_fillDelta * (hitPoints / this.m_enemy.initialHitPoints));
	}

	private void SetState(HUDEnemyHealthBar.State state)
	{
		this.m_state = state;
		this.m_timer = 0f;
		switch (this.m_state)
		{
		case HUDEnemyHealthBar.State.DISABLED:
			this.m_background.alpha = 0f;
			this.m_fill.alpha = 0f;
			// Deactivates without unsubscribing; handlers stay attached until Deactivate.
			base.gameObject.SetActive(false);
			break;
		case HUDEnemyHealthBar.State.FADING_IN:
			this.m_fill.fillAmount = this.GetFillAmount(this.m_previousHitPoints);
			this.m_background.alpha = 0f;
			this.m_fill.alpha = 0f;
			break;
		case HUDEnemyHealthBar.State.ANIMATING:
			this.UpdatePosition();
			this.m_background.alpha = 1f;
			this.m_fill.alpha = 1f;
			// Posts a play-sound event for the drain as the fill begins to move.
			Fabric.EventManager.Instance.PostEvent("enemy-health-bar-drain", Fabric.EventAction.PlaySound, base.gameObject);
			break;
		case HUDEnemyHealthBar.State.SHOWING:
			// Sets the exact current value, so the held fill does not depend on where the last
			// eased frame stopped.
			this.m_fill.fillAmount = this.GetFillAmount(this.m_enemy.currentHitPoints);
			this.m_background.alpha = 1f;
			this.m_fill.alpha = 1f;
			break;
		case HUDEnemyHealthBar.State.FADING_OUT:
			this.m_background.alpha = 1f;
			this.m_fill.alpha = 1f;
			break;
		case HUDEnemyHealthBar.State.HIDDEN:
			this.m_background.alpha = 0f;
			this.m_fill.alpha = 0f;
			break;
		case HUDEnemyHealthBar.State.AIMING:
			// Refreshes the fill to current hit points and zeroes alpha and smoothing velocity, so
			// LateUpdate fades in an up-to-date bar from rest.
			this.m_fill.fillAmount = this.GetFillAmount(this.m_enemy.currentHitPoints);
			this.m_alphaSmoothing = 0f;
			this.m_background.alpha = 0f;
			this.m_fill.alpha = 0f;
			break;
		}
	}

	private enum State
	{
		DISABLED,
		FADING_IN,
		ANIMATING,
		SHOWING,
		FADING_OUT,
		HIDDEN,
		AIMING
	}
}

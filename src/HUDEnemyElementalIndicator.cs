/*
 * Shows an icon of one enemy's elemental type beside its turn counter, faded in only while the
 * player aims during the player's turn. Activate picks the sprite and enables the object.
 * Turn-start and pet-launch events switch between HIDDEN and AIMING, and LateUpdate follows the
 * enemy and eases the alpha each frame. Event handlers are attached only while the object is
 * active, and DISABLED deactivates it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class HUDEnemyElementalIndicator : MonoBehaviour
{
	private const float ALPHA_SMOOTHING_DURATION = 0.1f;

	public const string PREFAB_PATH = "Prefabs/UI/HUD/HUDEnemyElementalIndicator";

	private HUDEnemyElementalIndicator.State m_state;

	private float m_timer;

	private Enemy m_enemy;

	private UISprite m_indicator;

	private Camera m_uiCamera;

	private Camera m_gameCamera;

	private Vector3 m_uiCameraScale;

	/// <summary>
	/// Velocity that SmoothDamp carries by ref between frames. It is reset on entering AIMING so
	/// each fade starts from rest.
	/// </summary>
	private float m_alphaSmoothing;

	/// <summary>
	/// Places the icon 25 units right of and 20 units below the turn counter locator, in UI local
	/// units.
	/// </summary>
	private static readonly Vector3 OFFSET = new Vector3(25f, -20f, 0f);

	private static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES = new Dictionary<Character.ElementalType, string>
	{
		{
			Character.ElementalType.WATER,
			"HUD_Enemy_Elemental_Water"
		},
		{
			Character.ElementalType.FIRE,
			"HUD_Enemy_Elemental_Fire"
		},
		{
			Character.ElementalType.NATURE,
			"HUD_Enemy_Elemental_Nature"
		},
		{
			Character.ElementalType.LIGHT,
			"HUD_Enemy_Elemental_Light"
		},
		{
			Character.ElementalType.DARK,
			"HUD_Enemy_Elemental_Dark"
		}
	};

	public void Awake()
	{
		Utils.BindComponent<UISprite>(ref this.m_indicator, "ElementalIndicator", base.transform);
	}

	public void Init()
	{
		this.m_uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		this.m_uiCameraScale = this.m_uiCamera.transform.parent.localScale;
		this.SetState(HUDEnemyElementalIndicator.State.DISABLED);
	}

	public void OnEnable()
	{
		EventManager.OnLevelEnded += new EventManager.LevelEndedEventHandler(this.OnLevelEnded);
		EventManager.OnLevelTurnStarted += new EventManager.LevelTurnStartedEventHandler(this.OnLevelTurnStarted);
		EventManager.OnPetLaunched += new EventManager.PetLaunchedEventHandler(this.OnPetLaunched);
	}

	public void OnDisable()
	{
		EventManager.OnLevelEnded -= new EventManager.LevelEndedEventHandler(this.OnLevelEnded);
		EventManager.OnLevelTurnStarted -= new EventManager.LevelTurnStartedEventHandler(this.OnLevelTurnStarted);
		EventManager.OnPetLaunched -= new EventManager.PetLaunchedEventHandler(this.OnPetLaunched);
	}

	public void Activate(Enemy enemy)
	{
		this.m_enemy = enemy;
		this.m_gameCamera = Camera.main;
		// Throws KeyNotFoundException for an elemental type that is not in ELEMENTAL_SPRITES.
		this.m_indicator.spriteName = HUDEnemyElementalIndicator.ELEMENTAL_SPRITES[enemy.elementalType];
		this.SetState(HUDEnemyElementalIndicator.State.HIDDEN);
		base.gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		this.SetState(HUDEnemyElementalIndicator.State.DISABLED);
	}

	public void LateUpdate()
	{
		this.m_timer += Time.unscaledDeltaTime;
		switch (this.m_state)
		{
		case HUDEnemyElementalIndicator.State.DISABLED:
			break;
		case HUDEnemyElementalIndicator.State.HIDDEN:
			// In HIDDEN the indicator disables itself once the enemy is destroyed or deactivated.
			if (this.m_enemy == null || !this.m_enemy.gameObject.activeSelf)
			{
				this.SetState(HUDEnemyElementalIndicator.State.DISABLED);
			}
			break;
		case HUDEnemyElementalIndicator.State.AIMING:
			this.UpdatePosition();
			// Alpha moves toward 1 while aiming and toward 0 otherwise, with about 0.1 s of
			// smoothing on unscaled time and no speed cap. The icon fades out if aiming stops and
			// back in when it resumes, all within the same AIMING state.
			if (Launcher.Instance.aiming)
			{
				this.m_indicator.alpha = Mathf.SmoothDamp(this.m_indicator.alpha, 1f, ref this.m_alphaSmoothing, 0.1f, float.PositiveInfinity, Time.unscaledDeltaTime);
			}
			else
			{
				this.m_indicator.alpha = Mathf.SmoothDamp(this.m_indicator.alpha, 0f, ref this.m_alphaSmoothing, 0.1f, float.PositiveInfinity, Time.unscaledDeltaTime);
			}
			break;
		}
	}

	private void OnLevelEnded(Level level)
	{
		this.SetState(HUDEnemyElementalIndicator.State.DISABLED);
	}

	private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack)
	{
		// Only the player's turn shows the icon; enemy turns leave the state unchanged.
		if (side == Character.Side.PLAYER)
		{
			this.SetState(HUDEnemyElementalIndicator.State.AIMING);
		}
	}

	private void OnPetLaunched(Pet pet)
	{
		// Launching hides the icon until the next player turn starts.
		if (this.m_state == HUDEnemyElementalIndicator.State.AIMING)
		{
			this.SetState(HUDEnemyElementalIndicator.State.HIDDEN);
		}
	}

	private void UpdatePosition()
	{
		if (this.m_enemy == null || this.m_gameCamera == null || this.m_uiCamera == null)
		{
			return;
		}
		// Uses the same projection as the other HUD widgets, anchored to the turn counter locator
		// instead of the health bar locator.
		Vector3 position = this.m_gameCamera.WorldToScreenPoint(this.m_enemy.turnCounterLocator.position);
		position = this.m_uiCamera.ScreenToWorldPoint(position);
		position.x /= this.m_uiCameraScale.x;
		position.y /= this.m_uiCameraScale.y;
		base.transform.localPosition = position + HUDEnemyElementalIndicator.OFFSET;
	}

	private void SetState(HUDEnemyElementalIndicator.State state)
	{
		this.m_state = state;
		this.m_timer = 0f;
		switch (this.m_state)
		{
		case HUDEnemyElementalIndicator.State.DISABLED:
			this.m_indicator.alpha = 0f;
			// Deactivation also removes the event handlers through OnDisable.
			base.gameObject.SetActive(false);
			break;
		case HUDEnemyElementalIndicator.State.HIDDEN:
			this.m_indicator.alpha = 0f;
			break;
		case HUDEnemyElementalIndicator.State.AIMING:
			this.m_alphaSmoothing = 0f;
			this.m_indicator.alpha = 0f;
			break;
		}
	}

	private enum State
	{
		DISABLED,
		HIDDEN,
		AIMING
	}
}

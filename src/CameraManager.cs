/*
 * Drives an orthographic camera rig from a stack of CameraParams layers. Load fills a per-event
 * table from XML and seeds the stack with the DEFAULT layer. Game-event handlers then push,
 * replace or clear layers, and LateUpdate reads only the top layer each frame to smooth zoom and
 * pan, clamp the horizontal position and apply shake. Layers with a positive sequenceDuration pop
 * themselves after that many real seconds, and the DEFAULT layer at the bottom is never popped.
 * Init must run before frames and event handlers, since they use the camera, table and stack that
 * Init and Load set up.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class CameraManager : ManagerBase
{
	private const string DEFAULT_PATH = "XML/Camera.xml";

	public const float BASE_SIZE = 7.5f; // In units (7.5 units for 1 edge on 16:9)
	/// <summary>
	/// Half-width in world units of the horizontal range the visible view must stay within;
	/// ClampPosition keeps both view edges inside -7..7.
	/// </summary>
	public const float CLAMP_X = 7f;
	/// <summary>
	/// Resting position of the rig when no character is focused; its z of -500 is reapplied every
	/// frame, so panning never changes the camera depth.
	/// </summary>
	public static readonly Vector3 BASE_POSITION = new Vector3(0f, 0f, -500f);

	/// <summary>
	/// Keys of the per-event layer table; ParseEvent maps XML names onto these, so each event holds
	/// at most one core layer.
	/// </summary>
	public enum Event
	{
		DEFAULT,
		IDLE,
		AIMING,
		FLIGHT,
		BOUNCE_ATTACK,
		BOUNCE_ATTACK_PREDICTED,
		SPECIAL_ATTACK_ARMED,
		SPECIAL_ATTACK,
		SPECIAL_ATTACK_PREDICTED,
		CRITICAL_HIT,
		PICKUP_COLLECTED,
		ALLY_ASSIST_1,
		ALLY_ASSIST_2,
		ALLY_ASSIST_3,
		PET_HIT,
		BOSS_ENTER,
		BOSS_DEATH,
		ENEMY_HIT,
		BOSS_HIT
	}

	public enum FocusMode
	{
		NONE,
		CHARACTER
	}

	public Transform m_rootTransform;

	/// <summary>
	/// Real seconds since the top layer became active, reset on every push, pop, set and clear;
	/// compared with sequenceDuration to auto-pop.
	/// </summary>
	private float m_timer = 0f;

	private Camera m_camera;
	/// <summary>
	/// Core layers by event, rebuilt on each Load; pets and pickups can carry their own layers that
	/// take precedence over these.
	/// </summary>
	private System.Collections.Generic.Dictionary<Event, CameraParams> m_params;
	/// <summary>
	/// Active layers; after Load the bottom is always the DEFAULT layer, and only the top drives
	/// zoom, pan, shake and sequence timing.
	/// </summary>
	private Stack<CameraParams> m_stack;
	/// <summary>
	/// Focus target for layers with CHARACTER focus; set when a pet activates and cleared when it
	/// stops, and attack and assist handlers ignore pets other than this one.
	/// </summary>
	private Character m_character;
	private Vector3 m_characterPixelOffset;

	private Vector3 m_initialPosition;
	private float m_initialSize;
	private float m_aspectFactor;

	/// <summary>
	/// SmoothDamp velocities carried between frames; push, pop and set reset the zoom velocity so
	/// each transition starts from rest, while the pan velocity is never reset.
	/// </summary>
	private Vector3 m_panSmoothVelocity;
	private float m_zoomSmoothingVelocity;

	/// <summary>
	/// Child of the root that carries only the shake offset, so shaking never feeds into the root
	/// position SmoothDamp works from.
	/// </summary>
	private Transform m_shakeTransform;
	/// <summary>
	/// Real seconds into the current shake; restarted only by layers that shake, so a shake below a
	/// non-shaking layer resumes where it left off once that layer pops.
	/// </summary>
	private float m_shakeTimer;

	private float m_transitionStartZoom;
	private Vector3 m_transitionStartPosition;
	private float m_transitionDuration;

	//---------------------------------------------------------------------------------------------------------------------
	// Instance
	//---------------------------------------------------------------------------------------------------------------------

	private static CameraManager m_instance = null;

	public static CameraManager Instance
	{
		get { return m_instance; }
	}

	//---------------------------------------------------------------------------------------------------------------------
	// Message
	//---------------------------------------------------------------------------------------------------------------------

	public void Awake()
	{
		// A second instance destroys its own GameObject so Instance keeps pointing at the first.
		if (m_instance != null)
		{
			Destroy(this.gameObject);
			return;
		}

		m_instance = this;
	}
	
	//---------------------------------------------------------------------------------------------------------------------

	public override void Init()
	{
		// Root transform
		m_camera = m_rootTransform.GetComponentInChildren<Camera>();

		// Shake transform
		m_shakeTransform = Utils.FindTransform(m_rootTransform, "ShakeTransform");

		// Calculate the initial zoom "factor" based on the camera aspect ratio
		m_aspectFactor = 0.5625f / m_camera.aspect;

		// Round
		if (Mathf.RoundToInt(m_aspectFactor * 1000f) == 1000)
		{
			// Values within 0.0005 of 1 snap to exactly 1: aspect 0.5625 (9:16) gives 1, while
			// aspect 0.5 gives 1.125, which RoundToInt turns into 1125, so it is kept.
			m_aspectFactor = 1f;
		}

		// Backup initial zoom and position
		m_initialSize = BASE_SIZE;
		// The size starts at BASE_SIZE regardless of aspect; each layer's zoom is later applied as
		// BASE_SIZE divided by its zoomFactor.
		m_camera.orthographicSize = m_initialSize;
		m_initialPosition = BASE_POSITION;

		// Load
		Load();

		// Set even when Load could not read the XML; the stack then stays null and LateUpdate does
		// nothing.
		m_initialized = true;
	}

	//---------------------------------------------------------------------------------------------------------------------

	[ContextMenu("Reload XML")]
	public void Load(string path = DEFAULT_PATH)
	{
		// Look for xml
		XmlDocument xml;

		// A missing or unreadable file leaves the previous table and stack untouched, including
		// null ones on the first load.
		try
		{
			xml = Utils.GetXMLDocument(path);
		}
		catch (System.Exception)
		{
			return;
		}

		// Load the params
		m_params = new System.Collections.Generic.Dictionary<Event, CameraParams>();

		foreach (XmlNode node in xml.SelectNodes("Camera/Params"))
		{
			CameraParams param = new CameraParams(node);

			// Dictionary.Add throws on a repeated event, and unknown event names parse as IDLE.
			// Two such nodes, or one of them plus an idle node, therefore leave Load midway with a
			// partly filled table and the old stack.
			m_params.Add(param.eventType, param);
		}

		// Add the default params if not already defined
		if (!m_params.ContainsKey(Event.DEFAULT))
		{
			// Fallback layer: 0.25 s transitions at zoom factor 1, priority 0, no focus, no shake
			// and no expiry.
			m_params.Add(Event.DEFAULT, new CameraParams(Event.DEFAULT, 0.25f, 1f));
		}

		// Push the default params to the bottom of the stack
		m_stack = new Stack<CameraParams>();

		// The stack is rebuilt, so reloading drops any active layers.
		m_stack.Push(m_params[Event.DEFAULT]);
	}

	//---------------------------------------------------------------------------------------------------------------------

	public void OnEnable()
	{
		// Listen to game events
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelEnded += OnLevelEnded;
		EventManager.OnLevelWaveEnded += OnLevelWaveEnded;

		EventManager.OnLevelTurnStarted += OnLevelTurnStarted;

		EventManager.OnPetActivated += OnPetActivated;
		EventManager.OnPetSpecialAttackArmed += OnPetSpecialAttackArmed;
		EventManager.OnPetLaunched += OnPetLaunched;
		EventManager.OnPetStopped += OnPetStopped;
		EventManager.OnPetAllyAssist += OnPetAllyAssist;
		EventManager.OnPetAttacked += OnPetAttacked;
		EventManager.OnPetAttackedPredicted += OnPetAttackedPredicted;
		EventManager.OnPetHit += OnPetHit;

		EventManager.OnPickupCollected += OnPickupCollected;

		EventManager.OnEnemyEntered += OnEnemyEntered;
		EventManager.OnEnemyDied += OnEnemyDied;
		EventManager.OnEnemyHit += OnEnemyHit;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public void OnDisable()
	{
		// Stop listening to game events
		EventManager.OnLevelStarted -= OnLevelStarted;
		// Each handler added in OnEnable is removed here, so a disabled manager receives no game
		// events.
		EventManager.OnLevelEnded -= OnLevelEnded;
		EventManager.OnLevelWaveEnded -= OnLevelWaveEnded;

		EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;

		EventManager.OnPetActivated -= OnPetActivated;
		EventManager.OnPetSpecialAttackArmed -= OnPetSpecialAttackArmed;
		EventManager.OnPetLaunched -= OnPetLaunched;
		EventManager.OnPetStopped -= OnPetStopped;
		EventManager.OnPetAllyAssist -= OnPetAllyAssist;
		EventManager.OnPetAttacked -= OnPetAttacked;
		EventManager.OnPetAttackedPredicted -= OnPetAttackedPredicted;
		EventManager.OnPetHit -= OnPetHit;

		EventManager.OnPickupCollected -= OnPickupCollected;

		EventManager.OnEnemyEntered -= OnEnemyEntered;
		EventManager.OnEnemyDied -= OnEnemyDied;
		EventManager.OnEnemyHit -= OnEnemyHit;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public void LateUpdate()
	{
		// Time scale
		if (Time.timeScale <= 0f || m_stack == null || m_stack.Count <= 0)
		{
			// Nothing moves while the time scale is zero or before a stack exists.
			return;
		}

		// Special case of the default aiming params (aim to prepare your shot)
		if (m_stack.Peek().eventType == Event.IDLE && Launcher.Instance.aiming)
		{
			// AIMING is layered over IDLE only while the launcher reports aiming, and it is popped
			// as soon as aiming stops. The push still obeys priority, so an AIMING layer ranked
			// below IDLE is never shown.
			PushParams(m_params[CameraManager.Event.AIMING]);
		}
		else if (m_stack.Peek().eventType == Event.AIMING && !Launcher.Instance.aiming)
		{
			PopParams();
		}

		// Zoom
		m_camera.orthographicSize = Mathf.SmoothDamp(m_camera.orthographicSize, m_initialSize / m_stack.Peek().zoomFactor, ref m_zoomSmoothingVelocity, m_stack.Peek().transitionDuration);

		// Target position
		Vector3 targetPosition = m_character != null && m_stack.Peek().focusMode != FocusMode.NONE ? m_character.transform.position : m_initialPosition;

		// Transitioning or panning?
		float panSmoothing = Mathf.Approximately(GetCurrentZoomFactor(), m_stack.Peek().zoomFactor) ? m_stack.Peek().panSmoothing : m_stack.Peek().transitionDuration;

		// Position
		Vector3 position = Vector3.SmoothDamp(m_rootTransform.position, targetPosition, ref m_panSmoothVelocity, panSmoothing);
		// Zoom eases toward BASE_SIZE divided by the top zoomFactor, so a factor of 2 targets size
		// 3.75. Pan follows the top layer's transitionDuration until the zoom factor has arrived,
		// then its panSmoothing. Depth is forced back to BASE_POSITION's z.
		position.z = m_initialPosition.z;
		m_rootTransform.position = position;

		// Clamp position to keep the entire window onscreen
		ClampPosition();

		// Shake
		Shake();

		// Reset params
		m_timer += Time.unscaledDeltaTime;

		// Only layers with a positive sequenceDuration expire, and never the bottom one; a layer
		// at the default of -1 stays until replaced, cleared or, for AIMING, popped. The timer
		// runs on unscaled time, so slow motion does not stretch a sequence. Popping restarts the
		// timer, so the layer beneath then gets its full duration again.
		if (m_stack.Peek().sequenceDuration > 0f && m_timer > m_stack.Peek().sequenceDuration && m_stack.Count > 1)
		{
			PopParams();
		}
	}

	//---------------------------------------------------------------------------------------------------------------------
	// Utils
	//---------------------------------------------------------------------------------------------------------------------

	public static Event ParseEvent(string s)
	{
		// Names are compared after Utils.NormalizedString against lowercase forms without
		// separators; any unrecognised name yields IDLE, not DEFAULT.
		switch (Utils.NormalizedString(s))
		{
		case "default":
			return Event.DEFAULT;

		case "idle":
			return Event.IDLE;

		case "aiming":
			return Event.AIMING;

		case "flight":
			return Event.FLIGHT;

		case "bounceattack":
			return Event.BOUNCE_ATTACK;

		case "bounceattackpredicted":
			return Event.BOUNCE_ATTACK_PREDICTED;

		case "specialattack":
			return Event.SPECIAL_ATTACK;

		case "specialattackpredicted":
			return Event.SPECIAL_ATTACK_PREDICTED;

		case "specialattackarmed":
			return Event.SPECIAL_ATTACK_ARMED;

		case "criticalhit":
			return Event.CRITICAL_HIT;

		case "pickupcollected":
			return Event.PICKUP_COLLECTED;

		case "allyassist1":
			return Event.ALLY_ASSIST_1;

		case "allyassist2":
			return Event.ALLY_ASSIST_2;

		case "allyassist3":
			return Event.ALLY_ASSIST_3;

		case "pethit":
			return Event.PET_HIT;

		case "bossenter":
			return Event.BOSS_ENTER;

		case "bossdeath":
			return Event.BOSS_DEATH;

		case "enemyhit":
			return Event.ENEMY_HIT;

		case "bosshit":
			return Event.BOSS_HIT;

		default:
			return Event.IDLE;
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	public static FocusMode ParseFocusMode(string s)
	{
		// Null or empty input, like any unrecognised name, means no focus.
		if (string.IsNullOrEmpty(s))
		{
			return FocusMode.NONE;
		}

		switch (Utils.NormalizedString(s))
		{
		case "none":
			return FocusMode.NONE;

		case "character":
			return FocusMode.CHARACTER;

		default:
			return FocusMode.NONE;
		}
	}

	//---------------------------------------------------------------------------------------------------------------------
	// Callbacks
	//---------------------------------------------------------------------------------------------------------------------

	private void OnLevelStarted(Level level)
	{
		// Each level starts from the DEFAULT layer alone.
		ClearParams();
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnLevelEnded(Level level)
	{
		
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPetSpecialAttackArmed(Pet pet)
	{
		// Restore
		if (!m_params.ContainsKey(Event.SPECIAL_ATTACK_ARMED) || m_params[Event.SPECIAL_ATTACK_ARMED] == null)
		{
			return;
		}

		// Pushed on top of whatever is showing, subject to priority.
		PushParams(m_params[Event.SPECIAL_ATTACK_ARMED]);
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPetActivated(Pet pet)
	{
		// Auto use the idle pet's character as a camera focus target
		m_character = pet;

		// Restore
		if (!m_params.ContainsKey(Event.IDLE) || m_params[Event.IDLE] == null)
		{
			// Without a configured IDLE layer the stack falls back to DEFAULT, but the pet stays
			// the focus target.
			ClearParams();

			return;
		}

		// SetParams replaces the whole stack with DEFAULT plus IDLE, unless IDLE ranks below the
		// current top, in which case nothing changes.
		SetParams(m_params[Event.IDLE]);
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPetLaunched(Pet pet)
	{
		// Restore
		if (!m_params.ContainsKey(Event.FLIGHT) || m_params[Event.FLIGHT] == null)
		{
			ClearParams();
			return;
		}

		// Launch likewise swaps the stack for DEFAULT plus FLIGHT, or DEFAULT alone when no FLIGHT
		// layer is configured.
		SetParams(m_params[Event.FLIGHT]);
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPetStopped(Pet pet)
	{
		// Restore
		ClearParams();

		// Stop camera focus target as well
		m_character = null;
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPetAttacked(Pet pet, bool special, bool piercing, int comboCount)
	{
		// Only effective if the pet is the one currently attacking
		if (pet != m_character)
		{
			// Attacks by any pet other than the focus target leave the camera alone.
			return;
		}

		// Attack
		if (special)
		{
			if (pet.cameraParams != null && pet.cameraParams.ContainsKey(Event.SPECIAL_ATTACK) && pet.cameraParams[Event.SPECIAL_ATTACK] != null)
			{
				// A layer's count caps the combo length it reacts to: with count 3, combos 1 to 3
				// push it and the 4th does not, while a count of 0 or less means every combo. If
				// the pet has its own layer but the combo exceeds its count, the core layer is not
				// tried.
				if (comboCount <= pet.cameraParams[Event.SPECIAL_ATTACK].count || pet.cameraParams[Event.SPECIAL_ATTACK].count <= 0)
				{
					PushParams(pet.cameraParams[Event.SPECIAL_ATTACK]);
				}
			}
			else
			{
				// Fallback onto the core special attack zoom when the pet doesn't scecify one
				if (m_params.ContainsKey(Event.SPECIAL_ATTACK) && m_params[Event.SPECIAL_ATTACK] != null)
				{
					// The core layer is used only when the pet defines none for this event, and
					// the same count rule applies.
					if (comboCount <= m_params[Event.SPECIAL_ATTACK].count || m_params[Event.SPECIAL_ATTACK].count <= 0)
					{
						PushParams(m_params[Event.SPECIAL_ATTACK]);
					}
				}
			}
		}
		// Bounce
		else
		{
			if (pet.cameraParams != null && pet.cameraParams.ContainsKey(Event.BOUNCE_ATTACK) && pet.cameraParams[Event.BOUNCE_ATTACK] != null)
			{
				if (comboCount <= pet.cameraParams[Event.BOUNCE_ATTACK].count || pet.cameraParams[Event.BOUNCE_ATTACK].count <= 0)
				{
					PushParams(pet.cameraParams[Event.BOUNCE_ATTACK]);
				}
			}
			else
			{
				// Fallback onto the core bounce attack zoom when the pet doesn't scecify one
				if (m_params.ContainsKey(Event.BOUNCE_ATTACK) && m_params[Event.BOUNCE_ATTACK] != null)
				{
					if (comboCount <= m_params[Event.BOUNCE_ATTACK].count || m_params[Event.BOUNCE_ATTACK].count <= 0)
					{
						PushParams(m_params[Event.BOUNCE_ATTACK]);
					}
				}
			}
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPetAttackedPredicted(Pet pet, bool special, int comboCount)
	{
		// Only effective if the pet is the one currently attacking
		if (pet != m_character)
		{
			return;
		}

		// Attack
		if (special)
		{
			// Uses the same pet-first, count-capped selection as OnPetAttacked, but with the
			// predicted-attack layers.
			if (pet.cameraParams != null && pet.cameraParams.ContainsKey(Event.SPECIAL_ATTACK_PREDICTED) && pet.cameraParams[Event.SPECIAL_ATTACK_PREDICTED] != null)
			{
				if (comboCount <= pet.cameraParams[Event.SPECIAL_ATTACK_PREDICTED].count || pet.cameraParams[Event.SPECIAL_ATTACK_PREDICTED].count <= 0)
				{
					PushParams(pet.cameraParams[Event.SPECIAL_ATTACK_PREDICTED]);
				}
			}
			else
			{
				// Fallback onto the core special attack zoom when the pet doesn't scecify one
				if (m_params.ContainsKey(Event.SPECIAL_ATTACK_PREDICTED) && m_params[Event.SPECIAL_ATTACK_PREDICTED] != null)
				{
					if (comboCount <= m_params[Event.SPECIAL_ATTACK_PREDICTED].count || m_params[Event.SPECIAL_ATTACK_PREDICTED].count <= 0)
					{
						PushParams(m_params[Event.SPECIAL_ATTACK_PREDICTED]);
					}
				}
			}
		}
		// Bounce
		else
		{
			if (pet.cameraParams != null && pet.cameraParams.ContainsKey(Event.BOUNCE_ATTACK_PREDICTED) && pet.cameraParams[Event.BOUNCE_ATTACK_PREDICTED] != null)
			{
				if (comboCount <= pet.cameraParams[Event.BOUNCE_ATTACK_PREDICTED].count || pet.cameraParams[Event.BOUNCE_ATTACK_PREDICTED].count <= 0)
				{
					PushParams(pet.cameraParams[Event.BOUNCE_ATTACK_PREDICTED]);
				}
			}
			else
			{
				// Fallback onto the core bounce attack zoom when the pet doesn't scecify one
				if (m_params.ContainsKey(Event.BOUNCE_ATTACK_PREDICTED) && m_params[Event.BOUNCE_ATTACK_PREDICTED] != null)
				{
					if (comboCount <= m_params[Event.BOUNCE_ATTACK_PREDICTED].count || m_params[Event.BOUNCE_ATTACK_PREDICTED].count <= 0)
					{
						PushParams(m_params[Event.BOUNCE_ATTACK_PREDICTED]);
					}
				}
			}
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPetAllyAssist(Pet pet, Pet ally, int count, int mana)
	{
		// Only effective if the the active pet is receiving the ally assist bonus
		if (pet != m_character)
		{
			return;
		}

		// Only assist counts 1 to 3 have layers; any other count pushes nothing.
		if (count == 1 && m_params.ContainsKey(Event.ALLY_ASSIST_1) && m_params[Event.ALLY_ASSIST_1] != null)
		{
			PushParams(m_params[Event.ALLY_ASSIST_1]);
		}
		else if (count == 2 && m_params.ContainsKey(Event.ALLY_ASSIST_2) && m_params[Event.ALLY_ASSIST_2] != null)
		{
			PushParams(m_params[Event.ALLY_ASSIST_2]);
		}
		else if (count == 3 && m_params.ContainsKey(Event.ALLY_ASSIST_3) && m_params[Event.ALLY_ASSIST_3] != null)
		{
			PushParams(m_params[Event.ALLY_ASSIST_3]);
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPetHit(Pet pet, Character attacker, float damage, float elementalDamageModifier, float leaderSkillDamageModifier)
	{
		// Unlike the attack handlers, any pet being hit triggers this layer, not only the focus
		// target.
		if (!m_params.ContainsKey(Event.PET_HIT) || m_params[Event.PET_HIT] == null)
		{
			return;
		}

		PushParams(m_params[Event.PET_HIT]);
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnPickupCollected(Pickup pickup, Pet pet)
	{
		// Check item-specific params
		if (pickup != null && pickup.cameraParams != null)
		{
			// A pickup's own layer takes precedence; the core PICKUP_COLLECTED layer is used only
			// when the pickup or its layer is null.
			PushParams(pickup.cameraParams);
		}

		// Fallback on generic params
		else if (m_params.ContainsKey(Event.PICKUP_COLLECTED) && m_params[Event.PICKUP_COLLECTED] != null)
		{
			PushParams(m_params[Event.PICKUP_COLLECTED]);
		}
	}
	//---------------------------------------------------------------------------------------------------------------------

	private void OnEnemyEntered(Enemy enemy, bool boss)
	{
		// Boss
		if (!boss || !m_params.ContainsKey(Event.BOSS_ENTER) || m_params[Event.BOSS_ENTER] == null)
		{
			// Only boss arrivals move the camera.
			return;
		}

		PushParams(m_params[Event.BOSS_ENTER]);
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnEnemyDied(Enemy enemy)
	{
		// Boss
		if (!enemy.isBoss || !m_params.ContainsKey(Event.BOSS_DEATH) || m_params[Event.BOSS_DEATH] == null)
		{
			// Only boss deaths move the camera.
			return;
		}

		PushParams(m_params[Event.BOSS_DEATH]);
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnEnemyHit(Enemy enemy, Character attacker, float damage, float elementalDamageModifier, float leaderSkillDamageModifier, float critiicalHitDamageModifier)
	{
		// Only effective if the an ally has hit the enemy
		if (attacker.side != Character.Side.PLAYER || enemy == null)
		{
			// Hits from enemy-side attackers, or on a null enemy, are ignored.
			return;
		}

		// Critical hit bonus
		if (critiicalHitDamageModifier > 1f && m_params.ContainsKey(Event.CRITICAL_HIT) && m_params[Event.CRITICAL_HIT] != null)
		{
			// A critical hit (modifier above 1) pushes only the CRITICAL_HIT layer and skips the
			// damage-scaled impact shake.
			PushParams(m_params[Event.CRITICAL_HIT]);

			return;
		}

		// Check for power impact
		if (!enemy.isBoss && (!m_params.ContainsKey(Event.ENEMY_HIT) || m_params[Event.ENEMY_HIT] == null))
		{
			return;
		}
		else if (enemy.isBoss && (!m_params.ContainsKey(Event.BOSS_HIT) || m_params[Event.BOSS_HIT] == null))
		{
			return;
		}

		// Bosses and regular enemies use separate impact layers; the checks just above ensure
		// whichever applies is configured.
		CameraParams cameraParams = enemy.isBoss ? m_params[Event.BOSS_HIT] : m_params[Event.ENEMY_HIT];

		// Maximum power reached below this impact threshold
		float factor = damage / enemy.initialHitPoints;

		float shakeModifier = 1f;

		if (cameraParams.damageCap > 0f)
		{
			// Shake scales with the share of the enemy's initial hit points dealt, reaching full
			// strength at damageCap. For example, 50 damage on 1000 HP is 0.05, which gives 0.5
			// with a cap of 0.1, while 200 damage gives 2 and clamps to 1. A cap of 0 or less
			// always shakes at full strength.
			shakeModifier = Mathf.Clamp01(factor / cameraParams.damageCap);
		}

		// The modifier is stored on the shared layer object, so it replaces the value from any
		// earlier push of the same layer.
		PushParams(cameraParams, shakeModifier);
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnLevelWaveEnded(Level level, int index)
	{
		// Wave ends and turn starts also reset the camera to DEFAULT alone.
		ClearParams();
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void OnLevelTurnStarted(Level level, Character.Side side, bool willPetAttack)
	{
		ClearParams();
	}

	//---------------------------------------------------------------------------------------------------------------------
	// Zoom
	//---------------------------------------------------------------------------------------------------------------------

	private float GetCurrentZoomFactor()
	{
		if (m_camera != null && m_initialSize > 0f)
		{
			// Ratio of base to current size, so size 3.75 gives a factor of 2; it falls back to 1
			// when there is no camera or no positive base size.
			return m_initialSize / m_camera.orthographicSize;
		}

		return 1f;
	}

	//---------------------------------------------------------------------------------------------------------------------
	// Shake
	//---------------------------------------------------------------------------------------------------------------------

	private void Shake()
	{
		if (m_stack.Peek().shakeIntensity <= 0f || m_shakeTimer >= m_stack.Peek().shakeDuration)
		{
			// With no shake on the top layer, or once its duration has elapsed, the offset returns
			// to rest.
			m_shakeTransform.localPosition = Vector3.zero;

			return;
		}

		m_shakeTimer = m_shakeTimer + Time.unscaledDeltaTime;
		// Amplitude scales with the current size so the shake covers the same share of the screen
		// at any zoom; at size 3.75 the world offset is halved.
		float factor = m_camera.orthographicSize / m_initialSize;

		// Each frame takes a random point in the unit disc and scales it by the eased amplitude.
		// Easing.Apply receives intensity times the layer's damage modifier, 0 as the other end,
		// and OUT_CUBIC over shakeDuration, measured in real time.
		m_shakeTransform.localPosition = (Vector3)UnityEngine.Random.insideUnitCircle * factor * Easing.Apply(m_stack.Peek().shakeIntensity * m_stack.Peek().shakeModifier, 0f, m_shakeTimer, m_stack.Peek().shakeDuration, EasingType.OUT_CUBIC);
	}

	//---------------------------------------------------------------------------------------------------------------------
	// Params
	//---------------------------------------------------------------------------------------------------------------------

	private Vector3 GetPixelOffset(Vector3 pos)
	{
		// Screen-space offset from the given world point to the rig position, with depth dropped.
		Vector3 delta = m_camera.WorldToScreenPoint(m_rootTransform.position) - m_camera.WorldToScreenPoint(pos);
		delta.z = 0f;

		return delta;
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void PushParams(CameraParams p, float shakeModifier = 1f)
	{
		// Null layers, and layers ranked below the current top, are ignored; equal priority may
		// stack.
		if (p == null || m_stack == null || (m_stack.Count >= 1 && p.priority < m_stack.Peek().priority))
		{
			return;
		}

		p.shakeModifier = shakeModifier;

		m_stack.Push(p);

		// Zoom velocity and sequence timer restart for the new top. The shake timer restarts only
		// if this layer shakes, so a shake paused underneath resumes later.
		m_zoomSmoothingVelocity = 0f;
		m_timer = 0f;

		if (p.shakeIntensity > 0f)
		{
			m_shakeTimer = 0f;
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void SetParams(CameraParams p)
	{
		// Priority is checked only for a non-null layer; a null layer simply resets the stack to
		// DEFAULT.
		if (m_stack == null || (p != null && m_stack.Count >= 1 && p.priority < m_stack.Peek().priority))
		{
			return;
		}

		m_stack.Clear();
		m_stack.Push(m_params[Event.DEFAULT]);

		if (p != null)
		{
			m_stack.Push(p);
		}

		m_zoomSmoothingVelocity = 0f;
		m_timer = 0f;

		if (p != null && p.shakeIntensity > 0f)
		{
			m_shakeTimer = 0f;
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void ClearParams()
	{
		if (m_stack == null)
		{
			return;
		}

		m_stack.Clear();
		// Unlike push, set and pop, this keeps the zoom velocity, so an ongoing zoom carries its
		// momentum into the move back to DEFAULT.
		m_stack.Push(m_params[Event.DEFAULT]);

		m_timer = 0f;
		m_shakeTimer = 0f;
	}

	//---------------------------------------------------------------------------------------------------------------------

	private void PopParams()
	{
		// The bottom DEFAULT layer is never popped.
		if (m_stack == null || m_stack.Count <= 1)
		{
			return;
		}

		m_stack.Pop();

		m_timer = 0f;
		m_zoomSmoothingVelocity = 0f;
	}

	//---------------------------------------------------------------------------------------------------------------------
	// Clamping
	//---------------------------------------------------------------------------------------------------------------------

	private void ClampPosition()
	{
		// NGUI world corners of the camera view; entries 0 and 2 are opposite corners, so their x
		// distance is the visible width in world units.
		Vector3[] corner = NGUITools.GetWorldCorners(m_camera);

		Vector3 min = corner[0];
		Vector3 max = corner[2];

		float factor = UnityEngine.Mathf.Abs(max.x - min.x);

		Vector3 position = m_rootTransform.position;
		// Keeps both view edges within ±CLAMP_X, so with a visible width of 8 the centre is
		// clamped to -3..3. Only x is limited; y follows the target freely.
		position.x = Mathf.Clamp (position.x, -CLAMP_X + factor / 2f, CLAMP_X - factor / 2f);
		m_rootTransform.position = position;
	}

	//---------------------------------------------------------------------------------------------------------------------
}
//---------------------------------------------------------------------------------------------------------------------

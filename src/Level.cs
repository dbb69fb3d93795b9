/*
 * Runs one battle level as a per-frame state machine. Begin enters INITIAL, and Update then moves
 * between states when a STATE_DURATION time has passed or when pets, enemies, projectiles or the
 * fence stop animating. SetState does each state's entry work: spawning, attacks, analytics and
 * profile counters. Turns alternate between the player, who launches one pet per turn, and the
 * enemies, who make secondary then primary attacks, and waves advance through a fence-and-pan
 * transition until the last wave is cleared. All pets share one hit-point pool held here and
 * updated by the event handlers that OnEnable subscribes.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

/// <summary>
/// Scene singleton: Awake stores itself in m_instance, and Instance returns whichever Level woke
/// last. Awake must run before Begin, because SetState relies on the containers, stats and fence
/// that Awake finds.
/// </summary>
public class Level : MonoBehaviour {
	/// <summary>
	/// Number of team slots that SpawnPets scans. The number of pets actually spawned is further
	/// capped by the player's teamSize.
	/// </summary>
	public const int		MAX_TEAM_SIZE						= 4;

	public const float		WAVE_TRANSITION_PRE_DELAY_DURATION	= 0.25f;
	public const float		WAVE_TRANSITION_DURATION			= 1.0f;
	/// <summary>
	/// Spacing between consecutive enemy attacks. Both attacking states compare m_timer with this
	/// value instead of with STATE_DURATION, which holds 0 for them.
	/// </summary>
	public const float		ENEMY_ATTACK_INTERVAL				= 0.25f;
	/// <summary>
	/// Per-pet stagger for the wave-transition animation. Pet i starts after i times this value, so
	/// pet 3 starts after 0.75 seconds.
	/// </summary>
	public const float		PET_WAVE_TRANSITION_ANIMATION_INTERVAL = 0.25f;


	/// <summary>
	/// Sound event stopped on entry to INITIAL and to DONE, targeted at this game object.
	/// </summary>
	private const string	INGAME_SOUNDS_ID					= "Sound/SFX/Ingame";
	private const string	WAVE_TRANSITION_SOUND_ID			= "Sound/SFX/Ingame/WaveTransition";


	/// <summary>
	/// The underlying values run 0 to 6 in this order. ParseDifficulty is the string-to-value
	/// mapping.
	/// </summary>
	public enum Difficulty { VERY_EASY = 0, EASY, MEDIUM, HARD, VERY_HARD, GODLIKE, IMPOSSIBLE }
	public enum RandomMode { NONE = 0, ALWAYS, ONCE }

	/// <summary>
	/// The order of these values must match STATE_DURATION, because durations are looked up by
	/// (int)m_state.
	/// </summary>
	private enum State {
		NONE = 0,
		INITIAL,
		INTRO,
		ENEMIES_APPEARING,
		BOSS_INTRO,
		CORRECTING_POSITIONS,
		GENERATING_PICKUPS,
		PLAYER_TURN_INTRO,
		PLAYER_TURN_UPDATING_COUNTERS,
		PLAYER_TURN_APPLYING_LEADER_SKILL_MANA_BONUS,
		PLAYER_TURN_APPLYING_LEADER_SKILL_HEAL,
		PLAYER_TURN_WAITING_FOR_INPUT,
		PLAYER_TURN_FLYING,
		PLAYER_TURN_CORRECTING_POSITIONS,
		PLAYER_TURN_FLYING_DELAY,
		APPLYING_DAMAGE_TO_ENEMIES,
		ENEMY_TURN_INTRO,
		ENEMY_TURN_ATTACKING_SECONDARY,
		ENEMY_TURN_ATTACKING_SECONDARY_DELAY,
		ENEMY_TURN_UPDATING_COUNTERS,
		ENEMY_TURN_SIGNALING,
		ENEMY_TURN_ATTACKING_PRIMARY,
		ENEMY_TURN_ATTACKING_PRIMARY_DELAY,
		APPLYING_DAMAGE_TO_PLAYER,
		WAVE_TRANSITION_PRE_DELAY,
		WAVE_TRANSITION_FENCE_DISAPPEARING,
		WAVE_TRANSITION_PANNING,
		WAVE_TRANSITION_FENCE_APPEARING,
		WAVE_TRANSITION_POST_DELAY,
		REVIVING,
		REVIVING_DELAY,
		BOSS_DEATH_DELAY,
		OUTRO_VICTORY,
		OUTRO_DEFEAT,
		DONE
	}


	/// <summary>
	/// Holds one entry per State value, in declaration order. Inserting a state without inserting
	/// an entry here shifts every later duration by one. An entry only matters for states whose
	/// Update branch compares m_timer with it; states that wait on animations or input ignore it.
	/// </summary>
	static readonly float[]	STATE_DURATION	= {
		0.0f,	// NONE
		0.0f,	// INITIAL
		2.0f,	// INTRO
		1.0f,	// ENEMIES_APPEARING
		0.5f,	// BOSS_INTRO
		0.0f,	// CORRECTING_POSITIONS
		0.15f,	// GENERATING_PICKUPS
		0.0f,	// PLAYER_TURN_INTRO
		0.1f,	// PLAYER_TURN_UPDATING_COUNTERS
		0.1f,	// PLAYER_TURN_APPLYING_LEADER_SKILL_MANA_BONUS
		0.1f,	// PLAYER_TURN_APPLYING_LEADER_SKILL_HEAL
		0.0f,	// PLAYER_TURN_WAITING_FOR_INPUT
		0.0f,	// PLAYER_TURN_FLYING
		0.0f,	// PLAYER_TURN_CORRECTING_POSITIONS
		0.25f,	// PLAYER_TURN_FLYING_DELAY
		0.15f,	// APPLYING_DAMAGE_TO_ENEMIES
		0.1f,	// ENEMY_TURN_INTRO
		0.0f,	// ENEMY_TURN_ATTACKING_SECONDARY
		0.5f,	// ENEMY_TURN_ATTACKING_SECONDARY_DELAY
		1.5f,	// ENEMY_TURN_UPDATING_COUNTERS
		0.5f,	// ENEMY_TURN_SIGNALING
		0.0f,	// ENEMY_TURN_ATTACKING_PRIMARY
		0.1f,	// ENEMY_TURN_ATTACKING_PRIMARY_DELAY
		0.05f,	// APPLYING_DAMAGE_TO_PLAYER
		0.25f,	// WAVE_TRANSITION_PRE_DELAY
		0.0f,	// WAVE_TRANSITION_FENCE_DISAPPEARING
		1.0f,	// WAVE_TRANSITION_PANNING
		0.0f,	// WAVE_TRANSITION_FENCE_APPEARING
		0.2f,	// WAVE_TRANSITION_POST_DELAY
		0.0f,	// REVIVING
		0.5f,	// REVIVING_DELAY
		3.5f,	// BOSS_DEATH_DELAY
		1.0f,	// OUTRO_VICTORY
		1.0f,	// OUTRO_DEFEAT
		0.0f	// DONE
	};

	/// <summary>
	/// Change this only through SetState, which also zeroes m_timer and runs the entry actions for
	/// the new state.
	/// </summary>
	State									m_state;
	/// <summary>
	/// Seconds since the last SetState. Update adds Time.deltaTime before it evaluates any
	/// transition, so a state's first check happens one frame after entry.
	/// </summary>
	float									m_timer;

	/// <summary>
	/// Created on INITIAL entry and set to null on DONE. Its order follows the filled team slots,
	/// and the player turn cycles through it by index.
	/// </summary>
	Pet[]									m_pets;
	/// <summary>
	/// Replaced on every wave by SpawnEnemies. Dead enemies stay in the array, which is why most
	/// loops check currentHitPoints.
	/// </summary>
	Enemy[]									m_enemies;

	Transform								m_petsContainer;
	Transform								m_enemiesContainer;
	Transform								m_pickupsContainer;

	/// <summary>
	/// Counts turns of both sides. With strict alternation the player's n-th turn sees 2n-1, so the
	/// leader-skill calls' m_turnCounter / 2 gives n-1 (turn 3: 5 / 2 = 2). The "&gt; 1" checks
	/// skip only the very first turn of the level.
	/// </summary>
	int										m_turnCounter;

	Character.Side							m_currentSide;
	/// <summary>
	/// Set to -1 on INITIAL entry. ENEMIES_APPEARING entry increments it before spawning, so the
	/// first wave is index 0.
	/// </summary>
	int										m_currentWaveIndex;
	/// <summary>
	/// Set to -1 on INITIAL entry. NextTurn advances it cyclically, so with three pets it runs 0,
	/// 1, 2, 0.
	/// </summary>
	int										m_currentPetIndex;
	/// <summary>
	/// Cursor over m_enemies for the attacking states. A value of m_enemies.Length means every
	/// attacker has been visited.
	/// </summary>
	int										m_currentEnemyIndex;
	/// <summary>
	/// Cursor over m_pets while positions are corrected one pet at a time.
	/// </summary>
	int										m_currentCorrectingPetIndex;

	/// <summary>
	/// Sum of the spawned pets' initialHitPoints. This is the upper bound that every heal is
	/// clamped to.
	/// </summary>
	float									m_initialHitPoints;
	/// <summary>
	/// Shared pool for the whole team. OnPetHit clamps it at 0, and heals clamp it at
	/// m_initialHitPoints.
	/// </summary>
	float									m_currentHitPoints;

	/// <summary>
	/// Computed on INITIAL entry and always at least 1.0. See the INITIAL branch of SetState for
	/// the formula.
	/// </summary>
	float									m_powerRatingDifficultyModifier;

	/// <summary>
	/// Damage the team took during the current enemy turn. Reset on ENEMY_TURN_INTRO entry, and a
	/// value of 0 skips the player-damage wait.
	/// </summary>
	float									m_lastPlayerDamage;
	/// <summary>
	/// Enemy damage dealt since the last launch, reset on PLAYER_TURN_FLYING entry. While it is 0,
	/// APPLYING_DAMAGE_TO_ENEMIES is skipped, no pickups are generated and special-attack counters
	/// do not advance.
	/// </summary>
	float									m_lastLaunchEnemyDamage;
	int										m_launchCount;

	/// <summary>
	/// Number of waves flagged as boss waves, counted by InitBossStats.
	/// </summary>
	int										m_totalBossWaves;
	/// <summary>
	/// Zero-based index of the current boss wave, starting at -1. With three boss waves, the last
	/// boss wave has index 2, equal to m_totalBossWaves-1.
	/// </summary>
	int										m_currentBossWave;
	/// <summary>
	/// The hit points of all bosses in the wave are pooled. Damage to any boss lowers this shared
	/// pool rather than a single boss.
	/// </summary>
	float									m_bossesInitialHitPoints;
	float									m_bossesCurrentHitPoints;

	LevelStats								m_stats;

	Fence									m_fence;

	static Level							m_instance;


	static public Level	Instance {
		get { return m_instance; }
	}

	public string id {
		get { return LevelManager.Instance.currentLevel.id; }
	}

	public Character.Side currentSide {
		get { return m_currentSide; }
	}

	public int currentWave {
		get { return m_currentWaveIndex; }
	}

	public int totalWaves {
		// Returns 0 when no level is loaded, so "wave >= totalWaves - 1" checks then treat any
		// index of -1 or more as the final wave.
		get { return LevelManager.Instance.currentLevel == null ? 0 : LevelManager.Instance.currentLevel.totalWaves; }
	}

	public float initialHitPoints {
		get { return m_initialHitPoints; }
	}

	public float currentHitPoints {
		get { return m_currentHitPoints; }
	}

	public float powerRatingDifficultyModifier {
		get { return m_powerRatingDifficultyModifier; }
	}

	public Pet[] pets {
		get { return m_pets; }
	}

	public Enemy[] enemies {
		get { return m_enemies; }
	}

	public Pet currentPet {
		// Returns null before the first player turn, while the index is still -1.
		get { return m_currentPetIndex < 0 ? null : m_pets[m_currentPetIndex]; }
	}

	public int currentPetIndex {
		get { return m_currentPetIndex; }
	}

	public LevelStats stats {
		get { return m_stats; }
	}

	public int totalBossWaves {
		get { return m_totalBossWaves; }
	}

	public int currentBossWave {
		get { return m_currentBossWave; }
	}

	public float bossesInitialHitPoints {
		get { return m_bossesInitialHitPoints; }
	}

	public float bossesCurrentHitPoints {
		get { return m_bossesCurrentHitPoints; }
	}

	public Transform pickupsContainer {
		get { return m_pickupsContainer; }
	}


	/// <summary>
	/// Matches after Utils.NormalizedString, against lowercase keys without separators. Null, empty
	/// or unmatched input all yield EASY.
	/// </summary>
	static public Difficulty ParseDifficulty(string s) {
		if (string.IsNullOrEmpty(s)) {
			return Difficulty.EASY;
		}

		switch(Utils.NormalizedString(s)) {
		case "veryeasy":	return Difficulty.VERY_EASY;
		case "easy":		return Difficulty.EASY;
		case "medium":		return Difficulty.MEDIUM;
		case "hard":		return Difficulty.HARD;
		case "veryhard":	return Difficulty.VERY_HARD;
		case "godlike":		return Difficulty.GODLIKE;
		case "impossible":	return Difficulty.IMPOSSIBLE;
		default:			return Difficulty.EASY;
		}
	}

	/// <summary>
	/// Null, empty or unmatched input all yield NONE.
	/// </summary>
	static public RandomMode ParseRandomMode(string s) {
		if (string.IsNullOrEmpty(s)) {
			return RandomMode.NONE;
		}

		switch(Utils.NormalizedString(s)) {
		case "none":		return RandomMode.NONE;
		case "always":		return RandomMode.ALWAYS;
		case "once":		return RandomMode.ONCE;
		default:			return RandomMode.NONE;
		}
	}


	/// <summary>
	/// Looks up child transforms by the names Pets, Enemies and Pickups. Spawned pets, enemies and
	/// pickups are parented under these.
	/// </summary>
	public void Awake() {
		m_instance = this;

		m_petsContainer = Utils.FindTransform(transform, "Pets");
		m_enemiesContainer = Utils.FindTransform(transform, "Enemies");
		m_pickupsContainer = Utils.FindTransform(transform, "Pickups");

		m_stats = new LevelStats();

		m_fence = GetComponentInChildren<Fence>();
	}

	/// <summary>
	/// The fence is initialised in Start, after every Awake has run, and before Begin can make it
	/// appear.
	/// </summary>
	public void Start() {
		m_fence.Init();
	}

	/// <summary>
	/// Subscriptions are paired one-for-one with OnDisable, so a disabled level stops reacting to
	/// hits, heals, deaths and pickups.
	/// </summary>
	public void OnEnable() {
		EventManager.OnPetHit += OnPetHit;
		EventManager.OnPetHealed += OnPetHealed;
		EventManager.OnEnemyHit += OnEnemyHit;
		EventManager.OnEnemyDied += OnEnemyDied;
		EventManager.OnPickupCollected += OnPickupCollected;
	}

	public void OnDisable() {
		EventManager.OnPetHit -= OnPetHit;
		EventManager.OnPetHealed -= OnPetHealed;
		EventManager.OnEnemyHit -= OnEnemyHit;
		EventManager.OnEnemyDied -= OnEnemyDied;
		EventManager.OnPickupCollected -= OnPickupCollected;
	}

	/// <summary>
	/// Duration keeps accumulating in every state, including NONE and DONE, until the stats are
	/// reset on INITIAL entry.
	/// </summary>
	public void Update() {
		m_timer += Time.deltaTime;
		m_stats.duration += Time.deltaTime;

		switch(m_state) {
		case State.NONE:
			break;

		// INITIAL entry has already done all setup, so INTRO starts on the next frame.
		case State.INITIAL:
			SetState(State.INTRO);
			break;

		case State.INTRO:
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				EventManager.RaiseOnLevelIntroEnded(this);
				SetState(State.ENEMIES_APPEARING);
			}
			break;

		case State.ENEMIES_APPEARING:
			// Waits for both the 1-second minimum and the end of every enemy's appearance
			// animation.
			if (!AreEnemiesAnimating() && m_timer >= STATE_DURATION[(int)m_state]) {
				m_currentCorrectingPetIndex = 0;
				SetState(State.CORRECTING_POSITIONS);
			}
			break;

		case State.BOSS_INTRO:
			// After the boss intro, the wave itself is spawned by ENEMIES_APPEARING entry.
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.ENEMIES_APPEARING);
			}
			break;

		case State.CORRECTING_POSITIONS:
			// SetState's entry scan stops on the first pet whose CorrectPosition returned true.
			// Update waits for that pet's correcting flag to clear, then moves the cursor on and
			// re-enters the state to continue the scan.
			if (m_currentCorrectingPetIndex < m_pets.Length) {
				if (!m_pets[m_currentCorrectingPetIndex].correcting) {
					m_currentCorrectingPetIndex++;
					SetState(State.CORRECTING_POSITIONS);
				}
			}
			else {
				// Death is checked once all pets are in place. The pool may already be empty here,
				// for example after the enemy turn that ended the previous wave.
				if (IsPlayerDead()) {
					SetState(State.REVIVING);
				}
				else {
					SetState(State.GENERATING_PICKUPS);
				}
			}
			break;

		case State.GENERATING_PICKUPS:
			// This wait only happens if GeneratePickups spawned something. Otherwise the entry
			// action has already started the player turn.
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				NextTurn(Character.Side.PLAYER);
			}
			break;

		case State.PLAYER_TURN_INTRO:
			// Each of the next three states waits 0.1 seconds only when its entry action found
			// work to show. Otherwise the entry chains straight into the following state within
			// the same SetState call.
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.PLAYER_TURN_UPDATING_COUNTERS);
			}
			break;

		case State.PLAYER_TURN_UPDATING_COUNTERS:
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.PLAYER_TURN_APPLYING_LEADER_SKILL_MANA_BONUS);
			}
			break;

		case State.PLAYER_TURN_APPLYING_LEADER_SKILL_MANA_BONUS:
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.PLAYER_TURN_APPLYING_LEADER_SKILL_HEAL);
			}
			break;

		case State.PLAYER_TURN_APPLYING_LEADER_SKILL_HEAL:
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.PLAYER_TURN_WAITING_FOR_INPUT);
			}
			break;

		case State.PLAYER_TURN_WAITING_FOR_INPUT:
			// Polled every frame while waiting, so the wave ends as soon as every enemy is at zero
			// hit points.
			if (AreEnemiesDead()) {
				if (m_currentWaveIndex >= this.totalWaves - 1) {
					SetState(State.OUTRO_VICTORY);
				}
				else {
					SetState(State.WAVE_TRANSITION_PRE_DELAY);
				}
			}

			// The launch is detected by polling the current pet's flying flag, which the Launcher
			// activated on entry to this state.
			if (m_currentPetIndex >= 0 && m_currentPetIndex < m_pets.Length && m_pets[m_currentPetIndex] != null && m_pets[m_currentPetIndex].flying) {
				SetState(State.PLAYER_TURN_FLYING);
			}
			break;

		case State.PLAYER_TURN_FLYING:
			// The turn ends only once the pet has landed and every projectile is gone. Listeners
			// are told before any position corrections start.
			if (!m_pets[m_currentPetIndex].flying && !ProjectileManager.Instance.AreProjectilesActive()) {
				m_currentCorrectingPetIndex = 0;
				EventManager.RaiseOnLevelTurnEnded(this, Character.Side.PLAYER);
				SetState(State.PLAYER_TURN_CORRECTING_POSITIONS);
			}
			break;

		case State.PLAYER_TURN_CORRECTING_POSITIONS:
			// Uses the same one-pet-at-a-time correction handshake as CORRECTING_POSITIONS.
			if (m_currentCorrectingPetIndex < m_pets.Length) {
				if (!m_pets[m_currentCorrectingPetIndex].correcting) {
					m_currentCorrectingPetIndex++;
					SetState(State.PLAYER_TURN_CORRECTING_POSITIONS);
				}
			}
			else {
				SetState(State.PLAYER_TURN_FLYING_DELAY);
			}
			break;

		case State.PLAYER_TURN_FLYING_DELAY:
			if (m_timer >= STATE_DURATION[(int)m_state] && !ProjectileManager.Instance.AreProjectilesActive()) {
				// A launch that hit nothing skips the damage-resolution state and hands the turn
				// directly to the enemies.
				if (m_lastLaunchEnemyDamage > 0) {
					SetState(State.APPLYING_DAMAGE_TO_ENEMIES);
				}
				else {
					NextTurn(Character.Side.ENEMY);
				}
			}
			break;

		case State.APPLYING_DAMAGE_TO_ENEMIES:
			// Waits for hit and death animations. Enemies killed on entry are then counted as
			// dead.
			if (!AreEnemiesAnimating() && m_timer >= STATE_DURATION[(int)m_state]) {
				if (AreEnemiesDead()) {
					// The final-wave test is index >= totalWaves - 1. With 3 waves, clearing index
					// 2 wins the level and clearing index 0 or 1 starts a transition.
					if (m_currentWaveIndex >= this.totalWaves - 1) {
						SetState(State.OUTRO_VICTORY);
					}
					else {
						SetState(State.WAVE_TRANSITION_PRE_DELAY);
					}
				}
				else {
					NextTurn(Character.Side.ENEMY);
				}
			}
			break;

		case State.ENEMY_TURN_INTRO:
			// If no enemy will attack, the 0.1-second intro is skipped immediately.
			if (m_timer >= STATE_DURATION[(int)m_state] || (!WillEnemiesAttackSecondary() && !WillEnemiesAttackPrimary())) {
				if (WillEnemiesAttackSecondary()) {
					SetState(State.ENEMY_TURN_ATTACKING_SECONDARY);
					// SetState zeroes m_timer, so this assignment after it is the one that takes
					// effect. The next Update then advances past the enemy attacked on entry
					// without waiting an interval.
					m_timer = ENEMY_ATTACK_INTERVAL;	// Start attacking right away!
				}
				else {
					SetState(State.ENEMY_TURN_UPDATING_COUNTERS);
				}
			}
			break;

		case State.ENEMY_TURN_ATTACKING_SECONDARY:
			if (m_timer >= ENEMY_ATTACK_INTERVAL) {
				// Each interval, the cursor skips ahead to the next enemy with
				// willAttackSecondary. Re-entering the state makes that enemy attack and restarts
				// the interval.
				if (m_currentEnemyIndex < m_enemies.Length) {
					do {
						m_currentEnemyIndex++;
					} while (m_currentEnemyIndex < m_enemies.Length && !m_enemies[m_currentEnemyIndex].willAttackSecondary);

					if (m_currentEnemyIndex < m_enemies.Length) {
						SetState(State.ENEMY_TURN_ATTACKING_SECONDARY);
					}
				}
				else {
					var animating = false;
					foreach (var enemy in m_enemies) {
						// Enemies at zero hit points that are still animating, such as a death
						// animation, do not hold up the turn.
						animating = animating || (enemy.animating && enemy.currentHitPoints > 0);
					}
					animating = animating || ProjectileManager.Instance.AreProjectilesActive();

					if (!animating) {
						SetState(State.ENEMY_TURN_ATTACKING_SECONDARY_DELAY);
					}
				}
			}
			break;

		case State.ENEMY_TURN_ATTACKING_SECONDARY_DELAY:
			// ENEMY_TURN_ATTACKING_SECONDARY_DELAY entry has reset the cursor to 0 so that primary
			// attacks scan from the start of the array.
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.ENEMY_TURN_UPDATING_COUNTERS);
			}
			break;

		case State.ENEMY_TURN_UPDATING_COUNTERS:
			// The 1.5-second counter animation is only waited out when some enemy will make a
			// primary attack.
			if (m_timer >= STATE_DURATION[(int)m_state] || !WillEnemiesAttackPrimary()) {
				SetState(State.ENEMY_TURN_SIGNALING);
			}
			break;

		case State.ENEMY_TURN_SIGNALING:
			// Entry to SIGNALING may already have jumped to ATTACKING_PRIMARY. This branch handles
			// the case where some enemy did signal.
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				if (WillEnemiesAttackPrimary()) {
					SetState(State.ENEMY_TURN_ATTACKING_PRIMARY);
				}
				else {
					SetState(State.APPLYING_DAMAGE_TO_PLAYER);
				}
			}
			break;

		case State.ENEMY_TURN_ATTACKING_PRIMARY:
			if (m_timer >= ENEMY_ATTACK_INTERVAL) {
				// Boss attack animations take a while, wait until the animation is over
				if (m_currentEnemyIndex < m_enemies.Length && m_enemies[m_currentEnemyIndex] != null && m_enemies[m_currentEnemyIndex].isBoss && m_enemies[m_currentEnemyIndex].animating) {
					break;
				}

				// Uses the same cursor walk as the secondary attacks, with willAttackPrimary as
				// the filter.
				if (m_currentEnemyIndex < m_enemies.Length) {
					do {
						m_currentEnemyIndex++;
					} while (m_currentEnemyIndex < m_enemies.Length && !m_enemies[m_currentEnemyIndex].willAttackPrimary);

					if (m_currentEnemyIndex < m_enemies.Length) {
						SetState(State.ENEMY_TURN_ATTACKING_PRIMARY);
					}
				}
				else {
					var animating = false;
					foreach (var enemy in m_enemies) {
						animating = animating || (enemy.animating && enemy.currentHitPoints > 0);
					}
					animating = animating || ProjectileManager.Instance.AreProjectilesActive();

					if (!animating) {
						SetState(State.ENEMY_TURN_ATTACKING_PRIMARY_DELAY);
					}
				}
			}
			break;

		case State.ENEMY_TURN_ATTACKING_PRIMARY_DELAY:
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.APPLYING_DAMAGE_TO_PLAYER);
			}
			break;

		case State.APPLYING_DAMAGE_TO_PLAYER:
			// Entry has already handled the no-damage and dead cases. This branch covers a team
			// that was damaged but is alive, after 0.05 seconds, and rechecks death.
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				if (IsPlayerDead()) {
					SetState(State.REVIVING);
				}
				else {
					SetState(State.GENERATING_PICKUPS);
				}
			}
			break;

		case State.WAVE_TRANSITION_PRE_DELAY:
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.WAVE_TRANSITION_FENCE_DISAPPEARING);
			}
			break;

		case State.WAVE_TRANSITION_FENCE_DISAPPEARING:
			if (!m_fence.animating) {
				SetState(State.WAVE_TRANSITION_PANNING);
			}
			break;

		case State.WAVE_TRANSITION_PANNING:
			// The pickups container is re-offset every frame of the pan. FENCE_APPEARING entry
			// returns it to zero.
			m_pickupsContainer.localPosition = new Vector3(0.0f, Arena.Instance.animationDistance, 0.0f);

			var pansNotEnded = false;
			// The pan ends only when no pet is still running its staggered transition animation.
			for (var i = 0; i < m_pets.Length; i++) {
				pansNotEnded = pansNotEnded || m_pets[i].animating;
			}

			if (!pansNotEnded) {
				SetState(State.WAVE_TRANSITION_FENCE_APPEARING);
				// The state is switched first, so listeners see FENCE_APPEARING. The index passed
				// is the upcoming wave, because the increment happens later on ENEMIES_APPEARING
				// entry.
				EventManager.RaiseOnLevelWaveTransitionPanningEnded(this, m_currentWaveIndex + 1);
			}
			break;

		case State.WAVE_TRANSITION_FENCE_APPEARING:
			if (!m_fence.animating) {
				SetState(State.WAVE_TRANSITION_POST_DELAY);
			}
			break;

		case State.WAVE_TRANSITION_POST_DELAY:
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				// m_currentWaveIndex still points at the finished wave, so +1 reads the wave about
				// to start.
				var nextWave = LevelManager.Instance.currentLevel.waves[m_currentWaveIndex + 1];
				if (nextWave.boss) {
					SetState(State.BOSS_INTRO);
				}
				else {
					SetState(State.ENEMIES_APPEARING);
				}
			}
			break;

		// The machine stays here until AcceptRevive or DeclineRevive is called.
		case State.REVIVING:
			break;

		case State.REVIVING_DELAY:
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				// Mana is refilled only once the "special-attack" progress gate is open. The level
				// then resumes through GENERATING_PICKUPS with a fresh player turn.
				if (ProgressGateManager.Instance.IsOpen("special-attack")) {
					FillMana();
				}
				SetState(State.GENERATING_PICKUPS);
			}
			break;

		case State.BOSS_DEATH_DELAY:
			// Entered from OnEnemyDied. After 3.5 seconds this always ends in victory.
			if (m_timer >= STATE_DURATION[(int)m_state]) {
				SetState(State.OUTRO_VICTORY);
			}
			break;

		// The outro states never leave by themselves. End moves them to DONE.
		case State.OUTRO_VICTORY:
			break;

		case State.OUTRO_DEFEAT:
			break;

		case State.DONE:
			break;
		}
	}

	/// <summary>
	/// Public entry point. All level setup happens in SetState's INITIAL branch, so Awake must
	/// already have run.
	/// </summary>
	public void Begin() {
		SetState(State.INITIAL);
	}

	/// <summary>
	/// With abort set, records the abort in the profile entry for the current mode, reports
	/// analytics, saves the profile and raises the aborted event. In every case it then enters
	/// DONE, which despawns everything.
	/// </summary>
	public void End(bool abort) {
		if (abort) {
			var timesAborted = 0;
			var timesPlayed = 0;

			switch(LevelManager.Instance.mode) {
			case LevelManager.Mode.CAMPAIGN:
				var campaignEntry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
				if (campaignEntry != null) {
					campaignEntry.abortCount++;
					timesAborted = campaignEntry.abortCount;
					timesPlayed = campaignEntry.winCount + campaignEntry.loseCount + campaignEntry.abortCount;
				}
				break;

			case LevelManager.Mode.SCHEDULED_EVENT:
				var scheduledEventsEntry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
				if (scheduledEventsEntry != null) {
					scheduledEventsEntry.abortCount++;
					timesAborted = scheduledEventsEntry.abortCount;
					timesPlayed = scheduledEventsEntry.winCount + scheduledEventsEntry.loseCount + scheduledEventsEntry.abortCount;
				}
				break;

			case LevelManager.Mode.SOLO_RAID:
				var soloRaidsEntry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
				if (soloRaidsEntry != null) {
					soloRaidsEntry.abortCount++;
					timesAborted = soloRaidsEntry.abortCount;
					timesPlayed = soloRaidsEntry.winCount + soloRaidsEntry.loseCount + soloRaidsEntry.abortCount;
				}
				break;
			}

			AnalyticsManager.Instance.Report(
				"level-aborted",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
					{ "waveNumber", (m_currentWaveIndex + 1).ToString() },
					{ "waveOriginalIndex", m_currentWaveIndex < 0 || m_currentWaveIndex >= this.totalWaves ? "1" : (LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].originalIndex + 1).ToString() },
					{ "isFinalWave", (m_currentWaveIndex >= this.totalWaves - 1).ToString() },
					{ "revivesUsed", m_stats.revives.ToString() },
					{ "duration", m_stats.duration.ToString() },
					{ "goldCollected", m_stats.goldCollected.ToString() }
				}
			);

			AnalyticsManager.Instance.Report(
				"level-ended",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
				}
			);

			// Of the profile counters this class increments, only the abort path saves the profile
			// here.
			Profile.Instance.Save();

			EventManager.RaiseOnLevelAborted(this);
		}
		SetState(State.DONE);
	}

	/// <summary>
	/// Caps at the pool's maximum, so healing 300 with 900 of 1000 left gives 1000.
	/// </summary>
	public void Heal(float hitPoints) {
		m_currentHitPoints = Mathf.Min(m_initialHitPoints, m_currentHitPoints + hitPoints);
	}

	/// <summary>
	/// Applies the leader skill's gold multiplier unless told not to, then rounds. For example, 9
	/// gold at 1.5 gives 13.5, which rounds to 14. The gold is added straight to the profile.
	/// </summary>
	public void AddGold(int count, bool applyMultiplier = true) {
		Profile.Instance.player.gold += Mathf.RoundToInt(count * (applyMultiplier ? m_stats.goldMultiplier : 1.0f));
	}

	/// <summary>
	/// Restores the full pool. On a free-revive level the first revive marks the free revive as
	/// used. The revives counter counts every revive, free ones included.
	/// </summary>
	public void AcceptRevive() {
		m_currentHitPoints = m_initialHitPoints;

		if (LevelManager.Instance.currentLevel.freeRevive && !m_stats.freeReviveUsed) {
			m_stats.freeReviveUsed = true;
		}

		m_stats.revives++;

		SetState(State.REVIVING_DELAY);
	}

	public void DeclineRevive() {
		SetState(State.OUTRO_DEFEAT);
	}

	/// <summary>
	/// A negative coordinate asks for an automatic free spot. Otherwise pos is read in normalized
	/// arena coordinates.
	/// </summary>
	public void SpawnPickup(string pickupID, Vector2 pos) {
		var localPos = Vector3.zero;
		if (pos.x < 0 || pos.y < 0) {
			localPos = GetFreePosition();
		}
		else {
			localPos = Arena.Instance.NormalizedToWorld(pos);
		}
		PickupManager.Instance.Spawn(pickupID, Pickup.Source.LEVEL, m_pickupsContainer, localPos);
	}

	/// <summary>
	/// The free revive adds one extra. With reviveCap 2 on a free-revive level: the first revive is
	/// free, and after 3 revives (3 - 1) &lt; 2 is false, so three are allowed in total. Without a
	/// free revive, two are allowed.
	/// </summary>
	public bool CanRevive() {
		if (LevelManager.Instance.currentLevel.freeRevive) {
			if (!m_stats.freeReviveUsed) {
				return true;
			}
			else {
				return ((Level.Instance.stats.revives - 1) < Profile.Instance.player.reviveCap);
			}
		}
		else {
			return (Level.Instance.stats.revives < Profile.Instance.player.reviveCap);
		}
	}

	public int GetRevivesLeft() {
		if (LevelManager.Instance.currentLevel.freeRevive) {
			// reviveCap + 1 on free-revive levels. For example, cap 2 with 1 revive used leaves 2.
			return Profile.Instance.player.reviveCap + 1 - Level.Instance.stats.revives;
		}
		else {
			return Profile.Instance.player.reviveCap - Level.Instance.stats.revives;
		}
	}

	/// <summary>
	/// With base cost B from config, paid revives cost B plus the number of earlier paid revives:
	/// B, then B+1, and so on. On free-revive levels the free one costs 0 and the -1 keeps the
	/// first paid one at B.
	/// </summary>
	public int GetReviveCost() {
		if (LevelManager.Instance.currentLevel.freeRevive && !m_stats.freeReviveUsed) {
			return 0;
		}
		if (LevelManager.Instance.currentLevel.freeRevive && m_stats.freeReviveUsed) {
			return m_stats.revives + Config.Instance.GetValue<int>("ReviveBaseCost") - 1;
		}
		else {
			return m_stats.revives + Config.Instance.GetValue<int>("ReviveBaseCost");
		}
	}

	/// <summary>
	/// Sets every pet's special-attack counter to its total, making every special attack ready at
	/// once.
	/// </summary>
	public void FillMana() {
		for (var i = 0; i < m_pets.Length; i++) {
			m_pets[i].specialAttackCounter = m_pets[i].specialAttackTotal;
		}
	}

	/// <summary>
	/// Both sides increment m_turnCounter. The flag passed with the turn-started event is always
	/// true for the player; for the enemy side it is true only when some living enemy is at most
	/// one turn from its primary attack.
	/// </summary>
	private void NextTurn(Character.Side side) {
		m_turnCounter++;

		m_currentSide = side;

		var secondaryAttack = false;
		if (side == Character.Side.PLAYER) {
			m_stats.totalTurns++;
			// Advances cyclically, so the first turn's -1 becomes 0.
			m_currentPetIndex = (m_currentPetIndex + 1) % m_pets.Length;
			secondaryAttack = true;

			SetState(State.PLAYER_TURN_INTRO);
		}
		else {
			m_currentEnemyIndex = 0;
			// Starts the enemy cursor at the first living enemy. It stays at m_enemies.Length if
			// none are alive.
			while (m_currentEnemyIndex < m_enemies.Length && m_enemies[m_currentEnemyIndex].currentHitPoints <= 0)  {
				m_currentEnemyIndex++;
			}

			foreach (var enemy in m_enemies) {
				// For example, primaryAttackTotal 3 with primaryAttackCounter 2 gives 1, which
				// sets the flag.
				if (enemy.currentHitPoints > 0 && enemy.primaryAttackTotal - enemy.primaryAttackCounter <= 1) {
					secondaryAttack = true;
					break;
				}
			}

			SetState(State.ENEMY_TURN_INTRO);
		}

		EventManager.RaiseOnLevelTurnStarted(this, side, secondaryAttack);
	}

	/// <summary>
	/// Zero hit points only count as death once the "lose-battle" progress gate is open. Before
	/// that, the level keeps going with an empty pool.
	/// </summary>
	private bool IsPlayerDead() {
		return m_currentHitPoints <= 0.0f && ProgressGateManager.Instance.IsOpen("lose-battle");
	}

	private bool AreEnemiesAnimating() {
		for (var i = 0; i < m_enemies.Length; i++) {
			if (m_enemies[i].animating) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// An empty enemy array counts as all dead.
	/// </summary>
	private bool AreEnemiesDead() {
		foreach (var enemy in m_enemies) {
			if (enemy.currentHitPoints > 0) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Only the flag is checked; hit points are not.
	/// </summary>
	private bool WillEnemiesAttackPrimary() {
		foreach (var enemy in m_enemies) {
			if (enemy.willAttackPrimary) {
				return true;
			}
		}
		return false;
	}

	private bool WillEnemiesAttackSecondary() {
		foreach (var enemy in m_enemies) {
			if (enemy.willAttackSecondary) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Solo raids use their own team, and every other mode uses the profile's current team.
	/// </summary>
	private void SpawnPets() {
		Team team = (LevelManager.Instance.mode == LevelManager.Mode.SOLO_RAID ? LevelManager.Instance.soloRaids.team : Profile.Instance.teams.currentTeam);

		var petIDs = new List<string>();
		var petSlotIndices = new List<int>();
		for (var i = 0; i < MAX_TEAM_SIZE; i++) {
			// Empty slots (-1) are skipped, and collecting stops at teamSize. With slots [5, -1,
			// 8, 2] and teamSize 3, pets come from slots 0, 2 and 3.
			if (team.GetSlotID(i) != -1 && petIDs.Count < Profile.Instance.player.teamSize) {
				petIDs.Add(Profile.Instance.roster.GetSlot(team.GetSlotID(i)).petID);
				// Records which slot each compacted pet came from, so per-pet slot data below
				// stays aligned despite gaps.
				petSlotIndices.Add(i);
			}
		}

		m_initialHitPoints = 0;
		m_pets = new Pet[petIDs.Count];
		for (var i = 0; i < m_pets.Length; i++) {
			var pos = Vector3.zero;
			// The first wave's pet properties are indexed by the compacted pet index, not by the
			// team slot.
			var wavePetProperties = LevelManager.Instance.currentLevel.waves[0].pets[i];

			// Without wave pet properties, fall back to the default initial position for this pet
			if (wavePetProperties == null) {
				pos = Arena.Instance.GetPetInitialPosition(i, m_pets.Length);
			}
			else {
				pos = Arena.Instance.NormalizedToWorld(wavePetProperties.pos);
			}

			// Per-pet data is read through the team slot that filled this entry of petIDs. The
			// leader skill always comes from slot 0.
			m_pets[i] = PetManager.Instance.Spawn(petIDs[i], Profile.Instance.roster.GetSlot(team.GetSlotID(petSlotIndices[i])).level, m_petsContainer, pos, LeaderSkillManager.Instance.GetSkill(Profile.Instance.roster.GetSlot(team.GetSlotID(0)), null, null), Profile.Instance.roster.GetSlot(team.GetSlotID(petSlotIndices[i])).criticalHitChance, Profile.Instance.roster.GetSlot(team.GetSlotID(petSlotIndices[i])).IsIntroBonusActive());
			if (m_pets[i].activeLeaderSkill != null) {
				// The skill is initialised with its owner and with the first pet as the leader.
				// For i = 0 these are the same pet.
				m_pets[i].activeLeaderSkill.Init(m_pets[i], m_pets[0]);
			}
			m_pets[i].Reset();

			m_initialHitPoints += m_pets[i].initialHitPoints;
		}
		m_currentHitPoints = m_initialHitPoints;
	}

	/// <summary>
	/// Builds the wave's enemies from the level data and pools the bosses' hit points.
	/// </summary>
	private void SpawnEnemies() {
		var waveProperties = LevelManager.Instance.currentLevel.waves[m_currentWaveIndex];

		// Advance the current boss wave
		if (waveProperties.boss) {
			// Starts from -1, so the first boss wave becomes 0.
			m_currentBossWave++;
		}

		m_enemies = new Enemy[waveProperties.enemies.Count];
		var currentBossIndex = 0;
		for (var i = 0; i < m_enemies.Length; i++) {
			var waveEnemyProperties = waveProperties.enemies[i];
			m_enemies[i] = EnemyManager.Instance.Spawn(waveEnemyProperties.id, m_enemiesContainer, Arena.Instance.NormalizedToWorld(waveEnemyProperties.pos));
			m_enemies[i].primaryAttackTotal = waveEnemyProperties.attackTotal;
			// Wraps the offset into the attack cycle. For example, an offset of 5 with a total of
			// 3 becomes 2.
			m_enemies[i].primaryAttackOffset = waveEnemyProperties.attackOffset % m_enemies[i].primaryAttackTotal;
			// Turns degrees into a unit vector: 0 degrees gives (1, 0, 0) and 90 degrees gives (0,
			// 1, 0).
			m_enemies[i].primaryAttackDirection = new Vector3(Mathf.Cos(waveEnemyProperties.attackDirection * Mathf.Deg2Rad), Mathf.Sin(waveEnemyProperties.attackDirection * Mathf.Deg2Rad), 0.0f);
			m_enemies[i].pickups = waveEnemyProperties.pickups;

			// Only animate exit if there are boss waves left to go
			m_enemies[i].shouldExit = m_enemies[i].isBoss && m_currentBossWave < m_totalBossWaves-1;

			// Bosses are numbered 0, 1 and so on in array order within the wave. Non-boss enemies
			// get 0.
			m_enemies[i].bossIndex = m_enemies[i].isBoss ? currentBossIndex : 0;
			if (m_enemies[i].isBoss) {
				currentBossIndex++;
			}
		}

		// Both values start equal at the sum of the bosses' initial hit points. After that, only
		// OnEnemyHit lowers the current value.
		m_bossesInitialHitPoints = 0;
		m_bossesCurrentHitPoints = 0;
		for (var i = 0; i < m_enemies.Length; i++) {
			if (m_enemies[i].isBoss) {
				m_bossesInitialHitPoints += m_enemies[i].initialHitPoints;
				m_bossesCurrentHitPoints += m_enemies[i].initialHitPoints;
			}
		}
	}

	/// <summary>
	/// Returns false, spawning nothing, when the wave has no pickups, the arena already holds
	/// maxInArena, or the last launch dealt no damage. A false result makes GENERATING_PICKUPS
	/// start the player turn at once.
	/// </summary>
	private bool GeneratePickups(int count = 1, int maxInArena = 1) {
		var pickups = LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].pickups;
		if (pickups == null || pickups.Count <= 0 || PickupManager.Instance.activeCount >= maxInArena || m_lastLaunchEnemyDamage <= 0)
		{
			return false;
		}

		// Shuffles the wave's own list in place, so its stored order changes each time.
		Utils.ShuffleList<WavePickupProperties>(ref pickups);

		var countGenerated = 0;
		foreach (var pickupProperties in pickups) {
			// Each entry is rolled independently against Random.value, which lies in [0, 1]. A
			// probability of 1 always passes.
			if (pickupProperties.probability >= Random.value) {
				var localPos = GetFreePosition();

				var arenaBounds = Arena.Instance.bounds;
				// GetFreePosition's out-of-bounds fallback lands here and aborts generation.
				if (!arenaBounds.Contains(localPos)) {
					return false;
				}
				PickupManager.Instance.Spawn(pickupProperties.id, Pickup.Source.LEVEL, m_pickupsContainer, localPos);
				countGenerated++;
			}

			// Stops once count pickups have spawned or the arena cap is reached.
			if ((countGenerated >= count || PickupManager.Instance.activeCount >= maxInArena)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Scans a grid with spacing of radius. With a width of 6 and radius 0.5 there are 12 columns.
	/// Random start offsets with wrap-around make the first free cell vary between calls.
	/// </summary>
	private Vector3 GetFreePosition(float radius = 0.5f) {
		var layerMask = LayerMask.GetMask("Border", "Pet", "Enemy", "Pickup");
		var cols = Mathf.RoundToInt(Arena.Instance.bounds.width / radius);
		var rows = Mathf.RoundToInt(Arena.Instance.bounds.height / radius);
		var colOffset = Random.Range(0, cols);
		var rowOffset = Random.Range(0, rows);
		for (var i = 0; i < cols; i++) {
			for (var j = 0; j < rows; j++) {
				var localPos = new Vector3(Arena.Instance.bounds.xMin + radius + ((colOffset + i) % cols) * radius, Arena.Instance.bounds.yMin + radius + ((rowOffset + j) % rows) * radius, 0.0f);
				// A cell is free when a circle of the given radius there overlaps nothing on the
				// Border, Pet, Enemy or Pickup layers.
				if (Physics2D.OverlapCircle(localPos, radius, layerMask) == null) {
					return localPos;
				}
			}
		}

		// Return a position outside the arena, so that no circle cast will be blocking, and the generate pickup
		// method will not spawn a pickup.
		var invalidPos = new Vector3(Arena.Instance.bounds.xMin - Arena.Instance.bounds.width, Arena.Instance.bounds.yMin - Arena.Instance.bounds.height, 0.0f);
		return invalidPos;
	}

	/// <summary>
	/// Lowers the shared pool, never below 0. The turn and total stats record the full damage, even
	/// when it exceeds the remaining hit points.
	/// </summary>
	private void OnPetHit(Pet pet, Character attacker, float damage, float elementalDamageModifier, float leaderSkillDamageModifier) {
		m_currentHitPoints = Mathf.Max(m_currentHitPoints - damage, 0.0f);
		m_lastPlayerDamage += damage;

		m_stats.totalHitPointsLost += damage;
	}

	private void OnPetHealed(Pet pet, float hitPoints) {
		m_currentHitPoints = Mathf.Min(m_initialHitPoints, m_currentHitPoints + hitPoints);
	}

	/// <summary>
	/// Counts all damage to enemies. Boss damage also drains the pooled boss hit points, and when
	/// the pool empties every boss is set to 0.
	/// </summary>
	private void OnEnemyHit(Enemy enemy, Character attacker, float damage, float elementalDamageModifier, float leaderSkillDamageModifier, float critiicalHitDamageModifier) {
		m_lastLaunchEnemyDamage += damage;

		m_stats.totalDamage += damage;

		if (enemy.isBoss && m_bossesCurrentHitPoints > 0) {
			m_bossesCurrentHitPoints = Mathf.Max(m_bossesCurrentHitPoints - damage, 0.0f);
			if (m_bossesCurrentHitPoints <= 0.0f) {
				foreach (var boss in m_enemies) {
					if (boss.isBoss) {
						boss.currentHitPoints = 0.0f;
					}
				}

				// Only on the last boss wave does the hit boss die here. In earlier boss waves,
				// bosses die on APPLYING_DAMAGE_TO_ENEMIES entry.
				if (m_currentBossWave >= m_totalBossWaves-1) {
					enemy.Die(false, false);
				}
			}
		}
	}

	/// <summary>
	/// Any boss death overrides the current state and leads to victory after BOSS_DEATH_DELAY.
	/// </summary>
	private void OnEnemyDied(Enemy enemy) {
		if (enemy.isBoss) {
			AnalyticsManager.Instance.Report("wave-boss-died", "enemyID", enemy.id);
			SetState(State.BOSS_DEATH_DELAY);
		}
	}

	private void OnPickupCollected(Pickup pickup, Pet pet) {
		if (pickup != null && pickup.buff != null && pickup.buff.type == Buff.Type.GOLD) {
			// Adds the multiplied value unrounded, unlike AddGold, so this stat can hold
			// fractions.
			m_stats.goldCollected += pickup.buff.value * m_stats.goldMultiplier;
		}
	}

	private void InitBossStats() {
		m_totalBossWaves = 0;
		// Starts at -1 so that SpawnEnemies' increment makes the first boss wave 0.
		m_currentBossWave = -1;

		for (var i = 0; i < this.totalWaves; i++) {
			var wave = LevelManager.Instance.currentLevel.waves[i];
			if (wave.boss) {
				m_totalBossWaves++;
			}
		}
	}

	/// <summary>
	/// Zeroes the timer, then runs the entry actions. Several entries call SetState again, so the
	/// state after one call may differ from the argument.
	/// </summary>
	private void SetState(State state) {
		m_state = state;
		m_timer = 0.0f;

		switch(m_state) {
		case State.NONE:
			break;

		case State.INITIAL:
			// Resets the per-level counters and stats before anything is spawned.
			m_turnCounter = 0;
			m_currentWaveIndex = -1;
			m_currentPetIndex = -1;
			m_launchCount = 0;
			m_stats.Reset();

			switch(LevelManager.Instance.mode) {
			case LevelManager.Mode.CAMPAIGN:
				m_stats.wasComplete = (Profile.Instance.campaign.GetLevelStatus(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id) == ProfileCampaign.Status.COMPLETED);
				break;

			case LevelManager.Mode.SCHEDULED_EVENT:
				m_stats.wasComplete = (Profile.Instance.scheduledEvents.GetLevelStatus(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id) == ProfileScheduledEvents.LevelEntry.Status.COMPLETED);
				break;

			case LevelManager.Mode.SOLO_RAID:
				m_stats.wasComplete = (Profile.Instance.soloRaids.GetLevelStatus(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id) == ProfileSoloRaids.LevelEntry.Status.COMPLETED);
				break;
			}

			ProjectileManager.Instance.Reset();
			PickupManager.Instance.Reset();
			VisualEffectManager.Instance.Stop();

			Fabric.EventManager.Instance.PostEvent(INGAME_SOUNDS_ID, Fabric.EventAction.StopSound, gameObject);

			// The modifier stays 1 when there is no threshold or the team's power rating is below
			// it. Otherwise, with a threshold of 1000, a rating of 1500 and a config factor M, it
			// is 1.5 × M, clamped to the range 1 to the configured cap.
			if (LevelManager.Instance.currentLevel.powerRatingThreshold <= 0.0f || LevelManager.Instance.currentLevel.powerRatingThreshold > Profile.Instance.teams.GetPowerRating()) {
				m_powerRatingDifficultyModifier = 1.0f;
			}
			else {
				m_powerRatingDifficultyModifier = Profile.Instance.teams.GetPowerRating() / LevelManager.Instance.currentLevel.powerRatingThreshold * Config.Instance.GetValue<float>("LevelDifficultyModifier");
				m_powerRatingDifficultyModifier = Mathf.Clamp(m_powerRatingDifficultyModifier, 1.0f, Config.Instance.GetValue<float>("PowerRatingDifficultyModifierCap"));
			}

			InitBossStats();

			SpawnPets();
			m_stats.initialHitPoints = m_initialHitPoints;
			// SpawnPets must run first. The multiplier comes from the first pet's leader skill, or
			// 1 when that pet has none.
			m_stats.goldMultiplier = (m_pets[0].activeLeaderSkill == null ? 1.0f : m_pets[0].activeLeaderSkill.GetGoldModifier());

			m_fence.Appear(true);
			break;

		case State.INTRO:
			var startCount = 0;
			// Debug levels leave the profile untouched and report 0 starts.
			if (!LevelManager.Instance.currentLevel.debug) {
				switch(LevelManager.Instance.mode) {
				case LevelManager.Mode.CAMPAIGN:
					var campaignEntry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
					// A missing entry is created as UNLOCKED and then fetched again, so the
					// increment below always has an entry to work on.
					if (campaignEntry == null) {	// Unlock this level
						Profile.Instance.campaign.SetLevelStatus(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id, ProfileCampaign.Status.UNLOCKED);
						campaignEntry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
					}
					campaignEntry.startCount++;
					startCount = campaignEntry.startCount;
					break;

				case LevelManager.Mode.SCHEDULED_EVENT:
					var scheduledEventsEntry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
					if (scheduledEventsEntry == null) {	// Unlock this level
						Profile.Instance.scheduledEvents.SetLevelStatus(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id, ProfileScheduledEvents.LevelEntry.Status.UNLOCKED);
						scheduledEventsEntry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
					}
					scheduledEventsEntry.startCount++;
					startCount = scheduledEventsEntry.startCount;
					break;

				case LevelManager.Mode.SOLO_RAID:
					var soloRaidsEntry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
					if (soloRaidsEntry == null) {	// Unlock this level
						Profile.Instance.soloRaids.SetLevelStatus(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id, ProfileSoloRaids.LevelEntry.Status.UNLOCKED);
						soloRaidsEntry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
					}
					soloRaidsEntry.startCount++;
					startCount = soloRaidsEntry.startCount;
					break;
				}
			}

			AnalyticsManager.Instance.Report(
				"level-started",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
					{ "requiredPR", Mathf.RoundToInt(LevelManager.Instance.currentLevel.requiredPowerRating).ToString() },
					{ "recommendedPR", Mathf.RoundToInt(LevelManager.Instance.currentLevel.recommendedPowerRating).ToString() },
					{ "timesStarted", startCount.ToString() }
				},
				true
			);

			EventManager.RaiseOnLevelStarted(this);
			break;

		case State.ENEMIES_APPEARING:
			// Increments before SpawnEnemies, which reads the wave at this index.
			m_currentWaveIndex++;
			SpawnEnemies();

			var waveHitPoints = 0.0f;

			var enemyIDsBuilder = new StringBuilder();
			for (var i = 0; i < m_enemies.Length; i++) {
				// Joins the IDs with commas and no trailing comma, for example "a,b,c".
				enemyIDsBuilder.AppendFormat(i < m_enemies.Length - 1 ? "{0}," : "{0}", m_enemies[i].id);
				waveHitPoints += m_enemies[i].initialHitPoints;
			}

			AnalyticsManager.Instance.Report(
				"wave-started",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
					{ "waveNumber", (m_currentWaveIndex + 1).ToString() },
					{ "waveOriginalIndex", (LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].originalIndex + 1).ToString() },
					{ "isFinalWave", (m_currentWaveIndex >= this.totalWaves - 1).ToString() },
					{ "isBossWave", LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].boss.ToString() },
					{ "enemyIDs", enemyIDsBuilder.ToString() },
					{ "enemyTotalHP", waveHitPoints.ToString() },
					{ "playerHealth", m_currentHitPoints.ToString() }
				}
			);

			if (LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].boss) {
				// If the wave has several bosses, the ID of the last one in the array is reported.
				var bossID = string.Empty;
				for (var i = 0; i < m_enemies.Length; i++) {
					if (m_enemies[i].isBoss) {
						bossID = m_enemies[i].id;
					}
				}
				AnalyticsManager.Instance.Report("wave-boss-appeared", "enemyID", bossID);
			}

			EventManager.RaiseOnLevelWaveStarted(this, m_currentWaveIndex, LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].boss);
			break;

		case State.BOSS_INTRO:
			EventManager.RaiseOnLevelBossIntroStarted(this);
			break;

		case State.CORRECTING_POSITIONS:
			// Advances the cursor past pets whose CorrectPosition returns false, stopping on the
			// first one that returns true.
			for (; m_currentCorrectingPetIndex < m_pets.Length; m_currentCorrectingPetIndex++) {
				if (m_pets[m_currentCorrectingPetIndex].CorrectPosition()) {
					break;
				}
			}
			break;

		case State.GENERATING_PICKUPS:
			// If nothing was generated, the 0.15-second wait is skipped and the player turn starts
			// immediately.
			if (!GeneratePickups()) {
				NextTurn(Character.Side.PLAYER);
			}
			break;

		case State.PLAYER_TURN_INTRO:
			break;

		case State.PLAYER_TURN_UPDATING_COUNTERS:
			var specialAttackCounter = false;
			// Counters only advance after the level's first turn, and only if the last launch
			// damaged an enemy. The wait happens only if some pet was still below its
			// special-attack total.
			if (m_turnCounter > 1 && m_lastLaunchEnemyDamage > 0) {
				for (var i = 0; i < m_pets.Length; i++) {
					specialAttackCounter = specialAttackCounter || m_pets[i].specialAttackCounter < m_pets[i].specialAttackTotal;
					m_pets[i].NextTurn();
				}
			}

			if (!specialAttackCounter) {
				SetState(State.PLAYER_TURN_APPLYING_LEADER_SKILL_MANA_BONUS);
			}
			break;

		case State.PLAYER_TURN_APPLYING_LEADER_SKILL_MANA_BONUS:
			var applyingLeaderSkillManaBonus = false;
			if (m_turnCounter > 1) {
				for (var i = 0; i < m_pets.Length; i++) {
					// The || short-circuits, so once one pet reports a bonus, later pets in the
					// loop are not asked.
					applyingLeaderSkillManaBonus = applyingLeaderSkillManaBonus || m_pets[i].ApplyLeaderSkillManaBonus(m_turnCounter / 2);
				}
			}

			if (!applyingLeaderSkillManaBonus) {
				SetState(State.PLAYER_TURN_APPLYING_LEADER_SKILL_HEAL);
			}
			break;

		case State.PLAYER_TURN_APPLYING_LEADER_SKILL_HEAL:
			var applyingLeaderSkillHeal = false;
			// Nothing is healed when the pool is empty. The state stays for its 0.1 seconds only
			// if a heal was applied and the pool is still below full.
			if (m_turnCounter > 1 && m_currentHitPoints > 0) {
				for (var i = 0; i < m_pets.Length; i++) {
					applyingLeaderSkillHeal = applyingLeaderSkillHeal || m_pets[i].ApplyLeaderSkillHeal(m_turnCounter / 2);
				}
			}

			if (!applyingLeaderSkillHeal || m_currentHitPoints >= m_initialHitPoints) {
				SetState(State.PLAYER_TURN_WAITING_FOR_INPUT);
			}
			break;

		case State.PLAYER_TURN_WAITING_FOR_INPUT:
			// Activates the current pet and hands it to the Launcher. Update then polls the pet's
			// flying flag.
			m_pets[m_currentPetIndex].Activate();
			Launcher.Instance.Activate(m_pets[m_currentPetIndex]);
			break;

		case State.PLAYER_TURN_FLYING:
			// Resets the per-launch damage, so OnEnemyHit accumulates only what this launch deals.
			m_lastLaunchEnemyDamage = 0.0f;
			m_launchCount++;
			break;

		case State.PLAYER_TURN_CORRECTING_POSITIONS:
			// Uses the same scan as CORRECTING_POSITIONS entry, written as a while loop.
			while (m_currentCorrectingPetIndex < m_pets.Length) {
				if (m_pets[m_currentCorrectingPetIndex].CorrectPosition()) {
					break;
				}
				m_currentCorrectingPetIndex++;
			}
			break;

		case State.PLAYER_TURN_FLYING_DELAY:
			break;

		case State.APPLYING_DAMAGE_TO_ENEMIES:
			// Counts the active, living non-boss enemies, plus one if the pooled boss hit points
			// remain. Die receives whether any enemy remains.
			var enemyCount = (m_bossesCurrentHitPoints > 0 ? 1 : 0);
			foreach (var enemy in m_enemies) {
				if (enemy != null && enemy.gameObject.activeSelf && !enemy.isBoss && enemy.currentHitPoints > 0) {
					enemyCount++;
				}
			}

			foreach (var enemy in m_enemies) {
				if (enemy != null && enemy.gameObject.activeSelf) {
					if (enemy.isBoss) {
						if (m_bossesCurrentHitPoints <= 0) {
							// Check if this is the last boss wave
							if (m_currentBossWave >= m_totalBossWaves-1) {
								continue;
							}
							enemy.Die(enemyCount > 0);
						}
					}
					else if (enemy.currentHitPoints <= 0) {
						enemy.Die(enemyCount > 0);
					}
				}
			}
			break;

		case State.ENEMY_TURN_INTRO:
			m_lastPlayerDamage = 0;
			break;

		case State.ENEMY_TURN_ATTACKING_SECONDARY:
			// Attacks only when the cursor points at a living enemy. A dead or out-of-range cursor
			// makes the entry do nothing.
			if (m_currentEnemyIndex >= 0 && m_currentEnemyIndex < m_enemies.Length && m_enemies[m_currentEnemyIndex] != null && m_enemies[m_currentEnemyIndex].currentHitPoints > 0) {
				m_enemies[m_currentEnemyIndex].ExecuteSecondaryAttack();
			}
			break;

		case State.ENEMY_TURN_ATTACKING_SECONDARY_DELAY:
			// When there were no secondary attacks, this entry never runs, and primary attacks
			// start from the first living enemy that NextTurn chose.
			m_currentEnemyIndex = 0;
			break;

		case State.ENEMY_TURN_UPDATING_COUNTERS:
			for (var i = 0; i < m_enemies.Length; i++) {
				// Every enemy's counter advances, including dead ones.
				m_enemies[i].NextTurn();
			}
			break;

		case State.ENEMY_TURN_SIGNALING:
			var signaling = false;
			for (var i = 0; i < m_enemies.Length; i++) {
				signaling = signaling || m_enemies[i].Signal();
			}

			// When no enemy shows a signal, primary attacks start at once instead of after the
			// 0.5-second wait.
			if (!signaling) {
				if (WillEnemiesAttackPrimary()) {
					SetState(State.ENEMY_TURN_ATTACKING_PRIMARY);
				}
			}
			break;

		case State.ENEMY_TURN_ATTACKING_PRIMARY:
			if (m_currentEnemyIndex >= 0 && m_currentEnemyIndex < m_enemies.Length && m_enemies[m_currentEnemyIndex] != null && m_enemies[m_currentEnemyIndex].currentHitPoints > 0) {
				m_enemies[m_currentEnemyIndex].ExecutePrimaryAttack();
			}
			break;

		case State.ENEMY_TURN_ATTACKING_PRIMARY_DELAY:
			break;

		case State.APPLYING_DAMAGE_TO_PLAYER:
			// The turn-ended event is raised before the result is routed. Both redirects below
			// skip the 0.05-second wait.
			EventManager.RaiseOnLevelTurnEnded(this, Character.Side.ENEMY);

			if (m_lastPlayerDamage <= 0) {
				SetState(State.GENERATING_PICKUPS);
			}
			else if (IsPlayerDead()) {
				SetState(State.REVIVING);
			}
			break;

		case State.WAVE_TRANSITION_PRE_DELAY:
			AnalyticsManager.Instance.Report(
				"wave-ended",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
					{ "waveNumber", (m_currentWaveIndex + 1).ToString() },
					{ "waveOriginalIndex", (LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].originalIndex + 1).ToString() },
					{ "isFinalWave", (m_currentWaveIndex >= this.totalWaves - 1).ToString() },
					{ "isBossWave", LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].boss.ToString() },
					{ "playerHealth", m_currentHitPoints.ToString() }
				}
			);

			if (m_currentWaveIndex < this.totalWaves - 1) {
				// Every wave but the last grants a heal. For example, with 1000 initial hit points
				// and a config bonus of 0.2, the pool gains 200, capped at 1000.
				m_currentHitPoints = Mathf.Min(m_initialHitPoints, m_currentHitPoints + initialHitPoints * Config.Instance.GetValue<float>("WaveOverHitPointsBonus"));
			}
			EventManager.RaiseOnLevelWaveEnded(this, m_currentWaveIndex);
			break;

		case State.WAVE_TRANSITION_FENCE_DISAPPEARING:
			m_fence.Disappear();
			break;

		case State.WAVE_TRANSITION_PANNING:
			// The finished wave's enemies are despawned before the pan. The next wave is spawned
			// later, on ENEMIES_APPEARING entry.
			foreach (var enemy in m_enemies) {
				EnemyManager.Instance.Despawn(enemy);
			}
			ProjectileManager.Instance.Reset();

			Arena.Instance.Animate(1.0f);

			// Animate pets with staggered delays
			for (var i = 0; i < m_pets.Length; i++) {
				// Each pet receives its properties from the upcoming wave, indexed the same way as
				// in SpawnPets.
				var wavePetProperties = LevelManager.Instance.currentLevel.waves[m_currentWaveIndex+1].pets[i];
				m_pets[i].AnimateWaveTransition(wavePetProperties, i * PET_WAVE_TRANSITION_ANIMATION_INTERVAL);
			}

			Fabric.EventManager.Instance.PostEvent(WAVE_TRANSITION_SOUND_ID, Fabric.EventAction.PlaySound, gameObject);

			EventManager.RaiseOnLevelWaveTransitionPanningStarted(this, m_currentWaveIndex+1);
			break;

		case State.WAVE_TRANSITION_FENCE_APPEARING:
			// Undoes the offset held during panning and clears the previous wave's pickups.
			m_pickupsContainer.localPosition = Vector3.zero;
			PickupManager.Instance.Reset();

			m_fence.Appear(false);
			break;

		case State.WAVE_TRANSITION_POST_DELAY:
			break;

		case State.REVIVING:
			AnalyticsManager.Instance.Report(
				"player-died",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
					{ "waveNumber", (m_currentWaveIndex + 1).ToString() },
					{ "waveOriginalIndex", (LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].originalIndex + 1).ToString() },
					{ "isFinalWave", (m_currentWaveIndex >= this.totalWaves - 1).ToString() },
					{ "revivesLeft", (Profile.Instance.player.reviveCap - m_stats.revives).ToString() }
				}
			);

			// The machine then waits in REVIVING for AcceptRevive or DeclineRevive.
			EventManager.RaiseOnLevelPlayerDied(this);
			break;

		case State.REVIVING_DELAY:
			AnalyticsManager.Instance.Report(
				"player-revived",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
					{ "waveNumber", (m_currentWaveIndex + 1).ToString() },
					{ "waveOriginalIndex", (LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].originalIndex + 1).ToString() },
					{ "isFinalWave", (Instance.currentWave >= this.totalWaves - 1).ToString() },
					{ "isBossWave", LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].boss.ToString() },
					{ "revivesLeft", (Profile.Instance.player.reviveCap - m_stats.revives).ToString() },
					{ "freeRevive", (LevelManager.Instance.currentLevel.freeRevive && m_stats.revives == 1).ToString() }
				}
			);
			break;

		case State.BOSS_DEATH_DELAY:
			break;

		case State.OUTRO_VICTORY:
			// Each mode increments winCount only when a profile entry already exists.
			var timesWon = 0;
			var timesPlayed = 0;
			switch(LevelManager.Instance.mode) {
			case LevelManager.Mode.CAMPAIGN:
				var campaignEntry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
				if (campaignEntry != null) {
					campaignEntry.winCount++;
					timesWon = campaignEntry.winCount;
					timesPlayed = campaignEntry.winCount + campaignEntry.loseCount + campaignEntry.abortCount;
				}
				break;

			case LevelManager.Mode.SCHEDULED_EVENT:
				var scheduledEventsEntry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
				if (scheduledEventsEntry != null) {
					scheduledEventsEntry.winCount++;
					timesWon = scheduledEventsEntry.winCount;
					timesPlayed = scheduledEventsEntry.winCount + scheduledEventsEntry.loseCount + scheduledEventsEntry.abortCount;
				}
				break;

			case LevelManager.Mode.SOLO_RAID:
				var soloRaidsEntry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
				if (soloRaidsEntry != null) {
					soloRaidsEntry.winCount++;
					timesWon = soloRaidsEntry.winCount;
					timesPlayed = soloRaidsEntry.winCount + soloRaidsEntry.loseCount + soloRaidsEntry.abortCount;
				}
				break;
			}
			m_stats.victory = true;

			foreach (var pet in m_pets) {
				pet.Victory();
			}

			AnalyticsManager.Instance.Report(
				"player-won",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
					{ "playerHealth", m_currentHitPoints.ToString() },
					{ "revivesUsed", m_stats.revives.ToString() },
					{ "duration", m_stats.duration.ToString() },
					{ "goldCollected", m_stats.goldCollected.ToString() }
				}
			);

			AnalyticsManager.Instance.Report(
				"level-ended",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
				}
			);

			EventManager.RaiseOnLevelWon(this);
			break;

		case State.OUTRO_DEFEAT:
			var timesLost = 0;
			switch(LevelManager.Instance.mode) {
			case LevelManager.Mode.CAMPAIGN:
				var campaignEntry = Profile.Instance.campaign.GetLevelEntry(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id);
				if (campaignEntry != null) {
					campaignEntry.loseCount++;
					timesLost = campaignEntry.loseCount;
					// This timesPlayed is the variable declared in the OUTRO_VICTORY section,
					// because all sections of a C# switch share one scope.
					timesPlayed = campaignEntry.winCount + campaignEntry.loseCount + campaignEntry.abortCount;
				}
				break;

			case LevelManager.Mode.SCHEDULED_EVENT:
				var scheduledEventsEntry = Profile.Instance.scheduledEvents.GetLevelEntry(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id);
				if (scheduledEventsEntry != null) {
					scheduledEventsEntry.loseCount++;
					timesLost = scheduledEventsEntry.loseCount;
					timesPlayed = scheduledEventsEntry.winCount + scheduledEventsEntry.loseCount + scheduledEventsEntry.abortCount;
				}
				break;

			case LevelManager.Mode.SOLO_RAID:
				var soloRaidsEntry = Profile.Instance.soloRaids.GetLevelEntry(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id);
				if (soloRaidsEntry != null) {
					soloRaidsEntry.loseCount++;
					timesLost = soloRaidsEntry.loseCount;
					timesPlayed = soloRaidsEntry.winCount + soloRaidsEntry.loseCount + soloRaidsEntry.abortCount;
				}
				break;
			}

			AnalyticsManager.Instance.Report(
				"player-lost",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
					{ "waveNumber", (m_currentWaveIndex + 1).ToString() },
					{ "waveOriginalIndex", (LevelManager.Instance.currentLevel.waves[m_currentWaveIndex].originalIndex + 1).ToString() },
					{ "isFinalWave", (m_currentWaveIndex >= this.totalWaves - 1).ToString() },
					{ "revivesUsed", m_stats.revives.ToString() },
					{ "duration", m_stats.duration.ToString() },
					{ "goldCollected", m_stats.goldCollected.ToString() }
				}
			);

			AnalyticsManager.Instance.Report(
				"level-ended",
				new Dictionary<string, string> {
					{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
					{ "regionID", LevelManager.Instance.currentContainerID },
					{ "levelID", LevelManager.Instance.currentLevel.id },
				}
			);

			EventManager.RaiseOnLevelLost(this);
			break;

		case State.DONE:
			// The null checks and resets let DONE run even if the level never spawned anything, or
			// if it runs a second time.
			if (m_enemies != null) {
				foreach (var enemy in m_enemies) {
					EnemyManager.Instance.Despawn(enemy);
				}
				m_enemies = null;
			}

			if (m_pets != null) {
				foreach (var pet in m_pets) {
					PetManager.Instance.Despawn(pet);
				}
				m_pets = null;
			}

			VisualEffectManager.Instance.Stop();

			Fabric.EventManager.Instance.PostEvent(INGAME_SOUNDS_ID, Fabric.EventAction.StopSound, gameObject);
			// Boss and main music IDs are always read from the campaign's current region, whatever
			// the mode.
			Fabric.EventManager.Instance.PostEvent(LevelManager.Instance.campaign.currentRegion.musicBossID, Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent(LevelManager.Instance.campaign.currentRegion.musicMainID, Fabric.EventAction.StopSound);

			PetManager.Instance.ClearCache();
			EnemyManager.Instance.ClearCache();
			ProjectileManager.Instance.ClearCache();
			PickupManager.Instance.ClearCache();
			VisualEffectManager.Instance.ClearCache();
			Arena.Instance.Unload();

			// Unloading happens after every cache has been cleared, so the released assets are no
			// longer referenced from here.
			Resources.UnloadUnusedAssets();
			System.GC.Collect();

			// The ended and unloading events are raised last, after all cleanup.
			EventManager.RaiseOnLevelEnded(this);
			EventManager.RaiseOnLevelUnloadingStarted();
			break;
		}
	}
}

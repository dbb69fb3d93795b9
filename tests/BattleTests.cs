using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// In-process tests of the battle's rules: pets' stats from their data, damage with elemental and
/// critical modifiers, and a launch that bounces where the aiming arrow predicts. Each builds a
/// bare arena with the managers these classes read, from the game's data.
/// </summary>
[Collection("Engine")]
public class BattleTests : IDisposable
{
	readonly List<GameObject> m_roots = new List<GameObject>();
	readonly TextWriter m_stderr = Console.Error;
	readonly StringWriter m_errors = new StringWriter();
	Transform m_pets, m_enemies;

	public BattleTests()
	{
		EngineHost.Reset();
		Console.SetError(m_errors);
		Time.captureFramerate = 60;
		GameObject camera = Root("Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>().orthographic = true;
		camera.GetComponent<Camera>().orthographicSize = CameraManager.BASE_SIZE;
		Root("Fabric").AddComponent<Fabric.EventManager>();

		GameObject game = Root("Game");
		game.AddComponent<Config>().Load();
		Profile.Instance.Init();
		game.AddComponent<OnlineTimeManager>().Init();
		game.AddComponent<ProgressGateManager>().Init();
		game.AddComponent<VisualEffectManager>().Init();
		game.AddComponent<PetManager>().Init();
		game.AddComponent<EnemyManager>().Init();
		game.AddComponent<LevelManager>().Init();
		LevelManager.Instance.campaign.SetRegion("region-1");
		LevelManager.Instance.campaign.SetLevel("level-1-1");

		Root("Arena").AddComponent<Arena>();
		GameObject level = Root("Level");
		level.SetActive(false);
		level.AddComponent<Level>();
		foreach(string child in new[] { "Pets", "Enemies", "Pickups", "Fence" }) new GameObject(child).transform.parent = level.transform;
		level.transform.Find("Fence").gameObject.AddComponent<Fence>();
		level.SetActive(true);
		m_pets = level.transform.Find("Pets");
		m_enemies = level.transform.Find("Enemies");
		EngineHost.Step();
	}

	/// <summary>
	/// No error was logged (the engine logs what game callbacks throw), and the objects are
	/// destroyed so that their handlers of the game's static events go.
	/// </summary>
	public void Dispose()
	{
		foreach(GameObject root in m_roots) UnityEngine.Object.DestroyImmediate(root);
		Console.SetError(m_stderr);
		Assert.Equal("", m_errors.ToString());
	}

	GameObject Root(string name)
	{
		GameObject root = new GameObject(name);
		m_roots.Add(root);
		return root;
	}

	Pet SpawnPet(string id, int level, Vector3 pos, float criticalHitChance = 0f, bool introBonus = false)
	{
		return PetManager.Instance.Spawn(id, level, m_pets, pos, null, criticalHitChance, introBonus);
	}

	Enemy SpawnEnemy(string id, Vector3 pos)
	{
		Enemy enemy = EnemyManager.Instance.Spawn(id, m_enemies, pos);
		// As Level sets it from a wave without attackTotal: the data's attack timer.
		enemy.primaryAttackTotal = -1;
		// It enters the arena. Outside a started battle the level's difficulty modifier is 0, so it
		// is given its data's hit points.
		for(int frame = 0; frame < 3; frame++) EngineHost.Step();
		enemy.currentHitPoints = EnemyManager.Instance.GetProperties(id).hitPoints;
		return enemy;
	}

	[Fact]
	public void PetTakesItsLevelStatsFromItsData()
	{
		PetLevelProperties first = PetManager.Instance.GetProperties("fire-drillbot-1").levels[0];
		Assert.Equal(100f, first.hitPoints);
		Assert.Equal(10f, first.damage);

		// Level 1 (115 hit points, 11.5 damage) with the intro bonus of the config (1.5 and 1.5).
		Pet pet = SpawnPet("fire-drillbot-1", 1, Vector3.zero, 0f, true);
		Assert.Equal(172.5f, pet.initialHitPoints, 3);
		Assert.Equal(17.25f, pet.damage, 3);
	}

	[Fact]
	public void PetsOfOneEvolutionLineAreRelated()
	{
		Assert.True(PetManager.Instance.ArePetsRelated("fire-drillbot-2", "fire-drillbot-1"));
		Assert.True(PetManager.Instance.ArePetsRelated("fire-drillbot-1", "fire-drillbot-2"));
		Assert.False(PetManager.Instance.ArePetsRelated("fire-drillbot-1", "water-bubblefin-1"));
	}

	[Fact]
	public void HitOnEnemyTakesElementalAndCriticalModifiers()
	{
		Pet critical = SpawnPet("fire-drillbot-1", 0, new Vector3(-2f, -2f, 0f), 1f);
		Pet plain = SpawnPet("fire-drillbot-1", 0, new Vector3(2f, -2f, 0f));
		Enemy nature = SpawnEnemy("beetle-nature", new Vector3(-2f, 3f, 0f));
		Enemy water = SpawnEnemy("slime-water", new Vector3(2f, 3f, 0f));

		// Fire is strong (1.5) against nature and weak (0.75) against water; a critical hit doubles.
		Assert.Equal(15f, nature.Hit(plain, 10f, Vector3.up), 3);
		Assert.Equal(7.5f, water.Hit(plain, 10f, Vector3.up), 3);
		Assert.Equal(30f, nature.Hit(critical, 10f, Vector3.up), 3);

		// Until the elemental-damage gate opens, every element deals neutral damage.
		ProgressGateManager.Instance.SetOpen("elemental-damage", false);
		Assert.Equal(10f, water.Hit(plain, 10f, Vector3.up), 3);
	}

	[Fact]
	public void LaunchBouncesWhereTheArrowPredictsAndHitsTheEnemy()
	{
		Pet pet = SpawnPet("fire-drillbot-1", 0, new Vector3(0f, -2f, 0f));
		Enemy enemy = SpawnEnemy("beetle-nature", new Vector3(1.2f, 3f, 0f));
		GameObject arrowObject = Root("AimingArrow");
		arrowObject.SetActive(false);
		AimingArrow arrow = arrowObject.AddComponent<AimingArrow>();
		arrow.m_prefab = Resources.Load("Prefabs/General/AimingArrowVisual") as GameObject;
		arrow.m_pathElementPrefab = Resources.Load("Prefabs/General/AimingArrowPathElement") as GameObject;
		arrow.m_ImpactPrefab = Resources.Load("Prefabs/General/AimingArrowImpact") as GameObject;
		arrow.m_pathElementSpacing = 0.5f;
		arrow.m_simulationDistance = 16f;
		arrow.m_simulatedBounces = 3;
		arrowObject.SetActive(true);
		EngineHost.Step();

		Vector3 direction = new Vector3(0.3f, 1f, 0f).normalized;
		pet.Activate();
		arrow.Activate(pet);
		arrow.Aim(direction, 1f);
		Transform impact = arrowObject.transform.Find("AimingArrowImpact(Clone)");
		Assert.True(impact.gameObject.activeSelf);

		List<Vector3> bounces = new List<Vector3>();
		List<Vector3> flight = new List<Vector3> { pet.center };
		pet.mover.onBounceCallback += (hit, velocity) => bounces.Add(pet.center);
		bool stopped = false;
		EventManager.PetStoppedEventHandler onStopped = p => stopped |= p == pet;
		EventManager.OnPetStopped += onStopped;
		try {
			pet.Launch(direction, 1f);
			for(int frame = 0; frame < 600 && pet.flying; frame++) {
				EngineHost.Step();
				flight.Add(pet.center);
			}
		} finally {
			EventManager.OnPetStopped -= onStopped;
		}
		Assert.True(stopped);

		// The first bounce is on the enemy, where the arrow showed its impact; it took the fire
		// pet's 10 damage times 1.5 against nature.
		Assert.True(bounces.Count >= 3);
		Assert.True(((Vector2)bounces[0] - (Vector2)impact.position).magnitude < 0.05f);
		Assert.Equal(40f - 15f, enemy.currentHitPoints, 3);

		// Every dot of the drawn path, past the later bounces off the borders, lies on the flight.
		Transform dots = arrowObject.transform.Find("PathElements");
		int drawn = 0;
		for(int i = 0; i < dots.childCount; i++) {
			Transform dot = dots.GetChild(i);
			if(((Vector2)dot.position).sqrMagnitude == 0f) continue;	// never placed on the path
			drawn++;
			Assert.True(DistanceToPath(dot.position, flight) < 0.05f, "dot " + i + " at " + dot.position + " is off the flight");
		}
		Assert.True(drawn > 10);
	}

	[Fact]
	public void EnemyAttacksEveryPetInReachWhenItsCounterRunsOut()
	{
		// As in a started battle of level 1-1 (damage modifier 0.2), at the difficulty of a fitting team.
		typeof(Level).GetField("m_powerRatingDifficultyModifier", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Level.Instance, 1f);
		Pet nature = SpawnPet("nature-sproutling-1", 0, new Vector3(-2f, -2f, 0f));
		Pet water = SpawnPet("water-bubblefin-1", 0, new Vector3(2f, -2f, 0f));
		Enemy imp = SpawnEnemy("imp-fire", new Vector3(0f, 3f, 0f));
		float hits = 0f;
		EventManager.PetHitEventHandler onHit = (pet, attacker, damage, elemental, leader) => hits += damage;
		EventManager.OnPetHit += onHit;
		try {
			// The imp's attack timer is 2: no attack before its second turn, a signal the turn before.
			Assert.Equal(2, imp.primaryAttackTotal);
			Assert.False(imp.ExecutePrimaryAttack());
			imp.NextTurn();
			Assert.False(imp.ExecutePrimaryAttack());
			Assert.True(imp.Signal());
			imp.NextTurn();
			imp.NextTurn();
			Assert.Equal(2, imp.primaryAttackCounter);
			Assert.True(imp.ExecutePrimaryAttack());
			for(int frame = 0; frame < 300 && hits == 0f; frame++) EngineHost.Step();
			for(int frame = 0; frame < 60; frame++) EngineHost.Step();
		} finally {
			EventManager.OnPetHit -= onHit;
		}
		// Its area reaches both pets: 25 x 0.2 on nature (fire is strong, 1.5) and on water (weak,
		// 0.75); then the count starts again.
		Assert.Equal(5f * 1.5f + 5f * 0.75f, hits, 3);
		Assert.Equal(0, imp.primaryAttackCounter);
	}

	[Fact]
	public void RevivesCostOneMoreEachTimeUpToTheCapAndAFreeOneComesFirst()
	{
		// The config's ReviveBaseCost is 5; a new player's cap is 0.
		Assert.False(Level.Instance.CanRevive());
		Profile.Instance.player.reviveCap = 2;
		Assert.True(Level.Instance.CanRevive());
		Assert.Equal(5, Level.Instance.GetReviveCost());
		Level.Instance.AcceptRevive();
		Assert.Equal(6, Level.Instance.GetReviveCost());
		Assert.Equal(1, Level.Instance.GetRevivesLeft());
		Level.Instance.AcceptRevive();
		Assert.False(Level.Instance.CanRevive());

		// On a level with a free revive, it is taken first and the cap counts the paid ones after it.
		Level.Instance.stats.Reset();
		LevelManager.Instance.currentLevel.freeRevive = true;
		Profile.Instance.player.reviveCap = 1;
		Assert.Equal(0, Level.Instance.GetReviveCost());
		Level.Instance.AcceptRevive();
		Assert.True(Level.Instance.stats.freeReviveUsed);
		Assert.Equal(5, Level.Instance.GetReviveCost());
		Level.Instance.AcceptRevive();
		Assert.False(Level.Instance.CanRevive());
	}

	[Fact]
	public void StaminaComesBackAPointAnIntervalUpToTheCap()
	{
		StaminaManager stamina = Root("Stamina").AddComponent<StaminaManager>();
		stamina.Init();
		EngineHost.Step();
		TimeSpan interval = TimeSpan.FromSeconds(Config.Instance.GetValue<float>("ProfileStaminaRechargeDuration"));
		Assert.Equal(10, Profile.Instance.stamina.currentStamina);

		// Two intervals and a bit since the last point was due: two points, and the bit is kept.
		DateTime due = OnlineTimeManager.Instance.GetTime() - interval - TimeSpan.FromSeconds(10);
		Profile.Instance.stamina.currentStamina = 3;
		Profile.Instance.stamina.nextRechargeTimestamp = due;
		EngineHost.Step();
		Assert.Equal(5, Profile.Instance.stamina.currentStamina);
		Assert.Equal(due + interval + interval, Profile.Instance.stamina.nextRechargeTimestamp);

		// Never past the cap: one point short gets one, however long it waited; a full bar waits a
		// whole interval from now; more than the cap (a rank up's refill) is kept.
		Profile.Instance.stamina.currentStamina = 9;
		Profile.Instance.stamina.nextRechargeTimestamp = due - interval - interval;
		EngineHost.Step();
		Assert.Equal(10, Profile.Instance.stamina.currentStamina);
		EngineHost.Step();
		Assert.True(Profile.Instance.stamina.nextRechargeTimestamp > OnlineTimeManager.Instance.GetTime() + interval - TimeSpan.FromSeconds(1));
		Profile.Instance.stamina.currentStamina = 12;
		EngineHost.Step();
		Assert.Equal(12, Profile.Instance.stamina.currentStamina);
		Assert.Equal(0f, stamina.timeToNextRecharge);
	}

	[Fact]
	public void TargetedOfferComesOnItsConditionIsSeenOnceAndExpiresAtItsEnd()
	{
		TargetedOffersManager offers = Root("Offers").AddComponent<TargetedOffersManager>();
		offers.Init();
		TargetedOffer offer = offers.trackingTargetedOffers.Find(o => o.id == "offer-starter");
		EngineHost.Step();
		Assert.Equal(TargetedOffer.State.TRACKING, offer.state);

		// Its conditions: level 1-1 completed, as a pet it gave is shown and put away.
		EventManager.RaiseOnPetRewardSpotlightHidden(null);
		EngineHost.Step();
		Assert.Equal(TargetedOffer.State.TRACKING, offer.state);
		Profile.Instance.campaign.SetLevelStatus("region-1", "level-1-1", ProfileCampaign.Status.COMPLETED);
		EventManager.RaiseOnPetRewardSpotlightHidden(null);
		EngineHost.Step();
		EngineHost.Step();
		Assert.Equal(TargetedOffer.State.AVAILABLE, offer.state);
		Assert.DoesNotContain(offer, offers.trackingTargetedOffers);

		// Seen: its three days start once; seeing it again changes nothing.
		offer.MarkAsSeen();
		DateTime end = offer.endDate;
		Assert.True(Math.Abs((end - OnlineTimeManager.Instance.GetTime()).TotalDays - 3) < 0.01);
		offer.MarkAsSeen();
		Assert.Equal(end, offer.endDate);
		Assert.Equal(TargetedOffer.State.SEEN, Profile.Instance.targetedOffers.GetTargetedOffer("offer-starter").state);

		// The profile keeps it; once its end has passed, it expires.
		Profile.Instance.targetedOffers.SetTargetedOffer("offer-starter", TargetedOffer.State.SEEN, OnlineTimeManager.Instance.GetTime().AddMinutes(-1), null, null);
		offers.Init();
		EngineHost.Step();
		Assert.Single(offers.expiredTargetedOffers);
		Assert.Equal(TargetedOffer.State.EXPIRED, Profile.Instance.targetedOffers.GetTargetedOffer("offer-starter").state);
	}

	static float DistanceToPath(Vector2 point, List<Vector3> path)
	{
		float best = float.MaxValue;
		for(int i = 1; i < path.Count; i++) {
			Vector2 a = path[i - 1], b = path[i];
			float t = (b - a).sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, b - a) / (b - a).sqrMagnitude) : 0f;
			best = Mathf.Min(best, (point - (a + (b - a) * t)).magnitude);
		}
		return best;
	}
}

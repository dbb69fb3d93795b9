using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using HatchWrapper;

/// <summary>
/// The start: builds what the game's scenes hold, hands them to the engine and runs it on the typed
/// commands of standard input.
///   "Loading"  LoaderOffline, or with the argument "online" Loader and the services it reaches
///              before "Main" (Facebook, GameSparks, Hatch), which stay for the whole game.
///   "Main"     loaded additively by both loaders: the "Game" object with Game, Config,
///              InitializationManager and a child per manager, the game camera, AssetGPULoader and
///              the battle's objects (Arena, Level, LevelLoader, Launcher); with the argument
///              "level-editor" also the LevelEditor, opened over the first screen (the host's part
///              of the tool, which Unity's editor played).
/// The UI singletons are in the Prefabs/UI/UIRoot view that Game.CreateUI instantiates. A scene is
/// built inactive and then activated, so Awake and OnEnable run once the whole scene exists.
/// </summary>
public static class GameStart
{
	//======================================
	// Initialization priorities
	//======================================
	// Managers start in ascending order, one a frame. PopupManager (990) and MenuManager (1000) are
	// set in the UIRoot view: they start last, and the screens they create read every manager.
	// OnlineTimeManager reads only Config, which the loaders load first; the solo raids of
	// LevelManager, StaminaManager, ScheduleManager, missions and offers read its time.
	private const int PRIORITY_TIME = 0;
	// StringManager reads the profile's language. Profile.Save reads its languages, and the store's
	// items read its strings.
	private const int PRIORITY_STRINGS = 10;
	// Profile.Save skips while the "save-profile" gate is closed; TutorialManager reads the gates.
	private const int PRIORITY_GATES = 20;
	// Managers that read only their own data.
	private const int PRIORITY_DATA = 30;
	// LevelManager's waves look up EnemyManager.
	private const int PRIORITY_LEVELS = 40;
	// RewardsManager reads LevelManager and PetManager, ScheduleManager reads LevelManager, and
	// StarterPetManager reads PetManager and LeaderSkillManager, then saves the profile.
	private const int PRIORITY_REWARDS = 50;
	// Missions and targeted offers watch conditions on all of the above.
	private const int PRIORITY_PROGRESS = 60;
	// Tutorial sequences run their conditions and actions every frame once initialized.
	private const int PRIORITY_TUTORIALS = 70;

	//======================================
	// Members
	//======================================
	// Roots of the scene being built, activated together when it is complete.
	private static List<GameObject> s_roots = new List<GameObject>();
	private static bool s_levelEditor;

	//======================================
	// Entry point
	//======================================
	public static void Main(string[] _args)
	{
		bool online = Array.IndexOf(_args, "online") >= 0;
		s_levelEditor = Array.IndexOf(_args, "level-editor") >= 0;
		if(online) {
			EngineHost.RegisterScene("Loading", BuildOnlineLoading);
		} else {
			EngineHost.RegisterScene("Loading", BuildOfflineLoading);
		}
		EngineHost.RegisterScene("Main", BuildMain);
		EngineHost.ShowHeader = Header;

		EngineHost.LoadScene("Loading");
		EngineHost.Run(Console.In);
	}

	/// <summary>
	/// The header of "show": the shown screen and popup. PopupManager hides a popup when it shows
	/// the next one, so only the top of its stack is on screen.
	/// </summary>
	private static string Header()
	{
		StringBuilder lines = new StringBuilder();
		if(MenuManager.Instance != null && !string.IsNullOrEmpty(MenuManager.Instance.currentScreenName)) {
			lines.Append("screen: ").Append(MenuManager.Instance.currentScreenName).Append('\n');
		}
		if(PopupManager.Instance != null && PopupManager.Instance.showing) {
			lines.Append("popup: ").Append(PopupManager.Instance.currentPopupName).Append('\n');
		}
		return lines.ToString();
	}

	//======================================
	// Scene "Loading"
	//======================================
	private static void BuildOfflineLoading()
	{
		// The logos and the progress bar are measured when drawn; the other art may stay empty.
		LoaderOffline loader = Root("LoaderOffline").AddComponent<LoaderOffline>();
		loader.m_cytavikLogo = Blank("CytavikLogo", 1024, 512);
		loader.m_sidekickLogo = Blank("SidekickLogo", 1024, 512);
		loader.m_progressBarBackgroundImage = Blank("ProgressBarBackground", 640, 60);
		loader.m_progressBarForegroundImage = Blank("ProgressBarForeground", 628, 50);

		Activate();
	}

	private static void BuildOnlineLoading()
	{
		Loader loader = Root("Loader").AddComponent<Loader>();
		loader.m_cytavikLogo = Blank("CytavikLogo", 1024, 512);
		loader.m_sidekickLogo = Blank("SidekickLogo", 1024, 512);
		loader.m_progressBarBackgroundImage = Blank("ProgressBarBackground", 640, 60);
		loader.m_progressBarForegroundImage = Blank("ProgressBarForeground", 628, 50);

		// Reached by the loader before "Main" loads: Facebook, then the GameSparks configuration
		// and connection. The profile and the game's server calls go through GameSparks too.
		Root("FacebookManager").AddComponent<FacebookManager>();

		GameObject gameSparks = Root("GameSparks");
		gameSparks.AddComponent<GameSparksConfigurationSelector>();
		gameSparks.AddComponent<GameSparksManager>();
		gameSparks.AddComponent<GameSparksRequestManager>();
		gameSparks.AddComponent<GameSparksClanManager>();
		gameSparks.AddComponent<GameSparksClanGiftManager>();
		gameSparks.AddComponent<GameSparksClanLeaderboardManager>();
		gameSparks.AddComponent<GameSparksFacebookGiftManager>();
		gameSparks.AddComponent<GameSparksRaidManager>();

		// HatchLoader keeps its root across scene loads; it starts the Hatch managers beside it.
		GameObject hatch = Root("Hatch");
		hatch.AddComponent<HatchManager>();
		hatch.AddComponent<HatchUserManager>();
		hatch.AddComponent<HatchStoreManager>();
		hatch.AddComponent<HatchFilesDownloadManager>();
		hatch.AddComponent<HatchVersionManager>();
		hatch.AddComponent<HatchDataFilesManager>();
		hatch.AddComponent<HatchAssetBundlesManager>();
		hatch.AddComponent<ProfileManager>();
		hatch.AddComponent<HatchLoader>();

		Activate();
	}

	//======================================
	// Scene "Main"
	//======================================
	private static void BuildMain()
	{
		GameObject game = Root("Game");
		game.AddComponent<Game>();
		game.AddComponent<Config>();
		game.AddComponent<InitializationManager>();

		Manager<OnlineTimeManager>(game, PRIORITY_TIME);
		Manager<StringManager>(game, PRIORITY_STRINGS);
		Manager<ProgressGateManager>(game, PRIORITY_GATES);

		Manager<ArenaManager>(game, PRIORITY_DATA);
		Manager<BadWordsManager>(game, PRIORITY_DATA);
		Manager<BonusesManager>(game, PRIORITY_DATA);
		CameraManager cameraManager = Manager<CameraManager>(game, PRIORITY_DATA);
		Manager<ClanGiftManager>(game, PRIORITY_DATA);
		Manager<CountryManager>(game, PRIORITY_DATA);
		Manager<EnemyManager>(game, PRIORITY_DATA);
		Manager<EvolutionMaterialManager>(game, PRIORITY_DATA);
		Manager<GachaManager>(game, PRIORITY_DATA);
		Manager<HatchAdsManager>(game, PRIORITY_DATA);
		Manager<LeaderSkillManager>(game, PRIORITY_DATA);
		Manager<LoadingTipsManager>(game, PRIORITY_DATA);
		Manager<LocalNotificationsManager>(game, PRIORITY_DATA);
		Manager<OSFManager>(game, PRIORITY_DATA);
		Manager<PetManager>(game, PRIORITY_DATA);
		Manager<PickupManager>(game, PRIORITY_DATA);
		Manager<PlayerRankManager>(game, PRIORITY_DATA);
		Manager<ProjectileManager>(game, PRIORITY_DATA);
		Manager<SlowMotionManager>(game, PRIORITY_DATA);
		Manager<StaminaManager>(game, PRIORITY_DATA);
		Manager<StoreManager>(game, PRIORITY_DATA);
		Manager<SystemMessageManager>(game, PRIORITY_DATA);
		Manager<VisualEffectManager>(game, PRIORITY_DATA);

		Manager<LevelManager>(game, PRIORITY_LEVELS);

		Manager<RewardsManager>(game, PRIORITY_REWARDS);
		Manager<ScheduleManager>(game, PRIORITY_REWARDS);
		Manager<StarterPetManager>(game, PRIORITY_REWARDS);

		Manager<MissionsManager>(game, PRIORITY_PROGRESS);
		Manager<TargetedOffersManager>(game, PRIORITY_PROGRESS);

		Manager<TutorialManager>(game, PRIORITY_TUTORIALS);

		// The game camera (Camera.main): CameraManager pans its root, shakes "ShakeTransform" and
		// zooms the camera; the UI has its own camera on the NGUI layer.
		GameObject cameraRoot = Root("GameCamera");
		cameraRoot.transform.position = CameraManager.BASE_POSITION;
		GameObject cameraObject = Child(Child(cameraRoot, "ShakeTransform"), "Camera");
		cameraObject.tag = "MainCamera";
		Camera camera = cameraObject.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = CameraManager.BASE_SIZE;
		camera.cullingMask = ~(1 << LayerMask.NameToLayer("NGUI"));
		cameraManager.m_rootTransform = cameraRoot.transform;

		// Renders new models once, before their first use.
		Root("AssetGPULoader").AddComponent<AssetGPULoader>();

		// The battle: the arena's bounds, the level with its containers and fence, its loader, and
		// the launcher with its aiming arrow.
		Root("Arena").AddComponent<Arena>();

		GameObject level = Root("Level");
		level.AddComponent<Level>();
		Child(level, "Pets");
		Child(level, "Enemies");
		Child(level, "Pickups");
		Child(level, "Fence").AddComponent<Fence>();

		Root("LevelLoader").AddComponent<LevelLoader>();

		GameObject launcher = Root("Launcher");
		launcher.AddComponent<Launcher>();
		AimingArrow arrow = Child(launcher, "AimingArrow").AddComponent<AimingArrow>();

		// The arrow's prefabs: blank models under an inactive holder, as assets outside the scene;
		// their copies are active. Each has the renderer and mesh the arrow reads.
		GameObject prefabs = new GameObject("AimingArrowPrefabs");
		prefabs.SetActive(false);
		arrow.m_prefab = Model(prefabs, "AimingArrowVisual");
		arrow.m_pathElementPrefab = Model(prefabs, "AimingPathElement");
		arrow.m_ImpactPrefab = Model(prefabs, "AimingImpact");

		// The level editor: Init leaves it inactive until its host opens it.
		if(s_levelEditor) {
			GameObject editor = GameObject.Instantiate(Resources.Load(LevelEditor.PREFAB_PATH) as GameObject);
			editor.GetComponent<LevelEditor>().Init();
			EventManager.OnMenuScreenShown += OnMenuScreenShown;
		}

		Activate();
	}

	/// <summary>
	/// The level editor's host: it opens the editor at the campaign's first level over the first
	/// screen, and after a preview at the previewed level over the menu that the battle goes back to.
	/// </summary>
	private static void OnMenuScreenShown(MenuScreen _screen)
	{
		LevelEditor editor = LevelEditor.Instance;
		bool first = editor.currentLevelProperties == null;
		bool previewed = editor.previewMode != LevelEditor.PreviewMode.NONE && (_screen is CampaignScreen || _screen is ScheduledEventsScreen || _screen is SoloRaidsScreen);
		if(!editor.gameObject.activeSelf && (first || previewed)) {
			MenuManager.Instance.StartCoroutine(OpenLevelEditor(first));
		}
	}

	/// <summary>
	/// Opens the editor the frame after the screen, once the screen's own start is over.
	/// </summary>
	private static IEnumerator OpenLevelEditor(bool _first)
	{
		yield return null;
		LevelEditor editor = LevelEditor.Instance;
		if(_first) {
			RegionProperties region = LevelManager.Instance.campaign.regions[0];
			editor.Open(LevelManager.Mode.CAMPAIGN, region.id, region.levels[0].id);
		} else {
			editor.Open(editor.currentMode, editor.currentRegionID, editor.currentLevelID, editor.currentWaveIndex);
		}
	}

	//======================================
	// Building
	//======================================
	/// <summary>
	/// A root object of the scene being built, inactive until Activate.
	/// </summary>
	private static GameObject Root(string _name)
	{
		GameObject root = new GameObject(_name);
		root.SetActive(false);
		s_roots.Add(root);
		return root;
	}

	private static GameObject Child(GameObject _parent, string _name)
	{
		GameObject child = new GameObject(_name);
		child.transform.parent = _parent.transform;
		return child;
	}

	private static T Manager<T>(GameObject _game, int _priority) where T : ManagerBase
	{
		T manager = Child(_game, typeof(T).Name).AddComponent<T>();
		manager.m_initializationPriority = _priority;
		return manager;
	}

	private static GameObject Model(GameObject _holder, string _name)
	{
		GameObject model = Child(_holder, _name);
		model.AddComponent<MeshFilter>();
		model.AddComponent<MeshRenderer>();
		return model;
	}

	private static Texture2D Blank(string _name, int _width, int _height)
	{
		Texture2D texture = new Texture2D(_width, _height, TextureFormat.ARGB32, false);
		texture.name = _name;
		return texture;
	}

	/// <summary>
	/// Activates the scene's roots in the order they were made.
	/// </summary>
	private static void Activate()
	{
		List<GameObject> roots = s_roots;
		s_roots = new List<GameObject>();
		foreach(GameObject root in roots) {
			root.SetActive(true);
		}
	}
}

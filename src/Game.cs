/*
 * Bootstraps the app. Awake freezes game time, keeps the object across scene loads, caps the frame
 * rate at 60 and stops the screen from sleeping. Start runs the full startup only outside a scene
 * whose name contains "Loading" and while InitializationManager is not initializing: UI, config,
 * session count, manager init, profile-loaded event, sound manager and splash screen. StartFlow
 * restores the campaign and raid selections and picks the first menu from progress gates. The
 * sound manager is kept in a static field so it is built once.
 */
using UnityEngine;
using Ionic.Zip;
using System.IO;
using DateTime = System.DateTime;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Embedded in screenshot file names by SaveScreenshot.
    /// </summary>
    public const string VERSION = "1.0.61";

    //===============================================
    // Constants
    //===============================================
    public const string SOUND_MUSIC_EVENT_ID = "Music";
    public const string SOUND_SFX_EVENT_ID = "SFX";
    public const string SOUND_MENUS_EVENT_ID = "Menus";
    
    //===============================================
    // Variables
    //===============================================
    
    private static GameObject fabricInstance = null;

    //===============================================
    // Unity Methods
    //===============================================
    public void Awake()
    {
        Time.timeScale = 0;
        DontDestroyOnLoad(gameObject);
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public void Start()
    {
        if (!SceneManager.GetActiveScene().name.Contains("Loading") && !InitializationManager.Instance.initializing)
        {
            Application.runInBackground = false;
            CreateUI();

            Config.Instance.Load("XML/GameConfig.xml");

            // The session counter goes up before the managers initialize and before the
            // profile-loaded event fires.
            Profile.Instance.meta.sessions++;

            InitializationManager.Instance.InitAll();
            // This event fires before CreateFabric subscribes OnProfileLoaded, so the handler
            // misses it. CreateFabric applies the saved volumes itself.
            EventManager.RaiseOnProfileLoaded();

            CreateFabric();

            MenuManager.Instance.SetScreen("SplashScreen");
        }
    }

    public void Update()
    {
    }

    //===============================================
    // Private Methods
    //===============================================

    public static void CreateUI()
    {
        GameObject uiPrefab = Utils.GetResource("Prefabs/UI/UIRoot") as GameObject;
        GameObject uiObject = GameObject.Instantiate(uiPrefab) as GameObject;
        uiObject.name = "UI";
    }

    public static void CreateFabric()
    {
        // Later calls return here, which keeps OnProfileLoaded from being subscribed twice.
        if (fabricInstance != null)
            return;

        Object obj = Resources.Load("Sound/FabricManager");
        GameObject go = GameObject.Instantiate(obj) as GameObject;
        go.name = "FabricManager";

        fabricInstance = go;

        Fabric.EventManager.Instance.PostEvent(SOUND_MUSIC_EVENT_ID, Fabric.EventAction.SetVolume, Profile.Instance.settings.musicVolume);
        Fabric.EventManager.Instance.PostEvent(SOUND_SFX_EVENT_ID, Fabric.EventAction.SetVolume, Profile.Instance.settings.effectsVolume);
        Fabric.EventManager.Instance.PostEvent(SOUND_MENUS_EVENT_ID, Fabric.EventAction.SetVolume, Profile.Instance.settings.effectsVolume);

        EventManager.OnProfileLoaded += OnProfileLoaded;
    }

    private static void OnProfileLoaded()
    {
        // Skips the volume update when no Fabric manager instance exists.
        if (Fabric.EventManager.Instance != null)
        {
            Fabric.EventManager.Instance.PostEvent(SOUND_MUSIC_EVENT_ID, Fabric.EventAction.SetVolume, Profile.Instance.settings.musicVolume);
            Fabric.EventManager.Instance.PostEvent(SOUND_SFX_EVENT_ID, Fabric.EventAction.SetVolume, Profile.Instance.settings.effectsVolume);
            Fabric.EventManager.Instance.PostEvent(SOUND_MENUS_EVENT_ID, Fabric.EventAction.SetVolume, Profile.Instance.settings.effectsVolume);
        }
    }

    public static void StartFlow()
    {
        // If the scene has an object named "Game", the persistent sound manager is reparented
        // under it.
        GameObject gameObject = GameObject.Find("Game");
        if (gameObject != null)
        {
            if (fabricInstance != null)
                fabricInstance.transform.parent = gameObject.transform;
        }

        PetManager.Instance.VerifyRoster();


        // Selects the furthest unlocked campaign region and level, then the highest unlocked
        // solo-raid tier and its furthest unlocked level.
        LevelManager.Instance.campaign.SetRegion(Profile.Instance.campaign.maxUnlockedRegion);
        LevelManager.Instance.campaign.SetLevel(Profile.Instance.campaign.maxUnlockedLevelInMaxUnlockedRegion);

        LevelManager.Instance.soloRaids.SetTier(Profile.Instance.soloRaids.GetMaxUnlockedTierID());
        LevelManager.Instance.soloRaids.SetLevel(Profile.Instance.soloRaids.tiers[Profile.Instance.soloRaids.GetMaxUnlockedTierID()].maxUnlockedLevel);

        // If neither gate is open, go straight to level loading. If only level selection is open,
        // show the campaign screen. If the base screen is open, show the base screen.
        if (!ProgressGateManager.Instance.IsOpen("base-screen") && !ProgressGateManager.Instance.IsOpen("level-selection-screen"))
        {
            MenuManager.Instance.SetScreen("LevelLoadingScreen",true);
        }
        else if (!ProgressGateManager.Instance.IsOpen("base-screen"))
        {
            MenuManager.Instance.SetScreen("CampaignScreen", "reset", true);
        }
        else
        {
            MenuManager.Instance.SetScreen("BaseScreen", "reset",true);
        }

        // Connectivity monitoring starts only when both the indicator and the GameSparks manager
        // exist.
        if (MenuConnectivityWarningIndicator.Instance != null && GameSparksManager.instance != null)
            MenuConnectivityWarningIndicator.Instance.monitor = true;
    }

    
    /// <summary>
    /// Writes a PNG into a Screenshots folder under Application.dataPath, creating the folder if
    /// needed. The name holds the version, a timestamp and, if given, the comment in parentheses.
    /// </summary>
    private static void SaveScreenshot(int width = 1080, int height = 1920, string comment = null, bool openFolder = false)
    {
        string screenshotFolder = Application.dataPath + "/Screenshots";
        if (!Directory.Exists(screenshotFolder))
            Directory.CreateDirectory(screenshotFolder);

        string screenshotPath = string.Format("{0}/Pet_Hunters_{1}_{2}{3}.png",
            screenshotFolder,
            VERSION,
            DateTime.Now.ToString("yyyyMMddhhmmss"),
            string.IsNullOrEmpty(comment) ? string.Empty : string.Format("_({0})", comment));
        Utils.TakeScreenshot(width, height, screenshotPath);
    }
}

/*
 * Loads a chain of per-category Unity asset bundles and looks up assets in them by file name.
 * Entering the DOWNLOADING state builds a file name from the type's entry in ASSET_BUNDLES_NAMES
 * plus the platform. It asks HatchFilesDownloadManager for that file, trying a local copy first
 * when useLocal is set. On success a coroutine opens the file, stores the bundle and requests the
 * next type. READY and ERROR each hand a single result to the callback registered by
 * DownloadAssets and then drop it. Init must run first, since it sets the platform suffix and the
 * local flag that those file names depend on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HatchWrapper
{
    public class HatchAssetBundlesManager : MonoBehaviour
    {
        public const bool USE_ASSET_BUNDLES = false;
        public const string DATA_BUNDLE_NAME = "data";
        public const string SOUND_BUNDLE_NAME = "sound";

        /// <summary>
        /// Values double as ints for the download order: the chain walks them from UI (1) up to,
        /// but not including, NUM (11), so DATA (0) is not fetched by it and NUM only marks the
        /// end.
        /// </summary>
        public enum AssetBundleType
        {
            DATA = 0,           /* xmls */
            UI,                 /* sprites and gui stuff */
            SOUND,              /* sounds and music */
            CHARACTERS_FIRE,    /* characters - fire */
            CHARACTERS_WATER,   /* characters - water ... */
            CHARACTERS_NATURE,
            CHARACTERS_LIGHT,
            CHARACTERS_DARK,
            EFFECTS,            /* particle effects */
            ARENAS,
            PORTRAITS,
            NUM
        }

        /// <summary>
        /// Base names per bundle type; the platform is appended after an underscore, so after Init
        /// CHARACTERS_FIRE is requested as characters_fire_android.
        /// </summary>
        public static readonly Dictionary<AssetBundleType, string> ASSET_BUNDLES_NAMES = new Dictionary<AssetBundleType, string>()
    {
        { AssetBundleType.DATA,              DATA_BUNDLE_NAME},
        { AssetBundleType.UI,                "ui"},
        { AssetBundleType.SOUND,             SOUND_BUNDLE_NAME },
        { AssetBundleType.CHARACTERS_FIRE,   "characters_fire"},
        { AssetBundleType.CHARACTERS_WATER,  "characters_water"},
        { AssetBundleType.CHARACTERS_NATURE, "characters_nature"},
        { AssetBundleType.CHARACTERS_LIGHT,  "characters_light" },
        { AssetBundleType.CHARACTERS_DARK,   "characters_dark" },
        { AssetBundleType.EFFECTS,           "effects" },
        { AssetBundleType.ARENAS,            "arenas" },
        { AssetBundleType.PORTRAITS,         "portraits" }
    };

        /*! \brief Events for download finished. */
        public delegate void DownloadAssetBundlesEventHandler(bool success);

        /// <summary>
        /// Starts as INITIAL, the enum's first value, until SetState is called.
        /// </summary>
        private State m_state;
        /// <summary>
        /// Enum value of the bundle being fetched, kept as an int so it can be incremented and
        /// compared with NUM.
        /// </summary>
        private int m_currentDownloadIndex;
        /// <summary>
        /// Progress of the current bundle only; reset to zero whenever a new bundle is requested.
        /// </summary>
        private float m_currentDownloadProgress;
        private string m_currentError;

        private bool m_useLocal;
        private string m_platform;

        /// <summary>
        /// Created anew each time DOWNLOADING is entered and null until then.
        /// </summary>
        private Dictionary<AssetBundleType, AssetBundle> m_downloadedBundles;

        static HatchAssetBundlesManager m_instance = null;
        /// <summary>
        /// Holds the single-shot completion callback; DownloadAssets assigns it, replacing any
        /// earlier handler, and SetState clears it after invoking it.
        /// </summary>
        public static event DownloadAssetBundlesEventHandler OnDownloadAssetBundles;

        /*! \brief Singleton. */
        public static HatchAssetBundlesManager Instance
        {
            get
            {
                return m_instance;
            }
        }

        /*! \brief Check for multiple instances. If none exists the current instance will be used. */
        public void Awake()
        {
            // Only the first instance to wake becomes Instance; later ones log a warning but stay
            // active and are never returned by Instance.
            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                Debug.LogWarning("Multiple instances of HatchAssetBundlesManager found");
            }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the handler registered once while
        /// the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            EventManager.OnLevelEnded += OnLevelEnded;
        }

        private void OnDisable()
        {
            EventManager.OnLevelEnded -= OnLevelEnded;
        }

        /// <summary>
        /// Sets the platform suffix used in every bundle file name and whether a local copy is
        /// tried before downloading.
        /// </summary>
        public void Init(bool useLocal)
        {
            m_currentError = string.Empty;
            m_platform = "android";
            m_useLocal = useLocal;
        }

        public void Update()
        {
            switch (m_state)
            {
                case State.INITIAL: break;
                case State.DOWNLOADING: break;
                case State.READY: break;
                case State.ERROR: break;
            }
        }

        /*! \brief Deprecated. */
        public void UnloadUnusedFromMemory()
        {
            // Unload(false) frees each bundle's own data while keeping assets already loaded from
            // it; the dictionary entries remain.
            if (m_downloadedBundles != null)
            {
                foreach (KeyValuePair<AssetBundleType, AssetBundle> pair in m_downloadedBundles)
                {
                    if (pair.Value != null)
                    {
                        pair.Value.Unload(false);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the completion callback and moves straight to READY, which invokes it with true
        /// at once and clears it.
        /// </summary>
        public void DownloadAssets(DownloadAssetBundlesEventHandler OnDownloadAssetBundlesCallback)
        {
            OnDownloadAssetBundles = OnDownloadAssetBundlesCallback;
            m_currentError = string.Empty;
            SetState(State.READY);
        }

        public UnityEngine.Object GetResource(string path, bool stripPath = true)
        {
            // With stripPath, a path like UI/Icons/star.png becomes star before the lookup;
            // otherwise the path is matched as given.
            string modifPath = stripPath ? SplitPath(path) : path;
            // The first bundle in dictionary enumeration order that contains the name supplies the
            // asset; null when none has it.
            foreach (KeyValuePair<AssetBundleType, AssetBundle> pair in m_downloadedBundles)
            {
                if (pair.Value != null && pair.Value.Contains(modifPath))
                {
                    return pair.Value.LoadAsset(modifPath, typeof(UnityEngine.Object));
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetResource but always strips the path; the as cast yields null if the
        /// found asset is not a Texture2D.
        /// </summary>
        public Texture2D GetTexture(string path)
        {
            string modifPath = SplitPath(path);
            foreach (KeyValuePair<AssetBundleType, AssetBundle> pair in m_downloadedBundles)
            {
                if (pair.Value != null && pair.Value.Contains(modifPath))
                {
                    return pair.Value.LoadAsset(modifPath, typeof(Texture2D)) as Texture2D;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search again, returning null when the found asset is not a Material.
        /// </summary>
        public Material GetMaterial(string path)
        {
            string modifPath = SplitPath(path);
            foreach (KeyValuePair<AssetBundleType, AssetBundle> pair in m_downloadedBundles)
            {
                if (pair.Value != null && pair.Value.Contains(modifPath))
                {
                    return pair.Value.LoadAsset(modifPath, typeof(Material)) as Material;
                }
            }
            return null;
        }

        public bool isReady { get { return false; } }
        public int currentDownloadIndex { get { return m_currentDownloadIndex; } }
        public float currentDownloadProgress { get { return m_currentDownloadProgress; }}
        public string currentError { get { return m_currentError; } }

        /// <summary>
        /// Entry actions run on every call, including repeated ones, so entering DOWNLOADING again
        /// unloads the held bundles and restarts from UI.
        /// </summary>
        private void SetState(State state)
        {
            m_state = state;

            switch (m_state)
            {
                case State.INITIAL:
                    break;
                case State.DOWNLOADING:
                    // Previous bundles are unloaded before the dictionary that references them is
                    // replaced.
                    UnloadUnusedFromMemory();
                    m_downloadedBundles = new Dictionary<AssetBundleType, AssetBundle>();
                    // The chain begins at UI, so the first file requested is ui followed by the
                    // platform suffix.
                    m_currentDownloadIndex = (int)AssetBundleType.UI;
                    m_currentDownloadProgress = 0.0f;
                    // When LoadLocal returns false, the same file is downloaded instead.
                    if (m_useLocal)
                    {
                        if (!HatchFilesDownloadManager.Instance.LoadLocal(string.Format("{0}_{1}", ASSET_BUNDLES_NAMES[(AssetBundleType)m_currentDownloadIndex], m_platform), OnGetFileSuccess))
                        {
                            HatchFilesDownloadManager.Instance.DownloadFile(string.Format("{0}_{1}", ASSET_BUNDLES_NAMES[(AssetBundleType)m_currentDownloadIndex], m_platform), 
                                                                            OnGetFileSuccess, OnGetFileError, null);
                        }
                    } else
                    {
                        HatchFilesDownloadManager.Instance.DownloadFile(string.Format("{0}_{1}", ASSET_BUNDLES_NAMES[(AssetBundleType)m_currentDownloadIndex], m_platform), 
                                                                        OnGetFileSuccess, OnGetFileError, null);
                    }
                    break;
                case State.READY:
                    // Fires once with true and is cleared so a later state change cannot call it
                    // again.
                    if (OnDownloadAssetBundles != null)
                    {
                        OnDownloadAssetBundles(true);
                        OnDownloadAssetBundles = null;
                    }
                    break;
                case State.ERROR:
                    if (OnDownloadAssetBundles != null)
                    {
                        OnDownloadAssetBundles(false);
                        OnDownloadAssetBundles = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Both local loads and downloads land here; the coroutine opens the file at localPath.
        /// </summary>
        private void OnGetFileSuccess(string fileName, string localPath)
        {
            StartCoroutine(LoadAssetBundle(localPath));
        }

        /*! \brief Callback when getting a single data asset bundle error. */
        private void OnGetFileError(string error)
        {
            // The report names the failing bundle by its lower-cased type, e.g. CHARACTERS_FIRE
            // gives characters_fire, and ERROR then hands false to the callback.
            Debug.LogError(string.Format("HatchLoader :: Error getting asset bundle :: State = {0} :: Error = {1}", m_state.ToString(), error));
            string eventtype = "loading-step-failed";
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("step", "Loading asset bundle");
            dictionary.Add("bundle", ((AssetBundleType)m_currentDownloadIndex).ToString().ToLower());
            dictionary.Add("errorMessage", error);
            AnalyticsManager.ReportLoadingEvent(eventtype, dictionary);
            m_currentError = error;
            SetState(State.ERROR);
        }

        /*! \brief Callback for updating the progress bar of a local asset bundle being loaded. */
        private void OnGetFilesProgress(float progress)
        {
            m_currentDownloadProgress = progress;
        }

        /*! \brief Coroutine responsible for loading an asset bundle from a standard path. */
        private IEnumerator LoadAssetBundle(string path)
        {
            // An empty path ends the coroutine without storing a bundle or changing state.
            if (!String.IsNullOrEmpty(path))
            {
                WWW www = new WWW("file:///" + path);

                yield return www;

                if (www.error == null && www.assetBundle != null)
                {
                    AssetBundle loadedBundle = null;
                    loadedBundle = www.assetBundle;
                    // Stored under the current index, which then advances; after PORTRAITS (10) it
                    // reaches NUM (11) and the chain finishes in READY.
                    m_downloadedBundles.Add((AssetBundleType)m_currentDownloadIndex, loadedBundle);
                    m_currentDownloadIndex++;
                    if (m_currentDownloadIndex == (int)AssetBundleType.NUM)
                    {
                        SetState(State.READY);
                    }
                    else
                    {
                        // Each following bundle starts a fresh progress value and, unlike the
                        // first request, passes OnGetFilesProgress so it is updated.
                        m_currentDownloadProgress = 0.0f;
                        if (m_useLocal)
                        {
                            if (!HatchFilesDownloadManager.Instance.LoadLocal(string.Format("{0}_{1}", ASSET_BUNDLES_NAMES[(AssetBundleType)m_currentDownloadIndex], m_platform), OnGetFileSuccess))
                            {
                                HatchFilesDownloadManager.Instance.DownloadFile(string.Format("{0}_{1}", ASSET_BUNDLES_NAMES[(AssetBundleType)m_currentDownloadIndex], m_platform), 
                                                                                OnGetFileSuccess, OnGetFileError, OnGetFilesProgress);
                            }
                        } else
                        {
                            HatchFilesDownloadManager.Instance.DownloadFile(string.Format("{0}_{1}", ASSET_BUNDLES_NAMES[(AssetBundleType)m_currentDownloadIndex], m_platform), 
                                                                            OnGetFileSuccess, OnGetFileError, OnGetFilesProgress);
                        }
                    }
                }
                else
                {
                    // On failure the path itself is reported as the bundle, and ERROR passes false
                    // to the callback.
                    Debug.LogWarning(string.Format("HatchAssetBundlesManager.LoadAssetBundle() failed :: path = {0} :: www.error = {1}", path, (www == null ? string.Empty : www.error)));
                    string eventtype = "loading-step-failed";
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("step", "Loading asset bundle");
                    dictionary.Add("bundle", path);
                    dictionary.Add("errorMessage", www == null ? "Unknown" : www.error);
                    AnalyticsManager.ReportLoadingEvent(eventtype, dictionary);
                    m_currentError = (www == null ? string.Empty : www.error);
                    SetState(State.ERROR);
                }
            }
        }

        /*! \brief Splits a file path into folder path and file name, and gets rid of the file extension. */
        private string SplitPath(string fullPath)
        {
            // Only the last segment is kept and its final extension cut: UI/Icons/star.png gives
            // star, a.b.txt gives a.b, and a name with no slash or dot is returned unchanged.
            string[] pathParts = fullPath.Split('/');

            // Get the file name
            string bundleName = pathParts[pathParts.Length - 1];

            // Remove the file extension
            if (bundleName.LastIndexOf('.') != -1)
            {
                bundleName = bundleName.Substring(0, bundleName.LastIndexOf('.'));
            }
            return bundleName;
        }

        private void OnLevelEnded(Level level)
        {
        }

        /// <summary>
        /// INITIAL comes first, so it is the default value of m_state.
        /// </summary>
        private enum State
        {
            INITIAL,
            DOWNLOADING,
            READY,
            ERROR
        }
    }
}

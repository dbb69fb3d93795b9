using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace HatchWrapper
{
    /*! \class HatchDataFilesManager
     * \brief The class is responsible for downloading and reading one file that contains all the specific application data in the form of xml.
     * 
     *  The applications support 2 modes:
     *      - 1) when the downloaded xml file contains normal text
     *      - 2) when the data xml is wrapped inside a unity asset bundle
     * 
     */
    public class HatchDataFilesManager : MonoBehaviour
    {
        public enum State
        {
            INITIAL,
            DOWNLOADING_DATA,
            READY,
            ERROR
        }

        /// <summary>
        /// Combined with the Init flag, so both must be true to read from the bundle.
        /// </summary>
        public const bool USE_ASSET_BUNDLES = true; //!< If true will use downloaded asset bundle to read the data files. If false will read regular text xml.

        static HatchDataFilesManager m_instance = null;

        private State m_state;
        private bool m_useAssetBundle;
        private string m_dataFileName;
        private string m_assetBundleLocalPath;
        private AssetBundle m_assetBundle;
        private Dictionary<string, UnityEngine.Object> m_filesFromBundle;

        public static HatchDataFilesManager Instance   //!< Singleton.
        {
            get
            {
                return m_instance;
            }
        }

        public void Awake()   //!< Check for multiple instances. If none exists the current instance will be used.
        {
            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                Debug.LogWarning("Multiple instances of HatchConfigManager found");
            }
            // Runs on every instance, including duplicates that did not become the singleton.
            m_filesFromBundle = new Dictionary<string, UnityEngine.Object>();
        }

        public void Update()  //!< MonoBehaviour implementation for the Update event.
        {
            switch (m_state)
            {
                case State.INITIAL: break;
                case State.DOWNLOADING_DATA: break;
                case State.READY: break;
                case State.ERROR: break;
            }
        }

        /*! \brief Initialization of the data files manager. This must be called before the files can be used.
         * 
         *  \param bool useAssetBundle :: Flag that tells if the files are wrapped inside an asset bundle (from server) or not (local).
         *  \param string fileName :: The name of the file that contains the data. Only needed when using the asset bundle.
         */
        public void Init(bool useAssetBundle, string fileName)
        {
            // Ignored while a download is in progress, so an overlapping Init cannot start a
            // second download.
            if(m_state != State.DOWNLOADING_DATA)
            {
                m_useAssetBundle = useAssetBundle && USE_ASSET_BUNDLES;
                if (m_useAssetBundle)
                {
                    if (m_assetBundle != null)
                    {
                        // Unloading with true also destroys the assets loaded from the previous
                        // bundle. Objects cached in m_filesFromBundle become invalid until the
                        // reload replaces the dictionary.
                        m_assetBundle.Unload(true);
                        m_assetBundle = null;
                    }
                    m_dataFileName = fileName;
                    SetState(State.DOWNLOADING_DATA);
                }
                else
                {
                    SetState(State.READY);
                }
            }
        }

        public void UnloadFilesFromMemory()
        {
            m_filesFromBundle.Clear();
            if (m_assetBundle != null)
            {
                // Unloading with false keeps the already loaded objects but releases the bundle.
                // m_assetBundle is not nulled, so a later Init unloads it again.
                m_assetBundle.Unload(false);
            }
            Resources.UnloadUnusedAssets();
        }
        
        public XmlDocument GetFile(string path)
        {
            if (m_useAssetBundle)
            {
                string[] pathParts = path.Split('/');
                // Uses the text before the first dot: "XML/Ads.xml" gives "Ads". Names that
                // contain extra dots are truncated, so they may not match the asset names.
                string fileName = pathParts[pathParts.Length - 1].Split('.')[0];
                if (m_filesFromBundle.ContainsKey(fileName))
                {
                    return XMLHelper.LoadFromTextAsset(m_filesFromBundle[fileName] as TextAsset);
                }
            }
            else
            {
                return XMLHelper.LoadResource(path);
            }
            // Reached in bundle mode when the name is missing from the bundle, including before
            // the bundle has loaded.
            return null;
        }

        /*! Property for HatchDataFilesManager.m_state. */
        public State state { get { return m_state; }}
        /*! True when the data files are ready to be read. */
        public bool isReady { get { return m_state == State.READY && USE_ASSET_BUNDLES; }}
        /*! Property for HatchDataFilesManager.m_useAssetBundle. */
        public bool useAssetBundle { get { return m_useAssetBundle; }}

        private void SetState(State state)
        {
            m_state = state;
            switch (m_state)
            {
                case State.INITIAL:
                    break;
                case State.DOWNLOADING_DATA:
                    HatchFilesDownloadManager.Instance.DownloadFile(m_dataFileName, OnGetFileSuccess, OnGetFileError, null);
                    break;
                case State.READY:
                    break;
                case State.ERROR:
                    break;
            }
        }

        /*! \brief Callback when succesfully getting the data asset bundle from the backend. */
        private void OnGetFileSuccess(string fileName, string localPath)
        {
            m_assetBundleLocalPath = localPath;
            StartCoroutine(LoadAssetBundle());
        }

        /*! \brief Callback when getting the data asset bundle from the backend fails. */
        private void OnGetFileError(string error)
        {
            AnalyticsManager.ReportLoadingEvent("loading-step-failed", "step", "Getting XML data asset bundle", "errorMessage", error);
            SetState(State.ERROR);
        }

        /*! \brief Coroutine that loads the asset bundle from the service. */
        private IEnumerator LoadAssetBundle()
        {
            if (!String.IsNullOrEmpty(m_assetBundleLocalPath))
            {
                // The fixed version number 100 means the cache considers any bundle already cached
                // under this URL current.
                WWW www = WWW.LoadFromCacheOrDownload("file:///" + m_assetBundleLocalPath, 100);

                yield return www;

                if (www.error == null && www.assetBundle != null)
                {
                    m_assetBundle = www.assetBundle;
                    UnityEngine.Object[] objectsFromBundle = m_assetBundle.LoadAllAssets();
                    // Replaced rather than cleared, so a failed reload keeps the earlier map.
                    m_filesFromBundle = new Dictionary<string, UnityEngine.Object>();
                    foreach (UnityEngine.Object o in objectsFromBundle)
                    {
                        // Names must be unique across the bundle. Duplicates keep the first asset
                        // found.
                        if (m_filesFromBundle.ContainsKey(o.name))
                        {
                            Debug.LogWarning(string.Format("HatchDataFilesManager :: Asset with the name {0} :: Exists multiple times in the asset bundle", o.name));
                        }
                        else
                        {
                            m_filesFromBundle.Add(o.name, o);
                        }
                    }
                    SetState(State.READY);
                }
                else
                {
                    SetState(State.ERROR);
                }
            }
        }
    }
}

/*
 * Decides where the game's data should come from by fetching a version XML through
 * HatchFilesDownloadManager and comparing it with the version embedded in the app resources and
 * the version cached on disk. Init moves the singleton into DOWNLOADING. The download callback
 * opens the local copy in a coroutine and hands the parsed XML to ParseVersion, which sets a
 * Result of MANDATORY_UPDATE, READY_EMBEDDED, DATA_UPDATE or READY_CACHED and moves to READY.
 * Download, load or parse failures end in ERROR instead. Callers poll state and result.
 * WriteCachedVersion records the online version as both data and cached version, persists it and
 * reports READY_CACHED.
 */
using System;
using System.Xml;
using System.Collections;
using UnityEngine;
using System.IO;

namespace HatchWrapper
{
    public class HatchVersionManager : MonoBehaviour
    {
        /// <summary>
        /// Outcome read through result: PENDING while a download runs, ERROR after any failure,
        /// otherwise the data source chosen by ParseVersion.
        /// </summary>
        public enum Result
        {
            PENDING,
            READY_EMBEDDED, 
            READY_CACHED, 
            MANDATORY_UPDATE,
            DATA_UPDATE,
            ERROR
        }

        public enum State
        {
            INITIAL, 
            DOWNLOADING,
            READY, 
            ERROR
        }

        /// <summary>
        /// Appended directly to Application.persistentDataPath, so it carries its own leading
        /// slash; the file holds one line with the cached version.
        /// </summary>
        private const string CACHED_VERSION_FILE_PATH = "/version.dat";
        public const string VERSION_SUFFIX = "Android.xml";
        private const string LOCAL_VERSION_PATH = "XML/Versions/VersionLocalAndroid.xml";
        private const string ONLINE_VERSION_PATH = "VersionAndroid.xml";
        private const bool USE_LOCAL = false;

        // members
        private State m_state;
        private Result m_result;
        /// <summary>
        /// Set true only in ParseVersion's DATA_UPDATE branch; nothing in this class sets it back
        /// to false.
        /// </summary>
        private bool m_versionUpdated;
        private string m_mandatoryUpdateUrl;
        private string m_dataFileName;
        /// <summary>
        /// Version of the data the caller should use: embedded or cached for the matching results,
        /// or the online version after WriteCachedVersion. ParseVersion leaves it untouched for
        /// MANDATORY_UPDATE and DATA_UPDATE.
        /// </summary>
        private string m_dataVersion;
        private string m_onlineVersion;
        private string m_cachedVersion;
        private string m_embeddedVersion;

        // singleton implementation
        private static HatchVersionManager m_instance = null;
        public static HatchVersionManager Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// The first instance becomes Instance; later ones only log a warning and stay alive, so
        /// Instance keeps pointing at the first.
        /// </summary>
        public void Awake()
        {
            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                Debug.LogWarning("Multiple instances of HatchVersionManager found");
            }
        }

        public void Update()
        {
            switch(m_state)
            {
                case State.INITIAL: break;
                case State.DOWNLOADING: break;
                case State.READY: break;
                case State.ERROR: break;
            }
        }

        /// <summary>
        /// Skipping the call while a download is in flight avoids a second request and duplicate
        /// callbacks; from INITIAL, READY or ERROR it restarts the whole check.
        /// </summary>
        public void Init()
        {
            if (m_state != State.DOWNLOADING)
            {
                SetState(State.DOWNLOADING);
            }
        }

        public void WriteCachedVersion()
        {
            // m_cachedVersion must hold the online version before WriteCachedVersionNumber runs,
            // because that method writes this field to disk.
            m_dataVersion = m_onlineVersion;
            m_cachedVersion = m_onlineVersion;
            WriteCachedVersionNumber();
            m_result = Result.READY_CACHED;
            SetState(State.READY);
        }

        //
        // getters
        //
        public State state { get { return m_state; } }
        public bool versionUpdated { get { return m_versionUpdated; } }
        public Result result { get { return m_result; } }
        public string dataFileName { get { return m_dataFileName; } }
        public string dataVersion { get { return m_dataVersion; } }
        public string cachedVersion { get { return m_cachedVersion; } }
        public string mandatoryUpdateUrl { get { return m_mandatoryUpdateUrl; } }


        /// <summary>
        /// state machine
        /// </summary> 
        private void SetState(State state)
        {
            m_state = state;

            switch(m_state)
            {
                // this is the initial state, waits for Init to be called
                case State.INITIAL: break;

                // the stage in which the manager downloads the version file and the latest version
                case State.DOWNLOADING: 
                {
                    // Result goes back to PENDING so pollers don't see a stale outcome from an
                    // earlier run; HatchFilesDownloadManager.Instance must already exist here.
                    m_result = Result.PENDING;
                    HatchFilesDownloadManager.Instance.DownloadFile(ONLINE_VERSION_PATH,
                        new HatchFilesDownloadManager.GetFileSuccessEventHandler(OnGetVersionFileSuccess), 
                        new HatchFilesDownloadManager.GetFileErrorEventHandler(OnGetVersionFileError),
                        null);
                } break;

                // state which indicates that the version was loaded successfully
                case State.READY: break;

                // fallback state when an error occurs
                case State.ERROR: 
                {
                    m_result = Result.ERROR;
                } break;
            }
        }

        private IEnumerator OpenVersionFile(string versioFilePath)
        {
            // A null or empty path does nothing, leaving the state DOWNLOADING and the result
            // PENDING.
            if ((versioFilePath != null) && (versioFilePath.Length > 0))
            {
                WWW www = new WWW(versioFilePath);
                // Yielding the WWW suspends the coroutine until the file has finished loading.
                yield return www;

                if(www.error != null)
                {
                    SetState(HatchVersionManager.State.ERROR);
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    // The try covers LoadXml and everything ParseVersion does, so any exception
                    // from either ends in an analytics report and the ERROR state.
                    try
                    {
                        doc.LoadXml(www.text);
                        ParseVersion(doc);
                    }
                    catch
                    {
                        AnalyticsManager.ReportLoadingEvent(
                            "loading-step-failed",
                            new object[]
                            {
                                "step", "Getting version XML",
                                "errorMessage", "Failed to load or parse file"
                            });

                        SetState(HatchVersionManager.State.ERROR);
                    }
                }

                www.Dispose();
                www = null;
            }
        }


        private void ParseVersion(XmlDocument doc)
        {
            // 
            // read the embeeded version and the cached version, because we will
            // use them to decide where you want to load from
            //
            ReadEmbeddedVersionNumber();
            ReadCachedVersionNumber();

            //
            // run through the version XML and parse the latest data and version
            //
            XmlNode node = doc.SelectSingleNode("Version");
            // All three attributes are read before any branch, so dataFileName and
            // mandatoryUpdateUrl are filled in whichever result follows.
            m_dataFileName = XMLHelper.GetAttributeString(node, "data_url", string.Empty);
            m_mandatoryUpdateUrl = XMLHelper.GetAttributeString(node, "mandatory_update_url", string.Empty);
            m_onlineVersion = XMLHelper.GetAttributeString(node, "version", string.Empty);
            
            string minAppVersion = XMLHelper.GetAttributeString(node, "minAppVersion", string.Empty);
            // Numeric components are compared as numbers, so "1.0.100" sorts after "1.0.61". An empty
            // or missing minAppVersion always sorts lower and never forces an update.
            if (CompareVersions(Game.VERSION, minAppVersion) < 0)
            {
                // This check comes first, so an app that is too old gets MANDATORY_UPDATE even
                // when embedded or cached data would match.
                m_result = Result.MANDATORY_UPDATE;
                SetState(State.READY);
            }
            else
            {
                // use local version: 
                // if the embedded version is newer or equal to the version from the server, use it
                // otherwise, look at the cached version. assuming we don't know that the online is, if the cached version
                // is different then the online version, download it

                if (CompareVersions(m_embeddedVersion, m_onlineVersion) >= 0)
                {
                    // Equal versions count as embedded: embedded "2.0" with online "2.0" gives
                    // READY_EMBEDDED, so the cache is not consulted.
                    m_result = Result.READY_EMBEDDED;
                    m_dataVersion = m_embeddedVersion;
                    SetState(State.READY);
                }
                else
                {
                    // Example with embedded 1.0 and online 1.2: no cache file, or cached 1.1,
                    // gives DATA_UPDATE; cached 1.2 or 1.3 gives READY_CACHED. IsNullOrEmpty also
                    // covers a null from an empty cache file.
                    if (string.IsNullOrEmpty(m_cachedVersion) || 
                        CompareVersions(m_cachedVersion, m_onlineVersion) < 0)
                    {
                        m_result = Result.DATA_UPDATE;
                        m_versionUpdated = true;
                        SetState(State.READY);
                    }
                    else
                    {
                        m_result = Result.READY_CACHED;
                        m_dataVersion = m_cachedVersion;
                        SetState(State.READY);
                    }
                }
            }
        }

        /// <summary>
        /// Compares dot-separated parts left to right, numerically when both parse as int and with
        /// string.Compare otherwise. If every shared part matches, the string with more parts is
        /// newer, so "2.1" sorts before "2.1.0". Null counts as empty, and the sign of the return
        /// value follows CompareTo.
        /// </summary>
        private static int CompareVersions(string a, string b)
        {
            string[] pa = (a ?? string.Empty).Split('.');
            string[] pb = (b ?? string.Empty).Split('.');
            int count = Math.Min(pa.Length, pb.Length);
            for (int i = 0; i < count; i++)
            {
                int na, nb;
                int cmp = (int.TryParse(pa[i], out na) && int.TryParse(pb[i], out nb)) ? na.CompareTo(nb) : string.Compare(pa[i], pb[i]);
                if (cmp != 0)
                {
                    return cmp;
                }
            }
            return pa.Length.CompareTo(pb.Length);
        }

        private void ReadCachedVersionNumber()
        {
            m_cachedVersion = string.Empty;
            try
            {
                // A missing file or read error leaves the cached version empty; an empty file
                // makes ReadLine return null.
                TextReader reader = File.OpenText(Application.persistentDataPath + CACHED_VERSION_FILE_PATH);
                if(reader != null)
                {
                    m_cachedVersion = reader.ReadLine();
                    reader.Close();
                }
            }
            catch (Exception)
            {
                m_cachedVersion = string.Empty;
            }
        }

        private void WriteCachedVersionNumber()
        {
            try
            {
                // File.CreateText replaces any earlier cache file, so only the latest version is
                // kept.
                TextWriter writer = File.CreateText(Application.persistentDataPath + CACHED_VERSION_FILE_PATH);
                if(writer != null)
                {
                    writer.WriteLine(m_cachedVersion);
                    writer.Close();
                }
            }
            catch (Exception)
            {
                // nothing to do here, cache will not be served then
            }
        }

        private void ReadEmbeddedVersionNumber()
        {
            string path = LOCAL_VERSION_PATH;
            try
            {
                // Any exception while loading the resource or reading its version leaves the
                // embedded version empty, which compares lower than a non-empty online version.
                XmlDocument doc = XMLHelper.LoadResource(path);
                XmlNode node = doc.SelectSingleNode("Version");
                m_embeddedVersion = XMLHelper.GetAttributeString(node, "version", string.Empty);
            }
            catch(Exception)
            {
                m_embeddedVersion = string.Empty;
            }
        }

        private void OnGetVersionFileSuccess(string fileName, string localPath)
        {
            string filePath = "file:///" + localPath;
            StartCoroutine(OpenVersionFile(filePath));
        }

        private void OnGetVersionFileError(string error)
        {
            // Failures report the download manager's own error text before switching to ERROR.
            AnalyticsManager.ReportLoadingEvent(
                "loading-step-failed",
                new object[]
                {
                    "step", "Getting version XML",
                    "errorMessage", error
                });

            SetState(HatchVersionManager.State.ERROR);
        }
    }
}

/*
 * Drives the startup load as a state machine. Init resets the timers and initializes the download,
 * store, user and profile managers, then enters LOGIN. Update then moves through the version
 * check, data download and asset bundle download, with a short timed delay state after each step.
 * SetState starts each step's work on entry and resets the per-state timer; Update polls the
 * managers or waits on timers, and the login and asset download callbacks move the machine on
 * directly. Loading ends in DONE with a LoadingResult, ErrorCode and error parameter that callers
 * read through the properties, and progress is a 0–1 fraction weighted by STATE_DURATION.
 */
using System;
using System.Linq;
using UnityEngine;
using Rcs;
using HatchWrapper;

/// <summary>
/// Survives scene loads and is reached through Instance; Awake must run before Init so the machine
/// starts in INITIAL.
/// </summary>
public class HatchLoader : MonoBehaviour
{
    /// <summary>
    /// The integer value of each state indexes STATE_DURATION and both description tables, and
    /// progress sums the durations of every state below the current one, so adding or reordering
    /// members means updating all three arrays in step.
    /// </summary>
    public enum State
    {
        INITIAL,
        LOGIN,
        LOGIN_DELAY,
        LOADING_VERSION,
        LOADING_VERSION_DELAY,
        LOADING_DATA,
        LOADING_DATA_DELAY,
        LOADING_ASSETS,
        LOADING_ASSETS_DELAY,
        DONE
    }

    /// <summary>
    /// Stays PENDING until the machine reaches DONE; UPDATE_REQUIRED is set together with
    /// mandatoryUpdateUrl.
    /// </summary>
    public enum LoadingResult
    {
        PENDING,
        SUCCESS,
        ERROR,
        UPDATE_REQUIRED
    }

    /// <summary>
    /// UNKNOWN is also stored as errorParam when an asset bundle download fails and the bundle
    /// manager no longer exists.
    /// </summary>
    public enum ErrorCode
    {
        NONE,
        USER_LOGIN_FAILED,
        VERSION_PARSING_FAILED,
        DATA_DOWNLOAD_FAILED,
        ASSET_BUNDLE_DOWNLOAD_FAILED,
        UNKNOWN = 99
    }

    #region Singleton Instance

    private static HatchLoader m_instance = null;
    /// <summary>
    /// Null until the first Awake runs.
    /// </summary>
    public static HatchLoader Instance
    {
        get
        {
            return m_instance;
        }
    }

    #endregion

    #region MonoBehaviour

    public void Awake()
    {
        // A second instance only logs a warning: it keeps running, still calls DontDestroyOnLoad,
        // and Instance keeps pointing at the first one.
        if (m_instance == null)
        {
            m_instance = this;
        } else
        {
            Debug.LogWarning("Multiple instances of HatchLoader found");
        }

        DontDestroyOnLoad(gameObject);

        // Capture loading start time
        m_loadingStartTime = DateTime.Now;

        // INITIAL has no entry action and no case in Update, so nothing happens until Init is
        // called.
        SetState(State.INITIAL);
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Call once after Awake to start loading; entering LOGIN at the end starts the automatic
    /// login.
    /// </summary>
    public void Init()
    {
        // Initialize timers and durations
        m_lastUpdateTime = Time.realtimeSinceStartup;
        m_stateStartTimestamp = DateTime.Now;

        // Summarize state durations
        m_stateDurationSum = 0;
        // Sums every state except DONE: 0.2 + 0.5 + 0.1 + 2.0 + 0.1 + 2.0 + 0.1 = 5.0 with the
        // table below, which is the denominator of every progress fraction.
        for (int i = 0; i < (int)State.DONE; ++i)
        {
            m_stateDurationSum += STATE_DURATION[i];
        }

        // Clear the cache
        Caching.CleanCache();

        // The download manager builds its service from HatchManager.Identity, so
        // HatchManager.Start must already have run.
        HatchFilesDownloadManager.Instance.Init();

        HatchStoreManager.Instance.Init();
        HatchUserManager.Instance.Init();
        ProfileManager.Instance.Init();

        // Reset so that a repeated Init starts again from PENDING with no error.
        m_result = LoadingResult.PENDING;
        m_errorCode = ErrorCode.NONE;
        m_errorParam = 0;

        AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Hatch initialized");
      
        SetState(State.LOGIN);
    }

    /// <summary>
    /// realtimeSinceStartup is not affected by time scale; m_timer counts seconds since the last
    /// SetState and m_loadingTime counts total seconds.
    /// </summary>
    public void Update()
    {
        // Update timers and durations
        float deltaTime = Time.realtimeSinceStartup - m_lastUpdateTime;
        m_lastUpdateTime = Time.realtimeSinceStartup;
        m_loadingTime += deltaTime;
        m_timer += deltaTime;

        switch (m_state)
        {
            // This poll and OnUserLoggedIn can each move the machine to LOGIN_DELAY, whichever
            // happens first.
            case State.LOGIN:
                m_loadingProgress = 0.0f;
                // Wait until the user is logged in
                if (HatchUserManager.Instance.IsLoggedIn())
                {
                    SetState(State.LOGIN_DELAY);
                }
                break;

            // LOGIN_DELAY has a duration of 0, so the check passes on the next frame.
            case State.LOGIN_DELAY:
                m_loadingProgress = 0.0f;
                // Wait a little while to avoid the loader progressing too fast
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.LOADING_VERSION);
                }
                break;

            case State.LOADING_VERSION:
                m_loadingProgress = 0.0f;
                // The version manager was started when this state was entered. READY with
                // MANDATORY_UPDATE ends loading and stores the update URL, any other READY result
                // continues, and ERROR ends with VERSION_PARSING_FAILED; any other state keeps
                // waiting.
                if (HatchVersionManager.Instance.state == HatchVersionManager.State.READY)
                {
                    AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Getting version XML", "duration", m_timer.ToString());        
                    if (HatchVersionManager.Instance.result == HatchVersionManager.Result.MANDATORY_UPDATE)
                    {
                        m_result = LoadingResult.UPDATE_REQUIRED;
                        m_mandatoryUpdateUrl = HatchVersionManager.Instance.mandatoryUpdateUrl;
                        SetState(State.DONE);
                    } else
                    {
                        SetState(State.LOADING_VERSION_DELAY);
                    }
                } else if (HatchVersionManager.Instance.state == HatchVersionManager.State.ERROR)
                {
                    m_result = LoadingResult.ERROR;
                    m_errorCode = ErrorCode.VERSION_PARSING_FAILED;
                    SetState(State.DONE);
                }
                break;

            case State.LOADING_VERSION_DELAY:
                m_loadingProgress = 0.0f;
                // Wait a little while to avoid the loader progressing too fast
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.LOADING_DATA);
                }
                break;

            case State.LOADING_DATA:
                // Progress here is based on time, not on download size. LOADING_DATA spans 0.16 to
                // 0.56 of the 5.0 total, so after 1.0 s of its 2.0 s it reports 0.16 + 0.5 × 0.4 =
                // 0.36, then holds at 0.56 until the data is ready.
                m_loadingProgress = CalculateLoadingProgress(m_state, m_timer / STATE_DURATION[(int)m_state]);
                if (HatchDataFilesManager.Instance.state == HatchDataFilesManager.State.READY)
                {
                    AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Getting XML data asset bundle", "duration", m_timer.ToString());
                
                    // Save cached data and version
                    HatchVersionManager.Instance.WriteCachedVersion();

                    SetState(State.LOADING_DATA_DELAY);
                } else if (HatchDataFilesManager.Instance.state == HatchDataFilesManager.State.ERROR)
                {
                    m_result = LoadingResult.ERROR;
                    m_errorCode = ErrorCode.DATA_DOWNLOAD_FAILED;
                    SetState(State.DONE);
                }
                break;

            case State.LOADING_DATA_DELAY:
                m_loadingProgress = CalculateLoadingProgress(m_state, m_timer / STATE_DURATION[(int)m_state]);
                // Wait a little while to avoid the loader progressing too fast
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    SetState(State.LOADING_ASSETS);
                }
                break;

            case State.LOADING_ASSETS:
                // Subtracting one gives the number of finished downloads. With index 4 and current
                // progress 0.5, (3 + 0.5) / 9 ≈ 0.39, which maps into this state's 0.58–0.98 band
                // as about 0.74.
                int currentDownload = HatchAssetBundlesManager.Instance.currentDownloadIndex - 1;
                float currentDownloadProgress = HatchAssetBundlesManager.Instance.currentDownloadProgress;
                int totalDownloads = 9;
                float assetDownloadProgress = Mathf.Clamp01((currentDownload + currentDownloadProgress) / totalDownloads);
                m_loadingProgress = CalculateLoadingProgress(m_state, assetDownloadProgress);
                // No transition happens here; OnDownloadAssetBundles moves the machine on when the
                // downloads finish.
                break;

            case State.LOADING_ASSETS_DELAY:
                m_loadingProgress = CalculateLoadingProgress(m_state, m_timer / STATE_DURATION[(int)m_state]);
                // Wait a little while to avoid the loader progressing too fast
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
                    // The only place that sets SUCCESS.
                    m_result = LoadingResult.SUCCESS;
                    SetState(State.DONE);
                }
                break;

            case State.DONE:
                break;
        }
    }

    #endregion

    #region Properties

    public State state
    {
        get { return m_state; }
    }

    public LoadingResult result
    {
        get { return m_result; }
    }

    public ErrorCode errorCode
    {
        get { return m_errorCode; }
    }

    public int errorParam
    {
        get { return m_errorParam; }
    }

    public float loadingProgress
    {
        get { return m_loadingProgress; }
    }

    /// <summary>
    /// Returns a key indexed by state from one of two tables. The tables differ only from
    /// LOADING_ASSETS onward, where the cached one says LOADING instead of DOWNLOADING. The cached
    /// table is used only when the version manager exists and reports no version update.
    /// </summary>
    public string loadingDescription
    {
        get
        {
            // XML versions been updated?
            if (HatchVersionManager.Instance != null && !HatchVersionManager.Instance.versionUpdated)
            {
                return STATE_DESCRIPTION_CACHED[(int)m_state];
            } else
            {
                return STATE_DESCRIPTION_DOWNLOADING[(int)m_state];
            }
        }
    }

    public string mandatoryUpdateUrl
    {
        get { return m_mandatoryUpdateUrl; }
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Seconds per state. A delay state waits at least this long, and each state's entry is also
    /// its share of the progress bar. Indexed by State, so it needs exactly one entry per member,
    /// in order.
    /// </summary>
    readonly float[] STATE_DURATION = {
        0.0f,   // INITIAL
        0.2f,   // LOGIN
        0.0f,   // LOGIN_DELAY
        0.5f,   // LOADING_VERSION
        0.1f,   // LOADING_VERSION_DELAY
        2.0f,   // LOADING_DATA
        0.1f,   // LOADING_DATA_DELAY
        2.0f,   // LOADING_ASSETS
        0.1f,   // LOADING_ASSETS_DELAY
        0.0f    // DONE
    };

    private State m_state;
    /// <summary>
    /// Reset to 0 by every SetState.
    /// </summary>
    private float m_timer;
    private LoadingResult m_result = LoadingResult.PENDING;
    private ErrorCode m_errorCode = ErrorCode.NONE;
    private int m_errorParam = 0;
    private float m_loadingTime = 0;
    private float m_stateDurationSum;
    private float m_lastUpdateTime;
    private float m_loadingProgress;
    private DateTime m_loadingStartTime;
    private DateTime m_stateStartTimestamp;
    private string m_mandatoryUpdateUrl;

    private static readonly string[] STATE_DESCRIPTION_DOWNLOADING = {
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_DOWNLOADING",
        "LOADING_PROGRESS_DOWNLOADING",
        "LOADING_PROGRESS_DOWNLOADING",
        "LOADING_PROGRESS_DOWNLOADING",
        "LOADING_PROGRESS_DOWNLOADING"
    };

    private static readonly string[] STATE_DESCRIPTION_CACHED = {
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_CONNECTING",
        "LOADING_PROGRESS_DOWNLOADING",
        "LOADING_PROGRESS_DOWNLOADING",
        "LOADING_PROGRESS_LOADING",
        "LOADING_PROGRESS_LOADING",
        "LOADING_PROGRESS_LOADING"
    };

    /// Sets the current loading state
    private void SetState(State state)
    {
        // For tracking purposes
        m_stateStartTimestamp = DateTime.Now;

        // State and timer are written before the entry action, and nothing writes them after the
        // switch. If an entry call reports back at once and its callback calls SetState, that
        // later state is kept.
        m_state = state;
        m_timer = 0.0f;

        switch (m_state)
        {
            case State.LOGIN:
                HatchUserManager.Instance.Login(Identity.LoginMethod.LoginAuto, OnUserLoggedIn, OnUserLoginError);
                break;
            case State.LOGIN_DELAY:
                break;

            case State.LOADING_VERSION:
                HatchVersionManager.Instance.Init();
                break;
            case State.LOADING_VERSION_DELAY:
                break;

            case State.LOADING_DATA:
                // The first argument is true unless the version result is READY_EMBEDDED; the data
                // file name comes from the version step.
                HatchDataFilesManager.Instance.Init(HatchVersionManager.Instance.result != HatchVersionManager.Result.READY_EMBEDDED, HatchVersionManager.Instance.dataFileName);
                break;
            case State.LOADING_DATA_DELAY:
                break;

            case State.LOADING_ASSETS:
                // Passes true when the version manager reports no version update.
                HatchAssetBundlesManager.Instance.Init(!HatchVersionManager.Instance.versionUpdated);
                HatchAssetBundlesManager.Instance.DownloadAssets(OnDownloadAssetBundles);

                // Force refresh of products to avoid need to re-login to retrieve them (only happens at initial login)
                HatchStoreManager.Instance.Refresh(null);
                break;
            case State.LOADING_ASSETS_DELAY:
                break;

            case State.DONE:
                break;
        }
    }

    // Calculates loading progress including the internal progress of the current state (internal progress from 0-1, output from 0-1)
    private float CalculateLoadingProgress(State state, float internalProgress)
    {
        // Summarize previous states to obtain the start time of the current state
        float timeOffset = 0.0f;
        // The start fraction is the sum of all earlier durations over the total; for
        // LOADING_ASSETS that is 2.9 / 5.0 = 0.58. The end fraction adds the state's own 2.0,
        // giving 4.9 / 5.0 = 0.98.
        for (int i = 0; i < (int)state; i++)
        {
            timeOffset += STATE_DURATION[i];
        }

        // As a ratio
        float stateStartTime = timeOffset / m_stateDurationSum;

        // Add this current state's duration to obtain the end time of the current state
        timeOffset = 0.0f;
        for (int i = 0; i <= (int)state; i++)
        {
            timeOffset += STATE_DURATION[i];
        }

        // As a ratio
        float stateEndTime = timeOffset / m_stateDurationSum;

        // Zero division - protect against zero auxillary durations (early out)
        if (STATE_DURATION[(int)m_state] == 0)
        {
            // This check and the scaling below read m_state, not the state parameter, so they
            // match the band only when the caller passes m_state, as every call in Update does.
            return stateStartTime;
        }

        // Clamp the internal progress to the 0-1 range
        float clampedProgress = Mathf.Clamp01(internalProgress);

        // Apply this proportion to the current state's duration and add to the previous state's end time (which now becomes the current state's start time)
        float loadingProgress = stateStartTime + (clampedProgress * (STATE_DURATION[(int)m_state] / m_stateDurationSum));

        // Ensure the loading progress is clamped into the correct range
        return Mathf.Clamp(loadingProgress, stateStartTime, stateEndTime);
    }

    // Called when the user logs in successfully
    private void OnUserLoggedIn(HatchUser userData)
    {        
        AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Hatch login", "duration", m_timer.ToString());
        SetState(State.LOGIN_DELAY);
    }

    // Called when the login fails
    private void OnUserLoginError(string message, int error)
    {
        // errorParam carries the login error number for callers.
        m_result = LoadingResult.ERROR;
        m_errorCode = ErrorCode.USER_LOGIN_FAILED;
        m_errorParam = error;

        AnalyticsManager.ReportLoadingEvent("loading-step-failed", "step", "Hatch login", "errorCode", error.ToString());

        SetState(State.DONE);
    }

    // Called when assets downloads are ready (successfully or not)
    private void OnDownloadAssetBundles(bool success)
    {
        // On success the short delay state follows; on failure loading ends at once with
        // ASSET_BUNDLE_DOWNLOAD_FAILED.
        if (success)
        {
            //Time for each step of loading
            AnalyticsManager.ReportLoadingEvent("loading-step-complete", "step", "Loading asset bundles", "duration", m_timer.ToString());
            SetState(State.LOADING_ASSETS_DELAY);
        } else
        {
            m_result = LoadingResult.ERROR;
            m_errorCode = ErrorCode.ASSET_BUNDLE_DOWNLOAD_FAILED;

            // Ensure the management manager was not destroyded during download
            m_errorParam = (HatchAssetBundlesManager.Instance != null) ? HatchAssetBundlesManager.Instance.currentDownloadIndex : (int)ErrorCode.UNKNOWN;

            SetState(State.DONE);
        }
    }
    #endregion
}

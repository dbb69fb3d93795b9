/*
 * Loads and saves the player profile as one Rcs.Storage entry under the key "profile", flattening
 * the dictionary into key@value pairs joined by '$'. Init must run before Load or Save, because it
 * creates the storage client from HatchManager.Identity that both use. Load and Save store the
 * caller's callback in a static event and move the state machine into LOAD or SAVE, whose SetState
 * branch issues the storage request. The storage callbacks then parse or report, set the Result
 * and state, and invoke that callback. Each call assigns the event, so only the latest callback is
 * kept.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// gamesparks
using GameSparks;

using HatchWrapper;

public class ProfileManager : MonoBehaviour
{
    public enum Result
    {
        PENDING,
        SUCCESS,
        DOESNT_EXIST,
        CONFLICT,
        ERROR
    }

    public delegate void ProfileLoadedEventHandler(Result result, Dictionary<string, object> data);
    public delegate void ProfileSavedEventHandler(Result result);

    private enum State
    {
        INITIAL,
        LOAD,
        LOAD_HATCH,
        SAVE,
        READY,
        ERROR
    }

    private const char ENTRY_OUTER_SEPERATOR = '$';
    private const char ENTRY_INNER_SEPERATOR = '@';
    private const string KEY = "profile";
    private const bool USE_SINGLE_ENTRY = true;
    private const bool SHOW_DEBUG_SYNC_MESSAGES = false;

    // members
    private State m_state;
    private Result m_result;
    private Dictionary<string, object> m_data;
    /// <summary>
    /// LOAD queues the single KEY and dequeues it at once for the Get call.
    /// </summary>
    private Queue<string> m_asyncEntries;
    private DateTime m_stateStartTimestamp;
    private Rcs.Storage m_serviceStorage;

    // singleton implementation
    private static ProfileManager m_instance = null;

    public static event ProfileLoadedEventHandler OnProfileLoaded;
    public static event ProfileSavedEventHandler OnProfileSaved;

    public static ProfileManager Instance
    {
        get
        {
            return m_instance;
        }
    }

    public void Init()
    {
        m_serviceStorage = new Rcs.Storage(HatchManager.Identity);
    }

    public void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
        }
        else
        {
            Debug.LogWarning("Multiple instances of HatchProfileManager found");
        }

        m_stateStartTimestamp = DateTime.Now;
        SetState(State.INITIAL);
    }

    public void Update()
    {
        switch(m_state)
        {
            case State.INITIAL: break;
            case State.LOAD: break;
            case State.SAVE: break;
            case State.READY: break;
            case State.ERROR: break;
        }
    }

    /// <summary>
    /// Ignored while a load or save is pending: the new callback is not stored and never fires.
    /// </summary>
    public void Load(string[] keys, ProfileLoadedEventHandler OnProfileLoadedCallback)
    {
        if (m_state != State.LOAD && m_state != State.SAVE)
        {
            OnProfileLoaded = OnProfileLoadedCallback;
            SetState(State.LOAD);
        }
    }

    /// <summary>
    /// Unlike Load, Save has no state guard, so it starts even while another request is pending,
    /// replacing m_data and the saved callback.
    /// </summary>
    public void Save(Dictionary<string, object> data, ProfileSavedEventHandler OnProfileSavedCallback)
    {
        OnProfileSaved = OnProfileSavedCallback;
        m_data = data;
        SetState(State.SAVE);
    }

    private void SetState(State state)
    {
        m_stateStartTimestamp = DateTime.Now;
        m_state = state;

        switch (m_state)
        {
            case State.INITIAL: break;

            // load from cloud storage
            case State.LOAD:
            {
                m_asyncEntries = new Queue<string>();
                m_asyncEntries.Enqueue(KEY);
                m_serviceStorage.Get(
                    m_asyncEntries.Dequeue(),
                    OnSuccesLoadFromHatch, OnFailLoadFromHatch);
            }
            break;

            // save to cloud storage
            case State.SAVE:
            {
                m_asyncEntries = new Queue<string>();
                string entriesSummary = string.Empty;

                foreach (var key in m_data.Keys)
                {
                    // Keys and values are written as ToString text, with '%', '@' and '$' stored as
                    // %25, %40 and %24, and values come back as strings. Example: {a:1, b:2} gives
                    // "a@1$b@2$", and the trailing '$' is then trimmed.
                    entriesSummary += Escape(key) + ENTRY_INNER_SEPERATOR + Escape(string.Concat(m_data[key])) + ENTRY_OUTER_SEPERATOR;
                }

                if (entriesSummary.Length > 0)
                {
                    entriesSummary = entriesSummary.Remove(entriesSummary.Length - 1);
                }

                // ModeRaw upload; conflicts are routed to OnConflictedSaveToHatch.
                m_serviceStorage.Set(KEY, entriesSummary, OnSuccesSaveToHatch, OnFailSaveToHatch, OnConflictedSaveToHatch, Rcs.Storage.UploadMode.ModeRaw);
            }
            break;

            case State.READY: break;
            case State.ERROR: break;
        }
    }

    private static string Escape(string s)
    {
        // '%' must be replaced first; otherwise the '%' introduced for '@' and '$' would be
        // escaped again, turning "a@b" into "a%2540b". Uri.UnescapeDataString reverses all three
        // on load.
        return s.Replace("%", "%25").Replace("@", "%40").Replace("$", "%24");
    }

    #region Gamesparks
    private void OnLoadFromGamesparks(string key, string value)
    {
        try
        {
            // Parses exactly as OnSuccesLoadFromHatch does and reports through the same
            // OnProfileLoaded callback.
            m_data = new Dictionary<string, object>();
            string[] entries = value.Split(ENTRY_OUTER_SEPERATOR);
            foreach (string entry in entries)
            {
                string[] values = entry.Split(ENTRY_INNER_SEPERATOR);
                m_data.Add(Uri.UnescapeDataString(values[0]), Uri.UnescapeDataString(values[1]));
            }

            m_result = Result.SUCCESS;
            SetState(State.READY);
        }
        catch
        {
            m_result = Result.ERROR;
            SetState(State.ERROR);
        }

        if (OnProfileLoaded != null)
        {
            OnProfileLoaded(m_result, m_data);
        }
    }
    #endregion

    #region Hatch
    private void OnSuccesLoadFromHatch(string key, string value)
    {
        try
        {
            m_data = new Dictionary<string, object>();
            // Example: "a@1$b%40c@2" yields {a:"1", "b@c":"2"}. An entry without '@', such as the
            // single empty entry from an empty value, or a repeated key throws and turns the load
            // into ERROR.
            string[] entries = value.Split(ENTRY_OUTER_SEPERATOR);
            foreach (string entry in entries)
            {
                string[] values = entry.Split(ENTRY_INNER_SEPERATOR);
                m_data.Add(Uri.UnescapeDataString(values[0]), Uri.UnescapeDataString(values[1]));
            }

            m_result = Result.SUCCESS;
            SetState(State.READY);
        }
        catch
        {
            m_result = Result.ERROR;
            SetState(State.ERROR);
        }

        // The callback fires after the state change and receives whatever was parsed so far, even
        // on ERROR.
        if (OnProfileLoaded != null)
        {
            OnProfileLoaded(m_result, m_data);
        }
    }

    private void OnFailLoadFromHatch(string key, Rcs.Storage.ErrorCode errorCode)
    {
        SetState(State.ERROR);
        // A missing key is reported as DOESNT_EXIST rather than ERROR; either way the callback
        // gets null data.
        if(errorCode == Rcs.Storage.ErrorCode.ErrorNoSuchKey)
        {
            m_result = Result.DOESNT_EXIST;
        }
        else
        {
            m_result = Result.ERROR;
        }

        if (OnProfileLoaded != null)
        {
            OnProfileLoaded(m_result, null);
        }
    }

    private void OnSuccesSaveToHatch(string key)
    {
        // The callback runs before the state becomes READY, so a Load started from inside it is
        // ignored because the state is still SAVE.
        m_result = Result.SUCCESS;
        if (OnProfileSaved != null)
        {
            OnProfileSaved(m_result);
        }

        SetState(State.READY);
    }

    private void OnFailSaveToHatch(string key, Rcs.Storage.ErrorCode errorCode)
    {
        SetState(State.ERROR);
        m_result = Result.ERROR;

        if (OnProfileSaved != null)
        {
            OnProfileSaved(m_result);
        }
    }

    private string OnConflictedSaveToHatch(string key, string localValue, string remoteValue)
    {
        // A conflict is reported as CONFLICT with state ERROR, and this handler returns an empty
        // string to Rcs.Storage for the conflicted key.
        SetState(State.ERROR);
        m_result = Result.CONFLICT;

        if (OnProfileSaved != null)
        {
            OnProfileSaved(m_result);
        }

        return string.Empty;
    }

    #endregion
}

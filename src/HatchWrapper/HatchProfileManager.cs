/*
 * Loads and saves a player profile as one string under a single storage key, turning a string
 * dictionary into key@value pairs joined by '$'. Load and Save store the caller's callback, then
 * SetState issues the storage request; the success and failure callbacks set m_result, move to
 * READY or ERROR and report to the stored callback. Init must run first, since it fetches the
 * storage service both requests use. Update does no work; all progress happens in the storage
 * callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rcs;

namespace HatchWrapper
{
	public class HatchProfileManager : MonoBehaviour
	{
	    #region Callback delegates
	    public enum Result { PENDING, SUCCESS, DOESNT_EXIST, CONFLICT, ERROR }

	    public delegate void ProfileLoadedEventHandler(Result result, Dictionary<string, string> data);
	    public delegate void ProfileSavedEventHandler(Result result);

	    /// <summary>
	    /// Each holds only the latest caller's callback, replaced by the next Load or Save.
	    /// </summary>
	    public static event ProfileLoadedEventHandler OnProfileLoaded;
	    public static event ProfileSavedEventHandler OnProfileSaved;
	    #endregion
	    
		private static HatchProfileManager m_instance = null;
		
		#region PROPERTIES
		public static HatchProfileManager Instance
		{
			get { 
				return m_instance; 
			}
		}
		#endregion

	    #region Private
	    private enum State { INITIAL, LOAD, SAVE, READY, ERROR }
	    /// <summary>
	    /// The format is key@value$key@value. For example {a:1, b:2} is stored as "a@1$b@2". A '%',
	    /// '@' or '$' in a key or value is stored as %25, %40 or %24.
	    /// </summary>
	    const char ENTRY_OUTER_SEPERATOR = '$';
	    const char ENTRY_INNER_SEPERATOR = '@';

	    const string KEY = "profile";
	    const bool USE_SINGLE_ENTRY = true;
	    const bool SHOW_DEBUG_SYNC_MESSAGES = false;

	    private State m_state;
	    private Result m_result;

	    private Dictionary<string, string> m_data;
	    private Queue<string> m_asyncEntries;	//This is here to deal with multiple entries.
	    private DateTime m_stateStartTimestamp;

	    private ServiceStorage m_serviceStorage = null;
		#endregion
		
		public void Init()
		{
            m_serviceStorage = HatchManager.Instance.serviceManager.GetServiceStorage();
		}

		public void Awake()
		{
			// Later instances log a warning and are not reachable through Instance.
			if (m_instance == null) m_instance = this;
			else Debug.LogWarning("Multiple instances of HatchProfileManager found");
			
			DontDestroyOnLoad(gameObject);

	        m_stateStartTimestamp = DateTime.Now;

	        SetState(State.INITIAL);
		}

        public void Update()
        {
            switch(m_state)
            {
                case State.INITIAL:
                    {
                    }
                    break;
                case State.LOAD:
                    {
                    }
                    break;
                case State.SAVE:
                    {
                    }
                    break;
                case State.READY:
                    {
                    }
                    break;
                case State.ERROR:
                    {
                    }
                    break;
            }
        }

	    /// <summary>
	    /// Ignored while a load or save is pending, so the new callback is never called. The keys
	    /// only seed m_data, and a successful load replaces it with exactly the stored pairs; a
	    /// repeated key makes Add throw.
	    /// </summary>
	    public void Load(string[] keys, ProfileLoadedEventHandler OnProfileLoadedCallback)
	    {
	        if(m_state != State.LOAD && m_state != State.SAVE)
	        {
	            OnProfileLoaded = OnProfileLoadedCallback;
	            m_data = new Dictionary<string, string>();

	            foreach(string key in keys)
	            {
	                m_data.Add(key, String.Empty);
	            }

	            SetState(State.LOAD);
	        }
	    }

	    /// <summary>
	    /// Unlike Load, not blocked while a request is pending; it replaces the callback and data
	    /// immediately.
	    /// </summary>
	    public void Save(Dictionary<string, string> data, ProfileSavedEventHandler OnProfileSavedCallback)
	    {
	        OnProfileSaved = OnProfileSavedCallback;
	        m_data = data;

	        SetState(State.SAVE);
	    }

        private void SetState(State state)
        {
            m_stateStartTimestamp = DateTime.Now;
            m_state = state;

            switch(m_state)
            {
			case State.INITIAL:
				{
				}
				break;
			case State.LOAD:
				{
	                m_asyncEntries = new Queue<string>();

	                m_asyncEntries.Enqueue(HatchProfileManager.KEY);
				
	                m_serviceStorage.Get(m_asyncEntries.Dequeue(), OnSuccesLoadFromHatch, OnFailLoadFromHatch);
				}
				break;
			case State.SAVE:
				{
	                m_asyncEntries = new Queue<string>();

	                string valuesToSave = String.Empty;

	                foreach(KeyValuePair<string, string> entry in m_data)
	                {
						// {a:1, b:2} builds "a@1$b@2$"; the trailing '$' is removed below.
						valuesToSave += string.Format("{0}{1}{2}{3}", Escape(entry.Key), ENTRY_INNER_SEPERATOR, Escape(entry.Value), ENTRY_OUTER_SEPERATOR);
	                }

	                if(valuesToSave.Length > 0)
	                    valuesToSave = valuesToSave.Remove(valuesToSave.Length-1);

	                // Stored raw as one string value under the profile key.
	                m_serviceStorage.Set(HatchProfileManager.KEY, valuesToSave, OnSuccesSaveToHatch, OnFailSaveToHatch, Rcs.Storage.UploadMode.ModeRaw);
				}
				break;
			case State.READY:
				{
				}
				break;
			case State.ERROR:
				{
				}
				break;
            }
        }

        private static string Escape(string s)
        {
            // '%' is replaced first so the '%' added by the later replacements is not escaped
            // again; "a@b" becomes "a%40b".
            return (s ?? string.Empty).Replace("%", "%25").Replace("@", "%40").Replace("$", "%24");
        }

        private void OnSuccesLoadFromHatch(string key, string value)
        {
            try
            {
                m_data = new Dictionary<string, string>();

                // Separators inside keys and values were escaped on save, so each '$' and '@'
                // found here splits entries; Uri.UnescapeDataString turns %25, %40 and %24 back.
                // An entry without '@' or a repeated key throws and is reported as ERROR.
                string[] entries = value.Split(ENTRY_OUTER_SEPERATOR);

                foreach(string entry in entries)
                {
                    string[] pair = entry.Split(ENTRY_INNER_SEPERATOR);
                    m_data.Add(Uri.UnescapeDataString(pair[0]), Uri.UnescapeDataString(pair[1]));
                }

                m_result = Result.SUCCESS;
                SetState(State.READY);
            }
            catch
            {
                m_result = Result.ERROR;
                SetState(State.ERROR); 
            }

            if(OnProfileLoaded != null) { OnProfileLoaded(m_result, m_data); }
        }

        private void OnFailLoadFromHatch(string key, Rcs.Storage.ErrorCode errorCode)
        {
            SetState(State.ERROR);

            // A missing key is reported as DOESNT_EXIST, any other failure as ERROR; both pass
            // null data.
            if(errorCode == Rcs.Storage.ErrorCode.ErrorNoSuchKey)
                m_result = Result.DOESNT_EXIST;
            else
                m_result = Result.ERROR;

            if(OnProfileLoaded != null) { OnProfileLoaded(m_result, null); }
        }

        private void OnSuccesSaveToHatch(string key)
        {
            m_result = Result.SUCCESS;

            // Unlike the failure paths, the callback runs before the state changes.
            if(OnProfileSaved != null) { OnProfileSaved(m_result); }
                
            SetState(State.READY);
        }

        private void OnFailSaveToHatch(string key, Rcs.Storage.ErrorCode errorCode, string localValue, string remoteValue)
        {
            SetState(State.ERROR);

            // A storage conflict reports CONFLICT; the local and remote values are not passed on.
            if(errorCode == Rcs.Storage.ErrorCode.ErrorConflict)
                m_result = Result.CONFLICT;
            else
                m_result = Result.ERROR;

            if(OnProfileSaved != null) { OnProfileSaved(m_result); }
        }
	}
}

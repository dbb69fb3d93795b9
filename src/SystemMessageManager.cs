/*
 * Keeps a list of system messages that it downloads as an XML file and refreshes on a timer,
 * driven by a small state machine. Init enters REFRESHING, which starts the download. On success a
 * coroutine opens the local file, merges its messages into the list and the lookup dictionary,
 * prunes the player profile and enters READY; any failure enters ERROR. Update counts unscaled
 * seconds since the last state change and starts a new download after REFRESH_INTERVAL in READY or
 * ERROR_RETRY_INTERVAL in ERROR. Awake must run before Init, because it creates the collections.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using HatchWrapper;

public class SystemMessageManager : ManagerBase
{
    enum State
    {
        INITIAL,
        REFRESHING,
        READY,
        OFFLINE,
        ERROR
    };

    private const float REFRESH_INTERVAL = 300;                                 // Refresh messages every 5 min when in READY state
    private const float ERROR_RETRY_INTERVAL = 60;                              // Retry in 1 min when there is an error
    private const string XML_PATH = "SystemMessages.xml";                       // Path of System Messages file on the server

    private State m_state;
    /// <summary>
    /// Seconds since the last SetState call, which resets it to zero, so each interval counts from
    /// entering the state.
    /// </summary>
    private float m_timer;
    private List<SystemMessageProperties> m_messages;
    private Dictionary<string, SystemMessageProperties> m_messagesByID;

    private static SystemMessageManager m_instance = null;
    public static SystemMessageManager Instance { get { return m_instance; } }

    public SystemMessageManager() : base() { }

    // -----------------------------------------------
    // MonoBehaviour methods
    // -----------------------------------------------
    public void Awake()
    {
        // Only the first instance becomes the singleton and creates the collections; a later
        // instance keeps null collections.
        if (m_instance == null)
        {
            m_instance = this;
            SetState(State.INITIAL);
        }
    }

    // -----------------------------------------------
    // ManagerBase
    // -----------------------------------------------
    public override void Init()
    {
        // Without either Hatch manager no download can start, so the manager stays OFFLINE with an
        // empty list, and Update never leaves that state.
        if (HatchManager.Instance == null || HatchFilesDownloadManager.Instance == null)
        {
            SetState(State.OFFLINE);
        }
        else
        {
            SetState(State.REFRESHING);
        }        
        m_initialized = true;
    }

    public void Update()
    {
        // Unscaled time keeps the refresh counting even when the game's time scale is zero or
        // reduced.
        m_timer += Time.unscaledDeltaTime;
        switch(m_state)
        {
            case State.INITIAL: break;
            case State.REFRESHING: break;
            // Example: a manager that entered READY at 0 s reaches 300 s of unscaled time and
            // starts a new download; ERROR does the same after 60 s.
            case State.READY: if (m_timer >= REFRESH_INTERVAL) SetState(State.REFRESHING); break;
            case State.OFFLINE: break;
            case State.ERROR: if(m_timer >= ERROR_RETRY_INTERVAL) SetState(State.REFRESHING); break;
        }
    }

    /// <summary>
    /// Merges the downloaded list into the cached one by ID, so message objects already cached
    /// survive a refresh and their attributes are not reread. Example: cached {B, C} and XML {A, B}
    /// gives A added, B kept as it was, C removed from both collections and deleted from the
    /// profile.
    /// </summary>
    public void ParseXML(XmlDocument doc)
    {
        // Build the list of IDs in the received XML
        HashSet<string> xmlIDs = new HashSet<string>();

        // Parse XML and add entries that didn't exist before
        XmlNodeList messageNodes = doc.SelectNodes("SystemMessages/Message");
        foreach(XmlNode messageNode in messageNodes)
        {
            string id = XMLHelper.GetAttributeString(messageNode, "id", string.Empty);
            // Nodes without an id are ignored: they are neither added nor counted as present, so
            // they keep no cached message alive.
            if (string.IsNullOrEmpty(id))
                continue;

            xmlIDs.Add(id);
            if (m_messagesByID.ContainsKey(id))
                continue;

            SystemMessageProperties message = new SystemMessageProperties(messageNode);
            m_messages.Add(message);
            m_messagesByID.Add(message.id, message);
        }

        // Now remove entries corresponding to the IDs that are in our dictionary but not in the XML
        HashSet<string> missingIDs = new HashSet<string>(m_messagesByID.Keys);
        // Iterates a copy of the keys, because removing from the dictionary while enumerating its
        // own Keys would throw.
        foreach(string id in missingIDs)
        {
            if (xmlIDs.Contains(id))
                continue;

            m_messages.Remove(m_messagesByID[id]);
            m_messagesByID.Remove(id);
        }

        // Delete from the profile all the messages that are not in the xml anymore
        List<string> messagesToBeDeleted = new List<string>();
        // Deletions are collected first and applied in a second loop, so nothing is removed while
        // the profile's keys are being enumerated.
        foreach(string messageID in Profile.Instance.systemMessages.messages.Keys)
        {
            if(!m_messagesByID.ContainsKey(messageID))
            {
                messagesToBeDeleted.Add(messageID);
            }
        }
        foreach(string id in messagesToBeDeleted)
        {
            Profile.Instance.systemMessages.RemoveMessage(id);
        }
    }

    public List<SystemMessageProperties> messages
    {
        get { return m_messages; }
    }

    // -----------------------------------------------
    // Internal Methods
    // -----------------------------------------------
    private void OnDownloadSuccess(string fileName, string localPath)
    {
        string path = "file:///" + localPath;
        StartCoroutine(OpenDownloadedFile(path));
    }

    private void OnDownloadError(string error)
    {
        SetState(State.ERROR);
    }

    /// <summary>
    /// Loading, parsing, merging and verifying share one try block, so an exception from any of
    /// them ends in ERROR and a retry after ERROR_RETRY_INTERVAL.
    /// </summary>
    IEnumerator OpenDownloadedFile(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            WWW www = new WWW(path);
            yield return www;
            if (www.error != null)
            {
                SetState(State.ERROR);
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(www.text);
                    ParseXML(doc);
                    VerifyProfile();
                    SetState(State.READY);
                }
                catch (Exception)
                {
                    SetState(State.ERROR);
                }
            }
            www.Dispose();
            www = null;
        }
        else
        {
            SetState(State.ERROR);
        }
    }

    // Check the profile state (if messages have expired, etc) and remove the messages that need to be removed
    private void VerifyProfile()
    {
        // With no cached messages, nothing in the profile is checked or removed.
        if (Profile.Instance.systemMessages == null || Profile.Instance.systemMessages.messages == null || m_messages == null || m_messages.Count <= 0)
            return;

        HashSet<string> messageIDsInProfile = new HashSet<string>(Profile.Instance.systemMessages.messages.Keys);
        foreach(string profileMessageID in messageIDsInProfile)
        {
            if (!m_messagesByID.ContainsKey(profileMessageID))
            {
                Profile.Instance.systemMessages.RemoveMessage(profileMessageID);
            }

            // Only checked while the online clock is ready; a message whose end date is before the
            // online time is removed from the profile.
            if (OnlineTimeManager.Instance.ready && OnlineTimeManager.Instance.GetTime() > m_messagesByID[profileMessageID].endDate)
            {
                Profile.Instance.systemMessages.RemoveMessage(profileMessageID);
            }
        }
    }

    private void SetState(State state)
    {
        m_state = state;
        m_timer = 0;

        switch(m_state)
        {
            case State.INITIAL: 
                {
                    m_messages = new List<SystemMessageProperties>();
                    m_messagesByID = new Dictionary<string, SystemMessageProperties>();
                    break;
                }

            case State.REFRESHING:
                {
                    // The download runs asynchronously; the state stays REFRESHING until
                    // OnDownloadError or the coroutine started by OnDownloadSuccess changes it.
                    HatchFilesDownloadManager.Instance.DownloadFile(XML_PATH, new HatchFilesDownloadManager.GetFileSuccessEventHandler(OnDownloadSuccess), new HatchFilesDownloadManager.GetFileErrorEventHandler(OnDownloadError), null);
                    break;
                }
            case State.READY: break;
            case State.OFFLINE: break;
            case State.ERROR: break;
        }
    }
}

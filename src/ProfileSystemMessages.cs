using System.Collections.Generic;
using GameSparks.Core;
using System;

/// <summary>
/// Profile section stored under "systemMessages"; each document key is a message id and its value
/// is the lower-case status name.
/// </summary>
[System.Serializable]
public class ProfileSystemMessages : ProfileEntryBase
{

	public enum Status
	{
		NEW,
		SEEN,
		CLAIMED
	};

    //---------------------------------------------------------------
    // Attributes
    //---------------------------------------------------------------
	Dictionary<string, Status>							m_messages;					// Values: Status

	//---------------------------------------------------------------
    // Getters / Setters
	//---------------------------------------------------------------
	public Dictionary<string, Status> messages { get { return m_messages; } }

	//---------------------------------------------------------------
	// Methods
	//---------------------------------------------------------------
	/// <summary>
	/// Constructor. 
	/// </summary>
	public ProfileSystemMessages() {
		m_key = "systemMessages";
    }

	/// <summary>
	/// Resets all the profile.
	/// </summary>
	public override void Reset() {
		// Clean messages
		m_messages = new Dictionary<string, Status>();
	}

	//---------------------------------------------------------------
    // Load & Save methods
    //---------------------------------------------------------------
    public override void Load(GSData data, int version) {
        // Components just copy value from cloudData.data["XXX"]

		m_messages = new Dictionary<string, Status>();

		foreach (KeyValuePair<string, object> entry in data.BaseData)
        {
			// Any value that is not a Status name makes Parse throw and aborts the load; duplicate
			// keys cannot occur in the document.
			m_messages.Add(entry.Key, (Status)Enum.Parse(typeof(Status), data.GetString(entry.Key), true));
        }
    }

    public override GSData Save()
    {
        GSRequestData gsData = new GSRequestData();

		foreach (KeyValuePair<string, Status> entry in m_messages)
        {
			gsData.AddString(entry.Key, entry.Value.ToString().ToLower());
        }

        return gsData;
    }

	/// <summary>
	/// Removes a message from the dict if exists
	/// </summary>
	/// <param name="id">Message ID.</param>
	public void RemoveMessage(string id) {
		if(m_messages.ContainsKey(id)) {
			m_messages.Remove(id);
		}
	}

	/// <summary>
	/// Gets the message last status if exists or NEW by default
	/// </summary>
	/// <returns>The message status.</returns>
	/// <param name="id">Message ID.</param>
	public Status GetMessageStatus(string id) {
		// Messages never stored count as NEW, so removing an entry makes it read as new again.
		if(m_messages.ContainsKey(id)) {
			return m_messages[id];
		}

		// New message
		return Status.NEW;
	}

	/// <summary>
	/// Sets a message status and adds an entry to the dictionary if not previously there
	/// </summary>
	/// <param name="id">Message ID.</param>
	/// <param name="status">Status.</param>
	public void SetMessageStatus(string id, Status status) {
		if(!m_messages.ContainsKey(id)) {
			m_messages.Add(id, status);
		} else {
			m_messages[id] = status;
		}
	}
}

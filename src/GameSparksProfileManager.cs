using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

/// <summary>
/// Keeps the player's profile document, an object with one entry per profile section.
/// When GameSparks is in use (the online start creates its managers) the document lives on the
/// server, read and written through events. Otherwise (the offline start) it is a local file,
/// Application.persistentDataPath + Profile.LOCAL_FILE_NAME, holding the document as GSData JSON;
/// it is read and written at once and the callbacks run before the call returns.
/// </summary>
public sealed class GameSparksProfileManager
{
	public delegate void GetProfileCallback(bool success, GSData data);
	public delegate void SetProfileCallback(bool success);
	public delegate void GetPublicProfileCallback(bool success, PublicProfile profile);

	//======================================
	// Singleton
	//======================================
	static readonly GameSparksProfileManager m_instance = new GameSparksProfileManager();
	public static GameSparksProfileManager Instance {
		get { return m_instance; }
	}

	private GameSparksProfileManager() {}

	//======================================
	// Members
	//======================================
	// One pending callback per request kind; a newer call replaces the older one.
	private GetProfileCallback m_getProfileCallback;
	private SetProfileCallback m_setProfileCallback;
	private GetPublicProfileCallback m_getPublicProfileCallback;

	// Local writes that failed in a row, reported to the retry callback.
	private int m_failedWrites = 0;

	private bool online {
		get { return GameSparksManager.instance != null && GameSparksRequestManager.instance != null; }
	}

	private string localFilePath {
		get { return Application.persistentDataPath + Profile.LOCAL_FILE_NAME; }
	}

	//======================================
	// Methods
	//======================================
	/// <summary>
	/// Reads the whole document. A player with no saved document gets an empty one.
	/// </summary>
	public void GetProfile(GetProfileCallback _callback)
	{
		m_getProfileCallback = _callback;
		if(online) {
			LogEventRequest request = new LogEventRequest();
			request.SetEventKey("Profile_Get");
			GameSparksRequestManager.instance.SendRequest(request, OnGetProfile);
			return;
		}

		GSData data;
		try {
			data = ReadLocalDocument();
		} catch(Exception e) {
			Debug.LogWarning(string.Format("GameSparksProfileManager :: Can't read the profile at '{0}' ({1})", localFilePath, e.Message));
			data = null;
		}
		Answer(data != null, data);
	}

	/// <summary>
	/// Writes the sections in _delta over those of the stored document; the other sections stay.
	/// Online, a failed send is retried and each retry is told to _retryCallback; _callback gets
	/// the final result. Offline, a failed write is told to _retryCallback and the sections are
	/// written again with the next save.
	/// </summary>
	public void SetProfile(GSRequestData _delta, SetProfileCallback _callback, Action<int, string> _retryCallback)
	{
		m_setProfileCallback = _callback;
		if(online) {
			LogEventRequest request = new LogEventRequest();
			request.SetEventKey("Profile_Set");
			request.SetEventAttribute("profile", _delta);
			GameSparksRequestManager.instance.SendRequest(request, OnSetProfile, _retryCallback, true, true);
			return;
		}

		try {
			GSRequestData document = ReadLocalDocument();
			foreach(KeyValuePair<string, object> section in _delta.BaseData) {
				document.AddObject(section.Key, _delta.GetGSData(section.Key));
			}
			Directory.CreateDirectory(Path.GetDirectoryName(localFilePath));
			File.WriteAllText(localFilePath, document.JSON);
		} catch(Exception e) {
			m_failedWrites++;
			if(_retryCallback != null) _retryCallback(m_failedWrites, e.Message);
			return;
		}

		m_failedWrites = 0;
		SetProfileCallback callback = m_setProfileCallback;
		m_setProfileCallback = null;
		if(callback != null) callback(true);
	}

	/// <summary>
	/// The public profile of the player with GameSparks id _gsid, or the player's own for an empty
	/// id. Other players exist only on the server, so offline this fails.
	/// </summary>
	public void GetPublicProfile(string _gsid, GetPublicProfileCallback _callback)
	{
		m_getPublicProfileCallback = _callback;
		if(!online) {
			OnGetPublicProfile(new GameSparksError(), null);
			return;
		}

		LogEventRequest request = new LogEventRequest();
		request.SetEventKey("Profile_GetPublic");
		request.SetEventAttribute("userId", _gsid);
		GameSparksRequestManager.instance.SendRequest(request, OnGetPublicProfile);
	}

	//======================================
	// Callbacks
	//======================================
	private void OnGetProfile(GameSparksError _errors, LogEventResponse _response)
	{
		bool success = !_errors.isError;
		GSData data = null;
		if(success) {
			data = (_response.ScriptData != null ? _response.ScriptData.GetGSData("profile") : null) ?? new GSData();
		}
		Answer(success, data);
	}

	private void OnSetProfile(GameSparksError _errors, LogEventResponse _response)
	{
		SetProfileCallback callback = m_setProfileCallback;
		m_setProfileCallback = null;
		if(callback != null) callback(!_errors.isError);
	}

	/// <summary>
	/// A null response is a failure, and so is a profile missing a field PublicProfile needs.
	/// </summary>
	private void OnGetPublicProfile(GameSparksError _errors, LogEventResponse _response)
	{
		PublicProfile profile = null;
		if(_response != null && !_errors.isError && _response.ScriptData != null && _response.ScriptData.GetGSData("profile") != null) {
			try {
				profile = new PublicProfile(_response.ScriptData.GetGSData("profile"));
			} catch(Exception e) {
				Debug.LogWarning(string.Format("GameSparksProfileManager :: Bad public profile ({0})", e.Message));
			}
		}

		GetPublicProfileCallback callback = m_getPublicProfileCallback;
		m_getPublicProfileCallback = null;
		if(callback != null) callback(profile != null, profile);
	}

	//======================================
	// Internal
	//======================================
	private void Answer(bool _success, GSData _data)
	{
		GetProfileCallback callback = m_getProfileCallback;
		m_getProfileCallback = null;
		if(callback != null) callback(_success, _data);
	}

	/// <summary>
	/// The local document, empty when there is no file yet; throws when the file can't be read
	/// or parsed.
	/// </summary>
	private GSRequestData ReadLocalDocument()
	{
		if(!File.Exists(localFilePath)) return new GSRequestData();
		return new GSRequestData(File.ReadAllText(localFilePath));
	}
}

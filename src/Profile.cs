using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;

/// <summary>
/// Profile.
/// <b>How to add a new entry to the profile</b>
/// 1. Create a <b>ProfileEntry</b> for the feature to profile, following the standards in this class and adding more methods if required.
/// 2. Add a reference to that <b>ProfileEntry</b> within the <b>m_entries</b> dictionary.
/// <br>
/// <b>Usage</b>: Use the <b>Profile.Instance</b> property to access any profile entry.
/// </summary>
public sealed class Profile {
    /// <summary>
    /// Stamped into the meta section on every save and passed to each entry's Load, so an entry can
    /// branch on older data layouts.
    /// </summary>
    public const int FORMAT_VERSION = 1;

    public const string LOCAL_FILE_NAME = "/profile.dat";
    public const string SELECTED_LANGUAGE_PLAYER_PREFS_KEY = "SelectedLanguage";

    //------------------------------------------------------------------//
    // SINGLETON														//
    //------------------------------------------------------------------//
    static readonly Profile m_instance = new Profile();
    public static Profile Instance {
        get { return m_instance; }
    }

    public delegate void ProfileSaving();
    public event ProfileSaving OnBeforeSaveProfile;

    // ProfileEntries
    private ProfileMeta m_meta;
    private ProfileSettings m_settings;
    private ProfilePlayer m_player;
    private ProfileTeams m_teams;
    private ProfileRoster m_roster;
    private ProfileStamina m_stamina;
    private ProfileCampaign m_campaign;
    private ProfileScheduledEvents m_scheduledEvents;
    private ProfileSoloRaids m_soloRaids;
    private ProfileProgressGates m_progressGates;
    private ProfileTutorials m_tutorials;
    private ProfileGifting m_gifting;
    private ProfileInventory m_inventory;
    private ProfileBonuses m_bonuses;
    private ProfileMissions m_missions;
    private ProfileTargetedOffers m_targetedOffers;
    private ProfileGacha m_gacha;
    private ProfileSystemMessages m_systemMessages;
    private ProfileClanGifting m_clanGifting;

    private ProfileAppRating m_appRating;

    // Delta saving support
    private Dictionary<string, GSData> m_previousValues;
    /// <summary>
    /// Maps each section key to its entry. Keys must be unique, since a duplicate key makes the
    /// constructor throw on Add.
    /// </summary>
    private Dictionary<string, ProfileEntryBase> m_entries;

    /// <summary>
    /// Every entry must be registered here to be loaded, saved and reset. An entry left out of
    /// m_entries is never persisted.
    /// </summary>
    private Profile() {
        m_previousValues = new Dictionary<string, GSData>();
        m_entries = new Dictionary<string, ProfileEntryBase>();

        m_meta = new ProfileMeta();
        m_entries.Add(m_meta.key, m_meta);

        m_settings = new ProfileSettings();
        m_entries.Add(m_settings.key, m_settings);

        m_player = new ProfilePlayer();
        m_entries.Add(m_player.key, m_player);

        m_roster = new ProfileRoster();
        m_entries.Add(m_roster.key, m_roster);

        m_teams = new ProfileTeams();
        m_entries.Add(m_teams.key, m_teams);

        m_stamina = new ProfileStamina();
        m_entries.Add(m_stamina.key, m_stamina);

        m_campaign = new ProfileCampaign();
        m_entries.Add(m_campaign.key, m_campaign);

        m_scheduledEvents = new ProfileScheduledEvents();
        m_entries.Add(m_scheduledEvents.key, m_scheduledEvents);

        m_soloRaids = new ProfileSoloRaids();
        m_entries.Add(m_soloRaids.key, m_soloRaids);

        m_progressGates = new ProfileProgressGates();
        m_entries.Add(m_progressGates.key, m_progressGates);

        m_tutorials = new ProfileTutorials();
        m_entries.Add(m_tutorials.key, m_tutorials);

        m_gifting = new ProfileGifting();
        m_entries.Add(m_gifting.key, m_gifting);

        m_inventory = new ProfileInventory();
        m_entries.Add(m_inventory.key, m_inventory);

        m_bonuses = new ProfileBonuses();
        m_entries.Add(m_bonuses.key, m_bonuses);

        m_missions = new ProfileMissions();
        m_entries.Add(m_missions.key, m_missions);

        m_targetedOffers = new ProfileTargetedOffers();
        m_entries.Add(m_targetedOffers.key, m_targetedOffers);

        m_gacha = new ProfileGacha();
        m_entries.Add(m_gacha.key, m_gacha);

        m_systemMessages = new ProfileSystemMessages();
        m_entries.Add(m_systemMessages.key, m_systemMessages);

        m_clanGifting = new ProfileClanGifting();
        m_entries.Add(m_clanGifting.key, m_clanGifting);

        m_appRating = new ProfileAppRating();
        m_entries.Add(m_appRating.key, m_appRating);
    }

    public ProfileMeta meta {
        get { return m_meta; }
    }

    public ProfileSettings settings {
        get { return m_settings; }
    }

    public ProfilePlayer player {
        get { return m_player; }
    }

    public ProfileTeams teams {
        get { return m_teams; }
    }

    public ProfileRoster roster {
        get { return m_roster; }
    }

    public ProfileStamina stamina {
        get { return m_stamina; }
    }

    public ProfileCampaign campaign {
        get { return m_campaign; }
    }

    public ProfileScheduledEvents scheduledEvents {
        get { return m_scheduledEvents; }
    }

    public ProfileSoloRaids soloRaids {
        get { return m_soloRaids; }
    }

    public ProfileProgressGates progressGates {
        get { return m_progressGates; }
    }

    public ProfileTutorials tutorials {
        get { return m_tutorials; }
    }

    public ProfileGifting gifting {
        get { return m_gifting; }
    }

    public ProfileInventory inventory {
        get { return m_inventory; }
    }

    public ProfileBonuses bonuses {
        get { return m_bonuses; }
    }

    public ProfileMissions missions {
        get { return m_missions; }
    }

    public ProfileTargetedOffers targetedOffers {
        get { return m_targetedOffers; }
    }

    public ProfileGacha gacha {
        get { return m_gacha; }
    }

    public ProfileSystemMessages systemMessages {
        get { return m_systemMessages; }
    }

    public ProfileClanGifting clanGifting {
        get { return m_clanGifting; }
    }

    public ProfileAppRating appRating {
        get { return m_appRating; }
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init() {
        // Init only clears state; nothing is fetched until Load is called.
        Reset();
    }

    /// <summary>
    /// Reset the information of the profile and the tracked previous values.
    /// </summary>
    public void Reset() {
        // Clearing the previous values makes the next Save treat every section as changed and send
        // the whole profile.
        m_previousValues.Clear();

        // Reset data
        foreach(ProfileEntryBase entry in m_entries.Values) {
            entry.Reset();
        }
    }

    /// <summary>
    /// Load profile from cloud. This will trigger an EventManager event OnProfileLoaded or OnProfileLoadError once the process has finished.
    /// </summary>
    public void Load() {
        // The result arrives asynchronously in OnLoaded, so the profile keeps its current values
        // until then.
        GameSparksProfileManager.Instance.GetProfile(OnLoaded);
    }
        

    /// <summary>
    /// Save profile to cloud. This will trigger an EventManager event OnProfileSaved or OnProfileSaveError once the process has finished.
    /// </summary>
    public void Save() {
		// Don't save while updating the profile to a new version
		if(ProgressGateManager.Instance != null && ProgressGateManager.Instance.initialized && !ProgressGateManager.Instance.IsOpen("save-profile")) return;
        
        // Pre-process to update server logic
        if (OnBeforeSaveProfile != null) {
            OnBeforeSaveProfile();
        }

        // Store the selected language on PlayerPrefs so we can start the app with the appropriate language from the start
        // Don't do it on profile load since some flows load the profile in the background while the player is already in the menus
        // We don't want to change the language in the middle of something 
        if (m_meta != null && !string.IsNullOrEmpty(m_meta.language) && StringManager.Instance.languageIDs.Contains(m_meta.language)) {
            // Only a language id known to StringManager is written, so an unknown or empty id
            // leaves the stored startup language as it was.
            PlayerPrefs.SetString(SELECTED_LANGUAGE_PLAYER_PREFS_KEY, StringManager.Instance.GetLanguage(m_meta.language).unityName);
        }

        // Make sure rule version is up to date
        m_meta.profileVersion = FORMAT_VERSION;

		// Send delta to cloud. Only send fields that have been changed since the last read from server
        int modified;
        // This call also records what is sent as the new previous values, before the server
        // confirms. A failed save clears them, so the retry sends the whole profile.
        GSRequestData data = DeltaToGSData(out modified);
        // A retry callback only reports the error; the final result arrives in OnSaved.
        GameSparksProfileManager.Instance.SetProfile(data, OnSaved, OnSaveRetry);
    }

    //------------------------------------------------------------------//
    // PRIVATE METHODS			    									//
    //------------------------------------------------------------------//
    /// <summary>
    /// Loaded from server.
    /// </summary>
    /// <param name="success">If set to <c>true</c> success.</param>
    /// <param name="data">Data.</param>
    private void OnLoaded(bool success, GSData data) {
        // Populate the profile with loaded values
        if (success) {
            // On failure the profile keeps whatever values it already had.
            FromGSData(data);
            EventManager.RaiseOnProfileLoaded();
        } else {
            EventManager.RaiseOnProfileLoadError();
        }
    }

    /// <summary>
    /// Saved to server.
    /// </summary>
    /// <param name="success">If set to <c>true</c> success.</param>
    private void OnSaved(bool success) {
        // On failure Save is called again straight away, so a persistent error keeps producing
        // save attempts and error events.
        if (success) {
            // Inform
            EventManager.RaiseOnProfileSaved();
        } else {
            // Notify error
            EventManager.RaiseOnProfileSaveError();

            // Retry
            m_previousValues.Clear();
            Save();
        }
    }

    /// <summary>
    /// Saving operation to server will be retried.
    /// </summary>
    /// <param name="retryCount">Retry count.</param>
    /// <param name="errorMessage">Error message.</param>
    private void OnSaveRetry(int retryCount, string errorMessage) {
        // Passing false here is assumed to mean the event is not sent at once; the parameter name
        // is not visible.
        AnalyticsManager.Instance.Report("profile-save-retry", new Dictionary<string, string> {
            { "retryCount", retryCount.ToString() },
            { "errorMessage", errorMessage }
        }, false);

        // Inform
        EventManager.RaiseOnProfileSaveError();
    }


    /// <summary>
    /// Populate this instance with the given GSData.
    /// </summary>
    /// <param name="data"></param>
    public bool FromGSData(GSData data) {
        // Error checking
        if (data == null) return false;
        // An empty document or one with no meta section returns false before Reset. Local data is
        // left as it was, so a new player keeps defaults.
        if (data.BaseData.Count <= 0) return false;
        if (!data.ContainsKey(m_meta.key) || data.GetGSData(m_meta.key).BaseData.Count == 0) return false; // A profile without a meta section is considered empty! No save data is present on server

        // Start fresh
        Reset();

		// Parse the meta section first and track it as the previous value
        GSData metaData = data.GetGSData(m_meta.key);
        // Meta is loaded before the other sections because its profileVersion is passed to every
        // later Load.
        m_meta.Load(metaData, FORMAT_VERSION);
        m_previousValues[m_meta.key] = metaData;

		// Parse cloud data
        HashSet<string> parsedContent = new HashSet<string>();
        parsedContent.Add(m_meta.key);
        // Keys the profile does not recognise, and the backend "_id" field, are skipped, so
        // retired sections on the server are ignored.
        foreach(KeyValuePair<string, object> kvp in data.BaseData) {
            // Skip those already parsed
            if (kvp.Key == m_meta.key || kvp.Key == "_id") continue;

            // Found an entry!
            if (m_entries.ContainsKey(kvp.Key)) {
                // One section that fails to parse is reset alone, so a single bad section does not
                // stop the rest of the profile loading.
                try {
					// Let it parse the data!
                    GSData json = data.GetGSData(kvp.Key);
                    m_entries[kvp.Key].Load(json, m_meta.profileVersion);
                    m_previousValues[kvp.Key] = json;
                } catch(Exception) {
					Debug.LogWarning(string.Format("Exception loading profile field: '{0}' :: Reseting field to default", kvp.Key));

					// Reset field and flag as unsaved so next update will send the updated data!
					m_entries[kvp.Key].Reset();
					// An empty previous value never matches a saved section, so the next Save
					// sends this section's defaults.
					m_previousValues[kvp.Key] = new GSData();	// No previous values = no data = reseted
				}

                // Track parsed entries
                parsedContent.Add(kvp.Key);
            }

            // Otherwise, just ignore it!
        }

        // Finally reset values for missing fields
        foreach(KeyValuePair<string, ProfileEntryBase> kvp in m_entries) {
            // Sections absent from the server are reset and marked unsaved, so the next Save
            // writes them out.
            if (!parsedContent.Contains(kvp.Key)) {
                kvp.Value.Reset();
                parsedContent.Add(kvp.Key); // Not really needed, but let's track it in case we implement more similar loops!
                m_previousValues[kvp.Key] = new GSData();	// No previous values = no data = reseted
            }
        }

        // Success!
        return true;
    }

    /// <summary>
    /// Returns the profile as a GSData
	/// Returns only modified entries
	/// Updates previous values nevertheless!
    /// </summary>
    private GSRequestData DeltaToGSData(out int modified) {
        // Collect all entries and add them sequentially
        modified = 0;
        // Builds a payload with only the changed sections. For example, if only "bonuses" changed,
        // just that key is sent and modified is 1.
        GSRequestData data = new GSRequestData();
        foreach (ProfileEntryBase entry in m_entries.Values) {
            // Check if updated or new entry
            GSData newData = entry.Save();
            // Change is detected by comparing serialised JSON text. Any difference in output, even
            // with equal values, counts as a change.
            if (!m_previousValues.ContainsKey(entry.key) || newData.JSON != m_previousValues[entry.key].JSON) {
                modified++;
                m_previousValues[entry.key] = newData;
                data.AddObject(entry.key, newData);
            }
        }
        return data;
    }

    /// <summary>
    /// Builds the full profile with every section, without touching the previous values.
    /// </summary>
    private GSRequestData ToGSData() {
        // Collect all entries and add them sequentially
        GSRequestData data = new GSRequestData();
        foreach (ProfileEntryBase entry in m_entries.Values) {
            GSData newData = entry.Save();
            data.AddObject(entry.key, newData);
        }
        return data;
    }
}

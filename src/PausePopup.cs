/*
 * Pauses a level behind a popup that shows where the player is and lets them mute sound or music.
 * On show it records both volumes, fills the two labels according to the level mode, lets the
 * device sleep, sets the mute icons and reports analytics. The toggle buttons flip a volume
 * between 0 and 1 and push it to Fabric audio groups at once. The profile is saved only on Resume
 * or Escape, and only if a volume differs from the value recorded on show. Quit opens a
 * confirmation popup whose result is forwarded to this popup's callback.
 */
using Fabric;
using UnityEngine;
using System.Collections.Generic;

public class PausePopup : PopupBase
{
    /// <summary>
    /// Holds the region and level numbers or the solo raid tier position; it is shown for campaign
    /// and solo raid and hidden for scheduled events.
    /// </summary>
    private UILabel m_levelCounterLabel;

    private UILabel m_levelNameLabel;

    /// <summary>
    /// Visible whenever the effects volume is 0 or below; it is kept in step on show and on each
    /// toggle.
    /// </summary>
    private UISprite m_soundDisabledIcon;

    private UISprite m_musicDisabledIcon;

    /// <summary>
    /// Temporary storage of the effects volume at the time this popup was opened.  This is used to determine if it is necessary to
    /// save the user settings if they were modified.
    /// </summary>
    private float m_initialEffectsVolume;

    /// <summary>
    /// Temporary storage of the music volume at the time this popup was opened.  This is used to determine if it is necessary to
    /// save the user settings if they were modified.
    /// </summary>
    private float m_initialMusicVolume;


    /// <summary>
    /// Initializes this instance.
    /// </summary>
    protected override void OnInit()
    {
        // The widgets are looked up by child name under this popup, and the later methods use them
        // without null checks.
        Utils.BindComponent<UILabel>(ref m_levelCounterLabel, "LevelCounterLabel", transform);
        Utils.BindComponent<UILabel>(ref m_levelNameLabel, "LevelNameLabel", transform);
        Utils.BindComponent<UISprite>(ref m_soundDisabledIcon, "SoundDisabledIcon", transform);
        Utils.BindComponent<UISprite>(ref m_musicDisabledIcon, "MusicDisabledIcon", transform);

        // Hidden every time the popup is initialized, so nothing under it is ever shown from here.
        GameObject debugContainer = Utils.FindGameObject(transform, "DebugContainer");
        debugContainer.SetActive(false);
    }

    /// <summary>
    /// Raises the show event.
    /// </summary>
    /// <param name="param">Parameter.</param>
    protected override void OnShow(string[] param)
    {
        // Captured before any toggle can run, so Resume and Escape can tell whether the settings
        // changed while the popup was open.
        m_initialEffectsVolume = Profile.Instance.settings.effectsVolume;
        m_initialMusicVolume = Profile.Instance.settings.musicVolume;

        switch(LevelManager.Instance.mode)
        {
            case LevelManager.Mode.CAMPAIGN:
            {
                // Indices are zero-based, so region index 0 and level index 2 are passed to the
                // format as 1 and 3.
                m_levelCounterLabel.text = string.Format(StringManager.Instance.GetString("POPUP_PAUSE_COUNTER_CAMPAIGN_FORMAT"),
                                                         LevelManager.Instance.campaign.currentRegion.index + 1,
                                                         LevelManager.Instance.campaign.currentLevel.index + 1);
                m_levelNameLabel.text = StringManager.Instance.GetString(LevelManager.Instance.currentLevel.displayName);
                m_levelCounterLabel.gameObject.SetActive(true);
                break;
            }

            case LevelManager.Mode.SCHEDULED_EVENT:
            {
                // Scheduled events have no counter, so only the event name is shown and the
                // counter label is hidden.
                m_levelNameLabel.text = StringManager.Instance.GetString(LevelManager.Instance.scheduledEvents.currentEvent.displayName);
                m_levelCounterLabel.gameObject.SetActive(false);
                break;
            }

            case LevelManager.Mode.SOLO_RAID:
            {
                // The counter label gets the tier position out of all tiers, and the name label
                // gets the level position within the current tier: tier index 1 of 4 tiers gives 2
                // and 4, level index 0 of 5 levels gives 1 and 5.
                m_levelCounterLabel.text = string.Format(StringManager.Instance.GetString("POPUP_PAUSE_CAPTION_SOLO_RAID_FORMAT"),
                                                         LevelManager.Instance.soloRaids.currentTier.index + 1,
                                                         LevelManager.Instance.soloRaids.tiers.Count);
                m_levelNameLabel.text = string.Format(StringManager.Instance.GetString("POPUP_PAUSE_COUNTER_SOLO_RAID_FORMAT"),
                                                      LevelManager.Instance.soloRaids.currentLevel.index + 1,
                                                      LevelManager.Instance.soloRaids.currentTier.levels.Count);
                m_levelCounterLabel.gameObject.SetActive(true);
                break;
            }
        }

        // Lets the screen dim by the system setting while paused; OnHide puts back NeverSleep, so
        // the two calls must stay paired.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // The 0-or-below test matches the toggle, which only writes 0 or 1.
        m_soundDisabledIcon.gameObject.SetActive(Profile.Instance.settings.effectsVolume <= 0);
        m_musicDisabledIcon.gameObject.SetActive(Profile.Instance.settings.musicVolume <= 0);

        // The mode enum is lowercased for the report, so CAMPAIGN is sent as campaign.
        AnalyticsManager.Instance.Report("pause-popup-shown",
                                         new Dictionary<string, string>()
                                         {
                                             { "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
                                             { "regionID", LevelManager.Instance.currentContainerID },
                                             { "levelID", LevelManager.Instance.currentLevel.id },
                                             { "musicVolume", Profile.Instance.settings.musicVolume.ToString() },
                                             { "sfxVolume", Profile.Instance.settings.effectsVolume.ToString() },
                                         });
    }

    /// <summary>
    /// Raises the hide event.
    /// </summary>
    protected override void OnHide()
    {
        // Restores the no-sleep timeout that OnShow relaxed.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// Raises the update event.
    /// </summary>
    protected override void OnUpdate()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            // Exact float comparison is enough here because the toggles write only 0 or 1;
            // toggling a volume of 1 twice brings it back to 1, and no save happens.
            if(m_initialEffectsVolume != Profile.Instance.settings.effectsVolume ||
               m_initialMusicVolume != Profile.Instance.settings.musicVolume)
            {
                Profile.Instance.Save();
            }

            if(m_callback != null)
            {
                // Escape passes true, the same first argument Resume passes.
                m_callback(true, null);
            }

            m_popupManager.Back();

            // Escape is reported as a CloseButton press, so listeners treat it like a tap on
            // close.
            EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
        }
    }

    /// <summary>
    /// Raises the button clicked event.
    /// </summary>
    /// <param name="name">Name.</param>
    protected override void OnButtonClicked(string name)
    {
        switch(name)
        {
            case "ResumeButton":
            {
                if(m_initialEffectsVolume != Profile.Instance.settings.effectsVolume ||
                   m_initialMusicVolume != Profile.Instance.settings.musicVolume)
                {
                    Profile.Instance.Save();
                }

                if(m_callback != null)
                {
                    m_callback(true, null);
                }

                m_popupManager.Back();
                break;
            }

            case "QuitButton":
            {
                // Reported before the confirmation popup opens; this popup's callback is not
                // called here.
                AnalyticsManager.Instance.Report("quit-battle-confirmation-popup-shown",
                                                 new Dictionary<string, string>()
                                                 {
                                                     { "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
                                                     { "regionID", LevelManager.Instance.currentContainerID },
                                                     { "levelID", LevelManager.Instance.currentLevel.id },
                                                     { "musicVolume", Profile.Instance.settings.musicVolume.ToString() },
                                                     { "sfxVolume", Profile.Instance.settings.effectsVolume.ToString() },
                                                 });
                // The confirmation result reaches this popup's callback through
                // OnBattleQuitConfirmationPopupClosed.
                PopupManager.Instance.Show("BattleQuitConfirmationPopup", OnBattleQuitConfirmationPopupClosed);
                break;
            }

            case "ToggleSoundButton":
            {
                // Any positive volume becomes 0 and any value of 0 or below becomes 1, so a
                // partial volume such as 0.4 becomes 0, then 1 on the next toggle.
                Profile.Instance.settings.effectsVolume = Profile.Instance.settings.effectsVolume > 0 ? 0 : 1;
                // The effects volume drives two Fabric groups, SFX and Menus; it is applied at
                // once but only saved on Resume or Escape.
                Fabric.EventManager.Instance.PostEvent("SFX", EventAction.SetVolume, Profile.Instance.settings.effectsVolume);
                Fabric.EventManager.Instance.PostEvent("Menus", EventAction.SetVolume, Profile.Instance.settings.effectsVolume);

                m_soundDisabledIcon.gameObject.SetActive(Profile.Instance.settings.effectsVolume <= 0);
                break;
            }

            case "ToggleMusicButton":
            {
                Profile.Instance.settings.musicVolume = Profile.Instance.settings.musicVolume > 0 ? 0 : 1;
                // Music has a single Fabric group; as with effects, saving waits for Resume or
                // Escape.
                Fabric.EventManager.Instance.PostEvent("Music", EventAction.SetVolume, Profile.Instance.settings.musicVolume);

                m_musicDisabledIcon.gameObject.SetActive(Profile.Instance.settings.musicVolume <= 0);
                break;
            }
        }
    }

    /// <summary>
    /// Goes back once more, then forwards the confirmation's canceled flag unchanged to this
    /// popup's callback.
    /// </summary>
    private void OnBattleQuitConfirmationPopupClosed(bool canceled, string[] param)
    {
        m_popupManager.Back();

        if(m_callback != null)
        {
            m_callback(canceled, null);
        }
    }
}

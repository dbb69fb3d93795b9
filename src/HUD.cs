/*
 * Runs the in-level HUD as a state machine: Update advances timed states and SetState runs each
 * state's entry actions, such as fades, music, announcements and popups. Level events subscribed
 * in OnEnable activate the pet and enemy elements built by OnInit, and they move the state machine
 * into intro, revive, outro or solo-raid branches. Popup close callbacks either resume play or end
 * the level. OnInit must run before any level event arrives, because the handlers index the
 * element arrays it fills. When a level ends, OnLevelEnded picks the next menu screen from the
 * level's victory flag and the LevelManager mode.
 */
using UnityEngine;

public class HUD : MenuScreen {
  /// <summary>
  /// The member order is load-bearing: SetState and Update cast the state to an int to index
  /// STATE_DURATION, so adding or reordering members means changing that array to match.
  /// </summary>
  private enum State {
    INITIAL,
    FADING_IN,
    INTRO_DELAY,
    INTRO,
    GAME_ON,
    REVIVING,
    OUTRO_VICTORY,
    OUTRO_DEFEAT,
    SOLO_RAIDS_VICTORY,
    SOLO_RAIDS_DEFEAT,
    FADING_OUT,
    DONE
  }

  /// <summary>
  /// Sizes the enemy element pool, but several handlers loop with a literal 32, so the two must
  /// stay equal.
  /// </summary>
  private const int MAX_ENEMIES = 32;
  private const int MAX_PETS = 4;

  private const string MUSIC_ID = "Sound/Music/Menu";
  private const string BATTLE_START_SOUND_ID = "Sound/VO/BattleStart";
  private const string BOSS_BATTLE_START_SOUND_ID = "Sound/VO/BossBattleStart";

  private const string BOSS_ESCAPED_SOUND_ID = "Sound/VO/BossIsOnTheRun";
  private const string FINAL_WAVE_SOUND_ID = "Sound/VO/FinalWave";

  private const string VICTORY_SOUND_ID = "Sound/Menus/VictoryFlash";
  private const string VICTORY_STINGER_SOUND_ID = "Sound/Music/Stinger/Victory";
  private const string DEFEAT_SOUND_ID = "Sound/VO/Defeat";

  /// <summary>
  /// Seconds each state lasts before Update moves on, indexed by (int)State with one entry per
  /// member. Zero means the state advances on the first Update after it is entered, as with
  /// FADING_IN and OUTRO_DEFEAT. Only the states Update checks use their value; for example,
  /// OUTRO_VICTORY holds for 2.5 s before FADING_OUT.
  /// </summary>
  private readonly float[] STATE_DURATION = new float[] { 0.0f, 0.0f, 0.5f, 0.5f, 0.0f, 0.0f, 2.5f, 0.0f, 0.0f, 0.0f, 0.15f, 0.0f };

  private State m_state;
  /// <summary>
  /// Seconds spent in the current state. SetState resets it to zero, and Update adds the unscaled
  /// time to it.
  /// </summary>
  private float m_timer;

  private HUDPetElementLayoutController m_petElementLayoutController;
  private HUDPetElement[] m_petElements;
  private HUDEnemyElement[] m_enemyElements;
  private UIButton m_pauseButton;

  /// <summary>
  /// Set when FADING_IN is entered from the current mode's data, then played in INTRO and stopped
  /// in OUTRO_VICTORY and DONE, so FADING_IN has to be reached first.
  /// </summary>
  private string m_levelMusicID;
  private string m_levelAmbientID;

  // Debug
  private GameObject m_debugContainer;
  private UILabel m_debugFPSLabel;

  /// <summary>
  /// Builds fixed pools under two child objects, so the HUD never creates elements during play.
  /// Pets are named Pet0 to Pet3 and enemies Enemy00 to Enemy31; each element is told its slot
  /// index.
  /// </summary>
  protected override void OnInit() {
    GameObject gameObject = NGUITools.AddChild(base.gameObject);
    gameObject.name = "Pets";

    m_petElements = new HUDPetElement[MAX_PETS];
    for (int i = 0; i < m_petElements.Length; i++) {
      GameObject petObject = NGUITools.AddChild(gameObject);
      petObject.name = string.Format("Pet{0:0}", i);
      m_petElements[i] = petObject.AddComponent<HUDPetElement>();
      m_petElements[i].Init(i);
    }

    // The layout controller gets the same array the level handlers fill, so both see the same
    // elements.
    m_petElementLayoutController = gameObject.AddComponent<HUDPetElementLayoutController>();
    m_petElementLayoutController.Init(m_petElements);

    gameObject = NGUITools.AddChild(base.gameObject);
    gameObject.name = "Enemies";

    m_enemyElements = new HUDEnemyElement[MAX_ENEMIES];
    for (int j = 0; j < m_enemyElements.Length; j++) {
      GameObject enemyObject = NGUITools.AddChild(gameObject);
      enemyObject.name = string.Format("Enemy{0:00}", j);
      m_enemyElements[j] = enemyObject.AddComponent<HUDEnemyElement>();
      m_enemyElements[j].Init(j);
    }

    Utils.BindComponent<UIButton>(ref m_pauseButton, "PauseButton", base.transform);

    // The container has to be bound before its transform is searched for the FPS label; it then
    // stays hidden.
    Utils.BindGameObject(ref m_debugContainer, "DebugContainer", base.transform);
    Utils.BindComponent<UILabel>(ref m_debugFPSLabel, "LabelFPS", m_debugContainer.transform);

    m_debugContainer.SetActive(false);
  }

  /// <summary>
  /// Every subscription here is removed in OnDisable, so a disabled HUD gets no level events and
  /// re-enabling does not attach the handlers twice.
  /// </summary>
  public void OnEnable() {
    EventManager.OnLevelStarted += OnLevelStarted;
    EventManager.OnLevelEnded += OnLevelEnded;
    EventManager.OnLevelLost += OnLevelLost;
    EventManager.OnLevelWon += OnLevelWon;
    EventManager.OnLevelWaveStarted += OnLevelWaveStarted;
    EventManager.OnLevelWaveTransitionPanningEnded += OnLevelWaveTransitionPanningEnded;
    EventManager.OnLevelWaveEnded += OnLevelWaveEnded;
    EventManager.OnLevelTurnStarted += OnLevelTurnStarted;
    EventManager.OnLevelPlayerDied += OnLevelPlayerDied;
    EventManager.OnPetAllyAssist += OnPetAllyAssist;
    EventManager.OnEnemyExited += OnEnemyExited;
    EventManager.OnProgressGateChanged += OnProgressGateChanged;
    EventManager.OnPickupCollected += OnPickupCollected;
  }

  public void OnDisable() {
    EventManager.OnLevelStarted -= OnLevelStarted;
    EventManager.OnLevelEnded -= OnLevelEnded;
    EventManager.OnLevelLost -= OnLevelLost;
    EventManager.OnLevelWon -= OnLevelWon;
    EventManager.OnLevelWaveStarted -= OnLevelWaveStarted;
    EventManager.OnLevelWaveTransitionPanningEnded -= OnLevelWaveTransitionPanningEnded;
    EventManager.OnLevelWaveEnded -= OnLevelWaveEnded;
    EventManager.OnLevelTurnStarted -= OnLevelTurnStarted;
    EventManager.OnLevelPlayerDied -= OnLevelPlayerDied;
    EventManager.OnPetAllyAssist -= OnPetAllyAssist;
    EventManager.OnEnemyExited -= OnEnemyExited;
    EventManager.OnProgressGateChanged -= OnProgressGateChanged;
    EventManager.OnPickupCollected -= OnPickupCollected;
  }

  public void Update() {
    // While time is frozen, whether by the pause popup or by OnHide, the state machine stops and
    // Escape is ignored, so a second pause popup cannot open.
    if (!m_initialized || Time.timeScale <= 0.0f) {
      return;
    }

    // Uses the same guard as the pause button. Time is frozen first, then the music is paused, the
    // tutorial hidden and the popup shown with OnPausePopupClosed as its callback. The return
    // skips this frame's timer step.
    if (Input.GetKeyDown(KeyCode.Escape) && IsInputEnabled() && ProgressGateManager.Instance.IsOpen("pause-screen") && !TutorialMessageVisual.Instance.showing && !MenuFader.Instance.showing && !MenuFader.Instance.animating) {
      Time.timeScale = 0.0f;
      Fabric.EventManager.Instance.PostEvent("Music", Fabric.EventAction.PauseSound);
      TutorialMessageVisual.Instance.visible = false;
      PopupManager.Instance.Show("PausePopup", OnPausePopupClosed);
      return;
    }

    // Caps each frame's contribution at about 1/30 s, so a hitch cannot skip a timed state. A 0.2
    // s stall adds only 0.0333 s, so the 0.5 s INTRO_DELAY needs at least 15 frames.
    m_timer += Mathf.Min(Time.unscaledDeltaTime, 0.033333335f);
    switch (m_state) {
      case State.INITIAL: {
        break;
      }
      case State.FADING_IN: {
        if (m_timer >= STATE_DURATION[(int)m_state]) {
          SetState(State.INTRO_DELAY);
        }
        break;
      }
      case State.INTRO_DELAY: {
        if (m_timer >= STATE_DURATION[(int)m_state]) {
          SetState(State.INTRO);
        }
        break;
      }
      case State.INTRO: {
        if (m_timer >= STATE_DURATION[(int)m_state]) {
          SetState(State.GAME_ON);
        }
        break;
      }
      // GAME_ON, REVIVING and the solo-raid states have no timed exit; level events or popup
      // callbacks move them on.
      case State.GAME_ON: {
        break;
      }
      case State.REVIVING: {
        break;
      }
      case State.OUTRO_VICTORY: {
        if (m_timer >= STATE_DURATION[(int)m_state]) {
          SetState(State.FADING_OUT);
        }
        break;
      }
      case State.OUTRO_DEFEAT: {
        if (m_timer >= STATE_DURATION[(int)m_state]) {
          SetState(State.FADING_OUT);
        }
        break;
      }
      case State.SOLO_RAIDS_VICTORY: {
        break;
      }
      case State.SOLO_RAIDS_DEFEAT: {
        break;
      }
      case State.FADING_OUT: {
        if (m_timer >= STATE_DURATION[(int)m_state]) {
          SetState(State.DONE);
        }
        break;
      }
      case State.DONE: {
        break;
      }
    }
  }

  protected override void OnShow(string[] param) {
    // Undoes the freeze set in OnHide. The param check is case-insensitive; null, empty or any
    // other first parameter leaves the current state as it is.
    Time.timeScale = 1.0f;

    if ((param != null) && (param.Length > 0) && !string.IsNullOrEmpty(param[0]) && param[0].ToLower() == "reset") {
      SetState(State.INITIAL);
    }
  }

  protected override void OnHide() {
    Time.timeScale = 0.0f;
  }

  private void OnApplicationPause(bool paused) {
    // On resume, the screen is kept from sleeping only during GAME_ON. Nothing here resets it in
    // other states.
    if (!paused && (m_state == State.GAME_ON)) {
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
  }

  protected override void OnButtonClicked(string name) {
    switch (name) {
      case "PauseButton": {
        if (IsInputEnabled() && ProgressGateManager.Instance.IsOpen("pause-screen") && !TutorialMessageVisual.Instance.showing && !MenuFader.Instance.showing && !MenuFader.Instance.animating) {
          Time.timeScale = 0.0f;
          Fabric.EventManager.Instance.PostEvent("Music", Fabric.EventAction.PauseSound);
          TutorialMessageVisual.Instance.visible = false;
          PopupManager.Instance.Show("PausePopup", OnPausePopupClosed);
        }
        break;
      }
    }
  }

  /// <summary>
  /// Slots past level.pets.Length are deactivated, and pets beyond the fourth are not shown. The
  /// pause button's visibility follows the gate at this moment and later through
  /// OnProgressGateChanged.
  /// </summary>
  private void OnLevelStarted(Level level) {
    for (int i = 0; i < m_petElements.Length; i++) {
      if (i < level.pets.Length) {
        m_petElements[i].Activate(level.pets[i]);
      } else {
        m_petElements[i].Deactivate();
      }
    }

    m_pauseButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("pause-screen"));
    SetState(State.FADING_IN);
  }

  private void OnLevelEnded(Level level) {
    for (int i = 0; i < m_petElements.Length; i++) {
      m_petElements[i].Deactivate();
    }

    for (int j = 0; j < 32; j++) {
      m_enemyElements[j].Deactivate();
    }

    // In a solo raid, only the tier's last level leads to VictoryScreen. For a 3-level tier, index
    // 2 goes there, while index 0 or 1 returns to SoloRaidsScreen with "victory".
    if (level.stats.victory) {
      switch (LevelManager.Instance.mode) {
        case LevelManager.Mode.CAMPAIGN:
        case LevelManager.Mode.SCHEDULED_EVENT: {
          m_menuManager.SetScreen("VictoryScreen", "reset");
          break;
        }
        case LevelManager.Mode.SOLO_RAID: {
          if (LevelManager.Instance.soloRaids.currentLevel.index >= (LevelManager.Instance.soloRaids.currentTier.levels.Count - 1)) {
            m_menuManager.SetScreen("VictoryScreen", "reset");
          } else {
            m_menuManager.SetScreen("SoloRaidsScreen", "victory");
          }
          break;
        }
      }
    } else {
      switch (LevelManager.Instance.mode) {
        case LevelManager.Mode.CAMPAIGN: {
          m_menuManager.SetScreen("CampaignScreen", "fade");
          break;
        }
        case LevelManager.Mode.SCHEDULED_EVENT: {
          m_menuManager.SetScreen("ScheduledEventsScreen", "fade");
          break;
        }
        case LevelManager.Mode.SOLO_RAID: {
          m_menuManager.SetScreen("SoloRaidsScreen", "defeat");
          break;
        }
      }
    }
  }

  private void OnLevelWon(Level level) {
    // Uses the inverse of the OnLevelEnded test: a solo raid level that is not the tier's last
    // gets the popup state, and every other win plays the victory outro.
    if ((LevelManager.Instance.mode == LevelManager.Mode.SOLO_RAID) && (LevelManager.Instance.soloRaids.currentLevel.index < (LevelManager.Instance.soloRaids.currentTier.levels.Count - 1))) {
      SetState(State.SOLO_RAIDS_VICTORY);
    } else {
      SetState(State.OUTRO_VICTORY);
    }
  }

  private void OnLevelLost(Level level) {
    SetState(State.OUTRO_DEFEAT);
  }

  /// <summary>
  /// Packs the non-null enemies into the lowest slots in order. With [A, null, B], A goes in slot
  /// 0, slot 1 is deactivated and then given B, and slots 3 to 31 are deactivated. Entries past 32
  /// are not shown.
  /// </summary>
  private void OnLevelWaveStarted(Level level, int index, bool boss) {
    int num = 0;
    for (int i = 0; i < 32; i++) {
      Enemy enemy = (i < level.enemies.Length) ? level.enemies[i] : null;
      if (enemy == null) {
        m_enemyElements[i].Deactivate();
      } else {
        m_enemyElements[num++].Activate(enemy);
      }
    }
  }

  private void OnLevelWaveTransitionPanningEnded(Level level, int nextWave) {
    // nextWave is compared with the last index, so with totalWaves 5 the final-wave cue plays when
    // nextWave is 4.
    if (nextWave == level.totalWaves - 1) {
      OSFManager.Instance.Play("osf-final-wave", base.transform);
      Fabric.EventManager.Instance.PostEvent(FINAL_WAVE_SOUND_ID, Fabric.EventAction.PlaySound, base.gameObject);
    }
  }

  /// <summary>
  /// Clears the whole pool so the next OnLevelWaveStarted starts from empty slots.
  /// </summary>
  private void OnLevelWaveEnded(Level level, int index) {
    for (int i = 0; i < 32; i++) {
      m_enemyElements[i].Deactivate();
    }
  }

  private void OnLevelTurnStarted(Level level, Character.Side side, bool willAttack) {
  }

  private void OnLevelPlayerDied(Level level) {
    // Campaign and scheduled events go through the revive flow, while solo raids skip it and go
    // straight to the defeat popup.
    switch (LevelManager.Instance.mode) {
      case LevelManager.Mode.CAMPAIGN:
      case LevelManager.Mode.SCHEDULED_EVENT: {
        SetState(State.REVIVING);
        break;
      }
      case LevelManager.Mode.SOLO_RAID: {
        SetState(State.SOLO_RAIDS_DEFEAT);
        break;
      }
    }
  }

  private void OnPetAllyAssist(Pet pet, Pet ally, int count, int mana) {
    // The mana gain is shown as ten times its value, passed twice: mana 3 shows "+30". No effect
    // plays for zero or negative mana.
    if (mana > 0) {
      OSFManager.Instance.PlayInWorldPosition("osf-ally-assist", base.transform, pet.transform.position, 0.0f, null, 0.0f, new string[] {
        string.Format("+{0}", mana * 10),
        string.Format("+{0}", mana * 10)
      });
    }
  }

  private void OnEnemyExited(Enemy enemy, bool boss) {
    if (boss) {
      OSFManager.Instance.Play("osf-boss-escaped", base.transform);
      Fabric.EventManager.Instance.PostEvent(BOSS_ESCAPED_SOUND_ID, Fabric.EventAction.PlaySound, base.gameObject);
    }
  }

  private void OnProgressGateChanged(string gate) {
    if ((gate == "pause-screen") && (m_pauseButton != null)) {
      m_pauseButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("pause-screen"));
    }
  }

  private void OnPickupCollected(Pickup pickup, Pet pet) {
    if ((pickup != null) && (pickup.buff != null) && (pickup.buff.type == Buff.Type.GOLD)) {
      // The shown gold is the buff value times the level's multiplier, rounded: 4 × 1.6 = 6.4
      // shows "6".
      string value = Mathf.RoundToInt(pickup.buff.value * Level.Instance.stats.goldMultiplier).ToString();
      OSFManager.Instance.PlayInWorldPosition("osf-gold-pickup", base.transform, pickup.transform.position, 0.0f, null, 0.0f, new string[] {
                value
      });
    }
  }

  /// <summary>
  /// Time and the tutorial are restored in both cases. A non-canceled close means quit: effects
  /// stop, the level ends, the popup is popped and the mode's menu screen is shown. Cancel only
  /// unpauses the music paused when the popup opened.
  /// </summary>
  private void OnPausePopupClosed(bool canceled, string[] param) {
    Time.timeScale = 1.0f;
    TutorialMessageVisual.Instance.visible = true;

    if (!canceled) {
      OSFManager.Instance.Stop();
      Level.Instance.End(true);
      PopupManager.Instance.Back();
      switch (LevelManager.Instance.mode) {
        case LevelManager.Mode.CAMPAIGN: {
          m_menuManager.SetScreen("CampaignScreen", "fade");
          break;
        }
        case LevelManager.Mode.SCHEDULED_EVENT: {
          m_menuManager.SetScreen("ScheduledEventsScreen", "fade");
          break;
        }
        case LevelManager.Mode.SOLO_RAID: {
          m_menuManager.SetScreen("SoloRaidsScreen", "fade");
          break;
        }
      }
    } else {
      Fabric.EventManager.Instance.PostEvent("Music", Fabric.EventAction.UnpauseSound);
    }
  }

  /// <summary>
  /// Hides the top bar that REVIVING showed. Accepting plays the revive effect before
  /// Level.AcceptRevive.
  /// </summary>
  private void OnRevivePopupClosed(bool canceled, string[] param) {
    TopBar.Instance.Hide();

    if (canceled) {
      Level.Instance.DeclineRevive();
    } else {
      OSFManager.Instance.Play("osf-revive", base.transform);
      Level.Instance.AcceptRevive();
    }
  }

  /// <summary>
  /// Shared by DefeatPopup and SoloRaidsDefeatPopup, and it declines the revive whichever way the
  /// popup was closed.
  /// </summary>
  private void OnDefeatPopupClosed(bool canceled, string[] param) {
    Level.Instance.DeclineRevive();
  }

  private void OnSoloRaidsVictoryPopupClosed(bool canceled, string[] param) {
    // Leads on to DONE after the 0.15 s fade, where the level is ended.
    SetState(State.FADING_OUT);
  }

  /// <summary>
  /// Resets the timer and runs the entry actions for the new state. Calling it with the current
  /// state runs those actions again.
  /// </summary>
  private void SetState(State state) {
    m_state = state;
    m_timer = 0.0f;

    switch (m_state) {
      case State.INITIAL: {
        // Clears the enemy slots and covers the screen with the fader, so the next level starts
        // hidden until FADING_IN.
        for (int i = 0; i < 32; i++) {
          m_enemyElements[i].Deactivate();
        }
        MenuFader.Instance.Show();
        break;
      }
      case State.FADING_IN: {
        OSFManager.Instance.Stop();
        // The fade takes this state's duration, 0 s, and Update moves on the next frame. In
        // campaign, a level with any boss waves uses the region's boss track instead of its main
        // track.
        MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
        Fabric.EventManager.Instance.PostEvent(MUSIC_ID, Fabric.EventAction.StopSound);
        switch (LevelManager.Instance.mode) {
          case LevelManager.Mode.CAMPAIGN: {
            if (Level.Instance.totalBossWaves <= 0) {
              m_levelMusicID = LevelManager.Instance.campaign.currentRegion.musicMainID;
            } else {
              m_levelMusicID = LevelManager.Instance.campaign.currentRegion.musicBossID;
            }
            m_levelAmbientID = LevelManager.Instance.campaign.currentRegion.musicAmbientID;
            break;
          }
          case LevelManager.Mode.SCHEDULED_EVENT: {
            m_levelMusicID = LevelManager.Instance.scheduledEvents.currentEvent.musicTrack;
            m_levelAmbientID = LevelManager.Instance.scheduledEvents.currentEvent.ambientTrack;
            break;
          }
          case LevelManager.Mode.SOLO_RAID: {
            m_levelMusicID = LevelManager.Instance.soloRaids.currentTier.musicTrack;
            m_levelAmbientID = LevelManager.Instance.soloRaids.currentTier.ambientTrack;
            break;
          }
        }
        break;
      }
      case State.INTRO_DELAY: {
        // Uncovers the screen for the 0.5 s pause before the start announcement; INTRO hides the
        // fader again.
        MenuFader.Instance.Hide();
        break;
      }
      case State.INTRO: {
        MenuFader.Instance.Hide();
        // Picks the announcement from LevelManager.currentLevel.boss, while the music choice above
        // reads Level.Instance.totalBossWaves.
        if (LevelManager.Instance.currentLevel.boss) {
          OSFManager.Instance.Play("osf-boss-battle", base.transform);
          Fabric.EventManager.Instance.PostEvent(BOSS_BATTLE_START_SOUND_ID, Fabric.EventAction.PlaySound, base.gameObject);
        } else {
          OSFManager.Instance.Play("osf-start", base.transform);
          Fabric.EventManager.Instance.PostEvent(BATTLE_START_SOUND_ID, Fabric.EventAction.PlaySound, base.gameObject);
        }
        Fabric.EventManager.Instance.PostEvent(m_levelMusicID, Fabric.EventAction.PlaySound);
        Fabric.EventManager.Instance.PostEvent(m_levelAmbientID, Fabric.EventAction.PlaySound);
        break;
      }
      case State.GAME_ON: {
        break;
      }
      case State.REVIVING: {
        Fabric.EventManager.Instance.PostEvent(DEFEAT_SOUND_ID, Fabric.EventAction.PlaySound, base.gameObject);
        // The top bar shown here is hidden again in OnRevivePopupClosed, and the revive cost
        // reaches the popup as text.
        if (Level.Instance.CanRevive()) {
          TopBar.Instance.Show(TopBar.Mode.CURRENCIES_ONLY);
          PopupManager.Instance.Show("RevivePopup", OnRevivePopupClosed, Level.Instance.GetReviveCost().ToString());
        } else {
          PopupManager.Instance.Show("DefeatPopup", OnDefeatPopupClosed);
        }
        break;
      }
      case State.OUTRO_VICTORY: {
        // Swaps the level music for the victory stinger; after 2.5 s Update moves to FADING_OUT.
        Fabric.EventManager.Instance.PostEvent(m_levelMusicID, Fabric.EventAction.StopSound);
        Fabric.EventManager.Instance.PostEvent(m_levelAmbientID, Fabric.EventAction.StopSound);
        Fabric.EventManager.Instance.PostEvent(VICTORY_STINGER_SOUND_ID, Fabric.EventAction.PlaySound);
        break;
      }
      case State.OUTRO_DEFEAT: {
        // No entry action, so a loss goes to FADING_OUT on the next Update.
        break;
      }
      case State.SOLO_RAIDS_VICTORY: {
        PopupManager.Instance.Show("SoloRaidsVictoryPopup", OnSoloRaidsVictoryPopupClosed);
        break;
      }
      case State.SOLO_RAIDS_DEFEAT: {
        Fabric.EventManager.Instance.PostEvent(DEFEAT_SOUND_ID, Fabric.EventAction.PlaySound, base.gameObject);
        PopupManager.Instance.Show("SoloRaidsDefeatPopup", OnDefeatPopupClosed);
        break;
      }
      case State.FADING_OUT: {
        // The victory flash sound plays on every entry, including after OUTRO_DEFEAT, and the
        // fader covers the screen over 0.15 s.
        Fabric.EventManager.Instance.PostEvent(VICTORY_SOUND_ID, Fabric.EventAction.PlaySound, base.gameObject);
        MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state]);
        break;
      }
      case State.DONE: {
        // Stops everything this HUD started, then calls Level.End with false, unlike the pause
        // quit, which passes true.
        Fabric.EventManager.Instance.PostEvent(m_levelMusicID, Fabric.EventAction.StopSound);
        Fabric.EventManager.Instance.PostEvent(m_levelAmbientID, Fabric.EventAction.StopSound);
        OSFManager.Instance.Stop();
        Level.Instance.End(false);
        break;
      }
    }
  }
}

/*
 * Plays the victory sequence after a level is won. It also grants the level's rewards and records
 * the win. When shown with the "reset" parameter, OnShow generates and consumes the reward,
 * updates the solo raid score, and marks the level complete. It then feeds the results to the
 * slide components and starts a state machine. SetState zeroes the shared timer and runs each
 * state's entry actions. Update advances the timer and leaves a state when its STATE_DURATION
 * expires, or when a child component, the continue button or Escape says so. OnInit must run
 * before OnShow, since OnShow and SetState use the components it binds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Fabric;

public class VictoryScreen : MenuScreen
{
	/// <summary>
	/// The declaration order matters because STATE_DURATION is indexed by (int)State, so adding a
	/// state needs a matching duration entry at the same position.
	/// </summary>
	private enum State
	{
		INITIAL,
		FADING_IN,
		FADING_IN_DELAY,
		THICK_RAYS_APPEARING,
		THICK_RAYS_APPEARING_DELAY,
		TITLE_APPEARING,
		TITLE_APPEARING_DELAY,
		FRAME_APPEARING,
		FRAME_APPEARING_DELAY,
		SCORE_SLIDE_ANIMATING,
		SCORE_SLIDE_IDLE,
		SCORE_SLIDE_EXITING,
		PROGRESS_SLIDE_ANIMATING,
		PROGRESS_SLIDE_IDLE,
		PROGRESS_SLIDE_EXITING,
		EVO_MATERIALS_SLIDE_ANIMATING,
		EVO_MATERIALS_SLIDE_IDLE,
		EVO_MATERIALS_SLIDE_EXITING,
		PETS_SLIDE_ANIMATING,
		PETS_SLIDE_IDLE,
		FADING_OUT,
		DONE
	}

	/// <summary>
	/// Thick rays start almost invisible at this scale and grow to 1 during THICK_RAYS_APPEARING.
	/// </summary>
	private const float THICK_RAY_APPEAR_ANIMATION_SCALE = .001f;
	/// <summary>
	/// Thin rays start enlarged at this scale and shrink toward 1 during FRAME_APPEARING.
	/// </summary>
	private const float THIN_RAY_APPEAR_ANIMATION_SCALE = 1.5f;

	private const string MUSIC_EVENT_ID = "Sound/Music/Menu";
	private const string BUTTON_APPEAR_SOUND_EFFECT = "Sound/Menus/ButtonAppear";

	/// <summary>
	/// The frame starts 1000 units to the right at the same height and slides to x = 0 while
	/// FRAME_APPEARING.
	/// </summary>
	private static readonly Vector3 FRAME_INITIAL_POSITION = new Vector3(1000f, -14f, 0f);
	private static readonly Vector3 FRAME_IDLE_POSITION = new Vector3(0f, -14f, 0f);

	/// <summary>
	/// These are seconds per state, read only by states that leave on time. A zero here either
	/// means the state waits on a component flag or input instead, or, for a timed state like
	/// FADING_IN_DELAY, that it passes on the next frame because the timer is already &gt;= 0.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[]
	{
		0.0f,	// INITIAL
		0.15f,	// FADING_IN
		0.0f,	// FADING_IN_DELAY
		0.5f,	// THICK_RAYS_APPEARING
		0.25f,	// THICK_RAYS_APPEARING_DELAY
		0.0f,	// TITLE_APPEARING
		0.25f,	// TITLE_APPEARING_DELAY
		0.35f,	// FRAME_APPEARING
		0.25f,	// FRAME_APPEARING_DELAY
		0.0f,	// SCORE_SLIDE_ANIMATING
		0.0f,	// SCORE_SLIDE_IDLE
		0.0f,	// SCORE_SLIDE_EXITING,
		0.0f,	// PROGRESS_SLIDE_ANIMATING
		0.0f,	// PROGRESS_SLIDE_IDLE
		0.0f,	// PROGRESS_SLIDE_EXITING,
		0.0f,	// EVO_MATERIALS_SLIDE_ANIMATING
		0.0f,	// EVO_MATERIALS_SLIDE_IDLE
		0.0f,	// EVO_MATERIALS_SLIDE_EXITING,
		0.0f,	// PETS_SLIDE_ANIMATING
		0.0f,	// PETS_SLIDE_IDLE
		0.25f,	// FADING_OUT
		0.0f,	// DONE
	};

	/// <summary>
	/// m_state and m_timer are shared by Update and SetState. m_timer counts unscaled seconds since
	/// the last SetState, so the animations ignore Time.timeScale.
	/// </summary>
	private State m_state;
	private float m_timer;

	// Components
	private VictoryScreenTitle m_title;
	private VictoryScreenScoreSlide m_scoreSlide;
	private VictoryScreenProgressSlide m_progressSlide;
	private VictoryScreenEvoMaterialsSlide m_evoMaterialsSlide;
	private VictoryScreenPetsSlide m_petsSlide;

	// UI Elements
	private GameObject m_rewardsFrame;
	/// <summary>
	/// These arrays are filled once in OnInit. The parameterless GetComponentsInChildren skips
	/// inactive objects, so only rays active at init time are collected.
	/// </summary>
	private UITexture[] m_thickRays;
	private UITexture[] m_thinRays;
	/// <summary>
	/// The continue button is visible only in the four *_IDLE states; each *_EXITING state hides it
	/// again.
	/// </summary>
	private UIButton m_continueButton;

	//------------------------------------------------------------------//
	// GENERAL METHODS													//
	//------------------------------------------------------------------//
	protected override void OnInit()
	{
		// Frame
		Utils.BindGameObject(ref m_rewardsFrame, "RewardsFrame", this.transform);

		// Continue Button
		Utils.BindComponent<UIButton>(ref m_continueButton, "ContinueButton", this.transform);

		// Rays
		GameObject go = Utils.FindGameObject(this.transform, "RaysThick", false);
		m_thickRays = go.GetComponentsInChildren<UITexture>();
		go = Utils.FindGameObject(this.transform, "RaysThin", false);
		m_thinRays = go.GetComponentsInChildren<UITexture>();

		// Title
		Utils.BindComponent<VictoryScreenTitle>(ref m_title, "TitleContainer", this.transform);
		// The title is initialized here once; OnShow later reloads it and DONE unloads it.
		m_title.Init();

		// Slides
		Utils.BindComponent<VictoryScreenScoreSlide>(ref m_scoreSlide, "ScoreSlide", this.transform);
		Utils.BindComponent<VictoryScreenProgressSlide>(ref m_progressSlide, "ProgressSlide", this.transform);
		Utils.BindComponent<VictoryScreenEvoMaterialsSlide>(ref m_evoMaterialsSlide, "EvoMaterialsSlide", this.transform);
		Utils.BindComponent<VictoryScreenPetsSlide>(ref m_petsSlide, "PetsSlide", this.transform);

		// Each slide is initialized once here and only reset in OnShow, so per-win state lives in
		// Reset and the setters.
		m_scoreSlide.Init();
		m_progressSlide.Init();
		m_evoMaterialsSlide.Init();
		m_petsSlide.Init();
	}

	/// <summary>
	/// All the work runs only when the first parameter is "reset", compared case-insensitively. Any
	/// other show leaves the rewards untouched and the state machine where it was.
	/// </summary>
	protected override void OnShow(string[] param)
	{
		if (param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
		{
			if (param[0].ToLower() == "reset")
			{
				// Store player's current level and rank.
				int currentXp = Profile.Instance.player.xp;
				int currentRank = Profile.Instance.player.rank;

				// Start playing the menu music - for whatever reason the FX engine forgets about it
				if (!FabricUtils.IsAlreadyPlaying(MUSIC_EVENT_ID))
				{
					Fabric.EventManager.Instance.PostEvent(MUSIC_EVENT_ID, EventAction.PlaySound);
				}

				// Reset all children!
				m_title.Load(-1);
				// Children are reset before the new score and rewards are passed to them below.
				m_scoreSlide.Reset();
				m_progressSlide.Reset();
				m_evoMaterialsSlide.Reset();
				m_petsSlide.Reset();

				// Generate, consume and set the rewards for this level
				// Using first-time reward field only if not already winning the level. Otherwise it's not first time...
				GeneratedReward reward = RewardsManager.Instance.Generate(!Level.Instance.stats.wasComplete && !string.IsNullOrEmpty(LevelManager.Instance.currentLevel.firstTimeReward) ? LevelManager.Instance.currentLevel.firstTimeReward : LevelManager.Instance.currentLevel.reward);
				// Consume fills this list; each key is later looked up as a roster slot to find
				// awarded pets.
				List<KeyValuePair<int, bool>> consumeResult = new List<KeyValuePair<int, bool>>();

				if (reward != null)
				{
					// Multiply gold reward by gold multiplier
					reward.gold = Mathf.RoundToInt((float)reward.gold * Level.Instance.stats.goldMultiplier);
					RewardsManager.Instance.Consume(reward, consumeResult);
				}

				int score = 0;
				if (LevelManager.Instance.mode == LevelManager.Mode.SOLO_RAID)
				{
					// The tier's defeat score is subtracted from the profile score only while that
					// score is above the defeat score's negation; the victory score is then added
					// on top.
					if (Profile.Instance.soloRaids.score > -LevelManager.Instance.soloRaids.GetDefeatScore(LevelManager.Instance.soloRaids.currentTier.index))
					{
						Profile.Instance.soloRaids.score -= LevelManager.Instance.soloRaids.GetDefeatScore(LevelManager.Instance.soloRaids.currentTier.index);
					}
					// The last argument is the share of hit points lost, clamped to 0..1, e.g. 30
					// lost of 120 gives 0.25.
					score = LevelManager.Instance.soloRaids.GetVictoryScore(LevelManager.Instance.soloRaids.currentTier.index, LevelManager.Instance.soloRaids.currentLevel.index, true, Level.Instance.stats.totalTurns, Mathf.Clamp01(Level.Instance.stats.totalHitPointsLost/ Level.Instance.stats.initialHitPoints));
					Profile.Instance.soloRaids.score += score;

					// Update server
					if (GameSparksRaidManager.Instance != null)
					{
						// The accumulated profile total is submitted, not just this level's score,
						// with no completion callback.
						GameSparksRaidManager.Instance.SubmitSoloRaidScore(Profile.Instance.soloRaids.score, LevelManager.Instance.soloRaids.currentTier.index, null);
					}
				}

				// Outside solo raids the score passed here stays 0.
				m_scoreSlide.SetScore(score);

				// This function will take some time animating the slider
				m_progressSlide.SetProgress(currentRank, currentXp, reward);
				m_evoMaterialsSlide.SetReward(reward);
				m_petsSlide.SetReward(consumeResult);

				// Analytics!
				StringBuilder newPetsStr = new StringBuilder();
				// This builds a comma list of pet IDs with a trailing comma, such as "a,b,". Slots
				// that are missing or have an empty pet ID are skipped.
				for(int i = 0; i < consumeResult.Count; i++)
				{
					ProfileRoster roster = Profile.Instance.roster;
					KeyValuePair<int, bool> entry = consumeResult[i];
					ProfileRoster.Slot slot = roster.GetSlot(entry.Key);
					if (slot != null && !String.IsNullOrEmpty(slot.petID))
					{
						newPetsStr.AppendFormat("{0},", slot.petID);
					}
				}
				StringBuilder evoMaterialsStr = new StringBuilder();
				if (reward != null && reward.evolutionMaterials != null)
				{
					// Evolution materials are listed the same way; the string stays empty when
					// there is no reward or no materials.
					for(int i = 0; i < reward.evolutionMaterials.Length; i++)
					{
						evoMaterialsStr.AppendFormat("{0},", reward.evolutionMaterials[i]);
					}
				}

				// A missing reward is reported as "0" gold and XP.
				AnalyticsManager.Instance.Report(
					"victory-screen-shown", 
					new Dictionary<string, string>()
					{
						{ "gameMode", LevelManager.Instance.mode.ToString().ToLower() },
						{ "regionID", LevelManager.Instance.currentContainerID },
						{ "levelID", LevelManager.Instance.currentLevel.id },
						{ "goldAwarded", (reward != null) ? reward.gold.ToString() : "0" },
						{ "xpAwarded", (reward != null) ? reward.xp.ToString() : "0" },
						{ "petsAwarded", newPetsStr.ToString() },
						{ "evoMaterialsAwarded", evoMaterialsStr.ToString() }
					},
					false
				);

				// Clear generated reward after being consumed and saved
				reward = null;

				// Set the level as completed, if not yet
				if (!Level.Instance.stats.wasComplete)
				{
					// Modes other than these three record no completion here.
					switch(LevelManager.Instance.mode)
					{
						case LevelManager.Mode.CAMPAIGN:
						{
							// Save campaign progress!
							Profile.Instance.campaign.SetLevelStatus(LevelManager.Instance.campaign.currentRegion.id, LevelManager.Instance.campaign.currentLevel.id, ProfileCampaign.Status.COMPLETED);

							// Unlocks the next level if any
							string nextRegion = Profile.Instance.campaign.UnlockNextLevel();

							// Select next region automatically, to match server request
							if (nextRegion != LevelManager.Instance.campaign.currentRegion.id)
							{
								// When unlocking moves into another region, that region and its
								// first level are selected; staying in the same region keeps the
								// current selection.
								LevelManager.Instance.campaign.SetRegion(nextRegion);
								LevelManager.Instance.campaign.SetLevel(LevelManager.Instance.campaign.currentRegion.levels[0].id);
							}	
						} break;

						case LevelManager.Mode.SCHEDULED_EVENT:
						{
							// Save scheduled event progress!
							Profile.Instance.scheduledEvents.SetLevelStatus(LevelManager.Instance.scheduledEvents.currentEvent.id, LevelManager.Instance.scheduledEvents.currentLevel.id, ProfileScheduledEvents.LevelEntry.Status.COMPLETED);
						} break;

						case LevelManager.Mode.SOLO_RAID:
						{
							// Save solo raid progress!
							Profile.Instance.soloRaids.SetLevelStatus(LevelManager.Instance.soloRaids.currentTier.id, LevelManager.Instance.soloRaids.currentLevel.id, ProfileSoloRaids.LevelEntry.Status.COMPLETED);

							// Unlocks the next level if any
							string nextTier = Profile.Instance.soloRaids.UnlockNextLevel();

							// Select next tier automatically, to match server request
							if (nextTier != LevelManager.Instance.soloRaids.currentTier.id)
							{
								// Same as the campaign case, with tiers in place of regions.
								LevelManager.Instance.soloRaids.SetTier(nextTier);
								LevelManager.Instance.soloRaids.SetLevel(LevelManager.Instance.soloRaids.currentTier.levels[0].id);
							}	
						} break;
					}
				}

				// INITIAL hides the frame, rays and button. Update moves to FADING_IN on the next
				// frame, which saves the profile changed above.
				SetState(State.INITIAL);
			}
		}
	}

	protected override void OnHide()
	{
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	/// <summary>
	/// Continue acts only in the idle states; clicks in any other state are ignored. From the pets
	/// slide it goes straight to the fade-out.
	/// </summary>
	protected override void OnButtonClicked(string name)
	{
		switch(name)
		{
			case "ContinueButton":
			{
				switch(m_state)
				{
					case State.SCORE_SLIDE_IDLE:
					{
						SetState(State.SCORE_SLIDE_EXITING);
					} break;

					case State.PROGRESS_SLIDE_IDLE:
					{
						SetState(State.PROGRESS_SLIDE_EXITING);
					} break;

					case State.EVO_MATERIALS_SLIDE_IDLE:
					{
						SetState(State.EVO_MATERIALS_SLIDE_EXITING);
					} break;

					case State.PETS_SLIDE_IDLE:
					{
						SetState(State.FADING_OUT);
					} break;
				}
			} break;
		}
	}

	/// <summary>
	/// Each call makes at most one SetState, so every transition costs a frame. Timed states
	/// compare m_timer to their STATE_DURATION entry; the others poll component flags or input.
	/// Nothing runs until the base class sets m_initialized.
	/// </summary>
	public void Update()
	{
		if (!m_initialized)
			return;

		// The timer is always computed
		m_timer += Time.unscaledDeltaTime;

		// Different stuff depending on state
		switch(m_state)
		{
			case State.INITIAL:
			{
				SetState(State.FADING_IN);
			} break;

			case State.FADING_IN:
			{
				// If animation is completed
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.FADING_IN_DELAY);
				}
			} break;

			case State.FADING_IN_DELAY:
			{
				// With a zero duration this state passes on its first Update.
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.THICK_RAYS_APPEARING);
				}
			} break;

			case State.THICK_RAYS_APPEARING:
			{
				for(int i = 0; i < m_thickRays.Length; ++i)
				{
					// The scale eases from 0.001 to 1 over 0.5 s. The timer can overshoot the
					// duration, so the exact final scale of 1 is set on entering the delay state.
					m_thickRays[i].transform.localScale = Vector3.one * Easing.Apply(THICK_RAY_APPEAR_ANIMATION_SCALE, 1.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_BACK, 2);
				}

				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.THICK_RAYS_APPEARING_DELAY);
				}
			} break;

			case State.THICK_RAYS_APPEARING_DELAY:
			{
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.TITLE_APPEARING);
				}
			} break;

			case State.TITLE_APPEARING:
			{
				// This state leaves on the title's own animating flag, not on its zero duration.
				if(!m_title.animating)
				{
					SetState(State.TITLE_APPEARING_DELAY);
				}
			} break;

			case State.TITLE_APPEARING_DELAY:
			{
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.FRAME_APPEARING);
				}
			} break;

			case State.FRAME_APPEARING:
			{
				// Rewards frame!
				m_rewardsFrame.transform.localPosition = Easing.Apply(FRAME_INITIAL_POSITION, FRAME_IDLE_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_BACK, 1);

				// Thin rays
				for(int i = 0; i < m_thinRays.Length; ++i)
				{
					m_thinRays[i].transform.localScale = Vector3.one * Easing.Apply(THIN_RAY_APPEAR_ANIMATION_SCALE, 1.0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1);
				}

				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.FRAME_APPEARING_DELAY);
				}
			} break;

			case State.FRAME_APPEARING_DELAY:
			{
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					// The score slide is optional, but the progress slide is shown after the frame
					// in either case.
					if (m_scoreSlide.shouldShow)
					{
						SetState(State.SCORE_SLIDE_ANIMATING);
					}
					else
					{
						SetState(State.PROGRESS_SLIDE_ANIMATING);
					}
				}
			} break;

			case State.SCORE_SLIDE_ANIMATING:
			{
				// Animating states wait for the slide to finish its show animation before the
				// button appears.
				if (!m_scoreSlide.animating)
				{
					SetState(State.SCORE_SLIDE_IDLE);
				}
			} break;

			case State.SCORE_SLIDE_IDLE:
			{
				// Allow skipping with ESC
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					SetState(State.SCORE_SLIDE_EXITING);
				}
			} break;

			case State.SCORE_SLIDE_EXITING:
			{
				// Exiting states wait for the slide's done flag, so the next slide starts only
				// after the hide completes.
				if (m_scoreSlide.done)
				{
					SetState(State.PROGRESS_SLIDE_ANIMATING);
				}
			} break;

			case State.PROGRESS_SLIDE_ANIMATING:
			{
				if(!m_progressSlide.animating)
				{
					SetState(State.PROGRESS_SLIDE_IDLE);
				}
			} break;

			case State.PROGRESS_SLIDE_IDLE:
			{
				// Allow skipping with ESC
				if(Input.GetKeyDown(KeyCode.Escape))
				{
					SetState(State.PROGRESS_SLIDE_EXITING);
				}
			} break;

			case State.PROGRESS_SLIDE_EXITING:
			{
				if(m_progressSlide.done)
				{
					// Each later slide is optional. With none left to show, the screen fades out.
					if (m_evoMaterialsSlide.shouldShow)
					{
						SetState(State.EVO_MATERIALS_SLIDE_ANIMATING);
					}
					else if (m_petsSlide.shouldShow)
					{
						SetState(State.PETS_SLIDE_ANIMATING);
					}
					else
					{
                        SetState(State.FADING_OUT);
					}
				}
			} break;

			case State.EVO_MATERIALS_SLIDE_ANIMATING:
			{
				if(!m_evoMaterialsSlide.animating)
				{
					SetState(State.EVO_MATERIALS_SLIDE_IDLE);
				}
			} break;

			case State.EVO_MATERIALS_SLIDE_IDLE:
			{
				// Allow skipping with ESC
				if(Input.GetKeyDown(KeyCode.Escape))
				{
					SetState(State.EVO_MATERIALS_SLIDE_EXITING);
				}
			} break;

			case State.EVO_MATERIALS_SLIDE_EXITING:
			{
				if(m_evoMaterialsSlide.done)
				{
					// The pets slide is offered after evolution materials, or the screen fades
					// out.
					if (m_petsSlide.shouldShow)
					{
						SetState(State.PETS_SLIDE_ANIMATING);
					}
					else
					{
						SetState(State.FADING_OUT);
					}
				}
			} break;

			case State.PETS_SLIDE_ANIMATING:
			{
				if(!m_petsSlide.animating)
				{
					SetState(State.PETS_SLIDE_IDLE);
				}
			} break;

			case State.PETS_SLIDE_IDLE:
			{
				if(Input.GetKeyDown(KeyCode.Escape))
				{
					// Escape on the last slide skips straight to the fade-out.
					SetState(State.FADING_OUT);
				}
			} break;

			case State.FADING_OUT:
			{
				// If animation is completed
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.DONE);
				}
			} break;

			// Nothing happens here, because the screen change was requested when DONE was entered.
			case State.DONE:
			{
				
			} break;
		}
	}

	//------------------------------------------------------------------//
	// GENERAL METHODS													//
	//------------------------------------------------------------------//
	private void SetState(State _state)
	{
		// Entry actions run on every call, even when the state does not change.
		m_state = _state;
		m_timer = 0;

		switch(m_state)
		{
			case State.INITIAL:
			{
				// Ignore until level is completed!
				m_continueButton.gameObject.SetActive(false);

				// Hide reward frame
				m_rewardsFrame.SetActive(false);

				// Hide all rays
				for(int i = 0; i < m_thickRays.Length; ++i)
				{
					m_thickRays[i].gameObject.SetActive(false);
				}

				for(int i = 0; i < m_thinRays.Length; ++i)
				{
					m_thinRays[i].gameObject.SetActive(false);
				}
			} break;

			case State.FADING_IN:
			{
				// Auto save!
				Profile.Instance.Save();

				// Notify screen transitioner
				MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state], null);
			} break;

			case State.FADING_IN_DELAY:
			{
				// Nothing to do
			} break;

			case State.THICK_RAYS_APPEARING:
			{
				// Prepare thick rays
				for(int i = 0; i < m_thickRays.Length; ++i)
				{
					// The scale is set before activation, so the rays never show a frame at full
					// size.
					m_thickRays[i].transform.localScale = Vector3.one * THICK_RAY_APPEAR_ANIMATION_SCALE;
					m_thickRays[i].gameObject.SetActive(true);
				}
			} break;

			case State.THICK_RAYS_APPEARING_DELAY:
			{
				// Rays should be static now
				for(int i = 0; i < m_thickRays.Length; ++i)
				{
					// Snapping fixes any OUT_BACK overshoot left by the last eased frame.
					m_thickRays[i].transform.localScale = Vector3.one;
				}
			} break;

			case State.TITLE_APPEARING:
			{
				// TITLE_APPEARING then waits for the title's animating flag to clear.
				m_title.Show();
			} break;

			case State.TITLE_APPEARING_DELAY:
			{
				// Nothing to do
			} break;

			case State.FRAME_APPEARING:
			{
				// Prepare thin rays
				for(int i = 0; i < m_thinRays.Length; ++i)
				{
					// Thin rays appear enlarged and ease down during FRAME_APPEARING.
					m_thinRays[i].transform.localScale = Vector3.one * THIN_RAY_APPEAR_ANIMATION_SCALE;
					m_thinRays[i].gameObject.SetActive(true);
				}

				// Start frame animation
				m_rewardsFrame.transform.localPosition = FRAME_INITIAL_POSITION;
				m_rewardsFrame.SetActive(true);
			} break;

			case State.FRAME_APPEARING_DELAY:
			{
				// Snap to target position
				m_rewardsFrame.transform.localPosition = FRAME_IDLE_POSITION;
			} break;

			case State.SCORE_SLIDE_ANIMATING:
			{
				m_scoreSlide.Show();
			} break;

			case State.SCORE_SLIDE_IDLE:
			{
				// Play button appear sfx
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, EventAction.PlaySound, this.gameObject);

				// Show exit button
				m_continueButton.gameObject.SetActive(true);
			} break;

			case State.SCORE_SLIDE_EXITING:
			{
				// The button is hidden before Hide, so it can't be clicked again while the slide
				// exits.
				m_continueButton.gameObject.SetActive(false);
				m_scoreSlide.Hide();
			} break;

			case State.PROGRESS_SLIDE_ANIMATING:
			{
				m_progressSlide.Show();
			} break;

			case State.PROGRESS_SLIDE_IDLE:
			{
				// Play button appear sfx
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, EventAction.PlaySound, this.gameObject);

				// Show exit button
				m_continueButton.gameObject.SetActive(true);
			} break;

			case State.PROGRESS_SLIDE_EXITING:
			{
				m_continueButton.gameObject.SetActive(false);
				m_progressSlide.Hide();
			} break;

			case State.EVO_MATERIALS_SLIDE_ANIMATING:
			{
				// Tell evo materials slide to take control
				m_evoMaterialsSlide.Show();
			} break;

			case State.EVO_MATERIALS_SLIDE_IDLE:
			{
				// Play button appear sfx
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, EventAction.PlaySound, this.gameObject);

				// Show exit button
				m_continueButton.gameObject.SetActive(true);
			} break;

			case State.EVO_MATERIALS_SLIDE_EXITING:
			{
				m_continueButton.gameObject.SetActive(false);
				m_evoMaterialsSlide.Hide();
			} break;

			case State.PETS_SLIDE_ANIMATING:
			{
				// Tell pets slide to take control
				m_petsSlide.Show();
			} break;

			case State.PETS_SLIDE_IDLE:
			{
				// Play button appear sfx
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, EventAction.PlaySound, this.gameObject);

				// Show exit button
				m_continueButton.gameObject.SetActive(true);
			} break;

			case State.FADING_OUT:
			{
				// Play transition sound
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", Fabric.EventAction.PlaySound, this.gameObject);

				// Notify screen transitioner
				MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state], null);
			} break;

			case State.DONE:
			{
				// Unload title
				m_title.Unload();

				// Select screen to go depending on current game mode
				switch(LevelManager.Instance.mode)
				{
					case LevelManager.Mode.CAMPAIGN:
					{
						// Return to campaign screen
						m_menuManager.SetScreen("CampaignScreen", "fade", true);
					} break;

					case LevelManager.Mode.SCHEDULED_EVENT:
					{
						// Return to scheduled events screen
						m_menuManager.SetScreen("ScheduledEventsScreen", "fade", true);
					} break;

					case LevelManager.Mode.SOLO_RAID:
					{
						// Return to solo raids screen
						m_menuManager.SetScreen("SoloRaidsScreen", "fade", true);
					} break;
				}
			} break;
		}
	}
}

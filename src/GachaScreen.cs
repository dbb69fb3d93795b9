using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class GachaScreen : MenuScreen 
{
	//------------------------------------------------------------------//
	// AUXILIAR CLASSES													//
	//------------------------------------------------------------------//
	private enum State 
	{
		INITIAL = 0,
		TOP_BAR_EXITING,
		MACHINE_APPEARING,
		WAITING_FOR_INPUT,
		MAHCINE_ANIMATION,
		FADING_OUT,
		PET_REWARD_SPOTLIGHT,
		FADING_IN,
		MULTI_GACHA_FADING_IN,
		MULTI_GACHA_FADING_IN_DELAY,
		MULTI_GACHA_ELEMENTS_ANIMATING,
		MULTI_GACHA_ELEMENTS_ANIMATING_DELAY,
		MULTI_GACHA_PET_REWARD_SPOTLIGHT,
		MULTI_GACHA_DONE,
		MULTI_GACHA_EXITING,
		DONE
	};

	private enum Source
	{
		PURCHASE = 0,
		FREE_TIMER,
		FREE_DAILY_REWARD,
		TUTORIAL
	};

	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const float CAPTION_FADE_DURATION = 0.15f;		// How much time to smoothly fade-out/int the caption text
	private const float OVERLAY_ALPHA = 0.8f;				// Overlay target alpha

	private static readonly Vector3 MULTI_GACHA_RESULTS_FRAME_START = new Vector3( 0.0f, 34.0f, 0.0f );
	private static readonly Vector3 MULTI_GACHA_RESULTS_FRAME_END = new Vector3( 0.0f, -1584.0f, 0.0f );

	private static readonly Vector3 SPOTLIGHT_PANNING_OFFSET = new Vector3( 0.0f, 584.0f, 0.0f ); // The idea is to position over the frame.

	/// <summary>
	/// Indexed by (int)State, so the order here must follow the State enum; adding a state without
	/// an entry breaks every lookup after it. A value of 0 means the state has no time limit and
	/// ends on a condition.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] {
		0f,		// INITIAL
		0.25f,	// TOP_BAR_EXITING
		0.35f,	// MACHINE_APPEARING
		0f,		// WAITING_FOR_INPUT
		0f,		// MAHCINE_ANIMATION
		0.75f,	// FADING_OUT
		0f,		// PET_REWARD_SPOTLIGHT
		0.35f,	// FADING_IN in
		0.25f,	// MULTI_GACHA_FADING_IN
		0.1f,	// MULTI_GACHA_FADING_IN_DELAY
		1.25f,	// MULTI_GACHA_ELEMENTS_ANIMATING
		0.1f,	// MULTI_GACHA_ELEMENTS_ANIMATING_DELAY
		0f,		// MULTI_GACHA_PET_REWARD_SPOTLIGHT
		0f,		// MULTI_GACHA_DONE
		0.35f,	// MULTI_GACHA_EXITING
		0f,		// DONE
	};

	private const string GACHA_IDLE_SOUND_ID = "Sound/Menus/GachaIdle";
	private const string GACHA_SPIN_SOUND_ID = "Sound/Menus/GachaSpin";	// One-shot event
	private const string USED_SOUND_ID = "Sound/Menus/GachaUsed";		// One-shot event
	private const string BUTTON_APPEAR_SOUND_EFFECT = "Sound/Menus/ButtonAppear";

	//------------------------------------------------------------------//
	// PROPERTIES														//
	//------------------------------------------------------------------//
	private State m_state = State.INITIAL;
	private float m_timer = 0f;
	private Source m_source = Source.PURCHASE;
	
	// Caption
	private UILabel m_captionLabel;
	private float m_captionLabelAlphaVelocity;
	
	// Background
	private UITexture m_background;
	private UIPanel m_overlay;
	
	private GachaMachineVisual m_machineVisual;

	// Animation
	private GameObject m_panningContainer;

	// Separate these props to make the panning easier.
	private GameObject m_props;

	// Shared pet-reward-spotlight
	private MenuPetRewardSpotlight m_petRewardSpotlight;

	// Multi Gacha results
	private GameObject m_multiGachaResultsContainer;
	private GameObject m_multiGachaResultsFrameContainer;
	private UIGrid[] m_multiGachaResultsGrids;
	private MultiGachaResultsElement[] m_multiGachaResultsElements;
	private UIButton m_multiGachaResultsContinueButton;
	private int m_currentRewardIndex;

	protected override void OnInit()
	{
		// Store some references
		Utils.BindComponent(ref m_machineVisual, "GachaMachineVisual", transform);
		Utils.BindComponent(ref m_captionLabel, "CaptionLabel", transform);
		Utils.BindComponent(ref m_background, "Background", transform);
		Utils.BindComponent(ref m_overlay, "Overlay", transform);

		Utils.BindGameObject(ref m_panningContainer, "PanningContainer", transform);
		Utils.BindGameObject(ref m_props, "Props", m_panningContainer.transform);

		Utils.BindGameObject(ref m_multiGachaResultsContainer, "MultiGachaResultsContainer", transform);
		Utils.BindGameObject(ref m_multiGachaResultsFrameContainer, "MultiGachaResultsFrameContainer", m_multiGachaResultsContainer.transform);
		Utils.BindComponent(ref m_multiGachaResultsContinueButton, "MultiGachaResultsContinueButton", m_multiGachaResultsContainer.transform);

		// Init machine visual
		m_machineVisual.Init();

		// Multi reward screen
		m_multiGachaResultsGrids = new UIGrid[3];
		for ( int i = 0; i < m_multiGachaResultsGrids.Length; ++i )
		{
			Utils.BindComponent(ref m_multiGachaResultsGrids[i], string.Format("MultiGachaResultsGrid{0}", i), m_multiGachaResultsContainer.transform);
		}
		
		// This should be read from the machine, but might be overkill.
		Transform parentTransform = null;
		// One element is made per configured multi activation; the first 3 go in grid 0, indices 3
		// to 6 in grid 1 and the rest in grid 2. A count of 10 gives rows of 3, 4 and 3.
		m_multiGachaResultsElements = new MultiGachaResultsElement[Config.Instance.GetValue<int>("GachaMultipleActivationCount")];
		for ( int i = 0; i < m_multiGachaResultsElements.Length; ++i )
		{
			if ( i < 3 )
			{
				parentTransform = m_multiGachaResultsGrids[0].transform;
			}
			else if ( i < 7 )
			{
				parentTransform = m_multiGachaResultsGrids[1].transform;
			}
			else
			{
				parentTransform = m_multiGachaResultsGrids[2].transform;
			}
			m_multiGachaResultsElements[i] = MultiGachaResultsElement.Create(parentTransform, OnMultiGachaResultElementClicked);
		}

		// Before waiting a frame-> reposition the grids
		for ( int i = 0; i < m_multiGachaResultsGrids.Length; ++i )
		{
			m_multiGachaResultsGrids[i].repositionNow = true;
		}

		// The spotlight sits 10 depth units above this panel so it draws over the screen, and pans
		// with the panning container.
		m_petRewardSpotlight = MenuPetRewardSpotlight.Create(transform, m_panel.depth + 10, false, m_panningContainer.transform, SPOTLIGHT_PANNING_OFFSET);
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	// Update is called once per frame
	public void Update () 
	{
		// Skip if not initialized
		if(!m_initialized) return;
		
		// Keep accumulating time
		m_timer += Time.unscaledDeltaTime;

		// State machine
		switch(m_state)
		{
			case State.INITIAL:
			{
				// Go to this state asap
				SetState(State.TOP_BAR_EXITING);
			} break;

			case State.TOP_BAR_EXITING: 
			{
				// Animate top bar
				TopBar.Instance.height = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Check when done
				if(m_timer >= STATE_DURATION[(int)m_state])
				{	
					// Time to machine appearing
					SetState(State.MACHINE_APPEARING);
				}
			} break;

			case State.MACHINE_APPEARING: 
			{
				// Overlay
				m_overlay.alpha = Easing.Apply(OVERLAY_ALPHA, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);
				
				// Check when done
				if(m_timer >= STATE_DURATION[(int)m_state])
				{	
					// Machine idle sound
					Fabric.EventManager.Instance.PostEvent(GACHA_IDLE_SOUND_ID, Fabric.EventAction.PlaySound);

					// Time to input
					SetState(State.WAITING_FOR_INPUT);
				}
			} break;

			case State.WAITING_FOR_INPUT: 
			{
				// Animate caption
				m_captionLabel.alpha = Mathf.SmoothDamp(m_captionLabel.alpha, (m_machineVisual.waitingForInput ? 1f : 0f), ref m_captionLabelAlphaVelocity, CAPTION_FADE_DURATION, Mathf.Infinity, Time.unscaledDeltaTime);

				// Check when machine starts animating
				if ( m_machineVisual.animating )
				{
					// Stop idle sound, play spin sound
					Fabric.EventManager.Instance.PostEvent(GACHA_IDLE_SOUND_ID, Fabric.EventAction.StopSound);
					Fabric.EventManager.Instance.PostEvent(GACHA_SPIN_SOUND_ID, Fabric.EventAction.PlaySound);
					SetState(State.MAHCINE_ANIMATION);
				}
			} break;
				
			case State.MAHCINE_ANIMATION:
			{
				// Check when machine animation ends
				if ( !m_machineVisual.animating )
				{
					// Transition out
					SetState(State.FADING_OUT);
				}
			} break;

			case State.FADING_OUT: 
			{
				// Check when done
				if(m_timer >= STATE_DURATION[(int)m_state])
				{	
					// Reset before either branch, since later multi-gacha states read and advance
					// it.
					m_currentRewardIndex = 0;

					// Single reward, jump to Pet Reward spotlight
					if ( GachaManager.Instance.currentMode == GachaManager.Mode.SINGLE )
					{
						// Time to reward rendering
						SetState(State.PET_REWARD_SPOTLIGHT);
					}
					else
					{
						// Set the results. The amount of rewards may vary.
						for ( int i = 0; i < m_multiGachaResultsElements.Length; ++i )
						{
							// Elements beyond the number of results are left unshown, since a
							// multi spin may return fewer pets than the configured count.
							if ( i < GachaManager.Instance.lastResults.Count )
							{
								m_multiGachaResultsElements[i].Show(GachaManager.Instance.lastResults[i].rosterSlotID, GachaManager.Instance.currentMachine.premium);
							}
						}
						SetState(State.MULTI_GACHA_FADING_IN);
					}
				} 
			} break;

			case State.PET_REWARD_SPOTLIGHT:
			{
				// Check when completed
				if ( m_petRewardSpotlight.done )
				{
					// Hide it
					m_petRewardSpotlight.Hide();

					// Daily rewards go directly to the end, others fade in first
					if ( m_source == Source.FREE_DAILY_REWARD )
					{
						// Daily reward does not need visuals, redirect directly.
						SetState(State.DONE);
					}
					else
					{
						SetState(State.FADING_IN);
					}
				}
			} break;

			case State.MULTI_GACHA_FADING_IN:
			{
				// Check when done
				if(m_timer >= STATE_DURATION[(int)m_state])
				{	
					// If there are no rewards, it should skip
					if( m_currentRewardIndex >= Mathf.Min(GachaManager.Instance.lastResults.Count, m_multiGachaResultsElements.Length) )
					{
						SetState(State.MULTI_GACHA_DONE);
					}
					else
					{
						// Time to multi gacha reward animation start
						SetState(State.MULTI_GACHA_FADING_IN_DELAY);
					}
				} 
			} break;

			case State.MULTI_GACHA_FADING_IN_DELAY:
			{
				// Check when done
				if(m_timer >= STATE_DURATION[(int)m_state])
				{	
					SetState(State.MULTI_GACHA_ELEMENTS_ANIMATING);
				} 
			} break;

			case State.MULTI_GACHA_ELEMENTS_ANIMATING:
			{
				// Check when done
				if(m_timer >= STATE_DURATION[(int)m_state])
				{	
					// Time for spotlight?
					if ( !GachaManager.Instance.lastResults[m_currentRewardIndex].wasPreviouslyOwned )
					{
						m_petRewardSpotlight.Show(GachaManager.Instance.lastResults[m_currentRewardIndex].rosterSlotID, true);
						// The index moves forward before the spotlight, so after the spotlight
						// closes the fade-in resumes with the next element instead of showing this
						// one again.
						m_currentRewardIndex ++;
						SetState(State.MULTI_GACHA_PET_REWARD_SPOTLIGHT);
					}
					else
					{
						// Check if there are more pets to reveal
						if(m_currentRewardIndex < ( Mathf.Min(GachaManager.Instance.lastResults.Count, m_multiGachaResultsElements.Length) - 1 ) )
						{
							m_currentRewardIndex ++;
							SetState(State.MULTI_GACHA_ELEMENTS_ANIMATING);
						}
						else
						{
							SetState(State.MULTI_GACHA_ELEMENTS_ANIMATING_DELAY);
						}
					}
				}

				// Skip animation?
				if ( m_state == State.MULTI_GACHA_ELEMENTS_ANIMATING && ( Input.anyKeyDown || Input.touchCount > 0 || Input.GetMouseButton(0) ) )
				{
					// Skip the remaining rewards
					m_currentRewardIndex = m_multiGachaResultsElements.Length;

					// Skip all the animations
					for (int i = 0; i < m_multiGachaResultsElements.Length; ++i )
					{
						m_multiGachaResultsElements[i].SkipAnimation();
					}
					SetState(State.MULTI_GACHA_ELEMENTS_ANIMATING_DELAY);
				}
			} break;

			case State.MULTI_GACHA_PET_REWARD_SPOTLIGHT:
			{
				// Check when completed
				if ( m_petRewardSpotlight.done )
				{
					// Hide it
					m_overlay.alpha = OVERLAY_ALPHA;
					m_multiGachaResultsContainer.SetActive(true);
					m_petRewardSpotlight.Hide();
					SetState(State.MULTI_GACHA_FADING_IN);
				}
			} break;

			case State.MULTI_GACHA_ELEMENTS_ANIMATING_DELAY:
			{
				if ( m_timer >= STATE_DURATION[(int)m_state] )
				{
					SetState(State.MULTI_GACHA_DONE);
				}
			} break;

			case State.MULTI_GACHA_DONE:
			{
			} break;

			case State.MULTI_GACHA_EXITING:
			{
				// Animate top bar
				TopBar.Instance.height = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Animate Frame
				m_multiGachaResultsFrameContainer.transform.localPosition = Easing.Apply(MULTI_GACHA_RESULTS_FRAME_START, MULTI_GACHA_RESULTS_FRAME_END, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);

				// Check when done
				if(m_timer >= STATE_DURATION[(int)m_state])
				{	
					// Time to done
					SetState(State.DONE);
				}
			} break;

			case State.FADING_IN:
			{
				// Check when done
				if(m_timer >= STATE_DURATION[(int)m_state])
				{	
					SetState(State.DONE);
				}
			} break;

			case State.DONE:
			{
			} break;
		}
	}

	protected override void OnShow(string[] param) 
	{
		// Show top bar
		TopBar.Instance.Show(TopBar.Mode.BACK);	

		// Hide region map
		RegionMap.Instance.Hide();

		m_source = Source.PURCHASE;
		// Missing, empty or unknown parameters leave the source as PURCHASE, which analytics
		// reports as not free.
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) 
		{
			// What's the source?
			switch(param[0].ToLower())
			{
				case "purchase":
				{
					m_source = Source.PURCHASE;
				} break;

				case "timer":
				{
					m_source = Source.FREE_TIMER;
				} break; 

				case "daily":
				{
					m_source = Source.FREE_DAILY_REWARD;
				} break;

				case "tutorial":
				{
					m_source = Source.TUTORIAL;
				} break;
			}
		}

		// Hide results
		m_multiGachaResultsContainer.SetActive(false);

		// Init the machine visual
		m_machineVisual.Show(GachaManager.Instance.currentMachine, GachaManager.Instance.currentMode);

		// Generate rewards
		GenerateRewards();

		// start!
		SetState(State.INITIAL);

		// Analytics
		AnalyticsManager.Instance.Report("gacha-screen-shown", new Dictionary<string, string> {
			{ "machineID", GachaManager.Instance.currentMachine.id },
			{ "mode", GachaManager.Instance.currentMode.ToString().ToLower() }
		});
	}	

	protected override void OnHide() 
	{
		m_machineVisual.Hide();
	}

	protected override void OnButtonClicked(string name)
	{
		switch ( name )
		{
			case "MultiGachaResultsContinueButton":
			{
				SetState(State.MULTI_GACHA_EXITING);
			} break;
		}
	}

	private void GenerateRewards() 
	{	
		// Generate the rewards
		GachaManager.Instance.Activate();

		// A null machine here skips analytics and the event; the analytics call in OnShow still
		// reads the machine's id.
		if(GachaManager.Instance.currentMachine != null)
		{
			// Get string list of rewarded pet ids for analytics
			StringBuilder sb = new StringBuilder();
			foreach(GachaManager.RewardResult rewardResult in GachaManager.Instance.lastResults)
			{
				sb.AppendFormat("{0},", Profile.Instance.roster.GetSlot(rewardResult.rosterSlotID).petID);
			}

			// Broadcast game event
			AnalyticsManager.Instance.Report("gacha-successful", new Dictionary<string, string> {
				{ "machineID", GachaManager.Instance.currentMachine.id },
				{ "mode", GachaManager.Instance.currentMode.ToString().ToLower() },
				{ "source", m_source.ToString().ToLower() },
				{ "isFree", (m_source != Source.PURCHASE).ToString().ToLower() },
				{ "timerLeft", ( GachaManager.Instance.currentMachine.freeActivationInterval <= TimeSpan.Zero || m_source == Source.FREE_TIMER ) ? "0" : ( ( Profile.Instance.gacha.GetLastFreeActivation(GachaManager.Instance.currentMachine.id) + GachaManager.Instance.currentMachine.freeActivationInterval) - OnlineTimeManager.Instance.GetTime() ).TotalHours.ToString("0.00") },
				{ "rewardPets", sb.ToString() }});
			// The count sent is 1 for single mode and the configured multiple count otherwise,
			// even when fewer results came back; the last flag is true for every source except
			// PURCHASE.
			EventManager.RaiseOnGachaUsed(GachaManager.Instance.currentMachine.id, GachaManager.Instance.currentMode == GachaManager.Mode.SINGLE ? 1 : Config.Instance.GetValue<int>("GachaMultipleActivationCount"), m_source != Source.PURCHASE);
		}
	}

	private void OnMultiGachaResultElementClicked( int slotID )
	{
		// Clicking an element opens its spotlight only after all reveals are finished; during the
		// reveal, clicks are ignored.
		if ( m_state == State.MULTI_GACHA_DONE )
		{
			// Show selected spotlight
			m_petRewardSpotlight.Show(slotID, false);
			SetState(State.MULTI_GACHA_PET_REWARD_SPOTLIGHT);
		}
	}

	public override bool OnBackNavigation()
	{
		// Only allowed once done
		return m_state == State.DONE;
	}

	private void SetState(State state)
	{	
		// Store state
		m_state = state;

		// Reset timer
		m_timer = 0f;

		// Apply state
		switch(m_state)
		{
			case State.INITIAL: 
			{
				// Reset variables
				m_captionLabel.alpha = 0f;
				m_captionLabelAlphaVelocity = 0f;
				m_overlay.alpha = OVERLAY_ALPHA;

				// Props
				m_props.SetActive(true);

				// Multi reward results
				m_multiGachaResultsContinueButton.gameObject.SetActive(false);
			} break;
			
			case State.TOP_BAR_EXITING: 
			{
				// Hide menu fader if visible
				if(MenuFader.Instance.showing)
				{
					MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
				}
			} break;
			
			
			case State.MACHINE_APPEARING:
			{	
				// Hide top bar
				TopBar.Instance.height = 1f;
				
				// Start enter animation
				m_machineVisual.Enter(STATE_DURATION[(int)m_state]);	
			} break;

			case State.WAITING_FOR_INPUT:
			{	
				// Overlay should disappear
				m_overlay.alpha = 0f;

				// Broadcast event
				EventManager.RaiseOnMenuScreenTransitionEnded(this);
			} break;

			case State.MAHCINE_ANIMATION:
			{
				// Hide caption
				m_captionLabel.alpha = 0f;

				// Broadcast event
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
			} break;

			case State.FADING_OUT:
			{
				// Success! Screen flash sound
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", Fabric.EventAction.PlaySound, gameObject);	
				// Fade out menu fader
				MenuFader.Instance.FadeOut(STATE_DURATION[(int)m_state]);
			} break;

			case State.PET_REWARD_SPOTLIGHT:
			{
				OSFManager.Instance.Stop();

				// Show spotlight -> Only first slot for non-multi rewards.
				m_petRewardSpotlight.Show(GachaManager.Instance.lastResults[0].rosterSlotID, true);
			} break;

			case State.MULTI_GACHA_FADING_IN:
			{
				// Fade in menu fader
				MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);

				// Show background overlay
				m_overlay.alpha = OVERLAY_ALPHA;

				// Setup the Container frame position and make it visible
				m_multiGachaResultsFrameContainer.transform.localPosition = MULTI_GACHA_RESULTS_FRAME_START;
				m_multiGachaResultsContainer.SetActive(true);
			} break;

			case State.MULTI_GACHA_FADING_IN_DELAY:
			{
			} break;

			case State.MULTI_GACHA_ELEMENTS_ANIMATING:
			{
				// Animate Appearance
				m_multiGachaResultsElements[m_currentRewardIndex].Animate();
			} break;

			case State.MULTI_GACHA_ELEMENTS_ANIMATING_DELAY:
			{
				// Pause before showing the exit button
			} break;

			case State.MULTI_GACHA_PET_REWARD_SPOTLIGHT:
			{
				// The results and overlay are hidden while a spotlight is open and restored when
				// it closes.
				m_overlay.alpha = 0f;
				m_multiGachaResultsContainer.SetActive(false);
			} break;

			case State.MULTI_GACHA_DONE:
			{
				// Update flag to show a Pet Reward or just Exit The Scene.
				m_currentRewardIndex ++;
				
				// Show button
				m_multiGachaResultsContinueButton.gameObject.SetActive(true);
				
				// Button appear sound
				Fabric.EventManager.Instance.PostEvent(BUTTON_APPEAR_SOUND_EFFECT, Fabric.EventAction.PlaySound, gameObject);
			} break;

			case State.MULTI_GACHA_EXITING:
			{
			} break;

			case State.FADING_IN:
			{
				// We're done!

				// Hide UI
				m_machineVisual.Hide();
				m_props.SetActive(false);

				// Show top bar
				TopBar.Instance.Show(TopBar.Mode.BACK);			

				// Transition to overlay
				m_overlay.alpha = OVERLAY_ALPHA;

				// Fade in menu fader
				MenuFader.Instance.FadeIn(STATE_DURATION[(int)m_state]);
			} break;

			case State.DONE:
			{
			
				// Daily-reward flow lands on the campaign screen until the "base-screen" gate
				// opens, then on the base screen; both are opened with "reset".
				if ( m_source == Source.FREE_DAILY_REWARD )
				{
					if ( !ProgressGateManager.Instance.IsOpen("base-screen") )
					{
						m_menuManager.SetScreen("CampaignScreen", "reset");
					}
					else
					{
						m_menuManager.SetScreen("BaseScreen", "reset");
					}
				}
				else
				{
					// Other sources go back to the selection screen once its gate is open; before
					// that the screen restarts itself through OnShow(null), which resets the
					// source to PURCHASE and runs GenerateRewards again, activating the machine
					// once more.
					if ( ProgressGateManager.Instance.IsOpen("gacha-selection-screen") )
					{
						// Go back to GachaSelectionScreen
						m_menuManager.Back();
					}
					else
					{
						// Restart this screen -> The user can super chain gachas as pinatas for rewards
						OnShow(null);
					}
				}
				
			} break;
		}		
	}
}

/*
 * Runs the pets page of the victory screen. The title fades in, up to three pet rewards slide into
 * a row, the player opens each capsule, and newly gained pets are shown in a spotlight between
 * screen fades. Init creates the reward items, a click indicator and the spotlight; SetReward
 * fills the items, and Show starts the sequence. Update advances an unscaled timer and steps
 * through the states, while reward callbacks move the flow on capsule clicks, portrait clicks and
 * finished reveals. A touch, mouse press or Escape outside the rewards while they are entering or
 * awaiting input jumps to IDLE, which fast-forwards every reward to its revealed layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VictoryScreenPetsSlide : VictoryScreenSlide {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	private const int MAX_REWARDS = 3;

	private const float CLICK_INDICATOR_DELAY = 4f;

	/// <summary>
	/// (int)State indexes this array, so its 13 entries must match the 13 states in order. Zeros
	/// mark states left on an event or a condition.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] { 
		0f,		// INITIAL
		0.25f,	// TITLE_APPEARING
		0.1f,	// TITLE_APPEARING_DELAY
		0f,		// ENTERING
		0.25f,	// ENTERING_DELAY
		0f,		// WAITING_FOR_INPUT
		0f,		// REVEALING_ANIMATION
		0.25f,	// REVEALING_ANIMATION_DELAY
		0.25f,	// SPOTLIGHT_FADING_IN
		0f,		// SPOTLIGHT_SHOWING
		0.25f,	// SPOTLIGHT_FADING_OUT
		0.1f,	// SPOTLIGHT_FADING_OUT_DELAY
		0f,		// IDLE
	};

	//------------------------------------------------------------------------//
	// INTERNAL TYPING														  //
	//------------------------------------------------------------------------//
	
	private enum State
	{
		INITIAL,
		TITLE_APPEARING,
		TITLE_APPEARING_DELAY,
		ENTERING,
		ENTERING_DELAY,
		WAITING_FOR_INPUT,
		REVEALING_ANIMATION,
		REVEALING_ANIMATION_DELAY,
		SPOTLIGHT_FADING_IN,
		SPOTLIGHT_SHOWING,
		SPOTLIGHT_FADING_OUT,
		SPOTLIGHT_FADING_OUT_DELAY,
		IDLE,
	};
	
	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	private State					m_state;
	private float					m_timer;

	private UILabel					m_titleLabel;
	private VictoryScreenPetReward[]	m_rewards;
	/// <summary>
	/// Number of reward items in use, at most MAX_REWARDS. Every loop over rewards looks only at
	/// the first m_petCount.
	/// </summary>
	private int     				m_petCount;
	private MenuPetRewardSpotlight	m_spotlight;
	private TutorialVisualElementClickIndicator	m_clickIndicator;
	/// <summary>
	/// Every collider under the reward items, including inactive ones. A press on any of them is
	/// not treated as a skip, so capsule and portrait clicks reach their buttons.
	/// </summary>
	private HashSet<Collider> 		m_rewardColliders;
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	public override void Init() {
		Utils.BindComponent<UILabel>(ref m_titleLabel, "PetsSlideTitleLabel", transform);
		m_rewards = new VictoryScreenPetReward[MAX_REWARDS];
		m_rewardColliders = new HashSet<Collider>();
		for( int i = 0; i < m_rewards.Length; i++ ) {
			// Create from prefab
			m_rewards[i] = VictoryScreenPetReward.Create(transform, OnPetCapsuleClicked, OnPetPortraitClicked, OnPetRevealed);

			// Store colliders
			Collider[] colliders = m_rewards[i].GetComponentsInChildren<Collider>(true);
			foreach(Collider collider in colliders) {
				m_rewardColliders.Add(collider);
			}
		}

		m_clickIndicator = TutorialVisualElementClickIndicator.Create(transform);
		m_clickIndicator.Init(new TutorialVisualElementClickIndicatorProperties(), false);
		// A separate panel one depth above the slide's parent panel keeps the indicator drawn over
		// the reward items.
		UIPanel panel = m_clickIndicator.gameObject.AddComponent<UIPanel>();
		panel.depth = base.GetComponentInParent<UIPanel>().depth + 1;
		panel.sortingOrder = 2;

        m_spotlight = MenuPetRewardSpotlight.Create(transform, base.GetComponentInParent<UIPanel>().depth + 10, true);

		// INITIAL hides the title and indicator and deactivates the slide until Show.
		SetState(State.INITIAL);
	}

	public override void Reset() {
		m_petCount = 0;
		for( int i = 0; i < m_rewards.Length; i++ ) {
			m_rewards[i].Hide();
		}
		SetState(State.INITIAL);
	}

	/// <summary>
	/// Each entry pairs a roster slot ID with whether that pet was already owned. Entries past the
	/// third are ignored.
	/// </summary>
	public void SetReward(List<KeyValuePair<int, bool>> petSlotIDs) {
		// Clear existing data
		m_petCount = 0;
		for( int i = 0; i < m_rewards.Length; i++ ) {
			m_rewards[i].Hide();
		}

		// Do not show anything if no pet data
		if(petSlotIDs == null || petSlotIDs.Count <= 0) {
			return;
		}

		// Populate rewards
		foreach(KeyValuePair<int, bool> petSlotID in petSlotIDs) {
			// Show leaves the item in IDLE, and deactivating it right after keeps it hidden until
			// ENTERING calls Enter on it.
			m_rewards[m_petCount].Show(petSlotID.Key, petSlotID.Value);
			m_rewards[m_petCount].gameObject.SetActive(false);	// Start hidden
			m_petCount++;

			// Max rewards reached
			if(m_petCount >= MAX_REWARDS) {
				// No more info to populate
				break;
			}
		}
	}

	public override void Show() {
		// With no rewards set, ENTERING finds nothing animating and moves on at once.
		SetState(State.TITLE_APPEARING);
	}

	public override void Hide() {
		// No exit animation!
	}

	//------------------------------------------------------------------------//
	// PROPERTIES															  //
	//------------------------------------------------------------------------//
	public override bool shouldShow {
		get { return m_petCount > 0; }
	}
	public override bool animating {
		// True until IDLE, including while waiting for the player to open capsules.
		get { return m_state != State.IDLE; }
	}
	public override bool done {
		get { return true; }	// No exit animation!
	}

	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	private void Update() {
		// own timer
		m_timer += Time.unscaledDeltaTime;
		
		// This runs before the state switch, so a skip takes effect before that frame's state
		// logic.
		if (CheckSkip()) {
			SetState( State.IDLE );
			return;
		}

		switch( m_state ) {
			case State.INITIAL: {
                
			} break;
			
			case State.TITLE_APPEARING: {
				// Alpha
				m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);
				
				// Timer!
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.TITLE_APPEARING_DELAY);
				}
			} break;
			
			case State.TITLE_APPEARING_DELAY: {
				// Timer!
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.ENTERING);
				}
			} break;
			
			case State.ENTERING: {
				// Still animating?
				bool animating = false;
				for(int i = 0; i < m_petCount; i++) {
					// A reward stops reporting animating once its slide-in ends. This waits for
					// the most delayed item, which with 3 items is about 0.7 + 0.35 s after
					// ENTERING starts.
					animating |= m_rewards[i].animating;
				}
				
				// Done!
				if(!animating) {
					SetState(State.ENTERING_DELAY);
				}
			} break;
			
			case State.ENTERING_DELAY: {
				// Timer!
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.WAITING_FOR_INPUT);
				}
			} break;
			
			case State.WAITING_FOR_INPUT: {
				UpdateClickIndicator();

			} break;
			
			// Left only when OnPetRevealed fires at the end of the reward's portrait pulse; there
			// is no timer here.
			case State.REVEALING_ANIMATION: {
			} break;
			
			case State.REVEALING_ANIMATION_DELAY: {
				// Timer!
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.SPOTLIGHT_FADING_IN);
				}
			} break;

			case State.SPOTLIGHT_FADING_IN: {
				// Timer!
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.SPOTLIGHT_SHOWING);
				}
			} break;
			
			case State.SPOTLIGHT_SHOWING: {
				// Wait for the spotlight to finish
				if(m_spotlight.done) {
					m_spotlight.Hide();
					SetState(State.SPOTLIGHT_FADING_OUT);
				}
			} break;
			
			case State.SPOTLIGHT_FADING_OUT: {
				// Timer!
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.SPOTLIGHT_FADING_OUT_DELAY);
				}
			} break;

			case State.SPOTLIGHT_FADING_OUT_DELAY: {
				// Timer!
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// If no reward left to open, go to idle state
					bool done = true;
					// Same all-done check as OnPetRevealed: with every reward revealed the slide
					// settles in IDLE, otherwise it waits for the next capsule.
					for(int i = 0; i < m_petCount; i++) {
						done &= m_rewards[i].done;
					}

					if(done) {
					    SetState(State.IDLE);
					} else {
						SetState(State.WAITING_FOR_INPUT);
					}
				}
			} break;

			case State.IDLE: {
				
			} break;
		}
	}

	private bool CheckSkip() {
		if(m_state == State.INITIAL) {
			return false;
		}
		// Guards against calls made before Init has built the collider set.
		if (m_rewardColliders == null) {
			return false;
		}
		
		// GetMouseButton is true while the button is held, and touchCount while any finger is
		// down, so a press held from earlier also counts. If NGUI's last raycast hit has no
		// collider or a non-reward collider, the press counts as outside.
		if ((Input.touchCount > 0 || Input.GetMouseButton(0) || Input.GetKeyDown(KeyCode.Escape)) 
		    && m_state != State.REVEALING_ANIMATION 
		    && m_state != State.REVEALING_ANIMATION_DELAY 
		    && m_state != State.SPOTLIGHT_FADING_IN 
		    && m_state != State.SPOTLIGHT_FADING_OUT
		    && m_state != State.SPOTLIGHT_SHOWING
		    && m_state != State.IDLE
		    && !m_rewardColliders.Contains(UICamera.lastHit.collider)) {
			return true;
		}
		return false;
	}

	private void UpdateClickIndicator() {
		if(!m_clickIndicator.gameObject.activeSelf) {
			// m_timer was reset on entering WAITING_FOR_INPUT, so the indicator appears after 4 s
			// without a capsule click.
			if(m_timer >= CLICK_INDICATOR_DELAY) {
				// Show indicator on the first non-revealed pet available, starting from the right
				for(int i = m_petCount - 1; i >= 0; i--) {
					if(!m_rewards[i].done) {
						m_clickIndicator.transform.localPosition = m_rewards[i].transform.localPosition;
						m_clickIndicator.Show();
						break;
					}
				}
			}
		} else {
			// Once visible, AnimateShow is called every frame in this state.
			m_clickIndicator.AnimateShow();
		}
	}

	private void OnPetCapsuleClicked(VictoryScreenPetReward reward) {
		// Clicks in other states are ignored, so only one capsule opens at a time.
		if (m_state == State.WAITING_FOR_INPUT) {
			// Trigger reveal animation
			reward.Reveal();
			
			// Change state
			SetState(State.REVEALING_ANIMATION);
		}
	}

	private void OnPetPortraitClicked(VictoryScreenPetReward reward) {
		// In IDLE the portraits can still be tapped to reopen the spotlight, without its
		// animation.
		if (m_state == State.WAITING_FOR_INPUT || m_state == State.IDLE) {
			// Open spotlight for target
			m_spotlight.slotID = reward.slotID;
			m_spotlight.animate = false;
			SetState(State.SPOTLIGHT_FADING_IN);
		}
	}

	private void OnPetRevealed(VictoryScreenPetReward reward) {
		// New pets go through the spotlight. Previously owned ones return straight to input or
		// IDLE.
		if(!reward.wasPreviouslyOwned) {
			// If it was a new pet, show reward - Otherwise, close current pet reveal
			m_spotlight.slotID = reward.slotID;
			m_spotlight.animate = true;
			SetState(State.REVEALING_ANIMATION_DELAY);
		} else {
			// Check if reward can be closed
			bool done = true;
			for(int i = 0; i < m_petCount; i++) {
				done &= m_rewards[i].done;
			}
			
			// Done!
			if(done) {
				SetState(State.IDLE);
			} else {
				SetState(State.WAITING_FOR_INPUT);
			}
		}
	}
	
	private void SetState( State state ) {
		// Aux vars
		int i = 0;
		
		m_state = state;
		m_timer = 0f;
		
		switch( m_state ) {
			// Deactivating the slide also stops its Update until TITLE_APPEARING reactivates it.
			case State.INITIAL: {
				// Hide title
				m_titleLabel.alpha = 0f;

				// Hide click indicator
				m_clickIndicator.Hide();

				// Make sure we're hidden
				gameObject.SetActive( false );
			} break;
			
			case State.TITLE_APPEARING: {
				// Hide title
				m_titleLabel.alpha = 0f;

				// Hide click indicator
				m_clickIndicator.Hide();

				// Make sure we're visible
				gameObject.SetActive( true );
			} break;
			
			case State.TITLE_APPEARING_DELAY: {
				// Show title
				m_titleLabel.alpha = 1f;
			} break;
			
			case State.ENTERING: {
				// Hide click indicator
				m_clickIndicator.Hide();

				// Show pets
				gameObject.SetActive( true );
				for( i = 0; i < m_petCount; i++ ) {
					m_rewards[i].Enter(i, m_petCount);
				}
			} break;
			
			case State.ENTERING_DELAY: {
			} break;
			
			case State.WAITING_FOR_INPUT: {
			} break;
			
			case State.REVEALING_ANIMATION: {
				// Hide idle particle indicator
				m_clickIndicator.Hide();
			} break;
			
			case State.REVEALING_ANIMATION_DELAY: {
				// Hide idle particle indicator
				m_clickIndicator.Hide();
			} break;

			case State.SPOTLIGHT_FADING_IN: {
				// Play the flash sound
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", Fabric.EventAction.PlaySound, gameObject);
				// The fader runs for this state's 0.25 s while the flash sound plays;
				// SPOTLIGHT_FADING_OUT reverses it.
				MenuFader.Instance.FadeOut( STATE_DURATION[(int)m_state] );
			} break;
			
			case State.SPOTLIGHT_SHOWING: {
				m_spotlight.Show();
			} break;
			
			case State.SPOTLIGHT_FADING_OUT: {
				MenuFader.Instance.FadeIn( STATE_DURATION[(int)m_state] );
			} break;

			case State.SPOTLIGHT_FADING_OUT_DELAY: {
			} break;

			case State.IDLE: {
				m_titleLabel.alpha = 1f;

				// Hide idle particle indicator
				m_clickIndicator.Hide();

				// Skip puts every used item into its revealed layout at its slot, including ones
				// still entering or unopened. No revealed callbacks fire for them.
				for( i = 0; i < m_petCount; i++ ) {
					// Fast-forward all remaining rewards
					m_rewards[i].Skip(i, m_petCount);
				}
			} break;
		}
	}
}

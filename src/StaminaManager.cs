using UnityEngine;
using System;
using System.Collections.Generic;

public class StaminaManager : ManagerBase
{
	// State machine
	private enum State
	{
		INITIAL = 0,
		WAITING,
		READY
	}
	private State m_state = State.INITIAL;
	private TimeSpan m_rechargeInterval;

	// Singleton
	private static StaminaManager m_instance = null;
	public static StaminaManager Instance { get { return m_instance; } }

	//------------------------------------------------------------------//
	// MONOBEHAVIOUR IMPLEMENTATION										//
	//------------------------------------------------------------------//
	/// <summary>
	/// Called when instantiated (before Start).
	/// </summary>
	public void Awake()
	{
		// Singleton control
		if(m_instance != null)
		{
			Debug.LogError("Multiple instances of StaminaManager detected");
			Destroy(gameObject);
			return;
		}

		// Singletonize!
		m_instance = this;
		SetState(State.INITIAL);
	}

    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
	/// <summary>
	/// Called after all Awake calls are done.
	/// Use this function instead of Awake or Start when there are inter-dependencies in the initialization step.
	/// </summary>
	public override void Init()
	{
		// The config value is in seconds, so 300 gives one stamina point every five minutes.
		m_rechargeInterval = TimeSpan.FromSeconds(Config.Instance.GetValue<float>("ProfileStaminaRechargeDuration"));
		m_initialized = true;

		// Wait for the online time
		SetState(State.WAITING);
	}

	//------------------------------------------------------------------//
	// GENERIC MEMBERS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Class update.
	/// </summary>
	public void Update()
	{
		// State machine
		switch(m_state)
		{
			case State.INITIAL: {
				// Nothing to do: wait until Init() is called after all initializations are done
			} break;
            
			case State.WAITING: {
				// Wait for OnlineTimeManager to be ready
				if(OnlineTimeManager.Instance.ready)
				{
					SetState(State.READY);
				}
			} break;

			case State.READY: {
				// Update recharge
				UpdateRecharge();
			} break;
		}
	}

	/// <summary>
	/// Time left until next recharge increment.
	/// </summary>
	public float timeToNextRecharge
	{
		get
		{
			// If in initial/wait state, return 0
			if(m_state != State.READY || Profile.Instance.stamina.currentStamina >= Profile.Instance.player.staminaCap)
				return 0.0f;

			// Otherwise, clamp value (avoids negative or too high values)
			return Mathf.Clamp((float)(Profile.Instance.stamina.nextRechargeTimestamp - OnlineTimeManager.Instance.GetTime()).TotalSeconds, 0.0f, (float)m_rechargeInterval.TotalSeconds);
		}
	}

	public float rechargeProgress
	{
		get
		{
			// This is the fraction of time remaining, going from 1 down to 0; with a 300 s
			// interval and 60 s left it is 0.2.
			return Mathf.Clamp01(timeToNextRecharge / (float)m_rechargeInterval.TotalSeconds);
		}
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Update the stamina recharge.
	/// This should be the only place where Profile.Instance.stamina is being changed. All checks are done here. 
	/// </summary>
	private void UpdateRecharge()
	{
		// Don't if time is not ready
		if(!OnlineTimeManager.Instance.ready)
			return;

		// Calculate stuff
		DateTime now = OnlineTimeManager.Instance.GetTime();
		
		
		// If stamina is full or the next recharge is too far ahead, reset the next recharge timestamp
		if(Profile.Instance.stamina.currentStamina >= Profile.Instance.player.staminaCap
			|| Profile.Instance.stamina.nextRechargeTimestamp > now + m_rechargeInterval)
		{
			Profile.Instance.stamina.nextRechargeTimestamp = now + m_rechargeInterval;
		}

		// Otherwise, recharge!
		else
		{
			// Loop until one of the conditions is met
			while(Profile.Instance.stamina.currentStamina < Profile.Instance.player.staminaCap && now >= Profile.Instance.stamina.nextRechargeTimestamp)
			{
				// Increase stamina and recalculate next recharge
				Profile.Instance.stamina.currentStamina++;
				// Adding the interval to the old timestamp, not to now, keeps the leftover time;
				// 1000 s elapsed leaves the next point 200 s away.
				Profile.Instance.stamina.nextRechargeTimestamp += m_rechargeInterval;
				
				// Report
				AnalyticsManager.Instance.Report(
					"stamina-added",
					new Dictionary<string, string>
					{
						{ "amount", "1" },						// Always +1
						{ "sourceButton", string.Empty },		// n/a
						{ "sourceEvent", "timer" },				// hard-coded
						{ "sourceType", string.Empty },			// n/a
						{ "sourceName", string.Empty }			// n/a
					}
				);
			}
		}
	}

	/// <summary>
	/// Initialize the profile.
	/// Should be called only once.
	/// </summary>
	private void InitProfile()
	{
		// Check timestamp for the next recharge
		if(Profile.Instance.stamina.currentStamina < 0)
		{
			// Full stamina, calculate timestamp for next recharge
			Profile.Instance.stamina.currentStamina = Profile.Instance.player.staminaCap;
			Profile.Instance.stamina.nextRechargeTimestamp = OnlineTimeManager.Instance.GetTime() + m_rechargeInterval;
		}
		else
		{
			// Grants the points earned while offline. This runs without analytics reports, unlike
			// UpdateRecharge.
			while(Profile.Instance.stamina.currentStamina < Profile.Instance.player.staminaCap && OnlineTimeManager.Instance.GetTime() >= Profile.Instance.stamina.nextRechargeTimestamp)
			{
				// Increase stamina and recalculate next recharge
				Profile.Instance.stamina.currentStamina++;
				Profile.Instance.stamina.nextRechargeTimestamp += m_rechargeInterval;
			}
		}
	}

	/// <summary>
	/// Sets the state of the manager's state machine.
	/// </summary>
	/// <param name="newState">The new state.</param>
	private void SetState(State newState)
	{
		// Different actions for different states

		m_state = newState;
		switch(m_state)
		{
			case State.INITIAL:
			break;

			case State.WAITING:
			break;

			case State.READY:
			{
				// Runs on every entry into READY, which happens once after WAITING.
				InitProfile();
			}
			break;
		}
	}
}

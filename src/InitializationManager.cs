/*
 * Calls Init once on each ManagerBase found in the scene, in sorted order. Entering INITIALIZING
 * gathers and sorts the managers. Init then lets Update handle one manager per frame, while
 * InitAll handles them all in one call. Reaching DONE raises
 * EventManager.RaiseOnManagersInitialized, and progress reports the share of managers handled.
 * Only the first instance becomes Instance.
 */
using UnityEngine;
using System;

public class InitializationManager : MonoBehaviour
{
	//==============================================================================
	//	Types
	//==============================================================================
	private enum State
	{
		IDLE,
		INITIALIZING,
		DONE
	}

	//==============================================================================
	//	Instance Data
	//==============================================================================
	private ManagerBase[] m_managers;
	private State m_state;
	private int m_index;

	//==============================================================================
	//	Singleton
	//==============================================================================
	private static InitializationManager m_instance = null;
	public static InitializationManager Instance { get { return m_instance; } }

	//==============================================================================
	//	Mono
	//==============================================================================
	public void Awake()
	{
		if(m_instance != null)
		{
			// A duplicate resets its own index and destroys its object, leaving the existing
			// Instance untouched.
			m_index = 0;
			Destroy(gameObject);
			return;
		}
		m_instance = this;
		SetState(State.IDLE);
	}

	public void Update()
	{
		switch(m_state)
		{
			case State.IDLE:		break;
			case State.INITIALIZING:	if(!InitNext()) SetState(State.DONE);					break;
			case State.DONE:		break;
		}
	}

	//==============================================================================
	//	API
	//==============================================================================
	public void Init()
	{
		// Init and InitAll act only from IDLE, so further calls after starting do nothing.
		if(m_state == State.IDLE) SetState(State.INITIALIZING);
	}

	public void InitAll()
	{
		if(m_state == State.IDLE)
		{
			SetState(State.INITIALIZING);
			while(InitNext()){}
			SetState(State.DONE);
		}
	}

	//==============================================================================
	//	Helpers
	//==============================================================================
	private bool InitNext()
	{
		// Returns false once every entry is handled, which moves the state to DONE. Null entries
		// are skipped but still counted.
		if(m_index >= m_managers.Length) return false;
		if(m_managers[m_index] != null)
		{
			m_managers[m_index].Init();
			// Forces a full garbage collection after each manager's Init.
			System.GC.Collect();
		}
		m_index++;
		return true;
	}

	private void SetState(State state)
	{
		m_state = state;
		switch(m_state)
		{
			case State.IDLE: break;
			case State.INITIALIZING:
			{
				m_managers = FindObjectsOfType<ManagerBase>();
				// ManagerBase.Sort decides the order in which the managers are initialized.
				Array.Sort(m_managers, ManagerBase.Sort);
				m_index = 0;
				break;
			}

			case State.DONE:
			{
				EventManager.RaiseOnManagersInitialized();
				break;
			}
		}
	}
	
	//==============================================================================
	//	Accessors
	//==============================================================================
	public bool done { get { return m_state == State.DONE; } }
	public bool initializing { get { return m_state == State.INITIALIZING; } }
	public float progress 
	{
		get 
		{
			switch(m_state)
			{
				case State.IDLE:		return 0;
				// Example: after 3 of 8 managers this is 0.375. With no managers it stays 0 until
				// the state reaches DONE.
				case State.INITIALIZING:	return m_managers.Length == 0? 0 : ((float)m_index)/((float)m_managers.Length);
				case State.DONE:		return 1;
			}
			return 0;
		} 
	}
}

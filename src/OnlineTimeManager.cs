/*
 * Keeps a game clock that starts from local UTC time and switches to a server time fetched through
 * HatchManager.Instance.GetTime, advancing either base by Time.realtimeSinceStartup. A private
 * state machine drives it: SetToOnline queues a fetch that Update issues on the next frame, the
 * server callback moves to ONLINE or ERROR, ERROR retries every RETRY_INTERVAL seconds, and an
 * application pause or resume passes through LOST_FOCUS to a new fetch or to OFFLINE. The callback
 * given to SetToOnline fires once, then is cleared. Init must run first for ready and pause
 * handling to work.
 */
using UnityEngine;
using System;
using System.Collections;
using HatchWrapper;

/// <summary>
/// OnlineTimeManager - 온라인타임을 가져옴, 없을시 오프라인 타임을 가져옴
/// </summary>
public class OnlineTimeManager : ManagerBase
{
	//----------------------------------------------
	//    변수
	//----------------------------------------------
	private const float RETRY_INTERVAL = 1.0f;

	private State m_state = State.OFFLINE;

	private float m_timer;

    private DateTime m_localStartTime;

    private DateTime m_onlineStartTime;

    /// <summary>
    /// Last computed time; GetTime returns it in every state other than OFFLINE and ONLINE, so the
    /// clock holds still while fetching, waiting or in error.
    /// </summary>
    private DateTime m_cachedTime;

    /// <summary>
    /// Realtime-since-startup reading taken when the current base time was set; GetTime adds the
    /// seconds elapsed since then to that base.
    /// </summary>
    private float m_initTimeFromStartup;

	//----------------------------------------------
	//    Event Handler
	//----------------------------------------------
	public delegate void InitWithOnlineTime(DateTime time, bool success);
	public static event InitWithOnlineTime OnInitWithOnlineTime;

	//----------------------------------------------
	//    Manager 변수
	//----------------------------------------------
    public static OnlineTimeManager Instance{ get { return m_instance; } }
	static OnlineTimeManager m_instance;
	
	//----------------------------------------------
	//	  Manager 구현부
	//----------------------------------------------
	
	public void Awake()
	{
		// The first instance wins; later ones only log a warning and do not replace it.
		if(m_instance == null)
		{
			m_instance = this;
		}
		else
		{
			Debug.LogWarning("Multiple instances of OnlineTimeManager found");
		}
	}
	
	public override void Init()
	{
		SetState( State.OFFLINE );
        // Hours added to UTC to get the local day boundary in NextMidnightAfterDate; the field is
        // static, so it is shared by all instances.
        m_timeZoneOffset = Config.Instance.GetValue<int>( "TimeZoneOffset", 0 );
        m_initialized = true;
	}
	 
	//----------------------------------------------
	//    구현부
	//----------------------------------------------

	public void SetToOnline(InitWithOnlineTime OnInitWithOnlineTimeCallback)
	{
		// Plain assignment, so any previously stored callback is replaced rather than added to.
		OnInitWithOnlineTime = OnInitWithOnlineTimeCallback;

        // The request is not sent here; Update moves the delay state to GETTING_ONLINE_TIME on the
        // next frame.
        if( HatchManager.Instance != null )
		    SetState ( State.GETTING_ONLINE_TIME_DELAY );
        else
            SetState ( State.ERROR );
	}

	private IEnumerator temp(InitWithOnlineTime OnInitWithOnlineTimeCallback)
	{
		yield return 0;
		OnInitWithOnlineTime = OnInitWithOnlineTimeCallback;
		
		if( HatchManager.Instance != null )
			SetState ( State.GETTING_ONLINE_TIME );
		else
			SetState ( State.ERROR );
	}

	public DateTime GetTime()
	{
		switch(m_state)
		{
		case State.OFFLINE:
			// For example, 90 real seconds after the base was set this returns m_localStartTime
			// plus 90 seconds.
			return m_localStartTime.AddSeconds(Time.realtimeSinceStartup - m_initTimeFromStartup );
		case State.ONLINE:
            m_cachedTime = m_onlineStartTime.AddSeconds( Time.realtimeSinceStartup - m_initTimeFromStartup );
			return m_onlineStartTime.AddSeconds( Time.realtimeSinceStartup - m_initTimeFromStartup );
		default:
            // 네트워크 장애 등일 때, 온라인/오프라인으로 제대로 전환되지 않으면, 게임 시간이 이상해짐
            // 이를 보완하기 위해 원래 참조해야 하는 이전 시간 상태를 기록해놓음
            return m_cachedTime;
		}
	}

	public bool ready
	{
		get
		{
			if( !m_initialized )
				return false;
			
			// Hatch를 사용하지 않을 경우 초기화 후 바로 Ready
			if( HatchManager.Instance == null )
				return true;
			
			// Hatch를 사용할 경우 온라인 시간을 받은 후 Ready
			return m_state == State.ONLINE;
		}
	}

	public bool IsOnline()
	{
		return m_state == State.ONLINE;
	}

	public bool HasError()
	{
		return m_state == State.ERROR;
	}

    private static int m_timeZoneOffset = 0;
    
    public DateTime NextMidnight()
    {
        return NextMidnightAfterDate( GetTime() );
    }

    // 주어진 시간 다음 자정
    public static DateTime NextMidnightAfterDate( DateTime utcDate )
    {
        // With offset 9, 16:00 UTC is 01:00 local on the next day; adding a day, truncating to
        // 00:00 and subtracting 9 hours gives 15:00 UTC that next day, 23 hours later.
        DateTime localTime = utcDate + TimeSpan.FromHours( m_timeZoneOffset );
        DateTime nextMidnightTime = localTime.AddDays( 1 );

        return new DateTime( nextMidnightTime.Year, nextMidnightTime.Month, nextMidnightTime.Day, 0, 0, 0, DateTimeKind.Utc ) - TimeSpan.FromHours( m_timeZoneOffset );
    }
    
    void OnApplicationPause( bool paused )
    {
        if( !m_initialized )
            return;
        
        if( paused )
        {
            // Freezing the time at pause means GetTime keeps returning the pre-pause value until a
            // new base time is set.
            m_cachedTime = GetTime();
        }
        
        // Reached on both pause and resume, so Update restarts the fetch or the offline clock.
        SetState ( State.LOST_FOCUS );
    }

	//----------------------------------------------
	//    구현부
	//----------------------------------------------

	private void Update()
	{
		// Unscaled, so the retry interval is unaffected by Time.timeScale; SetState resets it on
		// every transition.
		m_timer += Time.unscaledDeltaTime;

		switch( m_state )
		{
		case State.OFFLINE:
			break;
		case State.GETTING_ONLINE_TIME_DELAY:
			SetState( State.GETTING_ONLINE_TIME );
			break;
		case State.GETTING_ONLINE_TIME:
			break;
		case State.ONLINE:
			break;
		case State.ERROR:

			if( m_timer >= RETRY_INTERVAL )
			{
				// Without HatchManager, re-entering ERROR resets the timer, so this check repeats
				// every RETRY_INTERVAL seconds.
				if( HatchManager.Instance != null )
					SetState( State.GETTING_ONLINE_TIME );
                else
                    SetState( State.ERROR );
			}
			break;
        case State.LOST_FOCUS:
            // Passes the stored callback back in; it is null if it already fired.
            if( HatchManager.Instance != null )
                SetToOnline( OnInitWithOnlineTime );
            else
                SetState( State.OFFLINE );
            break;
		}
	}

	private void OnGetTimeFromServer( DateTime time, string message )
	{
		// A default DateTime is treated as a failed fetch.
		if( time != default( DateTime ) )
		{
            // Both base values must be set before entering ONLINE, because SetState(ONLINE) calls
            // GetTime for the callback.
            m_initTimeFromStartup = Time.realtimeSinceStartup;
            m_onlineStartTime = time;
			
			SetState( State.ONLINE );
		}
		else
		{
			SetState( State.ERROR );
		}
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0;

		switch( m_state )
		{
		case State.OFFLINE:
            m_localStartTime = DateTime.UtcNow;
            m_initTimeFromStartup = Time.realtimeSinceStartup;
			break;
		// This state calls HatchManager.Instance directly, so it is entered only after the callers
		// check that it is not null.
		case State.GETTING_ONLINE_TIME:
            HatchManager.Instance.GetTime( OnGetTimeFromServer );
			break;
		case State.ONLINE:
            if( OnInitWithOnlineTime != null )
            {
                OnInitWithOnlineTime( GetTime(), true );
                OnInitWithOnlineTime = null;
            }
			break;
		case State.ERROR:
            if( OnInitWithOnlineTime != null )
            {
                OnInitWithOnlineTime( default( DateTime ), false );
                OnInitWithOnlineTime = null;
            }
			break;
		}
	}

	private enum State
	{
		OFFLINE,
        GETTING_ONLINE_TIME_DELAY,
		GETTING_ONLINE_TIME,
		ONLINE,
		ERROR,
        LOST_FOCUS
	}

}

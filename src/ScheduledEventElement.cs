/*
 * Builds and animates one expandable entry in a table of scheduled events. Create instantiates the
 * prefab under the table. Init binds its widgets, fills in the title, caption, banner and
 * remaining time, and spawns one level element per level of the event. Open and Close start a
 * short height and scale animation that Update drives frame by frame, asking the parent table to
 * reposition so entries below follow the changing height. Header clicks go back through the click
 * callback, and level clicks go through the level-selected callback with the event and level IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class ScheduledEventElement : MonoBehaviour {

	// Events
	public delegate void ClickCallback(ScheduledEventElement element);
	public delegate void LevelSelectedCallback(string eventID, string levelID);
	
	
	// Constants
	private static readonly Vector3	COLLIDER_SIZE_PADDING = new Vector3(0f, 80f, 0f);
	
	/// <summary>
	/// Background height per number of shown levels: index 0 is the closed height and index n is
	/// the open height for n levels, so an event can list at most six levels. For example, 2 levels
	/// open from 461 to 954.
	/// </summary>
	private static readonly int[] BACKGROUND_HEIGHT = new int[] { 461, 714, 954, 1194, 1434, 1674, 1914 };
	
	private const string 	PREFAB_PATH = "Prefabs/UI/General/ScheduledEventElement";
	
	
	// Animation
	private enum State { CLOSED, OPENING, OPEN, CLOSING }
	
	private const float 	ANIMATION_DURATION = 0.1f;
	
	/// <summary>
	/// The intro frame is kept this many units taller than the background in every state and
	/// animation frame.
	/// </summary>
	private const int 		INTRO_FRAME_HEIGHT_DELTA = 6;
	
	
	// Members
	private State 			m_state;
	
	/// <summary>
	/// Seconds since the last SetState; it is reset there so each animation eases from its start.
	/// </summary>
	private float 			m_timer;
	
	private ScheduleManager.Entry	m_scheduleEntry;
	
	private string			m_eventID;
	
	private ScheduledEventProperties m_eventProperties;
	
	private ClickCallback	m_clickedCallback;
	
	private LevelSelectedCallback	m_levelSelectedCallback;
	
	private UITable			m_parentTable;
	
	private UITexture		m_background;
	private UIButton		m_button;
	private UILabel			m_titleLabel;
	private UILabel			m_captionLabel;
	private MenuTextureFromHatch			m_banner;
	private UISprite        m_introIndicator;
	private UITexture       m_introFrame;
	private UILabel			m_timerLabel;
	
	private UIGrid			m_levelsGrid;
	private List<ScheduledEventLevelElement>	m_levels;
	
	
	// Creation
	public static ScheduledEventElement Create(UITable parentTable, ScheduleManager.Entry scheduleEntry, ClickCallback clickedCallback, LevelSelectedCallback levelSelectedCallback)
	{
		// Instantiate the element
		GameObject containerObject = Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		
		// Re-parent it to the table
		containerObject.transform.parent = parentTable.transform;
		containerObject.transform.localPosition = Vector3.zero;
		containerObject.transform.localScale = Vector3.one;
		// The object takes the schedule entry's id as its name.
		containerObject.name = string.Format("{0}", scheduleEntry.id);
		
		ScheduledEventElement element = containerObject.AddComponent<ScheduledEventElement>();
		element.Init(parentTable, scheduleEntry, clickedCallback, levelSelectedCallback);
		
		return element;
	}
	
	
	// Public methods
	public void Refresh()
	{
		// Refresh the timer
		RefreshTimer();
		
		// Refresh the level info
		for (int i = 0; i < m_levels.Count; ++i)
		{
			m_levels[i].Refresh();
		}
	}
	
	/// <summary>
	/// Only a closed element starts opening; calls made while animating or already open are
	/// ignored. Close likewise acts only from OPEN.
	/// </summary>
	public void Open()
	{
		if (m_state == State.CLOSED)
		{
			SetState(State.OPENING);
		}
	}
	
	public void Close()
	{
		if (m_state == State.OPEN)
		{
			SetState(State.CLOSING);
		}
	}
	
	
	// Properties
	public bool isOpen
	{
		get { return m_state == State.OPEN; }
	}
	
	public string eventID
	{
		get { return m_eventID; }
	}
	
	public ScheduleManager.Entry scheduleEntry
	{
		get { return m_scheduleEntry; }
	}
	
	// MonoBehaviour
    private void Update()
    {
		// Unscaled time keeps the animation running at normal speed when Time.timeScale is changed
		// or zero.
		m_timer += Time.unscaledDeltaTime;

		RefreshTimer();
		
		switch (m_state)
		{
			case State.CLOSED:
			{
				// Nothing to do
				break;
			}
			
			// Eases the height from the closed to the open value and the level grid's vertical
			// scale from almost 0 to 1. Once m_timer reaches ANIMATION_DURATION, SetState(OPEN)
			// sets both to their final values.
			case State.OPENING:
			{
				// Animate the background's height
				m_background.height = Mathf.RoundToInt(Easing.Apply(BACKGROUND_HEIGHT[0], BACKGROUND_HEIGHT[m_levels.Count], m_timer, ANIMATION_DURATION, EasingType.IN_CUBIC));
				
				m_introFrame.height = m_background.height + INTRO_FRAME_HEIGHT_DELTA;

                m_levelsGrid.transform.localScale = new Vector3(1f, Easing.Apply(0.001f, 1f, m_timer, ANIMATION_DURATION, EasingType.IN_CUBIC), 1f);
				
				// Force the table to be repositioned
				m_parentTable.repositionNow = true;
				
				if (m_timer >= ANIMATION_DURATION)
				{
					SetState(State.OPEN);
				}
				
				break;
			}
			
			case State.OPEN:
			{
				// Nothing to do
				break;
			}
			
			// Mirrors OPENING in reverse with OUT_CUBIC easing; reaching CLOSED then hides the
			// level grid.
			case State.CLOSING:
			{
				// Animate the background's height
				m_background.height = Mathf.RoundToInt(Easing.Apply(BACKGROUND_HEIGHT[m_levels.Count], BACKGROUND_HEIGHT[0], m_timer, ANIMATION_DURATION, EasingType.OUT_CUBIC));

				m_introFrame.height = m_background.height + INTRO_FRAME_HEIGHT_DELTA;
				
                m_levelsGrid.transform.localScale = new Vector3(1f, Easing.Apply(1f, 0.001f, m_timer, ANIMATION_DURATION, EasingType.OUT_CUBIC), 1f);
				
				// Force the table to be repositioned
				m_parentTable.repositionNow = true;
				
				if (m_timer >= ANIMATION_DURATION)
				{
					SetState(State.CLOSED);
				}
				
				break;
			}
		}
    }
	
	// Internal
	private void Init(UITable parentTable, ScheduleManager.Entry scheduleEntry, ClickCallback clickedCallback, LevelSelectedCallback levelSelectedCallback)
	{
		m_parentTable = parentTable;
		m_scheduleEntry = scheduleEntry;
		m_eventID = m_scheduleEntry.id;
		m_clickedCallback = clickedCallback;
		m_levelSelectedCallback = levelSelectedCallback;
		
		// The event ID must exist in eventsByID; the dictionary indexer throws otherwise.
		m_eventProperties = LevelManager.Instance.scheduledEvents.eventsByID[m_eventID];
		
		Utils.BindComponent<UITexture>(ref m_background, "Background", transform);
		Utils.BindComponent<UIButton>(ref m_button, "Button", transform);
		Utils.BindComponent<UILabel>(ref m_titleLabel, "TitleLabel", transform);
		Utils.BindComponent<UILabel>(ref m_captionLabel, "CaptionLabel", transform);
		Utils.BindComponent<MenuTextureFromHatch>(ref m_banner, "Banner", transform);
		Utils.BindComponent<UISprite>(ref m_introIndicator, "IntroIndicator", transform);
		Utils.BindComponent<UITexture>(ref m_introFrame, "IntroFrame", transform);
		Utils.BindComponent<UILabel>(ref m_timerLabel, "TimerLabel", transform);
		Utils.BindComponent<UIGrid>(ref m_levelsGrid, "LevelsGrid", transform);
		Utils.BindComponent<UISprite>(ref m_introIndicator, "IntroIndicator", transform);
		
		// Fill in the content
		m_titleLabel.text = StringManager.Instance.GetString(m_eventProperties.displayName);
		m_captionLabel.text = StringManager.Instance.GetString(m_eventProperties.description);
		// The intro indicator and frame are shown only for PET_INTRO events.
		m_introIndicator.gameObject.SetActive(m_eventProperties.type == ScheduledEventProperties.Type.PET_INTRO);
		m_introFrame.gameObject.SetActive(m_eventProperties.type == ScheduledEventProperties.Type.PET_INTRO);

		// Register for click events
		m_button.onClick.Add(new EventDelegate(new EventDelegate.Callback(OnButtonClicked)));
		
		// Fill in the banner
		m_banner.Download(m_eventProperties.bannerPath);
		
		// Instantiate the level elements
		m_levels = new List<ScheduledEventLevelElement>();
		
		if (m_eventProperties != null)
		{
			foreach (LevelProperties levelProperties in m_eventProperties.levels)
			{
				ScheduledEventLevelElement levelElement = ScheduledEventLevelElement.Create(m_levelsGrid.transform, m_eventID, levelProperties.id, new ScheduledEventLevelElement.ClickCallback(OnLevelElementClicked));
				
				m_levels.Add(levelElement);
			}
			
			// Asks the grid to lay out the newly created level elements.
			m_levelsGrid.repositionNow = true;
		}
		
		// Initialize the state
		SetState(State.CLOSED);
		
		// Runs last because it needs m_levels filled and the timer label bound.
		Refresh();
	}
	
	private void RefreshTimer()
	{
		if (m_eventProperties == null)
		{
			m_timerLabel.text = string.Empty;
			return;
		}
		
		// Remaining time is measured against OnlineTimeManager's time.
		TimeSpan timeRemaining = m_scheduleEntry.endingDate - OnlineTimeManager.Instance.GetTime();
		
		// Format choice: 0 or less shows minutes 0 and seconds 0; 1 day 5 hours uses the days
		// format with 1 and 5; 3 hours 20 minutes uses the hours format with 3; 45 minutes 10
		// seconds uses the minutes format with 45 and 10.
		if (timeRemaining.TotalSeconds <= 0)
        {
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SCHEDULED_EVENTS_TIME_REMAINING_MINUTES"), 0, 0);
		}
		else if (timeRemaining.TotalDays >= 1)
		{
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SCHEDULED_EVENTS_TIME_REMAINING_DAYS"), timeRemaining.Days, timeRemaining.Hours);
		}
		else if (timeRemaining.TotalHours >= 1)
		{
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SCHEDULED_EVENTS_TIME_REMAINING_HOURS"), timeRemaining.Hours);
		}
		else
		{
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SCHEDULED_EVENTS_TIME_REMAINING_MINUTES"), timeRemaining.Minutes, timeRemaining.Seconds);			
		}
	}
	
	
	// Callbacks
	private void OnLevelElementClicked(ScheduledEventLevelElement element)
	{
		if (element != null && m_levelSelectedCallback != null)
		{
			m_levelSelectedCallback(element.eventID, element.levelID);
		}
	}
	
	/// <summary>
	/// Clicks during OPENING or CLOSING are ignored, so the caller cannot toggle the element
	/// mid-animation.
	/// </summary>
	private void OnButtonClicked()
	{
		if (m_clickedCallback != null && (m_state == State.CLOSED || m_state == State.OPEN))
		{
			m_clickedCallback(this);
		}
	}
	
	
	// Internal
	private void SetState(State state)
	{
		// Resetting m_timer here is what restarts the easing in Update for OPENING and CLOSING.
		m_state = state;
		m_timer = 0f;
		
		switch (m_state)
		{
			case State.CLOSED:
			{
				// Set the background's height
				m_background.height = BACKGROUND_HEIGHT[0];

				m_introFrame.height = m_background.height + INTRO_FRAME_HEIGHT_DELTA;
				
				// Disable the levels
				m_levelsGrid.gameObject.SetActive(false);
				
				break;
			}
			
			case State.OPENING:
			{
				// Set the background's height
				m_background.height = BACKGROUND_HEIGHT[0];

				m_introFrame.height = m_background.height + INTRO_FRAME_HEIGHT_DELTA;

				// Set the scale of the level container
				m_levelsGrid.transform.localScale = new Vector3(1f, 0.001f, 1f);
				
				// Enable the levels
				m_levelsGrid.gameObject.SetActive(true);
				
				break;
			}
			
			case State.OPEN:
			{
				// Set the scale of the level container
				m_levelsGrid.transform.localScale = Vector3.one;
				
				// Set the background's height
				m_background.height = BACKGROUND_HEIGHT[m_levels.Count];

				m_introFrame.height = m_background.height + INTRO_FRAME_HEIGHT_DELTA;
				break;
			}
			
			case State.CLOSING:
			{
				// Nothing to set: the closing animation starts from the full height and scale that
				// OPEN left.
				break;
			}
		}
	}
}

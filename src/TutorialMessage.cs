using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Tutorial message.
/// </summary>
public class TutorialMessage
{
	// Available states
	private enum State
	{
		INITIAL,                     // Initial state before any condition or action is validated
		/// <summary>
		/// Show and skip conditions are evaluated only in ACTIVE; both callbacks check this state.
		/// </summary>
		ACTIVE,                      // Active state, only one time, once conditions are validated
		ACTIVE_PAUSED,               // Active but paused by the TutorialManager
		SHOWING,                     // Showing the message on screen
		SHOWING_PAUSED,              // Showing and paused by the TutorialManager
		DONE,                        // Conditions have been validated and the message can be hidden
		SKIPPED,                     // Skip conditions have been validated and the message is skipped

    }

	private State m_state;

	// Definitions
	private string m_id;                                     // ID of the message (used to identify them)
    private string m_sequenceID;                             // ID of the message parent sequence
    private string m_description;                            // Just for debug purpose
    private GameConditionGroup m_showConditions = null;      // Conditions to show the message
	private GameConditionGroup m_hideConditions = null;      // Conditions to hide the message
	private GameConditionGroup m_skipConditions = null;      // Conditions to skip the message

    private GameActionGroup m_showActions = null;	         // Actions to be executed when showing the message
	private GameActionGroup m_hideActions = null;	         // Actions to be executed when hiding the message
	private GameActionGroup m_skipActions = null;	         // Actions to be executed when skipping the message

    TutorialVisualProperties m_visualProperties = null;      // Properties of screen elements

    // other
    private float m_pauseTimeScale = 0;

	/// <summary>
	/// Used only in SHOWING; in any other state every button is allowed.
	/// </summary>
	private HashSet<string> m_allowedButtons; // les boutons autorisés à cet instant dans le tuto en cours

    // Constructor
    public TutorialMessage(string sequenceID, XmlNode xml)
	{
        m_sequenceID = sequenceID;
        // Read id
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);

        // Read description (used for debug only)
        m_description = XMLHelper.GetAttributeString(xml, "description", string.Empty);

		// A parse failure is logged; fields assigned before the failure keep their values, and
		// m_allowedButtons falls back to an empty set so IsButtonAllowed still works once the
		// message is SHOWING.
		try
		{
			// Read message's conditions and actions
			ParseElement(xml, "Show", out m_showConditions, out m_showActions, OnShowConditionsMatched);
			ParseElement(xml, "Hide", out m_hideConditions, out m_hideActions, OnHideConditionsMatched);
			ParseElement(xml, "Skip", out m_skipConditions, out m_skipActions, OnSkipConditionsMatched);

            // Read visual properties
            m_visualProperties = null;
            XmlNode visual = xml.SelectSingleNode("Visual");
            if (visual != null)
            {
                m_visualProperties = new TutorialVisualProperties(visual);
            }

			// buttons
			m_allowedButtons = new HashSet<string>();
			XmlNode buttons = xml.SelectSingleNode("AllowedButtons");
			if (buttons != null)
			{
				foreach (XmlNode button in buttons.ChildNodes)
				{
					m_allowedButtons.Add(XMLHelper.GetAttributeString(button, "id", string.Empty));
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError(string.Format("Error parsing tutorial message '{0}' in sequence '{1}': {2}", m_id, m_sequenceID, e));
			if (m_allowedButtons == null)
			{
				m_allowedButtons = new HashSet<string>();
			}
		}

        // Puts the message in INITIAL and resets its condition groups; the reset event fires
        // during construction.
        Reset();
	}

	public void Reset()
	{
		SetState(State.INITIAL);
		EventManager.RaiseOnTutorialMessageReset(this);
	}

	public void Update(float dt)
	{
		switch (m_state)
		{
			case State.INITIAL:
				break;
			case State.ACTIVE:
				// Show and skip are updated in the same tick; whichever callback fires first moves
				// the state away from ACTIVE, and the other is then ignored.
				m_showConditions?.Update(dt);
				m_skipConditions?.Update(dt);
				break;
			case State.ACTIVE_PAUSED:
				break;
			case State.SHOWING:
				m_hideConditions?.Update(dt);
				break;
			case State.SHOWING_PAUSED:
				break;
			case State.DONE:

				break;
		}
	}

	/// <summary>
	/// Only INITIAL can activate, so a message that is showing or finished is not restarted.
	/// </summary>
	public void Activate()
	{
		if (m_state == State.INITIAL)
		{
			SetState(State.ACTIVE);
		}
	}

	public void Deactivate()
	{
		// Unconditional, so a finished or paused message also goes back to INITIAL.
		SetState(State.INITIAL);
	}

	public void Pause()
	{
		if (m_state == State.ACTIVE)
		{
			m_showConditions?.Pause();
			m_skipConditions?.Pause();

			// Assigned directly instead of through SetState, so pausing does not deactivate the
			// condition groups or repeat their enter side effects.
			m_state = State.ACTIVE_PAUSED;
			// Time.timeScale is stored here but never changed; Resume puts this stored value back,
			// which overrides any change made while paused.
			m_pauseTimeScale = Time.timeScale;
		}
		else if (m_state == State.SHOWING)
		{
			m_hideConditions?.Pause();

			m_state = State.SHOWING_PAUSED;
			m_pauseTimeScale = Time.timeScale;
			EventManager.RaiseOnTutorialMessagePaused(this);
		}
	}

	public void Resume()
	{
		if (m_state == State.ACTIVE_PAUSED)
		{
			m_showConditions?.Resume();
			m_skipConditions?.Resume();

			m_state = State.ACTIVE;
			Time.timeScale = m_pauseTimeScale;
		}
		else if (m_state == State.SHOWING_PAUSED)
		{
			m_hideConditions?.Resume();

			m_state = State.SHOWING;
			Time.timeScale = m_pauseTimeScale;
			EventManager.RaiseOnTutorialMessageResumed(this);
		}
	}

	/// <summary>
	/// Tells if a button is allowed to be pressed, i.e. if this button should be enabled while this message is being shown (besides the dialog itself)
	/// </summary>
	/// <returns><c>true</c>, if button has to be clickable, <c>false</c> otherwise.</returns>
	/// <param name="name">Tag name of the button</param>
	public bool IsButtonAllowed(string name)
	{
		// Outside SHOWING nothing is blocked; while showing, only the listed button ids are
		// allowed.
		return m_state != State.SHOWING || m_allowedButtons.Contains(name);
	}

	//ID du message tuto
	public string id
	{
		get
		{
			return m_id;
		}
	}

	// tuto en etat Done
	public bool done
	{
		get
		{
			// A skipped message counts as done, so a sequence can move past it.
			return m_state == State.DONE || m_state == State.SKIPPED;
		}
	}

	public bool showing
	{
		get
		{
			return m_state == State.SHOWING;
		}
	}


	public TutorialVisualProperties visualProperties
	{
		get
		{
			return m_visualProperties;
		}
	}

	// Called when the show conditions have been matched
	private void OnShowConditionsMatched()
	{
		// We may not be in the right state
		if (m_state != State.ACTIVE)
		{
			return;
		}

		SetState(State.SHOWING);
	}

	// Called when the skip conditions have been matched
	private void OnSkipConditionsMatched()
	{
		// We may not be in the right state
		if (m_state != State.ACTIVE)
		{
			return;
		}

		SetState(State.SKIPPED);
	}

	// Called when the hide conditions have been matched
	private void OnHideConditionsMatched()
	{
		// We may not be in the right state
		if (m_state != State.SHOWING)
		{
			return;
		}

		SetState(State.DONE);
	}

	// Constructor helper functions
	private void ParseElement(XmlNode xml, string name, out GameConditionGroup conditions, out GameActionGroup actions, GameConditionGroup.Callback callback)
	{
		// Element
		XmlNode element = xml.SelectSingleNode(name);
		// A missing element leaves both groups null; every use below checks for null.
		if (element == null)
		{
			conditions = null;
			actions = null;
			return;
		}

		// Conditions
		XmlNode cs = element.SelectSingleNode("Conditions");
		if (cs != null)
		{
			// The callback fires when the group's conditions are matched; the callbacks check the
			// state themselves, so a late callback does nothing.
			conditions = new GameConditionGroup(cs, callback);
		}
		else
		{
			conditions = null;
		}

		// Actions
		XmlNode a = element.SelectSingleNode("Actions");
		if (a != null)
		{
			actions = new GameActionGroup(a);
		}
		else
		{
			actions = null;
		}
	}

	private void SetState(State state)
	{
		m_state = state;

		// Runs the enter side effects for the new state; reentering SHOWING or DONE would run the
		// actions and events again.
		switch (m_state)
		{
			case State.INITIAL:
				m_showConditions?.Reset();
				m_hideConditions?.Reset();
				m_skipConditions?.Reset();
				break;
			case State.ACTIVE:
				m_showConditions?.Activate();
				m_hideConditions?.Deactivate();
				m_skipConditions?.Activate();
				break;
			case State.ACTIVE_PAUSED:
				break;
			case State.SHOWING:
				m_showConditions?.Deactivate();
				m_hideConditions?.Activate();
				m_skipConditions?.Deactivate();
				m_showActions?.Execute();
				// Analytics are reported only for messages that have visual elements, while the
				// shown event is always raised.
				if (m_visualProperties != null && m_visualProperties.elements != null && m_visualProperties.elements.Count > 0)
				{
					AnalyticsManager.Instance.Report("tutorial-message-shown", new Dictionary<string, string>{{"sequenceID", m_sequenceID}, {"messageID", m_id}, {"description", m_description}});
				}
				EventManager.RaiseOnTutorialMessageShown(this);
				break;
			case State.SHOWING_PAUSED:
				break;
			case State.DONE:
				m_showConditions?.Deactivate();
				m_hideConditions?.Deactivate();
				m_skipConditions?.Deactivate();
				m_hideActions?.Execute();
				if (m_visualProperties != null && m_visualProperties.elements != null && m_visualProperties.elements.Count > 0)
				{
					AnalyticsManager.Instance.Report("tutorial-message-hidden", new Dictionary<string, string>{{"sequenceID", m_sequenceID}, {"messageID", m_id}, {"description", m_description}});
				}
				EventManager.RaiseOnTutorialMessageHidden(this);
				break;
			// Skipping runs the skip actions only; the hide actions and the hidden event are not
			// triggered.
			case State.SKIPPED:
				Debug.Log(string.Format("Tutorial message '{0}' was skipped", m_id));
				m_showConditions?.Deactivate();
				m_hideConditions?.Deactivate();
				m_skipConditions?.Deactivate();
				m_skipActions?.Execute();
				break;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Class to manage behaviour of a single sequence of popup window messages.
/// </summary>
public class TutorialSequence
{	
	/// <summary>
	/// ID of this tutorial sequence, loaded from an XML file.
	/// </summary>
	public string id
    {
        get { return m_id; }
    }

    public string requiredSequenceID
    {
        get { return m_requiredSequenceID; }
    }

    public TutorialMessage currentMessage
    {
        // Null while the queue is missing (the XML failed to load) or empty (after an abort, or
        // once the last message has been dequeued).
        get { return (m_queue == null || m_queue.Count == 0) ? (null):(m_queue.Peek()); }
    }
    
    public bool done
    {
        // All three end states count as done; only INITIAL, PENDING and ACTIVE do not.
        get { return (m_state == State.DONE || m_state == State.SKIPPED || m_state == State.ABORTED); } 
    }

    public TutorialSequence(string path)
    {
        // Load sequence data.
        XmlDocument _doc;
        try
        {
            _doc = Utils.GetXMLDocument(path);
        }
        catch (Exception _e)
        {
            Debug.LogWarning(string.Format("Failed to load tutorial sequence definitions from '{0}' ({1})", path, _e.Message));
            // Every field keeps its default here: the state stays INITIAL and the queue stays
            // null, which currentMessage allows for.
            return;
        }

        // Load main nodes.
        XmlNode _sequenceNode = _doc.SelectSingleNode("TutorialSequence");

        // Override main node attributes.
        m_id = XMLHelper.GetAttributeString(_sequenceNode, "id", string.Empty);
        m_requiredSequenceID = XMLHelper.GetAttributeString(_sequenceNode, "requiredSequenceID", string.Empty);

        // Load reset condition/action definitions.
        XmlNode _resetNode = _sequenceNode.SelectSingleNode("Reset");
        if (_resetNode != null)
        {
            XmlNode _resetConditionsNode = _resetNode.SelectSingleNode("Conditions");
            // Only the reset group gets a callback; the skip and abort groups are polled through
            // IsMatched in Update.
            m_resetConditions = (_resetConditionsNode == null) ? (null) : (new GameConditionGroup(_resetConditionsNode, OnResetConditionsMatched));

            XmlNode _resetActionNode = _resetNode.SelectSingleNode("Actions");
            m_resetActions = (_resetActionNode == null) ? (null) : (new GameActionGroup(_resetActionNode));
        }
        else
        {
            m_resetConditions = null;
            m_resetActions = null;
        }

        // Load skip condition/action definitions.
        XmlNode _skipNode = _sequenceNode.SelectSingleNode("Skip");
        if (_skipNode != null)
        {
            XmlNode _skipConditionsNode = _skipNode.SelectSingleNode("Conditions");
            m_skipConditions = (_skipConditionsNode == null) ? (null) : (new GameConditionGroup(_skipConditionsNode, null));

            XmlNode _skipActionNode = _skipNode.SelectSingleNode("Actions");
            m_skipActions = (_skipActionNode == null) ? (null) : (new GameActionGroup(_skipActionNode));
        }
        else
        {
            m_skipConditions = null;
            m_skipActions = null;
        }

        // Load abort condition/action definitions.
        XmlNode _abortNode = _sequenceNode.SelectSingleNode("Abort");
        if (_abortNode != null)
        {
            XmlNode _abortConditionsNode = _abortNode.SelectSingleNode("Conditions");
            m_abortConditions = (_abortConditionsNode == null) ? (null) : (new GameConditionGroup(_abortConditionsNode, null));

            XmlNode _abortActionNode = _abortNode.SelectSingleNode("Actions");
            m_abortActions = (_abortActionNode == null) ? (null) : (new GameActionGroup(_abortActionNode));
        }
        else
        {
            m_abortConditions = null;
            m_abortActions = null;
        }
        
        // Load messages.
        m_messages = new List<TutorialMessage>();
        m_queue = new Queue<TutorialMessage>();
        // Each child of Messages becomes one message, shown in document order. At least one is
        // needed, because entering PENDING peeks the first message.
        foreach (XmlNode _n in _sequenceNode.SelectSingleNode("Messages").ChildNodes)
        {
            m_messages.Add(new TutorialMessage(m_id, _n));
        }

        // Reset object.
        Reset();
    }

	/// <summary>
	/// Resets this tutorial sequence.
	/// </summary>
    public void Reset()
    {
        SetState(State.INITIAL);
    }

	/// <summary>
	/// Updates this tutorial sequence.
	/// </summary>
	public void Update(float dt)
    {
        // Counts unscaled time rather than dt, and is zeroed on every state change.
        m_timer += Time.unscaledDeltaTime;

        switch (m_state)
        {
		#region INITIAL
		case State.INITIAL:
			{
				// Nothing to do here.
				break;
			}
		#endregion

		#region PENDING
		case State.PENDING:
            {
                // Check we want to skip...
                if (m_skipConditions != null && m_skipConditions.IsMatched())
                {
                    // Skip is tested before the message updates, so it can only cut in before the
                    // first message starts showing.
                    Skip();
                }
                else
                {
                    // Update message and check if it has started to show yet.
                    m_queue.Peek().Update(dt);
                    if (m_queue.Peek().showing)
                    {
                        // The move to ACTIVE happens once, when the first message starts showing;
                        // that raises the started event.
                        SetState(State.ACTIVE);
                    }
                    
                    if (m_resetConditions != null)
                    {
                        m_resetConditions.Update(dt);
                    }
                }
			    break;
            }
		#endregion
			
		#region ACTIVE
		case State.ACTIVE:
            {
                // Check we don't want to abort...
                if (m_abortConditions != null && m_abortConditions.IsMatched())
                {
                    Abort();
                    // Returning early means the reset conditions are not updated on the frame of
                    // an abort.
                    return;
                }

                // If current message is done, try to move on to the next one (if any).
                if (m_queue.Peek().done)
                {
                    m_queue.Dequeue();
                    if (m_queue.Count == 0)
                    {
                        // We've run out of messages! Mark sequence as done.
                        SetState(State.DONE);
                    }
                    else
                    {
                        // Activate next message!
                        m_queue.Peek().Activate();
                    }
                }

                // Otherwise just update current message.
                else
                {
                    m_queue.Peek().Update(dt);
                }

                if (m_resetConditions != null)
                {
                    m_resetConditions.Update(dt);
                }
			    break;
            }
		#endregion
		
		#region SKIPPED
		case State.SKIPPED:
        #endregion

		#region DONE
		case State.DONE:
        #endregion

        #region ABORTED
        case State.ABORTED:
        #endregion
            {
                // These stacked labels share one body, so the reset conditions keep updating after
                // the sequence ends. A match still restarts it through OnResetConditionsMatched.
                if (m_resetConditions != null)
                {
                    m_resetConditions.Update(dt);
                }
			    break;
            }
		}
	}

	/// <summary>
	/// Activates this tutorial sequence if it was in the initial state, otherwise does nothing.
	/// </summary>
	public void Activate()
    {
        // Only INITIAL moves on, so repeated calls do nothing while the sequence is running or
        // finished.
        if (m_state == State.INITIAL)
        {
            SetState(State.PENDING);
        }
    }

	/// <summary>
	/// Deactivates the reset conditions of this tutorial sequence.
	/// </summary>
	public void Deactivate()
    {
        if (m_resetConditions != null)
        {
            m_resetConditions.Deactivate();
        }
    }

    public void Pause()
    {
        if (currentMessage != null)
        {
            currentMessage.Pause();
        }
    }

    public void Resume()
    {
        if (currentMessage != null)
        {
            currentMessage.Resume();
        }
    }
	
	/// <summary>
	/// Skips this tutorial sequence, regardless of skip conditions.
	/// </summary>
	public void Skip()
    {
        SetState(State.SKIPPED);
    }

    public void Abort()
    {
        SetState(State.ABORTED);
    }

	/// <summary>
	/// Checks if this tutorial should be skipped based on the seqeunce's <see cref="GameConditionGroup"/>.
	/// </summary>
	/// <returns><c>true</c> if this tutorial sequence should be skipped; otherwise, <c>false</c>.</returns>
    public bool ShouldSkip()
    {
        // Skip applies only before any message is showing; after that it is ignored even if the
        // conditions match.
        return (m_skipConditions != null && (m_state == State.INITIAL || m_state == State.PENDING) && m_skipConditions.IsMatched());
    }
	
	/// <summary>
	/// Checks if the button with the specified name is allowed in the current <see cref="State"/>.
	/// </summary>
	/// <param name="name">Button name.</param>
    public bool IsButtonAllowed(string name)
    {
        // Outside ACTIVE every button is allowed; only a showing message can restrict buttons.
        return (m_state != State.ACTIVE || currentMessage == null || currentMessage.IsButtonAllowed(name));
    }

    private void OnResetConditionsMatched()
    {
        if (m_resetConditions != null)
        {
            // Deactivated first, because entering PENDING below activates the reset group again
            // and reruns the reset actions.
            m_resetConditions.Deactivate();
        }
        Reset();
        Activate();
    }

    /// <summary>
    /// Sets the state.
    /// </summary>
    /// <param name="state">State.</param>
    private void SetState(State state)
    {
        // Every transition restarts the timer, including a transition into the state the sequence
        // is already in.
        m_timer = 0.0f;
        m_state = state;

        switch (m_state)
        {
        #region INITIAL
        case State.INITIAL:
            {
                // Every message is reset and queued again in list order, so a restart begins from
                // the first message.
                m_queue.Clear();
                foreach (TutorialMessage _m in m_messages)
                {
                    _m.Reset();
                    m_queue.Enqueue(_m);
                }
                break;
            }
        #endregion

        #region PENDING
        case State.PENDING:
            {
                // Activate reset conditions.
                if (m_resetConditions != null)
                {
                    m_resetConditions.Activate();
                }

                // Execute reset actions.
                if (m_resetActions != null)
                {
                    // The reset actions run each time the sequence enters PENDING, including the
                    // very first activation.
                    m_resetActions.Execute();
                }

                // Activate first message.
                m_queue.Peek().Activate();                
                break;
            }
        #endregion

        #region ACTIVE
        case State.ACTIVE:
            {
                // Activate abort conditions.
                if (m_abortConditions != null)
                {
                    m_abortConditions.Activate();
                }

			    // Dispatch start event.
                EventManager.RaiseOnTutorialSequenceStarted(this);
                break;
            }
        #endregion

        #region DONE
        case State.DONE:
            {
                // Deactivate abort conditions.
                if (m_abortConditions != null)
                {
                    m_abortConditions.Deactivate();
                }

                // Execute skip action by default when done.
                if (m_skipActions != null)
                {
                    // Finishing normally runs the same skip actions as a skip. Only DONE raises
                    // the ended event; SKIPPED does not.
                    m_skipActions.Execute();
                }

                // Dispatch end event.
                EventManager.RaiseOnTutorialSequenceEnded(this);
                break;
            }
        #endregion

        #region SKIPPED
        case State.SKIPPED:
            {
                // Deactivate abort conditions.
                if (m_abortConditions != null)
                {
                    m_abortConditions.Deactivate();
                }

                // Execute skip action (if assigned).
                if (m_skipActions != null)
                {
                    m_skipActions.Execute();
                }
                break;
            }
        #endregion

        #region ABORTED
        case State.ABORTED:
            {
                // Deactivate reset conditions.
                if (m_resetConditions != null)
                {
                    // Unlike DONE and SKIPPED, an abort also turns off the reset conditions.
                    m_resetConditions.Deactivate();
                }

                // Deactivate abort conditions.
                if (m_abortConditions != null)
                {
                    m_abortConditions.Deactivate();
                }

                // Execute action (if assigned).
                if (m_abortActions != null)
                {
                    m_abortActions.Execute();
                }

                // Reset all messages.
                foreach(TutorialMessage _t in m_messages)
                {
                    _t.Reset();
                }
                // An empty queue makes currentMessage null, so Pause, Resume and IsButtonAllowed
                // do nothing for that message.
                m_queue.Clear();

                // Dispatch end event.
                EventManager.RaiseOnTutorialSequenceEnded(this);             
                break;
            }
        #endregion
        }
    }

	/// <summary>
	/// Different states of existence for a tutorial sequence.
	/// </summary>
    private enum State
    {
        INITIAL,
        PENDING,
        ACTIVE,
        DONE,
        SKIPPED,
        ABORTED
    }

    private State m_state;
    private float m_timer;
    private string m_id;
    private string m_requiredSequenceID;
    private GameConditionGroup m_resetConditions;
    private GameConditionGroup m_skipConditions;
    private GameConditionGroup m_abortConditions;
    private GameActionGroup m_resetActions;
    private GameActionGroup m_skipActions;
    private GameActionGroup m_abortActions;
    private List<TutorialMessage> m_messages;
    private Queue<TutorialMessage> m_queue;
}

/*
 * Base for game conditions, with a two-state lifecycle: Activate moves INITIAL to ACTIVE, and
 * Reset or Deactivate move back. It adds hooks for matching, progress reporting and saving
 * progress as a ConditionEntry. Every hook here is a no-op or a neutral default, and subclasses
 * override the ones they need.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class GameConditionBase
{
    protected enum State
    {
        INITIAL,
        ACTIVE
    }
    
    public GameConditionBase(XmlNode xml) {}
    
    protected State m_state;
    
    public virtual void Reset()
    {
        SetState(State.INITIAL);
    }
    
    public virtual void Update(float dt)
    {
        switch(m_state)
        {
            case State.INITIAL:
                break;
            case State.ACTIVE:
                break;
        }
    }
    
    /// <summary>
    /// Activating an already active condition does nothing.
    /// </summary>
    public virtual void Activate()
    {
        if(m_state == State.INITIAL)
            SetState(State.ACTIVE);
    }
    
    public virtual void Deactivate()
    {
        SetState(State.INITIAL);
    }
    
    public virtual bool IsMatched() { return false; }
    
    protected virtual void VerifyAttributes(XmlNode node, Dictionary<string, bool> expected) {}
    
    /// <summary>
    /// Overrides can react to entering a state; the base cases do nothing.
    /// </summary>
    protected virtual void SetState(State state)
    {
        m_state = state;
        
        switch(m_state)
        {
            case State.INITIAL:
                break;
            case State.ACTIVE:
                break;
        }
    }
    
    /// <summary>
    /// The default entry carries the type string with an empty parameter, so it holds no saved
    /// progress.
    /// </summary>
    public virtual ConditionEntry GetEntry()
    {
        return new ConditionEntry(GetTypeString(), string.Empty);
    }
    
    public virtual void SetEntry(ConditionEntry entry) {}
    
    public virtual string GetTypeString() { return string.Empty; }
    
    public virtual float GetRequiredCompletion() { return 0.0f; }
    
    public virtual float GetCurrentCompletion() { return 0.0f; }
}

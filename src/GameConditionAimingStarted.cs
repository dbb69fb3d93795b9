/*
 * Sets the matched flag the first time any pet starts aiming while the listener is registered. The
 * pet argument is ignored, and nothing in this class clears the flag.
 */
using UnityEngine;
using System.Xml;

public class GameConditionAimingStarted : GameConditionEventListener
{    
    public GameConditionAimingStarted(XmlNode xml) : base(xml) {}
    
    public override string GetTypeString() { return "aimingstarted"; }
    
    protected override void RegisterListeners()
    {
        EventManager.OnAimingStarted += OnAimingStarted;
    }
    
    protected override void ReleaseListeners()
    {
        EventManager.OnAimingStarted -= OnAimingStarted;
    }
    
    private void OnAimingStarted(Pet pet)
    {
        m_matched = true;
    }
}

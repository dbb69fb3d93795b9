/*
 * Matches once the connecting overlay is reported hidden while the listener is registered. It
 * keeps no count, and its saved entry is the base one with an empty parameter.
 */
using UnityEngine;
using System.Xml;

public class GameConditionConnectingOverlayHidden : GameConditionEventListener
{    
    public GameConditionConnectingOverlayHidden(XmlNode xml) : base(xml) {}
    
    public override string GetTypeString() { return "connectingoverlayhidden"; }
    
    protected override void RegisterListeners()
    {
        EventManager.OnConnectingOverlayHidden += OnConnectingOverlayHidden;
    }
    
    protected override void ReleaseListeners()
    {
        EventManager.OnConnectingOverlayHidden -= OnConnectingOverlayHidden;
    }
    
    private void OnConnectingOverlayHidden()
    {
        m_matched = true;
    }
}

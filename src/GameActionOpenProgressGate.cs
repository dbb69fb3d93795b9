/*
 * Opens or closes one progress gate, or opens all gates when the id is "all". Execute returns true
 * only when it changed a gate's state or took the "all" path.
 */
using System.Xml;

public class GameActionOpenProgressGate : GameActionBase
{
    private string m_id = string.Empty;
    private bool m_open;

    public GameActionOpenProgressGate(XmlNode xml) : base(xml)
    {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_open = XMLHelper.GetAttributeBool(xml, "open", true);
    }

    public override bool Execute()
    {
        if (m_id == "all")
        {
            ProgressGateManager.Instance.OpenAll();
            return true;
        }

        if (ProgressGateManager.Instance.IsOpen(m_id) != m_open)
        {
            ProgressGateManager.Instance.SetOpen(m_id, m_open);
            return true;
        }

        return false;
    }
}

/*
 * Asks the current level to spawn the pickup with the given ID at a position read from XML. When
 * the position attribute is absent, (-1, -1) is passed.
 */
using UnityEngine;
using System.Xml;

public class GameActionSpawnPickup : GameActionBase
{
    private string m_id = string.Empty;
    private Vector2 m_position;
    
    public GameActionSpawnPickup(XmlNode xml) : base(xml)
    {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_position = XMLHelper.GetAttributeVector2(xml, "position", new Vector2(-1.0f, -1.0f));
    }
    
    public override bool Execute()
    {
        Level.Instance.SpawnPickup(m_id, m_position);
        return false;
    }
}

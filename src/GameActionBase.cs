/*
 * Base action: it reads nothing from XML, and Execute does nothing and returns false.
 */
using System.Xml;

public class GameActionBase
{
    public GameActionBase(XmlNode xml) {}
            
    public virtual bool Execute() {
        return false;
    }
}

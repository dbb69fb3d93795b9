/*
 * Maps an XML node's type attribute to the matching game action class, which then reads its own
 * attributes from the same node. The type text is normalized and compared against lowercase names,
 * so the XML value only needs to normalize to one of them.
 */
using System.Xml;
using UnityEngine;

public class GamelActionFactory
{
    public static GameActionBase Create(XmlNode xml)
    {
        string type = XMLHelper.GetAttributeString(xml, "type", string.Empty);
        
        switch(Utils.NormalizedString(type))
        {
            case "settimescale":
                return new GameActionSetTimeScale(xml);
            case "openprogressgate":
                return new GameActionOpenProgressGate(xml);
            case "fillmana":
                return new GameActionFillMana(xml);
            case "overridegachareward":
                return new GameActionOverrideGachaReward(xml);
            case "sortroster":
                return new GameActionSortRoster(xml);
            case "resetroster":
                return new GameActionResetRoster(xml);
            case "setscreen":
                return new GameActionSetScreen(xml);
            case "spawnpickup":
                return new GameActionSpawnPickup(xml);
            case "blockinput":
                return new GameActionBlockInput(xml);
            case "awardcredits":
                return new GameActionAwardCredits(xml);
        }
        
        // Unknown or missing types are logged as errors and return null, and GameActionGroup drops
        // them.
        Debug.LogError(string.Format("Invalid game action type: '{0}'", type));
        
        return null;
    }
}

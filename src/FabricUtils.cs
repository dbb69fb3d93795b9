using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Fabric;

public class FabricUtils
{
    public static bool IsAlreadyPlaying(string id)
    {
        if (Fabric.EventManager.Instance == null)
        {
            return false;
        }

        bool retVal = false;
#if UNITY_WP8 || UNITY_METRO
        IEnumerator<Fabric.EventManager.ActiveEvent> activeEventIter = Fabric.EventManager.Instance._activeEvents.GetEnumerator();
        while(activeEventIter.MoveNext())
        {
            var activeEvent = activeEventIter.Current;
#else  
        foreach (var activeEvent in Fabric.EventManager.Instance._activeEvents)
        {
#endif
            if (activeEvent._eventName == id)
            {
                 if (activeEvent._component._componentStatus == ComponentStatus.Playing)
                 {
                     retVal = true;
                     break;
                 }
            }
        }

        return retVal;
    }

}

/*
 * Registers with Fabric's manager at Start as a timer reporting unscaled time, which ignores
 * timeScale.
 */
using UnityEngine;
using Fabric;

public class FabricCustomTimeManager : MonoBehaviour, ICustomTimer {			
    float ICustomTimer.Get () { return Time.unscaledTime; }

    public void Awake()
    {
    }

    public void Start()
    {
    	FabricManager.Instance.RegisterCustomTimer(this);
    }
}

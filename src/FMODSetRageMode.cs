/*
 * Sets the rage-mode parameter on each listed emitter that is playing at call time. Stopped
 * emitters do not receive the value, so one started later keeps its prior value until SetRagemode
 * is called again.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class FMODSetRageMode : MonoBehaviour
{
    [SerializeField] string _parameterName = "Enemy_Is_In_Ragemode";
    [SerializeField] private List<StudioEventEmitter> studioEventEmitters = new List<StudioEventEmitter>();

    public void SetRagemode(float value)
    {
        foreach (var v in studioEventEmitters)
        {
            if (v.IsPlaying())
            {
                v.SetParameter(_parameterName, value);
            }
        }
    }
}

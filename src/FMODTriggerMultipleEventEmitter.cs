/*
 * Plays or stops a group of FMOD emitters together. At Start the inspector list may be replaced by
 * every emitter on this object, or, if only the second flag is set, on this object and its
 * children. _useAllOnThis wins if both flags are set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FMODTriggerMultipleEventEmitter : MonoBehaviour
{
    [SerializeField] private bool _useAllOnThis = false;
    [SerializeField] private bool _useAllOnChildren = false;
    [SerializeField] private List<FMODUnity.StudioEventEmitter> _eventEmitters = new List<FMODUnity.StudioEventEmitter>();

    private void Start()
    {
        if(_useAllOnThis)
        {
            _eventEmitters = GetComponents<FMODUnity.StudioEventEmitter>().ToList();
        }
        else if(_useAllOnChildren)
        {
            _eventEmitters = GetComponentsInChildren<FMODUnity.StudioEventEmitter>().ToList();
        }
    }

    public void TriggerSounds()
    {
        foreach (var item in _eventEmitters)
        {
            item.Play();
        }
    }

    public void StopSounds()
    {
        foreach (var item in _eventEmitters)
        {
            item.Stop();
        }
    }
}

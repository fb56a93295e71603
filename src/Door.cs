/*
 * A door whose collider is enabled only while it is closed, with the animator's isOpen flag
 * mirroring its state. The open and close sounds play only on an actual change. Start applies the
 * serialized state and makes the collider solid rather than a trigger. The inherited
 * HandleCollision is overridden with an empty body.
 */
using UnityEngine;
using Event = FMOD.Studio.EVENT_CALLBACK;
using FMODUnity;

public class Door : TriggerCamTransition
{
    [SerializeField] private bool isOpen = false;
    Animator anim;
    Collider2D coll;
    [SerializeField] private StudioEventEmitter _openSound;
    [SerializeField] private StudioEventEmitter _closeSound;
    public System.Action<bool> OnDoorUpdate;
    void Start()
    {
        anim = GetComponent<Animator>();
        coll = GetComponent<Collider2D>();

        SetDoorStatus(isOpen);
        coll.isTrigger = false;
    }

    public void SetDoorStatus(bool isOpen)
    {
        coll.enabled = !isOpen;
        anim.SetBool("isOpen", isOpen);
        // The argument is compared with the field before the field is overwritten, so repeating
        // the current state plays no sound; this includes the call from Start.
        if(isOpen && !this.isOpen)
        {
          _openSound.Play();
        }
        else if(!isOpen && this.isOpen)
        {
          _closeSound.Play();
        }

        this.isOpen = isOpen;
        // Listeners are notified on every call, even when the state did not change.
        OnDoorUpdate?.Invoke(isOpen);
    }



    public override void HandleCollision(Collider2D collision)
    {
        
    }
}

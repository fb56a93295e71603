/*
 * Plays the player's FMOD one-shot sounds attached to this object and sets global Studio
 * parameters for the current foot and the ground surface. Every method is a public entry point
 * called from outside. Footsteps are gated by the parent player's grounded flag, and every other
 * sound plays unconditionally.
 */
using FMODUnity;
using UnityEngine;

public class FMODPlayerSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _footstepSound;    
    [SerializeField] private EventReference _jumpSound;
    [SerializeField] private EventReference _landSound;
    [SerializeField] private EventReference _runningFoleySound;
    [SerializeField] private EventReference _kickFoleySound;

    [SerializeField] private string _foleyCurrentFootParameter = "Player_Foot";
    [SerializeField] private string _groundSurfaceTypeParameter = "Player_Ground_Surface_Type";

    [SerializeField] private PlayerBehaviour _player;

    private void Start()
    {
        // Replaces any inspector-assigned player with the first PlayerBehaviour on this object or
        // its parents. PlayStepSound reads it, so such a parent must exist.
        _player = GetComponentInParent<PlayerBehaviour>();
    }

    public void PlayStepSound()
    {     
        if (_player.OnGrounded)
        {
            RuntimeManager.PlayOneShotAttached(_footstepSound, gameObject);
        }
    }

    public void PlayLandSound()
    {
        RuntimeManager.PlayOneShotAttached(_landSound, gameObject);
    }
    
    public void PlayJumpSound()
    {
        RuntimeManager.PlayOneShotAttached(_jumpSound, gameObject);
    }

    public void PlayRunningFoley(float foot)
    {
        // The foot parameter is set on the Studio system before the one-shot starts, so the value
        // is already in place when the event plays.
        RuntimeManager.StudioSystem.setParameterByName(_foleyCurrentFootParameter, foot);

        RuntimeManager.PlayOneShotAttached(_runningFoleySound, gameObject);
    }

    public void PlayKickFoley()
    {
        RuntimeManager.PlayOneShotAttached(_kickFoleySound, gameObject);
    }

    public void SetGroundSurfaceType(float groundSurface)
    {
        RuntimeManager.StudioSystem.setParameterByName(_groundSurfaceTypeParameter, groundSurface);
    }
}

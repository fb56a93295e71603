/*
 * Controls one laser beam through its animator bools, an FMOD emitter, a damage collider and hit
 * particles, each switched on or off by the caller.
 */
using UnityEngine;
using FMODUnity;

public class LaserActivation : MonoBehaviour
{
    [SerializeField] private Collider2D dmgCollider;
    [SerializeField] private Animator anim;
    [SerializeField] private SpriteRenderer sr;
    [SerializeField] private ParticleSystem hitParticlesVFX;
    [SerializeField] private int rayLength;
    [SerializeField] private LayerMask wallMask;
    [SerializeField] StudioEventEmitter _sound;

    void Awake()
    {
        SetDMGBoxActivation(false);
        if (_sound == null) { _sound = GetComponentInChildren<StudioEventEmitter>(); }
    }

    public void ActivateAnimationBool(string parameterName)
    {
        anim.SetBool(parameterName, true);
    }

    /// <summary>
    /// These names match the strings LargeExploderLaser passes to ActivateAnimationBool, so all
    /// three states are cleared after a volley.
    /// </summary>
    public void ResetAnimationBools()
    {
        anim.SetBool("PrepareShoot", false);
        anim.SetBool("Shoot", false);
        anim.SetBool("Disappear", false);
    }

    public void SetDMGBoxActivation(bool isActive)
    {
        dmgCollider.enabled = isActive;
    }

    public void HandleParticlesVFX(bool isActive)
    {
        if (isActive)
        {
            hitParticlesVFX.Play();
            // The cast starts at the particles and runs along the beam's local down direction for
            // up to rayLength against wallMask. On a hit the particles move to the wall point;
            // otherwise they stay put, and the moved position becomes the origin of the next cast.
            RaycastHit2D hit = Physics2D.Raycast(hitParticlesVFX.transform.position, -transform.up, rayLength, wallMask);
            if (hit.collider != null)
                hitParticlesVFX.transform.position = hit.point;
        }

        else
            hitParticlesVFX.Stop();
    }
    public void HandleSound(bool isActive)
    {
        if (isActive)
            _sound.Play();

        else
            _sound.Stop();
    }
}

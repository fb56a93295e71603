/*
 * Drives a 2D laser beam whose damage collider, animator and beam visuals start switched off.
 * ShootLaser casts a ray along the object's right axis against wallMask, stretches the line sprite
 * to the hit distance, moves the hit particles to the hit point, and turns on the visuals and hit
 * sound. It also sets isShooting, so Update repeats the same measurement every frame and the beam
 * follows the object as it turns. StopLaser clears the flag and stops the particles and sounds.
 */
using System.Linq;
using UnityEngine;

public class LaserBase : MonoBehaviour
{
    [SerializeField] private Collider2D dmgCollider;
    [SerializeField] private Animator anim;

    [Space(10)]
    [SerializeField] private Transform lineLaserSprite;
    [SerializeField] private Transform endLaserSprite;
    [SerializeField] private ParticleSystem hitParticlesVFX;
    /// <summary>
    /// Last computed line scale, where x is the beam length; StopLaser applies it again.
    /// </summary>
    private Vector2 lineSpriteSize;

    [SerializeField] private float sizeMultiplier;

    [SerializeField] private int rayLength;
    [SerializeField] private LayerMask wallMask;

    private bool isShooting = false;

    [SerializeField] private FMODUnity.StudioEventEmitter _laserLoopSound;
    [SerializeField] private FMODUnity.StudioEventEmitter _laserHitSound;

    private void Awake()
    {
        SetDMGBoxActivation(false);
        lineLaserSprite.gameObject.SetActive(false);
        endLaserSprite.gameObject.SetActive(false);
        // Both start at the pivot; the particles are later placed at the hit point in world space.
        hitParticlesVFX.transform.localPosition = Vector2.zero;
        lineLaserSprite.localPosition = Vector2.zero;
    }

    public void SetDMGBoxActivation(bool isActive)
    {
        dmgCollider.enabled = isActive;
    }

    public void SetAnimationTrigger(string triggerName)
    {
        anim.SetTrigger(triggerName);
    }

    public void SetAnimationBool(string boolName, bool isActive)
    {
        anim.SetBool(boolName, isActive);
    }

    public void ShootLaser()
    {
        var hits = Physics2D.RaycastAll(transform.position, transform.right, rayLength, wallMask);
        // Fallback length for when nothing on wallMask lies within rayLength; the particles then
        // keep their previous position.
        float distance = 50;
        if (hits.Any())
        {
            // Uses the last entry of the hit array; for example, a hit point 8 units away gives a
            // line scale of (8, 1).
            distance = Vector2.Distance(transform.position, hits[hits.Length - 1].point);
            hitParticlesVFX.transform.position = hits[hits.Length - 1].point;
        }
        lineSpriteSize = new Vector2(distance, 1);
        lineLaserSprite.localScale = lineSpriteSize;
        lineLaserSprite.gameObject.SetActive(true);
        endLaserSprite.gameObject.SetActive(true);
        hitParticlesVFX.gameObject.SetActive(true);
        hitParticlesVFX.Play();

        _laserHitSound.Play();

        isShooting = true;
    }

    private void HandleLaserSize()
    {
        // Same measurement as ShootLaser, but without enabling objects or replaying particles and
        // sound, so it can run every frame.
        var hits = Physics2D.RaycastAll(transform.position, transform.right, rayLength, wallMask);
        float distance = 50;
        if (hits.Any())
        {
            distance = Vector2.Distance(transform.position, hits[hits.Length - 1].point);
            hitParticlesVFX.transform.position = hits[hits.Length - 1].point;
        }
        lineSpriteSize = new Vector2(distance, 1);
        lineLaserSprite.localScale = lineSpriteSize;

        isShooting = true;
    }

    private void Update()
    {
        if (isShooting)
        {
            HandleLaserSize();
        }
    }

    public void StopLaser()
    {
        isShooting = false;
        hitParticlesVFX.Stop();
        _laserHitSound.Stop();
        _laserLoopSound.Stop();
        // Applies the last measured length again; the sprites are not deactivated here.
        lineLaserSprite.localScale = lineSpriteSize;
    }
}

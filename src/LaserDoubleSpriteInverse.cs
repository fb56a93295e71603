/*
 * Sizes and shows a laser beam that stops at the first wall along the object's right direction,
 * and places hit particles there. HandleLaserSize stretches the line sprite and the damage box to
 * that point or hides them, and HandleParticlesVFX plays or resets the particles. The damage box
 * is toggled separately and starts off.
 */
using Databox;
using DG.Tweening;
using UnityEngine;

public class LaserDoubleSpriteInverse : MonoBehaviour
{
    [SerializeField] private int rayLength = 30;
    [SerializeField] private BoxCollider2D dmgCollider;
    [SerializeField] private Animator anim;
    [SerializeField] private ParticleSystem hitParticlesVFX;

    [SerializeField] private Transform lineLaserSprite, startLaserSprite;
    [SerializeField] private LayerMask wallMask;
    [SerializeField] private bool ignorePlatforms;
    private Vector2 lineSpriteSize;

    void Awake()
    {
        SetDMGBoxActivation(false);
        lineLaserSprite.gameObject.SetActive(false);
        startLaserSprite.gameObject.SetActive(false);
        hitParticlesVFX.transform.localPosition = Vector2.zero;
    }

    public void SetDMGBoxActivation(bool isActive)
    {
        dmgCollider.enabled = isActive;
    }

    public void SetAnimationTrigger(string tiggerName)
    {
        anim.SetTrigger(tiggerName);
    }

    public void HandleLaserSize(bool isActive, float sizeMultiplier = 1)
    {
        if (isActive)
        {
            // Hits are taken in array order. With ignorePlatforms, hits tagged
            // LevelElements/OneWayPlatform are skipped, and the first other hit sets the length.
            // With no usable hit, the sprites stay hidden.
            var hits = Physics2D.RaycastAll(transform.position, transform.right, rayLength, wallMask);
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider != null)
                {
                    if (ignorePlatforms && hit.collider.CompareTag("LevelElements/OneWayPlatform"))
                    {
                        continue;
                    }
                    float distance = Vector2.Distance(lineLaserSprite.position, hit.point);

                    lineSpriteSize = new Vector2(distance * sizeMultiplier, Mathf.Max(lineLaserSprite.localScale.y, 1));
                    lineLaserSprite.localScale = lineSpriteSize;

                    // The box is measured from its own origin: a hit 10 units away gives size 10
                    // and offset 5, so the box spans from the origin to the hit point.
                    float dmgColliderDistance = Vector2.Distance(dmgCollider.transform.position, hit.point);
                    dmgCollider.offset = new Vector2(dmgColliderDistance * .5f, dmgCollider.offset.y);
                    dmgCollider.size = new Vector2(dmgColliderDistance, dmgCollider.size.y);
                    lineLaserSprite.gameObject.SetActive(true);
                    startLaserSprite.gameObject.SetActive(true);
                    break;
                }
            }
        }
        else
        {
            // Reapplies the last stored size, which is (0, 0) if no activation has hit anything
            // yet.
            lineLaserSprite.localScale = lineSpriteSize;
            lineLaserSprite.gameObject.SetActive(false);
            startLaserSprite.gameObject.SetActive(false);
        }
    }

    public void HandleParticlesVFX(bool isActive)
    {
        if (isActive)
        {
            // Uses the first hit on wallMask, with no platform skip.
            var hit = Physics2D.Raycast(transform.position, transform.right, rayLength, wallMask);
            if (hit.collider != null)
            {
                hitParticlesVFX.transform.position = hit.point;
                hitParticlesVFX.Play();
            }
        }
        else
        {
            hitParticlesVFX.Stop();
            hitParticlesVFX.transform.localPosition = Vector2.zero;
        }
    }
}

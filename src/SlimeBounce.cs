/*
 * Drives a freshly spat slime projectile through a set number of bounces and then turns it into a
 * normal slime. Init, called by the spawner, gives it a velocity and starts the trail and movement
 * sound. Each collision with the bounce tag counts a bounce, orients and plays the landing effect,
 * and damps the velocity. On the last bounce it switches to ground physics settings, enables the
 * Slime component, reparents itself and removes this component, so bounce handling stops for good.
 */
using UnityEngine;
using DG.Tweening;
using FMODUnity;
public class SlimeBounce : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [Header("Bounce")]
    [SerializeField] private string bounceTag = "LevelElements";
    [SerializeField] private float speedDecreaseMultiplier = 0.75f;
    /// <summary>
    /// Used when Init is passed -1; otherwise Init's argument replaces it.
    /// </summary>
    [SerializeField] private int maxBounces = default;
    private Transform spawnContainer;
    [Header("Impact VFX")]
    [SerializeField] private ParticleSystem landVFX = default;
    [SerializeField] private ParticleSystem trailVFX = default;
    [SerializeField] private LayerMask wallMask = default;
    [SerializeField] private float rayLength = 0.8f;
    [SerializeField] private float rayDiagonalLength = 1.1f;
    [Header("Settings After Bounce")]
    [SerializeField] private PhysicsMaterial2D physicsMaterial = default;
    [SerializeField] private float linearDrag = 0.05f;
    [SerializeField] private float angularDrag = 0.1f;
    [SerializeField] private float gravityScale = 0.5f; 
    [Header("Sound")]
    [SerializeField] private StudioEventEmitter _landSound;
    [SerializeField] private StudioEventEmitter _movementSound;

    Slime slime;
    int currentBounces;
    Rigidbody2D rb;
    Collider2D coll;

    private void OnEnable()
    {
        anim.SetTrigger("InAir");
    }

    /// <summary>
    /// Must run before any collision, because it caches the Rigidbody2D, Slime and Collider2D that
    /// OnCollisionEnter2D uses. It also keeps Slime disabled until the final bounce.
    /// </summary>
    public void Init(Vector2 direction, float speed, Transform spawnContainer, int maxBounces = -1)
    {
        rb = GetComponent<Rigidbody2D>();
        slime = GetComponent<Slime>();
        slime.enabled = false;
        coll = GetComponent<Collider2D>();

        if(maxBounces != -1)
        {
            this.maxBounces = maxBounces;
        }

        this.spawnContainer = spawnContainer;
        rb.velocity = direction * speed;

        trailVFX.Play();
        _movementSound.Play();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag(bounceTag))
        {
            currentBounces++;

            if(landVFX != null)
            {
                RotateImpactVFX();
                landVFX.Play();
            }        

            // Example with maxBounces 3, multiplier 0.75 and launch speed 15: speed drops to
            // 11.25, then to 8.4375, and the third hit converts the slime without damping. A
            // maxBounces of 0 or less converts it on the first hit.
            if (currentBounces >= maxBounces)
            {
                landVFX.gameObject.SetActive(false);
                trailVFX.gameObject.SetActive(false);
                _movementSound.Stop();
                
                slime.enabled = true;
                coll.sharedMaterial = physicsMaterial;
                rb.sharedMaterial = physicsMaterial;
                rb.drag = linearDrag;
                rb.angularDrag = angularDrag;
                rb.gravityScale = gravityScale;
                transform.eulerAngles = Vector3.zero;
                transform.SetParent(spawnContainer);
                // Only this component is destroyed, so the GameObject lives on as the enabled
                // Slime; the return skips the damping below.
                Destroy(this);
                return;
            }
            rb.velocity *= speedDecreaseMultiplier;
            _landSound.Play();
        }
    }

    /// <summary>
    /// Casts eight rays against wallMask to pick the landing effect's Z rotation. A lone diagonal
    /// hit wins first, then down, left, right and up, in that order.
    /// </summary>
    void RotateImpactVFX()
    {
        RaycastHit2D down = Physics2D.Raycast(transform.position, Vector2.down, rayLength, wallMask);
        RaycastHit2D left = Physics2D.Raycast(transform.position, Vector2.left, rayLength, wallMask);
        RaycastHit2D right = Physics2D.Raycast(transform.position, Vector2.right, rayLength, wallMask);
        RaycastHit2D up = Physics2D.Raycast(transform.position, Vector2.up, rayLength, wallMask); 

        RaycastHit2D upLeft = Physics2D.Raycast(transform.position, (Vector2.left + Vector2.up).normalized, rayDiagonalLength, wallMask);
        RaycastHit2D upRight = Physics2D.Raycast(transform.position, (Vector2.right + Vector2.up).normalized, rayDiagonalLength, wallMask);
        RaycastHit2D downLeft = Physics2D.Raycast(transform.position, (Vector2.left - Vector2.up).normalized, rayDiagonalLength, wallMask);
        RaycastHit2D downRight = Physics2D.Raycast(transform.position, (Vector2.right - Vector2.up).normalized, rayDiagonalLength, wallMask);


        float rotZ = 0;

        // Diagonals are tested one-sided, so when both upper diagonals hit, as under a flat
        // ceiling, control falls to the lower diagonals and then to the straight rays. With no hit
        // at all, rotZ stays 0.
        if(upLeft.collider != null && upRight.collider == null)
        {
            rotZ = 180;
        }
        else if(upRight.collider != null && upLeft.collider == null)
        {
            rotZ = 180;
        }
        else if(downLeft.collider != null && downRight.collider == null)
        {
            rotZ = 180;
        }
        else if(downRight.collider != null && downLeft.collider == null)
        {
            rotZ = 180;
        }
        else if(down.collider != null)
        {
            rotZ = 0;
        }
        else if(left.collider != null)
        {
            rotZ = 180;
        }
        else if(right.collider != null)
        {
            rotZ = 180;
        }
        else if(up.collider != null)
        {
            rotZ = 0;
        }


        landVFX.transform.localRotation = Quaternion.Euler(0, 0, rotZ); 
    }
}

/*
 * Drives a projectile that counts bounces off objects carrying the bounce tag and slows on each
 * one. After the last bounce it spawns a prefab at its position and deactivates itself. Init must
 * run first, because it fetches the Rigidbody2D that the collision handler scales. On each counted
 * bounce, an optional impact effect is turned by eight short raycasts against wallMask and then
 * played.
 */
using UnityEngine;

[System.Obsolete]
public class BounceSpawner : MonoBehaviour
{
    [SerializeField] private GameObject prefabToSpawn;
    [SerializeField] private int maxBounces;
    [SerializeField] private Transform spawnContainer;
    
    [Header("Bounce")] 
    [SerializeField] private string bounceTag = "LevelElements";
    /// <summary>
    /// Velocity factor for each bounce that does not finish the object: a speed of 10 becomes 7.5
    /// after the first bounce and 5.625 after the second.
    /// </summary>
    [SerializeField] private float speedDecreaseMultiplier = 0.75f;
    
    [Header("Impact VFX")] 
    [SerializeField] private ParticleSystem landVFX;
    [SerializeField] private LayerMask wallMask;
    [SerializeField] private float rayLength = 0.8f;
    [SerializeField] private float rayDiagonalLength = 1.1f;
    
    private int currentBounces;
    
    private Rigidbody2D rb;
    
    public void Init(Vector2 direction, float speed, Transform spawnContainer, int maxBounces = -1)
    {
        rb = GetComponent<Rigidbody2D>();
        // Passing -1 keeps the inspector value, so Init cannot set maxBounces to -1 itself.
        if (maxBounces != -1)
        {
            this.maxBounces = maxBounces;
        }
        this.spawnContainer = spawnContainer;
        // Direction is not normalized here, so its length scales the resulting speed.
        rb.velocity = direction * speed;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag(bounceTag))
        {
            currentBounces ++;

            if (landVFX != null)
            {
                RotateImpactVFX();
                landVFX.Play();
            }
            
            // With maxBounces of 3, the first two tagged hits only slow the object and the third
            // spawns the prefab; a maxBounces of 0 or below spawns on the first hit.
            if (currentBounces >= maxBounces)
            {
                // The spawned prefab needs a MonsterHealth component, because DisableLoot is
                // called on the GetComponent result without a check.
                Instantiate(prefabToSpawn, transform.position, Quaternion.identity, spawnContainer).GetComponent<MonsterHealth>().DisableLoot();
                gameObject.SetActive(false);
            }
            else
            {
                rb.velocity *= speedDecreaseMultiplier;
            }
        }
    }

    private void RotateImpactVFX()
    {
        var downRayHit = Physics2D.Raycast(transform.position, Vector2.down, rayLength, wallMask);
        var leftRayHit = Physics2D.Raycast(transform.position, Vector2.left, rayLength, wallMask);
        var rightRayHit = Physics2D.Raycast(transform.position, Vector2.right, rayLength, wallMask);
        var upRayHit = Physics2D.Raycast(transform.position, Vector2.up, rayLength, wallMask);
        
        var upLeftRayHit = Physics2D.Raycast(transform.position, (Vector2.left + Vector2.up).normalized, rayDiagonalLength, wallMask);
        var upRightRayHit = Physics2D.Raycast(transform.position, (Vector2.right + Vector2.up).normalized, rayDiagonalLength, wallMask);
        var downLeftRayHit = Physics2D.Raycast(transform.position, (Vector2.left - Vector2.up).normalized, rayDiagonalLength, wallMask);
        var downRightRayHit = Physics2D.Raycast(transform.position, (Vector2.right - Vector2.up).normalized, rayDiagonalLength, wallMask);

        // Diagonal pairs are checked before the straight rays, and a diagonal decides only when
        // exactly one ray of its pair hits. Any lone diagonal hit, or a left or right hit, gives
        // 180 degrees; a down or up hit, or no hit at all, leaves 0.
        float zRot = 0;
        if (upLeftRayHit.collider != null && upRightRayHit.collider == null)
        {
            zRot = 180;
        }
        else if (upRightRayHit.collider != null && upLeftRayHit.collider == null)
        {
            zRot = 180;
        }
        else if (downLeftRayHit.collider != null && downRightRayHit.collider == null)
        {
            zRot = 180;
        }
        else if (downRightRayHit.collider != null && downLeftRayHit.collider == null)
        {
            zRot = 180;
        }
        else if (downRayHit.collider != null)
        {
            zRot = 0;
        }
        else if (leftRayHit.collider != null)
        {
            zRot = 180;
        }
        else if (rightRayHit.collider != null)
        {
            zRot = 180;
        }
        else if (upRayHit.collider != null)
        {
            zRot = 0;
        }
        
        landVFX.transform.localRotation = Quaternion.Euler(0, 0, zRot);
    }
}

/*
 * Stops the projectile on Hit, plays an impact sound, and damages the first Health found on the
 * struck collider or its nearest ancestor that has one. It then triggers an explosion animation
 * and destroys itself after 0.25 seconds. The _hit flag limits this to one impact.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

public class WallCanonProjectile : MonoBehaviour
{
    [SerializeField]
    private int dmg = 10;

    [SerializeField]
    private float hitVelocity = 10.0f;

    [SerializeField]
    private Rigidbody2D _rb;

    [SerializeField]
    private GameObject _spriteObject;

    [SerializeField]
    private ParticleSystem _particleSystem;

    [SerializeField]
    private Animator _animator;

    private Collider2D _collider;

    private bool _hit;

    [SerializeField]
    private EventReference _impactSound;
    
    private void Awake()
    {
        _collider = GetComponent<Collider2D>();
    }

    public void SetDmg(int newDmg)
    {
        dmg = newDmg;
    }

    public void Hit(Collider2D other)
    {
        if (_hit) return;
        // The coroutine runs synchronously up to its first yield, so _hit is already set before
        // this returns.
        StartCoroutine("HitAndDestroy", other);
    }

    private IEnumerator HitAndDestroy(Collider2D other)
    {
        Debug.Log(other.name);
        _hit = true;
        _rb.velocity = Vector2.zero;
        RuntimeManager.PlayOneShot(_impactSound, transform.position);
        if (other.transform.TryGetComponent(out Health health))
        {
            // Knockback points from the projectile toward the target.
            Vector3 normalized = (other.transform.position - transform.position).normalized;
            health.DecreaseHealth(dmg, normalized, hitVelocity, true);
        }
        else if (other.transform.parent != null)
        {
            Transform parent = other.transform.parent;
            // If no ancestor up to the root has a Health, health stays null and nothing is
            // damaged.
            while (!parent.TryGetComponent(out health))
            {
                if (parent.parent == null) break;
                parent = parent.parent;
            }
            if (health != null)
            {
                Vector3 normalized = (parent.position - transform.position).normalized;
                health.DecreaseHealth(dmg, normalized, hitVelocity, true);
            }
        }
        
        // Prevents further contacts while the explosion plays.
        _collider.enabled = false;
        _animator.SetTrigger("Explode");
        yield return new WaitForSeconds(0.25f);
        Destroy(gameObject);
    }
}

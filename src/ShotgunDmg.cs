/*
 * A short-lived damage hitbox. StartDamage enables the trigger collider and particles for
 * activeTime seconds, and any entering collider with damageTag loses the given damage;
 * RotateTowardsDirection aims it.
 */
using UnityEngine;

public class ShotgunDmg : MonoBehaviour
{
    [SerializeField] string damageTag;
    [SerializeField] int damage = 10;
    [SerializeField] float activeTime = 0.2f;
    [SerializeField] private FMODShotgunBallChipSoundController _soundController;
    Collider2D damageCollider;
    ParticleSystem ps;

    void Start()
    {
        damageCollider = GetComponent<Collider2D>();
        ps = GetComponent<ParticleSystem>();
        // The collider starts off, and Start must run before StartDamage, which uses these cached
        // components.
        damageCollider.enabled = false;
    }

    public void RotateTowardsDirection(Vector2 direction) //https://gamedev.stackexchange.com/questions/153161/rotate-gameobject-to-face-direction-unity-2d
    {
        // Atan2 gives the angle from +x: (0,1) becomes 90 degrees and (-1,0) becomes 180.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, angle));
        transform.rotation = rotation;
    }

    public void StartDamage(int damage)
    {
        this.damage = damage;
        ps.Play();
        damageCollider.enabled = true;
        Invoke("CancelDamage", activeTime);
    }

    private void CancelDamage()
    {
        damageCollider.enabled = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag(damageTag))
        {
            // A tagged collider needs a Health component on the same object, or GetComponent
            // returns null and this throws.
            collision.GetComponent<Health>().DecreaseHealth(damage, false, true);
            
            _soundController.PlayShotgunHitSound(collision.transform.position);
        }
    }
}

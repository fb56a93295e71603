/*
 * Deals damage through the inherited contact check. When a tagged collider with a Health component
 * stays in the trigger, it loses dmg health and is knocked away from this object. This object can
 * then optionally destroy itself.
 */
using FMODUnity;
using UnityEngine;

public class DMGByContact : PerformByContact
{
    [SerializeField]
    private bool destroyAfterHit;
    [SerializeField]
    protected int dmg = 1;
    [SerializeField]
    float hitVelocity = 10f;
    [SerializeField]
    bool dodgeAble = true;

    [SerializeField] private StudioEventEmitter _hitSound;

    protected string targetTag_shield = "CharacterShield";

    private void Start()
    {

    }

    public void SetDmg(int value) => dmg = value;

    protected override void Perform(Collider2D other)
    {
        var health = other.gameObject.GetComponent<Health>();
        if (health != null)
        {
            // The direction points from this object to the target, so knockback pushes the target
            // away from the source.
            Vector3 direction = (other.transform.position - transform.position).normalized;
            // Players go through PlayerHealth so dodgeAble applies. Only non-player hits play the
            // hit sound.
            if (other.CompareTag("Player"))
            {
                other.gameObject.GetComponent<PlayerHealth>().DecreaseHealth(dmg, direction, hitVelocity, false, dodgeAble);
            }
            else
            {
                    health.DecreaseHealth(dmg, direction, hitVelocity);
                    _hitSound?.Play();
            }
            // Self-destruction happens only after a Health component was found and hit.
            if (destroyAfterHit)
                Destroy(gameObject);
        }
    }
}

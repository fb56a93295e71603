/*
 * A mushroom that plays its react animation and then, after knockbackDelay, runs the base
 * knockback and the spore effect. Each object knocked back starts a cooldown of triggerCooldown
 * seconds, during which new triggers are ignored.
 */
using UnityEngine;
using FMODUnity;


public class MushroomKnockback : KnockbackTrigger
{
    [SerializeField] private Animator anim;
    [SerializeField] private Animator shadowAnim;
    [SerializeField] private ParticleSystem sporesVFX;
    [SerializeField] private EventReference _bounceSound;

    [SerializeField] private float triggerCooldown = 2f;
    [SerializeField] private float knockbackDelay = 0.2f;
    string TRIGGER_REACT = "React";
    bool isCooldown;
    public override void KnockbackObjectsInRadius()
    {
        if (!isCooldown)
        {

            anim.SetTrigger(TRIGGER_REACT);
            shadowAnim.SetTrigger(TRIGGER_REACT);
            // DelayedKnockback is invoked by name after the delay; the cooldown is set only once
            // an object is actually knocked back, not here.
            Invoke("DelayedKnockback", knockbackDelay);
        }
    }

    void DelayedKnockback()
    {
        base.KnockbackObjectsInRadius();
        sporesVFX.Play();
    }

    protected override void Knockback(Transform t)
    {
        base.Knockback(t);
        isCooldown = true;
        RuntimeManager.PlayOneShot(_bounceSound, transform.position);
        // Each knocked object schedules its own reset, so hitting two objects queues two resets.
        Invoke("ResetCooldown", triggerCooldown);
    }
    void ResetCooldown()
    {
        isCooldown = false;
    }
}

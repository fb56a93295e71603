/*
 * When its ball hits any health other than SporesHealth, freezes the ball and for four ticks
 * damages Enemy-tagged colliders within a radius scaled by the ball's x scale. After the last
 * tick, or through CancleSaw, StopSaw undoes what StartSaw set and hands control back to the ball.
 */
using UnityEngine;

public class SawDmg : MonoBehaviour
{
    [SerializeField] private Ball ball;
    [SerializeField] private Rigidbody2D rbody2D;
    [SerializeField] private Animator ballAnimator;
    [SerializeField] private ParticleSystem particle;
    [SerializeField] private ParticleSystem rotateParticle;

    [SerializeField] private float radius = 2f;
    [SerializeField] private float tickRate = .3f;
    [SerializeField] private LayerMask hitMask;

    private Collider2D[] hitColliders = new Collider2D[5];
    private int counter;
    private float gravityScale;
    [SerializeField] private float currentRadius;
    private bool isAttack;

    [SerializeField] private FMODSawBallSoundController _soundController;
    private void Start()
    {
        // Gravity is cached here so StopSaw can restore it after StartSaw zeroes it.
        gravityScale = rbody2D.gravityScale;
        ball.EnemyHit += StartSaw;
    }


    private void StartSaw(Health h)
    {
        // The type check is exact, so subclasses of SporesHealth still start the saw.
        if (h.GetType() == typeof(SporesHealth))
            return;
        
        ball.enabled = false;
        _soundController.PlayHitLoopSound();

        print("Start Saw");
        rotateParticle.Play();
        rbody2D.gravityScale = 0;
        rbody2D.constraints = RigidbodyConstraints2D.FreezeAll;
        // Four ticks: with tickRate 0.3 the first damage lands at 0.3 s and StopSaw runs after the
        // fourth, at 1.2 s.
        counter = 4;
        ball.SetSpeed(0);
        ballAnimator.SetTrigger("DMG");
        ballAnimator.speed = 5;
        ball.particleTrace.Stop();
        // Example: radius 2 on a ball scaled 1.5 gives 3.
        currentRadius = radius * ball.transform.localScale.x;
        isAttack = true;
        InvokeRepeating(nameof(DoSawDmg), tickRate, tickRate);
    }

    private void StopSaw()
    {
        ball.enabled = true;
        rotateParticle.Stop();

        _soundController.StopHitLoopSound();
        print("Stop Saw");
        ballAnimator.speed = 1;
        rbody2D.gravityScale = gravityScale;
        rbody2D.constraints = RigidbodyConstraints2D.None;
        ball.CheckVelocity();
        isAttack = false;
        // Cancels every pending Invoke on this component, which ends the repeating damage ticks.
        CancelInvoke();
    }

    private void DoSawDmg()
    {
        // The shared buffer holds five colliders, so at most five hits count per tick, and each
        // damaged enemy gets its own crit roll.
        var numColliders = Physics2D.OverlapCircleNonAlloc(transform.position, currentRadius, hitColliders, hitMask);
        for (int i = 0; i < numColliders; i++)
        {
            if (hitColliders[i].CompareTag("Enemy"))
            {
                if (hitColliders[i].TryGetComponent(out Health health))
                {
                    health.DecreaseHealth(ball.CalculateCritDamage(out var isCrit), isCrit, true);
                    particle.Play();
                    _soundController.PlayHitSound();
                }
            }
        }

        counter--;
        if (counter <= 0)
        {
            StopSaw();
        }
    }

    public void CancleSaw()
    {
        // Keeps StopSaw from re-enabling the ball and resetting its physics when no saw attack is
        // running.
        if (!isAttack)
        {
            return;
        }

        StopSaw();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        if (Application.isPlaying)
            Gizmos.DrawWireSphere(transform.position, currentRadius);
        else
            Gizmos.DrawWireSphere(transform.position, radius);
    }
}

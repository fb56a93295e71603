/*
 * Makes the ball explode on an enemy hit, with a 0.1 second cooldown between explosions. Each
 * explosion damages every Enemy-tagged collider within a radius scaled by the ball's size. It then
 * sends the ball upward at a speed derived from its damage activation threshold. Setup reads
 * damage and range either from the ball's stats or from the chip's own "damage" stat. Setup also
 * starts the cooldown clock.
 */
using UnityEngine;

using FMODUnity;

public class ExplosionHitEffect : BallChip
{
    [Header("Effect Settings"), SerializeField]
    private bool useBallEffectStats;
    [SerializeField]
    private int dmg = 1;
    [SerializeField]
    private float radius = 2f;
    [SerializeField]
    private float afterExplosionSpeed;
    [SerializeField]
    private ParticleSystem explosionParticleSystem;
    [SerializeField]
    private LayerMask hitMask;

    /// <summary>
    /// A fixed buffer of five, so OverlapCircleNonAlloc reports at most five colliders per
    /// explosion.
    /// </summary>
    Collider2D[] hitColliders = new Collider2D[5];

    [Header("Cooldown")]
    private float lastDmgTime;
    private float dmgTimeCooldown = 0.1f;

    [Header("Sound")]
    [SerializeField]
    private EventReference _explosionSound;

    public override void Setup()
    {
        //if no state then use custom_values
        if (useBallEffectStats)
        {
            radius = MyBall.Stats.StatValues[MyBall.Stats.StatNames.IndexOf("range")];
            var main = explosionParticleSystem.main;
            // The particle size grows by 0.5 per range point above 2. Range 4 gives 3 + 0.5 × 2 =
            // 4.
            main.startSize = 3f + .5f * (MyBall.Stats.StatValues[MyBall.Stats.StatNames.IndexOf("range")] - 2);
            dmg = MyBall.Stats.StatValues[MyBall.Stats.StatNames.IndexOf("damage")];
        }
        else
        {
            int l = StatNames.IndexOf("damage");
            if (l >= 0) dmg = StatValues[l];
        }
        // Starting the clock here means no explosion happens in the first 0.1 seconds after setup.
        lastDmgTime = Time.time;
    }

    private void OnEnemyHit(Health health)
    {
        if (Time.time <= lastDmgTime + dmgTimeCooldown) return;
        // With radius 2 and a ball scale of 1.5, the search circle has a radius of 3.
        int count = Physics2D.OverlapCircleNonAlloc(transform.position, radius * MyBall.transform.localScale.x, hitColliders, hitMask.value);
        for (int i = 0; i < count; i++)
        {
            if (hitColliders[i].CompareTag("Enemy"))
            {
                bool isCrit;
                // CalculateCritDamage decides the crit. The result is passed on so DecreaseHealth
                // gets both the amount and the crit flag.
                hitColliders[i].GetComponent<Health>().DecreaseHealth(MyBall.CalculateCritDamage(this.dmg, out isCrit), isCrit, true);
                explosionParticleSystem.Play();
                // The sound plays at the enemy that triggered the hit, not at each damaged
                // collider.
                PlayExplosionSound(health.transform);
                // This runs once per damaged enemy, so several coroutines can each reset the
                // velocity at the end of the frame.
                StartCoroutine(SetAfterExplosionSpeed());
            }
        }
        lastDmgTime = Time.time;
    }

    private System.Collections.IEnumerator SetAfterExplosionSpeed()
    {
        yield return new WaitForEndOfFrame();
        // SqrDamageActivation is a squared speed. With an activation speed of 10, √(100 × 0.9) ≈
        // 9.49. The vector (x, 1) has a length between 1 and about 1.41, so the final speed falls
        // between about 9.5 and 13.4.
        MyBall.SetVelocity(new Vector2(Random.Range(-1f, 1f), 1) * Mathf.Sqrt(MyBall.SqrDamageActivation * 0.9f));
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, radius * MyBall.transform.localScale.x);
    }

    public override void ActionBind()
    {
        MyBall.EnemyHit += OnEnemyHit;
    }

    public override void ActionUnBind()
    {
        MyBall.EnemyHit -= OnEnemyHit;
    }

    private void PlayExplosionSound(Transform transform)
    {
        if (_explosionSound.IsNull) return;
        RuntimeManager.PlayOneShot(_explosionSound, transform.position);
    }
}

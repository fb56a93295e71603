/*
 * Redirects the ball from an enemy it just hit toward the nearest other enemy within radius, up to
 * maxBounces times per damage-mode phase. EnemyHit triggers the search and EnterDmgMode resets the
 * counter. Each attempt plays a particle burst and a ricochet sound, whether or not a target is
 * found.
 */
using UnityEngine;

public class BounceOffHitEffect : BallChip
{
    [Header("Effect Settings")]
    [SerializeField] private int maxBounces;
    private int bounceCounter;

    [SerializeField] private float radius = 20f;

    [SerializeField] private LayerMask hitMask;

    private Collider2D[] hitColliders = new Collider2D[5];

    [SerializeField] private ParticleSystem particleSystem;

    [SerializeField] private FMODUnity.EventReference _ricochetSound;

    private Transform target;
    private GameObject hittedEnemy;

    private Vector2 vectorToEnemy;
    private Vector2 bestVectorToEnemy;

    private Vector2 hitPos;

    public override void Setup()
    {
        int index = StatNames.IndexOf("count");
        if (index >= 0)
        {
            maxBounces = StatValues[index];
        }
    }

    public override void ActionBind()
    {
        MyBall.EnemyHit += OnEnemyHit;
        MyBall.EnterDmgMode += OnDamageModeStart;
    }

    public override void ActionUnBind()
    {
        MyBall.EnemyHit -= OnEnemyHit;
        MyBall.EnterDmgMode -= OnDamageModeStart;
    }

    private void Bounce()
    {
        bestVectorToEnemy = Vector2.zero;
        float closestDistance = float.MaxValue;
        // Only the first five overlapping colliders fit in the buffer and are considered.
        int hitSize = Physics2D.OverlapCircleNonAlloc(transform.position, radius, hitColliders, hitMask);
        for (int i = 0; i < hitSize; i++)
        {
            // The enemy just hit is skipped so the ball does not bounce back into it.
            if (hitColliders[i].CompareTag("Enemy") && hittedEnemy != hitColliders[i].gameObject && hitColliders[i].GetComponent<Health>() != null)
            {
                vectorToEnemy = (hitColliders[i].transform.position - transform.position);
                // Squared distances order the same as real ones, so no square root is needed.
                float distance = vectorToEnemy.sqrMagnitude;
                if (closestDistance > distance)
                {
                    closestDistance = distance;
                    target = hitColliders[i].transform;
                    bestVectorToEnemy = vectorToEnemy;
                }
            }
        }

        // If closestDistance is still float.MaxValue, no enemy qualified, and the velocity and
        // counter stay unchanged.
        if (closestDistance < float.MaxValue)
        {
            // Speed is kept and only the direction changes: at speed 10 with an enemy offset of
            // (3,4) the new velocity is (6,8).
            MyBall.RBody.velocity = bestVectorToEnemy.normalized * MyBall.RBody.velocity.magnitude;
            bounceCounter++;
        }

        BounceParticle();
    }

    private void BounceParticle()
    {
        Rigidbody2D ballRB = MyBall.RBody;
        // Points the particle system's up axis against the new velocity so the burst trails behind
        // the ball.
        particleSystem.transform.up = -ballRB.velocity;
        particleSystem.Play();

        FMODUnity.RuntimeManager.PlayOneShotAttached(_ricochetSound, MyBall.gameObject);
    }

    private void OnEnemyHit(Health health)
    {
        if (bounceCounter < maxBounces)
        {
            hittedEnemy = health.gameObject;
            hitPos = transform.position;
            Bounce();
        }
    }

    private void OnDamageModeStart()
    {
        bounceCounter = 0;
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(hitPos, hitPos + bestVectorToEnemy);
    }
}

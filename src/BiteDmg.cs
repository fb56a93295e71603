/*
 * Makes the ball bite an enemy it touches in damage mode. StartBite finds a Health on the touched
 * object or its nearest ancestor, freezes the ball, disables its Ball component and starts
 * DoBiteDmg on a timer. While attacking, Update moves the ball by the enemy's movement since the
 * previous frame so it rides along. StopBite ends the bite when the bites run out, the enemy dies
 * or vanishes, or the gap grows too far, and it restores gravity.
 */
using System.Linq;
using UnityEngine;

public class BiteDmg : MonoBehaviour
{
    [SerializeField] private Ball ball;
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private Animator ballAnimator;
    [SerializeField] private ParticleSystem particle;
    [SerializeField] private float tickRate = 0.8f;
    [SerializeField] private int biteCount = 3;
    private float maxDistanceOffset = 0.5f;

    private Transform hitEnemy;
    private Vector2 tempEnemyPos;
    private int counter;
    private float initGravityScale;
    private float initEnemyDistance;
    private bool attack;

    void Start()
    {
        initGravityScale = rb.gravityScale;
        // The serialized biteCount is replaced by the ball's count stat.
        biteCount = ball.Stats.StatValues[ball.Stats.StatNames.IndexOf("count")];
    }

    void Update()
    {
        if (attack)
        {
            if (hitEnemy == null)
            {
                StopBite();
                return;
            }

            // The enemy's frame-to-frame movement with z dropped, added to the ball so it follows
            // a moving enemy.
            Vector3 dist = hitEnemy.position - (Vector3)tempEnemyPos;
            dist.z = 0;
            rb.MovePosition(ball.transform.position += dist);

            tempEnemyPos = hitEnemy.position;

            CheckDistance();
        }
    }

    public void StartBite(Collider2D col)
    {
        if (!ball._dmgMode || attack)
        {
            return;
        }

        // FlowerSeedManager colliders take one non-critical hit of 1 and never start a bite.
        if (col.gameObject.name.Contains("FlowerSeedManager"))
        {
            if (col.TryGetComponent(out SporesHealth sporesHealth))
            {
                sporesHealth.DecreaseHealth(1, isCriticalHit: false, hitEffects: true);
            }
            return;
        }

        Transform enemyTrans = col.transform;

        // Walks up the parents until a Health is found; with none anywhere the bite does not
        // start.
        if (!enemyTrans.TryGetComponent(out Health health))
        {
            while (enemyTrans.parent != null)
            {
                enemyTrans = enemyTrans.parent;
                if (enemyTrans.TryGetComponent(out health))
                {
                    break;
                }
            }

            if (health == null) { return; }
        }

        Debug.Log("Attack");
        attack = true;
        // The Ball component stays disabled for the whole bite and is re-enabled in StopBite.
        ball.enabled = false;

        counter = biteCount;

        hitEnemy = enemyTrans;

        ball.EnterEnemyTrigger(col);

        ballAnimator.SetTrigger("DMG");

        rb.gravityScale = 0;
        rb.angularVelocity = 0;
        ball.SetSpeed(0);

        tempEnemyPos = hitEnemy.position;

        Vector2 dirToHitEnemy = hitEnemy.position - ball.transform.position;

        ball.transform.right = dirToHitEnemy;

        // Squared distance at the start of the bite, the baseline that CheckDistance compares
        // against.
        initEnemyDistance = dirToHitEnemy.sqrMagnitude;

        ball.particleTrace.Stop();

        // The first bite lands at once, then one follows every tickRate seconds.
        InvokeRepeating(nameof(DoBiteDmg), 0f, tickRate);
    }

    public void StopBite()
    {
        if (!attack) { return; }

        CancelInvoke(nameof(DoBiteDmg));

        attack = false;
        ball.enabled = true;

        if (hitEnemy != null)
        {
            // Uses the Collider2D on the transform that carries the Health, which may differ from
            // the collider first touched.
            ball.ExitEnemyTrigger(hitEnemy.GetComponent<Collider2D>());
            hitEnemy = null;
        }

        rb.gravityScale = initGravityScale;
        ball.SetSpeed(0);
        ball.CheckVelocity();
    }

    private void DoBiteDmg()
    {
        if (hitEnemy == null)
        {
            StopBite();
            return;
        }

        ballAnimator.SetTrigger("Bite");
        Health enemyHealth = hitEnemy.GetComponent<Health>();
        enemyHealth.DecreaseHealth(ball.CalculateCritDamage(out bool isCrit), isCrit, true);
        particle.Play();

        counter--;
        // With biteCount 3 the bite ends after the third tick, or sooner if the enemy dies.
        if (counter <= 0 || !enemyHealth.IsAlive)
        {
            StopBite();
        }
    }

    private void CheckDistance()
    {
        // Compares squared distances: with a start value of 1.0 the bite ends once the squared gap
        // passes 1.5.
        if ((hitEnemy.position - ball.transform.position).sqrMagnitude - initEnemyDistance > maxDistanceOffset)
        {
            StopBite();
        }
    }
}

/*
 * Gives the ball two states: hovering, where it floats and is pushed away from nearby geometry and
 * the player, and a launched state after a kick. While hovering, FixedUpdate casts eight rays,
 * averages a flee vector from what they hit and blends it into the velocity. Once launched,
 * FixedUpdate only waits for the speed to drop below velocityToReactivate and then hovers again.
 * The first enemy hit of each launch uses the effect stat as damage, and later hits use normal
 * damage.
 */
using UnityEngine;

public class BoltDmg : MonoBehaviour
{
    [SerializeField] private Ball ball;
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private Animator ballAnimator;
    [SerializeField] private ParticleSystem particle;
    [SerializeField] private ParticleSystem particleDmgMode;

    /// <summary>
    /// Blend weight in FixedUpdate: 0 keeps the current velocity and 1 replaces it with the flee
    /// velocity.
    /// </summary>
    [SerializeField] private float influence = 0.5f;
    /// <summary>
    /// Rays with a positive y component (the three upward ones) are this many times longer.
    /// </summary>
    [SerializeField] private float upperRayLenghtMultiply = 2.0f;
    [Header("Settings")]
    [SerializeField] private float activeGravityScale;
    [SerializeField] private float rayLenght = 2f;
    [Header("Settings")]
    [SerializeField] private float velocityToReactivate;
    [SerializeField] private float playerBallInfluenceMultiply;
    [SerializeField] private float fleeSpeed;
    [SerializeField] private bool isHovering;
    [SerializeField] private bool isFirstEnemyHit;

    private float initGravity;
    private int firstEnemyHitDamage;
    private Vector2 fleeDirection;

    /// <summary>
    /// Eight unit directions at 45-degree steps, filled clockwise from up in Awake.
    /// </summary>
    private Vector2[] rayDirections = new Vector2[8];
    [Header("Rays")]
    [SerializeField] private LayerMask layerMask;

    [Header("Sound")]
    [SerializeField] private FMODBoltBallSoundController _soundController;


    void Awake()
    {
        rayDirections[0] = Vector2.up;
        rayDirections[1] = (Vector2.up + Vector2.right).normalized;
        rayDirections[2] = Vector2.right;
        rayDirections[3] = (Vector2.down + Vector2.right).normalized;
        rayDirections[4] = Vector2.down;
        rayDirections[5] = (Vector2.down + Vector2.left).normalized;
        rayDirections[6] = Vector2.left;
        rayDirections[7] = (Vector2.left + Vector2.up).normalized;
    }

    void Start()
    {
        ball.EnemyHit += OnEnemyHit;
        ball.Kicked += OnKick;
        ball.LeaveDmgMode += OnLeaveDmgMode;
        ball.LevelElementHit += HitWall;

        ball.unstoppable = true;
        // Damage for the first enemy hit after a launch.
        firstEnemyHitDamage = ball.Stats.StatValues[ball.Stats.StatNames.IndexOf("effect")];
        initGravity = ball.RBody.gravityScale;

        ActivateHovering(true);
    }


    void FixedUpdate()
    {
        // Keeps the damage-mode particle aligned with the direction of travel.
        particleDmgMode.transform.up = ball.RBody.velocity;

        if (!isHovering)
        {
            Vector2 velocity = ball.RBody.velocity;
            // Compared in squared form: with velocityToReactivate 2, hovering resumes once
            // sqrMagnitude is below 4.
            if (velocity.sqrMagnitude < Mathf.Pow(velocityToReactivate, 2))
            {
                ActivateHovering(true);
            }
            return;
        }

        Vector2 calcVec = Vector2.zero;

        int hitCount = 0;

        foreach (Vector2 direction in rayDirections)
        {
            float lenght = direction.y > 0 ? rayLenght * upperRayLenghtMultiply : rayLenght;
            RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, lenght, layerMask);
            if (hit.collider != null && !hit.collider.gameObject.CompareTag("LevelElements/OneWayPlatform"))
            {
                Transform enemyTrans = hit.collider.transform;
                // A hit on the player, or on a child whose root has PlayerBehaviour, pushes away
                // from the player with fixed strength instead of by hit distance.
                if (enemyTrans.TryGetComponent(out PlayerBehaviour playerBehaviour) ||
                    (enemyTrans.parent != null && enemyTrans.parent.root.TryGetComponent(out playerBehaviour)))
                {
                    Vector2 ownToPlayerDir = ball.transform.position - playerBehaviour.transform.position;
                    calcVec += ownToPlayerDir.normalized * playerBallInfluenceMultiply;
                    hitCount++;
                }
                else
                {
                    // The push along the normal grows as the surface gets closer: weight 1 +
                    // length − distance, so length 2 gives 2.5 at distance 0.5 and 1 at distance
                    // 2.
                    calcVec += (hit.normal * (1 + lenght - hit.distance));
                    hitCount++;
                }
            }
        }

        // With no hits, a random direction keeps the ball drifting, and hitCount becomes 1 so the
        // division leaves it unchanged.
        if (hitCount == 0)
        {
            hitCount++;
            calcVec = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        }

        calcVec /= hitCount;

        // Weighted blend, for example influence 0.5, velocity (2,0) and flee velocity (0,4) give
        // (1,2).
        ball.RBody.velocity = (((1 - influence) * ball.RBody.velocity) + (influence * (calcVec * fleeSpeed)));
    }

    private void ActivateHovering(bool isActive)
    {
        isHovering = isActive;
        if (isActive)
        {
            _soundController.PlayHoverSound();
            // The first-hit bonus is reset here and armed only when leaving hover, so it applies
            // once per launch.
            isFirstEnemyHit = false;

            particleDmgMode.Stop();
            particleDmgMode.Clear();
            
            // While floating, rotation is reset and frozen and hover gravity is applied; leaving
            // hover restores rotation and the gravity captured in Start.
            ball.transform.rotation = Quaternion.identity;
            ball.RBody.freezeRotation = true;
            ball.RBody.gravityScale = activeGravityScale;
            ballAnimator.SetBool("BoltDMG", false);
            ballAnimator.SetTrigger("Hover");
        }
        else
        {
            _soundController.StopHoverSound();
            isFirstEnemyHit = true;
            ball.RBody.freezeRotation = false;
            ball.RBody.gravityScale = initGravity;
        }
    }

    private void HitWall(Collision2D collision2D)
    {
        ball.AccelerateSpeed(0.8f);
    }

    private void OnKick()
    {
        if (isHovering)
        {
            _soundController.PlayKickSound();
            ActivateHovering(false);
        }
        
        particleDmgMode.Play();
        ballAnimator.SetBool("BoltDMG", true);
    }

    private void OnEnemyHit(Health health)
    {
        int damage = isFirstEnemyHit ? firstEnemyHitDamage : ball.Stats.Dmg;
        
        _soundController.PlayHitSound(isFirstEnemyHit);

        if (isFirstEnemyHit)
        {
            particleDmgMode.Stop();
            particleDmgMode.Clear();
            isFirstEnemyHit = false;
        }

        // Each enemy hit slows the ball to 80% before damage is dealt.
        ball.RBody.velocity *= 0.8f;
        health.DecreaseHealth(ball.CalculateCritDamage(damage, out bool isCrit), isCrit, true);
    }

    private void OnLeaveDmgMode()
    {
        if (isHovering) { return; }

        ballAnimator.SetBool("BoltDMG", false);
        ballAnimator.SetTrigger("BoltNoDMG");
    }

    private void OnDestroy()
    {
        ball.EnemyHit -= OnEnemyHit;
        ball.Kicked -= OnKick;
        ball.LeaveDmgMode -= OnLeaveDmgMode;
        ball.LevelElementHit -= HitWall;
    }

    private void OnDrawGizmos()
    {
        // Draws only while hovering, with the same ray lengths FixedUpdate uses.
        if (!isHovering) { return; }

        foreach (Vector2 direction in rayDirections)
        {
            float lenght = direction.y > 0 ? rayLenght * upperRayLenghtMultiply : rayLenght;
            Debug.DrawRay(transform.position, direction * lenght, Color.green);
        }
    }
}

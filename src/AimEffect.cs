/*
 * Steers the ball toward enemies while it is in damage mode. On entering damage mode, AimTick runs
 * at once and then every tickRate seconds; it picks the enemy ahead that best matches the current
 * heading and bends the velocity toward it. Update draws a line halfway to the chosen target. The
 * repeat stops after enough steering ticks or when the ball leaves damage mode, both through
 * OnDamageModeEnd, which also clears the target.
 */
using UnityEngine;

public class AimEffect : BallChip
{
    [Header("Effect Settings")]
    [SerializeField] private float aimStrengh = 1f;
    [SerializeField] private int ticks = 10;
    [SerializeField] private float tickRate = 0.1f;
    [SerializeField] private LayerMask hitMask;
    [SerializeField] private float radius = 10f;
    private int tickCounter = 0;

    private Collider2D[] hitColliders = new Collider2D[5];
    private Vector2 closestDirection;
    [SerializeField] private Transform target;

    [SerializeField] private LineRenderer aimLine;
    private Vector3[] linePositions = new Vector3[2];

    public override void Setup()
    {
        aimLine.gameObject.SetActive(false);

        int index = StatNames.IndexOf("effect");
        if (index >= 0)
        {
            // The "effect" stat is a percentage turned into a lerp factor and capped at 1, so 40
            // gives 0.4 and 150 gives a full snap toward the target.
            aimStrengh = Mathf.Min(1, StatValues[index] / 100f);
        }

        index = StatNames.IndexOf("count");
        if (index >= 0)
        {
            ticks = StatValues[index];
        }
    }

    public override void ActionBind()
    {
        MyBall.EnterDmgMode += OnDamageModeStart;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind()
    {
        MyBall.EnterDmgMode -= OnDamageModeStart;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }

    private void Update()
    {
        if (target != null)
        {
            SetLinePositions();
        }
        else
        {
            aimLine.gameObject.SetActive(false);
        }
    }

    private void SetLinePositions()
    {
        linePositions[0] = transform.position;
        linePositions[1] = transform.position + ((target.position - transform.position) / 2f);
        aimLine.SetPositions(linePositions);
    }

    private void AimTick()
    {
        closestDirection = MyBall.RBody.velocity;
        Vector2 directionToTarget;
        // Starting at 0 means only enemies within 90 degrees of the current heading can win; the
        // highest dot product is the one most directly ahead.
        float currentDot = 0;
        // At most five colliders inside radius are considered, since the buffer holds five.
        int hitSize = Physics2D.OverlapCircleNonAlloc(transform.position, radius, hitColliders, hitMask);
        for (int i = 0; i < hitSize; i++)
        {
            if (hitColliders[i].CompareTag("Enemy") && hitColliders[i].GetComponent<Health>() != null)
            {
                directionToTarget = (hitColliders[i].transform.position - transform.position).normalized;
                float dot = Vector2.Dot(MyBall.RBody.velocity.normalized, directionToTarget);
                if (dot > currentDot)
                {
                    currentDot = dot;
                    target = hitColliders[i].transform;
                    aimLine.gameObject.SetActive(true);
                    SetLinePositions();
                    closestDirection = directionToTarget;
                }
            }
        }

        if (currentDot > 0)
        {
            // Speed is only roughly kept: with velocity (10,0), target direction (0,1) and
            // strength 0.5 the result is (5,5), about 7.07 units per second.
            MyBall.RBody.velocity = Vector2.Lerp(MyBall.RBody.velocity, closestDirection * MyBall.RBody.velocity.magnitude, aimStrengh);
            tickCounter++;
        }

        // Only ticks that steered are counted, and the check is strictly greater, so with ticks 10
        // aiming ends after the eleventh steer.
        if (tickCounter > ticks)
        {
            OnDamageModeEnd();
            return;
        }
    }

    private void OnDamageModeStart()
    {
        InvokeRepeating(nameof(AimTick), 0, tickRate);
    }

    private void OnDamageModeEnd()
    {
        CancelInvoke();
        tickCounter = 0;
        target = null;
        aimLine.gameObject.SetActive(false);
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(transform.position, transform.position + new Vector3(closestDirection.x, closestDirection.y, 0) * 5);
    }
}

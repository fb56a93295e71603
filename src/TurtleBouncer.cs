/*
 * Runs a turtle enemy through a repeating cycle. It idles with the friction material, winds up for
 * prepareClip's length, then dashes sideways on the frictionless material. Each wall hit reported
 * through HandleWallHit reverses the dash until a random bounce count is reached, and a short
 * break leads back to idle. The coroutines Idle, StartDash and StopDash start one another in that
 * order. During the dash, Update keeps forcing dashVelocity.x onto the body. StartWithDash must be
 * called before Start to skip the first wind-up.
 */
using UnityEngine;

public class TurtleBouncer : Enemy
{
    #region Variables

    [Header("Idle")]
    [SerializeField] private float minIdleDuration = 2.5f;
    [SerializeField] private float maxIdleDuration = 3.5f;

    [SerializeField] protected Animator anim;
    [SerializeField] private AnimationClip prepareClip;

    [Header("Physics")]
    [SerializeField] private PhysicsMaterial2D normalPMat;
    [SerializeField] private PhysicsMaterial2D noFrictionPMat;

    private float idleDuration;

    [Header("Dash")]
    [SerializeField] private ParticleSystem dashParticles;
    [SerializeField] private bool isDashRight;
    [SerializeField] private float dashSpeed;
    private Vector2 dashVelocity;
    private bool startWithDash;
    /// <summary>
    /// The number of wall hits allowed in the current dash; currentBounces counts up toward it.
    /// </summary>
    private int aimedBounces;
    private int currentBounces;

    [Header("Bounce Settings")]
    [SerializeField][Range(1, 10)] private int minBounces = 1;
    [SerializeField][Range(2, 10)] private int maxBounces = 5;
    [Header("Breaktime")]
    [SerializeField] private bool randomizeBreak;
    [SerializeField] private float minBreakTime = 0.25f;
    [SerializeField] private float maxBreakTime = 0.35f;
    /// <summary>
    /// Stays at its default 0 unless randomizeBreak is set.
    /// </summary>
    private float breakTime;

    [Header("WallCheck")]
    [SerializeField] private LayerMask wallMask;
    [SerializeField] private float wallCheckDistance = 2f;

    [Header("Attack Sound")]
    [SerializeField] private FMODUnity.StudioEventEmitter _attackSound;

    [Header("RageMode")]
    [SerializeField] private float speedMultiply = 1.4f;
    [SerializeField] private float breakTimeMultiplier = 0.5f;

    private bool isIdle = true;
    private bool isDashing;
    [SerializeField] private bool isTouchingWall;

    private string TRIGGER_SHELLMODE = "Shellmode";
    private string TRIGGER_SHELLMODE_INSTA = "InstaShellmode";

    private Rigidbody2D rb;
    private Collider2D coll;

    #endregion

    #region Unity Functions

    protected void Start()
    {
        Init();
        rb = GetComponent<Rigidbody2D>();
        coll = GetComponent<Collider2D>();

        if (!startWithDash)
        {
            // Range(0, 100) returns 0 to 99, so right is chosen 49 times in 100.
            isDashRight = Random.Range(0, 100) > 50;
            HandleWallTouch(); //prevents collabsing in walls
            // HandleWallTouch points isDashRight at a wall the turtle is touching. Inverting it
            // sends the dash away from that wall.
            isDashRight = !isDashRight;
            FlipX(isDashRight);

            isIdle = false;
            StartCoroutine(StartDash());
        }
        else
        {
            isDashRight = false;
            FlipX(isDashRight);

            isIdle = false;
            ChangePhysicsMaterial(noFrictionPMat);
            anim.SetTrigger(TRIGGER_SHELLMODE_INSTA);

            // The int overload excludes maxBounces, so the default of 5 gives 2 to 4 bounces.
            aimedBounces = Random.Range(2, maxBounces);
            currentBounces = 0;
            RandomizeBreakTime();

            dashVelocity.x = isDashRight ? dashSpeed : -dashSpeed;
            dashParticles.Play();
            isDashing = true;
        }
    }
    public void StartWithDash()
    {
        startWithDash = true;
        _attackSound.Play();
    }
    private void Update()
    {
        // Only x is overridden each frame, so gravity still acts on y. This is skipped while idle
        // and during the wind-up.
        if (!isIdle && isDashing)
        {
            Vector2 vel = rb.velocity;
            vel.x = dashVelocity.x;
            rb.velocity = vel;
        }
    }
    #endregion


    #region Functions

    private System.Collections.IEnumerator Idle()
    {
        isIdle = true;

        idleDuration = Random.Range(minIdleDuration, maxIdleDuration);
        // The friction material lets the turtle come to rest while it waits.
        ChangePhysicsMaterial(normalPMat);
        yield return new WaitForSeconds(idleDuration);

        HandleWallTouch(); //prevents collabsing in walls
        isDashRight = !isDashRight;
        FlipX(isDashRight);

        isIdle = false;
        StartCoroutine(StartDash());
    }
    private System.Collections.IEnumerator StartDash()
    {
        anim.SetTrigger(TRIGGER_SHELLMODE);

        // maxBounces is excluded here too, so the defaults give 1 to 4 bounces.
        aimedBounces = Random.Range(minBounces, maxBounces);
        currentBounces = 0;
        RandomizeBreakTime();

        // isDashing stays false during the wind-up, so HandleWallHit ignores walls until the
        // wind-up ends.
        yield return new WaitForSeconds(prepareClip.length);
        ChangePhysicsMaterial(noFrictionPMat);

        dashVelocity.x = isDashRight ? dashSpeed : -dashSpeed;
        dashParticles.Play();
        isDashing = true;
    }
    private System.Collections.IEnumerator StopDash()
    {
        anim.SetTrigger(TRIGGER_SHELLMODE);

        // The turtle keeps sliding during the break, because isDashing is still true and Update
        // still applies the velocity.
        yield return new WaitForSeconds(breakTime);

        isDashing = false;
        dashParticles.Stop();
        dashVelocity.x = 0;

        // Horizontal speed is zeroed at once instead of waiting for friction to slow the turtle.
        Vector2 vel = rb.velocity;
        vel.x = dashVelocity.x;
        rb.velocity = vel;

        StartCoroutine(Idle());
    }
    private void FlipX(bool isLookingRight)
    {
        Vector3 scale = transform.localScale;
        // Abs keeps the sprite's size and changes only the sign.
        scale.x = isLookingRight ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
        transform.localScale = scale;
    }
    private void IncreaseBounces()
    {
        currentBounces++;

        // StopDash starts only once, because after this HandleWallHit returns early while
        // currentBounces has reached aimedBounces.
        if (currentBounces >= aimedBounces)
            StartCoroutine(StopDash());
    }
    private void FlipVelocityX(bool isMovingRight)
    {
        dashVelocity.x = isMovingRight ? dashSpeed : -dashSpeed;
    }

    /// <summary>
    /// During a dash, each hit flips facing and velocity and counts one bounce. Hits outside a
    /// dash, or after the bounce target is reached, are ignored.
    /// </summary>
    public void HandleWallHit()
    {
        if (!isDashing || currentBounces >= aimedBounces) return;

        isDashRight = !isDashRight;
        FlipX(isDashRight);
        FlipVelocityX(isDashRight);
        IncreaseBounces();
    }
    public void SetTouchingWall(bool isTouchingWall)
    {
        this.isTouchingWall = isTouchingWall;
    }
    private void HandleWallTouch()
    {
        if (!isTouchingWall) return;

        RaycastHit2D hitR = Physics2D.Raycast(transform.position, Vector2.right, wallCheckDistance, wallMask);
        Debug.DrawRay(transform.position, Vector2.right * wallCheckDistance, Color.cyan, 3);
        RaycastHit2D hitL = Physics2D.Raycast(transform.position, Vector2.left, wallCheckDistance, wallMask);
        Debug.DrawRay(transform.position, Vector2.left * wallCheckDistance, Color.cyan, 3);

        // With walls on both sides, the left check runs last, so isDashRight ends as false and the
        // caller then turns the turtle right.
        if (hitR.collider != null)
        {
            isDashRight = true;
        }

        if (hitL.collider != null)
        {
            isDashRight = false;
        }

        if (hitR.collider != null && hitL.collider != null)
        {
            Debug.LogError("We've a problem here.");
        }
    }
    public void RandomizeBreakTime()
    {
        if (randomizeBreak)
        {
            // The float overload can return any value between the two bounds.
            breakTime = Random.Range(minBreakTime, maxBreakTime);
        }
    }
    private void ChangePhysicsMaterial(PhysicsMaterial2D pmat)
    {
        coll.sharedMaterial = pmat;
        rb.sharedMaterial = pmat;
    }

    protected override void RageModeStart()
    {
        // A dash already under way speeds up and its break shortens at once. The base values below
        // affect later dashes.
        if (isDashing)
        {
            dashVelocity.x *= speedMultiply;
            breakTime *= breakTimeMultiplier;
        }

        dashSpeed *= speedMultiply;
        minBreakTime *= breakTimeMultiplier;
        maxBreakTime *= breakTimeMultiplier;
    }
    protected override void ApplyIndividualDifficultyScales()
    {
        // Idle time shrinks by AttackCooldownScale percent per enemy level. For example, 2.5 s
        // with scale 10 and level 2 loses 2.5/100*10*2 = 0.5 s. Without a controller, the value is
        // unchanged.
        minIdleDuration -= abstractStageController == null ? 0 : (((minIdleDuration / 100) * abstractStageController.difficultyStats.AttackCooldownScale) * abstractStageController.EnemyLevel);
        maxIdleDuration -= abstractStageController == null ? 0 : (((maxIdleDuration / 100) * abstractStageController.difficultyStats.AttackCooldownScale) * abstractStageController.EnemyLevel);
    }
    #endregion
    private void OnDisable()
    {
        // Stops any pending Idle, StartDash or StopDash. Start does not run again, so re-enabling
        // the component leaves the cycle stopped.
        StopAllCoroutines();
    }
    protected override void StunStart()
    {
    }
    protected override void StunEnd()
    {
    }
}

/*
 * Drives an axe-style ball. It reacts to the Ball's kick, stop, enemy-hit and damage-mode events,
 * lets the ball stick into a level element it strikes in damage mode, and after stuckTime flies it
 * back toward the player. Three flags hold the state. canBeStucked opens noStuckAfterKickDuration
 * after a kick. isStuck lasts from OnLevelElementHit until CancleStuck or MoveBackToPlayer.
 * moveBackToPlayer lasts until StopMoveBackToPlayer. During the return, MoveBackTick steers on a
 * repeating timer while Update redraws the aim line and ends the return near the player.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;

public class AxeDmg : MonoBehaviour
{
    /// <summary>
    /// Seconds the axe stays stuck before the timed MoveBackToPlayer fires.
    /// </summary>
    [SerializeField] float stuckTime = 3;
    [SerializeField] float noStuckAfterKickDuration = 0.5f;
    /// <summary>
    /// MoveBackTick cancels itself once tickCounter exceeds ticks, so with 10 and a 0.1 rate it
    /// runs 11 times, at 0, 0.1 … 1.0 seconds.
    /// </summary>
    [SerializeField] int ticks = 10;
    [SerializeField] float tickRate = 0.1f;
    [SerializeField] float onKickTorquePower = 100f;
    [SerializeField] float onStopTorquePower = 15f;
    [SerializeField] float moveBackTorquePower = 15f;
    [SerializeField] float moveBackSpeed = 3f;

    [SerializeField] private Ball ball;
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private Animator ballAnimator;
    [SerializeField] private ParticleSystem particle;

    [SerializeField] private LineRenderer aimLine;
    [SerializeField] private FMODAxeBallSoundController _soundController;
    private int tickCounter;
    /// <summary>
    /// Squared distance checked in Update: the return ends once the axe is within about 2.45 units
    /// (the square root of 6) of the player in the XY plane.
    /// </summary>
    private float maxPlayerSqrDist = 6f;
    /// <summary>
    /// Reused two-point buffer for the aim line, so no array is allocated each frame.
    /// </summary>
    private Vector3[] linePositions = new Vector3[2];

    /// <summary>
    /// The object's own Collider2D, enabled only while stuck so OnTriggerEnter2D can react to
    /// enemies touching the stuck axe.
    /// </summary>
    private Collider2D checkInterruptionsCollider;
    private Transform player;
    private bool moveBackToPlayer = false;
    private bool isStuck = false;
    private bool canBeStucked = false;
    private Transform hitWall;
    private float initGravity;

    void Awake()
    {
        // Cached before any code zeroes gravity, so StopMoveBackToPlayer and CancleStuck can
        // restore it.
        initGravity = rb.gravityScale;
        aimLine.gameObject.SetActive(false);
        checkInterruptionsCollider = GetComponent<Collider2D>();
        checkInterruptionsCollider.enabled = false;
    }

    void Start()
    {
        player = PlayerBehaviour.Instance.transform;

        ball.BallStopped += OnBallStopped;
        ball.Kicked += OnBallKicked;
        ball.EnemyHit += OnEnemyHit;
        ball.EnterDmgMode += OnEnterDMGMode;
        ball.LeaveDmgMode += OnExitDMGMode;
        // The lambda drops the Collision2D argument; any level element hit ends a running return.
        ball.LevelElementHit += Collision2D => { StopMoveBackToPlayer(); };
    }

    void Update()
    {
        if (moveBackToPlayer)
        {
            if (player == null)
            {
                Debug.LogWarning("Axe wants to move back but player is null -> it gets canceled");
                moveBackToPlayer = false;
                CancelInvoke(nameof(MoveBackTick));
                return;
            }

            SetLinePositions();

            // The cast to Vector2 drops z, so a depth offset between axe and player does not count
            // toward the distance.
            if (((Vector2)(player.position - transform.position)).sqrMagnitude < maxPlayerSqrDist)
            {
                StopMoveBackToPlayer();
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only while stuck: an Enemy-tagged collider whose parent carries NutBossShells frees the
        // axe at once, replacing the pending timed release.
        if(isStuck && collision.transform.tag == "Enemy" && collision.transform.parent != null && collision.transform.parent.TryGetComponent(out NutBossShells nbs))
        {
            CancelInvoke(nameof(MoveBackToPlayer));            
            MoveBackToPlayer();
        }
    }

    private void SetLinePositions()
    {
        linePositions[0] = transform.position;

        // The line ends halfway to the player, for example axe (0,0) and player (4,2) give an end
        // point of (2,1).
        linePositions[1] = transform.position + (player.position - transform.position) / 2;

        aimLine.SetPositions(linePositions);
    }

    private void OnEnterDMGMode()
    {
        ballAnimator.SetTrigger("AxeTransform");
    }

    private void OnExitDMGMode()
    {
        // A stuck axe keeps its wall-stuck animation; CancleStuck or MoveBackToPlayer set AxeNoDMG
        // later.
        if (isStuck) { return; }
        ballAnimator.SetTrigger("AxeNoDMG");
    }

    private void OnBallKicked()
    {
        // Spin follows horizontal travel: leftward velocity gives negative torque, and zero or
        // rightward gives positive.
        int direction = rb.velocity.x < 0 ? -1 : 1;
        rb.AddTorque(direction * onKickTorquePower);

        canBeStucked = false;
        Invoke(nameof(CanBeStuckedNow), noStuckAfterKickDuration);

        // A kick during the return ends it and returns early, so the stuck check below is reached
        // only when not returning.
        if (moveBackToPlayer)
        {
            StopMoveBackToPlayer();
            return;
        }

        // Cancle possible stuck
        if (isStuck)
        {
            CancleStuck();
        }
    }

    private void CanBeStuckedNow()
    {
        canBeStucked = true;
    }

    private void OnBallStopped()
    {
        // Angular velocity is zeroed first so the spin toward the player's side is the same
        // whatever spin the axe had.
        int direction = player.position.x - transform.position.x < 0 ? -1 : 1;
        rb.angularVelocity = 0;
        rb.AddTorque(direction * onStopTorquePower);

        if (moveBackToPlayer)
        {
            StopMoveBackToPlayer();
            return;
        }

        // Cancle possible stuck
        if (isStuck)
        {
            CancleStuck();
        }
    }

    public void OnEnemyHit(Health h)
    {
        // Hits made while flying back deal half damage by integer division, for example Dmg 15
        // gives 7.
        int dmg = moveBackToPlayer ? ball.Stats.Dmg / 2 : ball.Stats.Dmg;
        h.DecreaseHealth(dmg, true);
        if(moveBackToPlayer)
            _soundController.PlayReturnHitSound();
    }

    public void OnLevelElementHit(Collision2D col)
    {
        // Sticking needs damage mode and the post-kick window to have elapsed.
        if (!ball._dmgMode || !canBeStucked) { return; }

        // Striking something during the return ends the return instead of sticking.
        if (moveBackToPlayer)
        {
            StopMoveBackToPlayer();
            return;
        }

        isStuck = true;
        checkInterruptionsCollider.enabled = true;
        ballAnimator.SetTrigger("WallStuck");
        // Gravity, spin and speed are all zeroed so the axe stays where it struck until the timer
        // or an interruption releases it.
        rb.gravityScale = 0;
        rb.angularVelocity = 0;
        ball.SetSpeed(0);

        hitWall = col.transform;

        // Ball flips and orientates towards the wall
        Vector2 diff = -col.contacts[0].normal;
        ball.transform.right = diff;
        
        ball.particleTrace.Stop();
        particle.Play();
        _soundController.IsBallStuck(isStuck);

        // The timed release; CancleStuck and the trigger path cancel it by name.
        Invoke(nameof(MoveBackToPlayer), stuckTime);
    }

    public void OnInterruption(Collision2D col)
    {
        if (moveBackToPlayer)
        {
            // During the return, Enemy-tagged objects whose names contain neither Spike nor
            // Breakable are flown through; anything else ends the return.
            if (col.transform.tag == "Enemy" && !col.transform.name.Contains("Spike") && !col.transform.name.Contains("Breakable"))
            {
                // We flew through enemy not a stickable object
                return;
            }
            StopMoveBackToPlayer();
        }
        else
        {
            // When not returning, an interruption frees a stuck axe; CancleStuck does nothing if
            // the axe is not stuck.
            CancleStuck();
        }
    }

    private void MoveBackToPlayer()
    {
        if (player == null)
        {
            Debug.LogWarning("Axe wants to move back but player is null");
            return;
        }
        _soundController.PlayUnsheatheSound();
        _soundController.PlayReturnLoopSound();        
        aimLine.gameObject.SetActive(true);

        // Steering starts with no delay and repeats every tickRate seconds.
        InvokeRepeating(nameof(MoveBackTick), 0, tickRate);

        // Gravity stays zero from the stuck phase for the whole return and is restored in
        // StopMoveBackToPlayer.
        checkInterruptionsCollider.enabled = false;

        ballAnimator.SetTrigger("AxeNoDMG");
        moveBackToPlayer = true;
        isStuck = false;
        canBeStucked = false;
        _soundController.IsBallStuck(isStuck);
        hitWall = null;

        rb.AddTorque(moveBackTorquePower);

        // Only a unit-length push toward the player; MoveBackTick then sets the actual speed.
        rb.AddForce((player.position - transform.position).normalized);
        ball.CheckVelocity();
    }

    private void StopMoveBackToPlayer()
    {
        // The guard makes repeated calls harmless, since kicks, stops, collisions, interruptions
        // and Update may all try to end the return.
        if (!moveBackToPlayer) { return; }

        CancelInvoke(nameof(MoveBackTick));

        rb.gravityScale = initGravity;
        tickCounter = 0;
        moveBackToPlayer = false;
        aimLine.gameObject.SetActive(false);
        _soundController.StopReturnLoopSound();
    }

    public void CancleStuck()
    {
        if (!isStuck) { return; }

        isStuck = false;
        // Cancels the pending timed release so the freed axe is not pulled back later.
        CancelInvoke(nameof(MoveBackToPlayer));
        ballAnimator.SetTrigger("AxeNoDMG");
        checkInterruptionsCollider.enabled = false;
        rb.gravityScale = initGravity;

        tickCounter = 0;
        moveBackToPlayer = false;
        aimLine.gameObject.SetActive(false);
        hitWall = null;
        _soundController.StopReturnLoopSound();
    }

    private void MoveBackTick()
    {
        Vector2 dirToPlayer = player.position - transform.position;
        dirToPlayer.Normalize();

        float dot = Vector2.Dot(rb.velocity.normalized, dirToPlayer);

        SetLinePositions();        

        // The velocity is redirected only while already heading within 90 degrees of the player; a
        // dot of zero or less, including zero velocity whose normalized form is zero, leaves the
        // tick's motion unchanged.
        if (dot > 0)
        {
            rb.velocity = dirToPlayer * moveBackSpeed;
        }

        tickCounter++;
        if (tickCounter > ticks)
        {
            CancelInvoke(nameof(MoveBackTick));
        }
    }

    private void OnDestroy()
    {
        // Removes the named handlers added in Start.
        ball.BallStopped -= OnBallStopped;
        ball.Kicked -= OnBallKicked;
        ball.EnemyHit -= OnEnemyHit;
        ball.EnterDmgMode -= OnEnterDMGMode;
        ball.LeaveDmgMode -= OnExitDMGMode;
    }
}

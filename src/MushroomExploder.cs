/*
 * Runs a jumping enemy as a small state machine: wait on the ground, anticipate, jump, fall, land,
 * then wait again. Update polls the ground check and the wall rays each frame and moves between
 * states. The JumpAfterDelay coroutine does the timed part of each hop, and Jump applies the
 * impulse. jumpCoroutine blocks a new hop until the previous coroutine has finished its reset
 * delay. Stun and rage hooks change this shared state: stun stops every coroutine, and rage scales
 * the jump tuning.
 */
using UnityEngine;

public class MushroomExploder : Enemy
{
    /// <summary>
    /// The Update switch only acts on Wait, Jump and Fall, so Anticipate and Stunned hold the enemy
    /// until a coroutine or StunEnd sets another state.
    /// </summary>
    [SerializeField] private MushroomState state = MushroomState.Wait;

    [Header("Jump Settings")]
    [SerializeField] private float jumpForce = 10f;
    [SerializeField] private float horizontalSpeed = 3;
    [SerializeField] private float waitTime = 2;
    [SerializeField]private float resetRoutineTime = 1f;
    public Vector2 jumpDirection = new (1, 0);

    [Header("Wall Detection")]
    [SerializeField] private LayerMask wallLayer;
    [SerializeField] private float wallRayLength = 1f;
    [SerializeField] private Vector2 rayLeftOffset;
    [SerializeField] private Vector2 rayRightOffset;
    private bool isLeftWall = false;
    private bool isRightWall = false;

    [Header("References")]
    [SerializeField] private ParticleSystem landVFX;
    Rigidbody2D rb;
    GroundCheck groundCheck;
    private Animator anim;
    [SerializeField] GameObject Cloud;

    [Header("RageMode")]
    [SerializeField] private float waitTimeMultiply = 0.5f;
    [SerializeField] private float jumpForceMultiply = 1.5f;
    [SerializeField] private float horizontalSpeedMultiply = 1.5f;

    /// <summary>
    /// Holds the running hop routine, or null. The Wait branch starts a new hop only when this is
    /// null.
    /// </summary>
    Coroutine jumpCoroutine = null;

    [Header("Sound")]
    [SerializeField] private FMODMushroomExloderSoundController _soundController;

    private void Start()
    {
        Init();
        rb = GetComponent<Rigidbody2D>();
        anim = GetComponentInChildren<Animator>();
        groundCheck = GetComponent<GroundCheck>();
        // Starts the first hop directly. Setting Anticipate inside the coroutine keeps the Wait
        // branch from starting a second one.
        StartCoroutine(JumpAfterDelay());
        // The int overload of Random.Range excludes its upper bound, so it returns 0 or 1, and
        // each direction has an even chance.
        jumpDirection = Random.Range(0,2) >= 1 ? Vector2.left : Vector2.right;

        if (_soundController == null)
        {
           _soundController = GetComponent<FMODMushroomExloderSoundController>();
        }
    }

    private System.Collections.IEnumerator JumpAfterDelay()
    {
        state = MushroomState.Anticipate;
        yield return new WaitForSeconds(waitTime);
        anim.SetBool("IsStartJump", true);
        // The jump comes 0.36 s after the start-jump animation flag. Over a whole hop that is
        // waitTime + 0.36 s, or 2.36 s with the defaults.
        yield return new WaitForSeconds(0.36f);
        anim.SetBool("IsJump", true);
        Jump(); 
        yield return new WaitForSeconds(resetRoutineTime);
        // The coroutine is only cleared after resetRoutineTime, so a landing within that time
        // stays in Wait until a later frame finds it null.
        jumpCoroutine = null;
        anim.SetBool("IsJump", false);
        anim.SetBool("IsStartJump", false);

    }

    private void Jump()
    {
        _soundController.PlayJumpSound();
        state = MushroomState.Jump;
        // Clearing the velocity first makes every hop launch the same way, whatever motion was
        // left over.
        rb.velocity = Vector2.zero;
        // With jumpDirection left, horizontalSpeed 3 and jumpForce 10, the impulse is (-3, 10).
        rb.AddForce(jumpDirection * horizontalSpeed + Vector2.up * jumpForce, ForceMode2D.Impulse);
    }

    private enum MushroomState
    {
        Jump,
        Wait,
        Anticipate,
        Fall,
        Stunned
    }

    private void Update()
    {
        groundCheck.Check();
        CheckWallsSetDirection();
        anim.SetBool("IsGrounded", groundCheck.IsGrounded);

        switch (state)
        {
            case MushroomState.Wait:
                if (groundCheck.IsGrounded && jumpCoroutine == null)
                {
                    // Multiplying component-wise by (0, 1) keeps vertical speed and removes
                    // sliding: (3, -1) becomes (0, -1).
                    rb.velocity = rb.velocity * Vector2.up;
                    jumpCoroutine = StartCoroutine(JumpAfterDelay());
                }
                break;
            case MushroomState.Jump:
                // A negative y velocity marks the top of the arc, where the hop counts as falling.
                if (rb.velocity.y < 0)
                {
                    state = MushroomState.Fall;
                }
                break;
            case MushroomState.Fall:
                if (groundCheck.IsGrounded)
                {
                    landVFX.Play();
                    _soundController.PlayLandSound();
                    state = MushroomState.Wait;
                }
                break;
        }
    }

    /// <summary>
    /// Casts one ray left and one ray right from offset origins. The direction changes only when
    /// exactly one side hits a wall, so with walls on both sides or none the current direction
    /// stays.
    /// </summary>
    private void CheckWallsSetDirection()
    {
        RaycastHit2D hitLeft = Physics2D.Raycast((Vector2)transform.position+rayLeftOffset, Vector2.left, wallRayLength, wallLayer);
        RaycastHit2D hitRight = Physics2D.Raycast((Vector2)transform.position+rayRightOffset, Vector2.right, wallRayLength, wallLayer);

        isLeftWall = hitLeft.collider != null;
        isRightWall = hitRight.collider != null;

        if (isLeftWall && !isRightWall)
        {
            jumpDirection = Vector2.right;
            // The sprite is flipped when heading right and unflipped when heading left.
            GetComponentInChildren<SpriteRenderer>().flipX=true;
        }
        else if (!isLeftWall && isRightWall)
        { 
            jumpDirection = Vector2.left;
            GetComponentInChildren<SpriteRenderer>().flipX=false;
        }
    }

    public void SpawnCloud()
    {
        Instantiate(Cloud, transform.position, transform.rotation);
    }

    protected override void StunStart()
    {
        state = MushroomState.Stunned;
        anim.speed = 0;
        // Stopping every coroutine cancels a hop partway through. Clearing the handle lets the
        // Wait branch start a new hop once StunEnd has run.
        StopAllCoroutines();
        jumpCoroutine=null;
    }

    protected override void StunEnd()
    {
        state = MushroomState.Wait;
        anim.speed = 1;
    }

    protected override void RageModeStart()
    {
        // These are multiplied in place each time rage starts, so with the defaults waitTime goes
        // from 2 to 1 and jumpForce from 10 to 15.
        waitTime *= waitTimeMultiply;
        jumpForce*=jumpForceMultiply;
        horizontalSpeed*=horizontalSpeedMultiply;
    }

    void OnDrawGizmos()
    {
        DrawRaycastGizmo((Vector2)transform.position + rayLeftOffset, Vector2.left, wallRayLength, Color.cyan);
        DrawRaycastGizmo((Vector2)transform.position + rayRightOffset, Vector2.right, wallRayLength, Color.blue);
    }

    
    void DrawRaycastGizmo(Vector2 origin, Vector2 direction, float length, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawRay(origin, direction * length);
    }

    protected override void ApplyIndividualDifficultyScales()
    {
    }
}

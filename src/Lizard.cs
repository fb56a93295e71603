/*
 * A ground enemy built on slope walking: every 0.3 s CheckRanges sets chase, stop and attack flags
 * from the player's distance, and each physics step picks one motion (frozen when stunned, pushed
 * down while turning, chasing, walking or idle) and then runs Attack. Flip becomes a timed
 * coroutine that animates head and body, calls the base flip midway and swings the tail back. Rage
 * mode tints every child sprite and scales movement and animation speed.
 */
using DG.Tweening;
using System.Collections;
using Unity.VisualScripting;
using UnityEngine;

public class Lizard : SlopeWalkFalling
{
    [Header("Chase")]
    [SerializeField] private float chaseRadius = default;
    [SerializeField] private float stopDistance = 0.5f;
    [SerializeField] private float turnWaitDelay = 0.2f;
    bool isChasing;
    bool isInStopDistance = false;

    [Header("Attack")]
    [SerializeField] private float attackRadius = default;
    [SerializeField] private GameObject fire;
    bool isAttacking;

    [Header("Animation")]
    [SerializeField] Animator headAnim;
    [Header("Animation")]
    [SerializeField] Animator bodyAnim;
    WaitForSeconds turnWait;
    const string IS_TURN = "IsTurning";
    const string IS_WALKING = "IsWalking";
    const string IS_MOUTH_OPEN = "IsOpenMouth";

    Vector3 headStartPos;
    [Header("Head")]
    [SerializeField] Vector3 headTurnPos = new Vector3(0.2498f, -0.1281f, 0);
    Transform head;
    [Header("Tail")]
    [SerializeField] Transform tail;
    [Header("Tail")]
    [SerializeField] Transform tailEnd;
    [SerializeField] private float tailTurnDuration = 0.5f;
    [SerializeField] private float tailEndDelay = 0.2f;

    [Header("Ragemode")]
    [SerializeField]private float rageSpeedMultiplier;
    [SerializeField] private float rageRangeMultiplier;

    Transform player;
    bool isTurning;
    bool isStunned;


    protected override void Start()
    {
        base.Start();
        player = PlayerBehaviour.Instance.transform;
        head = headAnim.transform;
        headStartPos=head.localPosition;
        turnWait = new WaitForSeconds(turnWaitDelay);
        bodyAnim.SetBool(IS_WALKING, true);
        fire.SetActive(false);

        // Ranges are first checked after 1 s, then every 0.3 s rather than every physics step.
        InvokeRepeating(nameof(CheckRanges), 1, 0.3f);
    }

    protected override void FixedUpdate() 
    {
        // A stunned lizard skips ray updates, movement and Attack, holding the body still.
        if (isStunned)
        {
            if (rb.velocity != Vector2.zero)
            {
                rb.velocity = Vector2.zero;
            }
            return;
        }

		bottom.UpdateRay();
		right.UpdateRay();

        if (isTurning)
        {
            // While turning, only the push along its own down axis is applied, with no walking.
            rb.velocity = -transform.up * gravity;

        } else if (isChasing)
        {
            Chase();
        } else if (isWalking)
        {
            Move();
            Rotate();
        } else 
        {
            rb.velocity = -transform.up * gravity;
        }
        Attack();
    }

    public override void Flip() 
    {
        // The coroutine clears isTurning at its end, so Flip calls from Chase during a turn are
        // ignored.
        if (isTurning) return;

		isTurning = true;
		StartCoroutine(StartTurnAround());
    }

	/// <summary>
	/// Three waits of turnWaitDelay with the base flip after the second, then the tail tween; with
	/// defaults that is 0.6 s plus 0.7 s, about 1.3 s before walking resumes.
	/// </summary>
	IEnumerator StartTurnAround()
	{
        isWalking = false;
        bodyAnim.SetBool(IS_WALKING, false);
        headAnim.SetBool(IS_MOUTH_OPEN, true);
        RotateHead((transform.up + transform.right).normalized);
		yield return turnWait;

		bodyAnim.SetBool(IS_TURN, true);
        head.localPosition=headTurnPos;
        RotateHead((transform.localScale.x > 0) ? transform.up : -transform.up);

		yield return turnWait;
		base.Flip();

		yield return turnWait;
        bodyAnim.SetBool(IS_TURN, false);
        bodyAnim.SetBool(IS_WALKING, true);
		headAnim.SetBool(IS_MOUTH_OPEN, false);
        head.localPosition=headStartPos;
        RotateHead(transform.right);

        FlipTail();

        var seq = DOTween.Sequence();
        // FlipTail set both tail parts to x scale -1, so these tweens swing them back to 1, the
        // tail end starting tailEndDelay later.
        seq.Append(tail.DOScaleX(1,tailTurnDuration));
        seq.Insert(tailEndDelay,tailEnd.DOScaleX(1,tailTurnDuration));

        yield return seq.WaitForCompletion();

        isWalking=true;
        isTurning = false;
	}

	private void CheckRanges()
	{
        float distance=Vector2.Distance(transform.position,player.position);
        isChasing = distance < chaseRadius;
        // Stop distance compares only x: a player 0.2 units to the side but 4 units up still
        // counts as within 0.5.
        isInStopDistance = Mathf.Abs(transform.position.x - player.position.x) < stopDistance;
        isAttacking = distance < attackRadius;
        // Walking is switched back on only when no flag is set and no turn is running.
        if (!isChasing && !isInStopDistance && !isAttacking && !isTurning)
        {
            isWalking = true;
            bodyAnim.SetBool(IS_WALKING, true);
		}
	}

    void Chase() 
    {
        if (isInStopDistance)
        {
            isWalking = false;
			bodyAnim.SetBool(IS_WALKING, false);
			rb.velocity=-transform.up*gravity;
        } else
        {
            isWalking= true;
			bodyAnim.SetBool(IS_WALKING, true);
			Move();
            float scaleX = transform.localScale.x;
            float playerX = player.position.x;
            float myX = transform.position.x;
            // Negative x scale means facing left, so a player on the other side triggers a turn.
            if (scaleX < 0 && playerX > myX)
            {
                Flip();
            } else if (scaleX > 0 && playerX < myX)
            {
                Flip();
            }
		}
    }

    void Attack() 
    {
		if (isTurning) return;
		if (isAttacking)
        {
            fire.SetActive(true);
            headAnim.SetBool(IS_MOUTH_OPEN, true);
            // When facing left the vector is negated to match the mirrored head.
            RotateHead(base.transform.localScale.x > 0 ? player.position-head.position : head.position -player.position);

		} else {
            fire.SetActive(false);
            headAnim.SetBool(IS_MOUTH_OPEN, false);
            RotateHead(transform.right);
		}

    }

    void RotateHead(Vector2 direction) 
    {
        // Sets the head's world z rotation to the signed angle from the body's right axis to
        // direction.
        float angle = Vector2.SignedAngle(transform.right, direction);
        head.rotation = Quaternion.Euler(0, 0, angle);
    }

    void FlipTail() 
    {
        Vector3 scale = transform.localScale;
        // Keeps the body's y and z scale but forces x to -1 on both tail parts.
        scale.x = -1;
        tail.localScale = scale;
        tailEnd.localScale = scale;
    }

    protected override void RageModeStart()
    {
        // Each child renderer's material instance gets the colour ramp keyword enabled before the
        // blend is set.
        foreach (var sr in GetComponentsInChildren<SpriteRenderer>())
        {
            Material mat = sr.material;
            if (mat != null)
            {
                mat.EnableKeyword("COLORRAMP_ON");
                mat.SetFloat("_ColorRampBlend", 0.3f);
            }
            else
            {
                Debug.LogError("EnterRageMode: No Material found!");
            }
        }
        moveSpeed *= rageSpeedMultiplier;
        rotMoveSpeed *= rageSpeedMultiplier;
        rotSpeed *= rageSpeedMultiplier;
        bodyAnim.speed *= rageSpeedMultiplier;
    }
    
    protected override void ApplyIndividualDifficultyScales()
    {
        base.ApplyIndividualDifficultyScales();
        
    }

    protected override void StunStart()
    {
        base.StunStart();
        isStunned = true;
        bodyAnim.SetBool(IS_WALKING, false);
        headAnim.SetBool(IS_MOUTH_OPEN, false);
        fire.SetActive(false);
    }

    protected override void StunEnd()
    {
        base.StunEnd();
        isStunned = false;
    }
}

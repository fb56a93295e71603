/*
 * Teleports balls that have come to rest away from the player to a spot beside the player. Start
 * derives the rest speed from the velocity stat, removes the player's pulling chip, copies the
 * stage's balls and nulls excluded names. Each frame, a resting, gravity-affected, enabled ball
 * that is far enough away starts one coroutine for its index. After checkTime the coroutine tests
 * again and teleports the ball if it is still resting. isChecking, indexed like ballInstances,
 * stops a second wait from starting for the same ball.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity; // FMOD namespace must be added to access stuff like RuntimeManager
using UnityEngine;

public class BallsToPlayerTP : CharChip
{
    [SerializeField] private float sqrMinDistance = 2f;
    [SerializeField] private float sqrMinVelocity = 0.5f;
    [SerializeField] private float checkTime = 2f;
    [SerializeField] private float castDistance = 1.5f;
    [SerializeField] private float ballOffset = 1f;
    [SerializeField] private Ball[] ballInstances;
    [SerializeField] private LayerMask levelElementsLayer;

    private string[] excludedBalls = { "Wrapper", "Bolt" };
    private bool[] isChecking;
    private int ballListCount;
    [SerializeField] private ParticleSystem teleportOut;
    [SerializeField] private ParticleSystem teleportIn;

    [field: Header("Sounds")]
    [SerializeField] private EventReference _teleportInSound;
    [SerializeField] private EventReference _teleportOutSound;

    private void Start()
    {
        //override velocity of BallsToPlayer, as its activation would disable the TP from activating
        int velocityStatIndex = StatNames.IndexOf("velocity");
        if (velocityStatIndex >= 0)
        {
            // The stat is scaled down by 10 and squared to compare with sqrMagnitude; a stat of 5
            // gives speed 0.5, so sqrMinVelocity becomes 0.25.
            float velocityBaseValue = this.StatValues[velocityStatIndex] / 10f;
            sqrMinVelocity = velocityBaseValue * velocityBaseValue;
        }
        // Destroys the whole GameObject of the first BallsToPlayer found under the player, not
        // just the component.
        Destroy(_player.GetComponentInChildren<BallsToPlayer>().gameObject);

        ballInstances = AbstractStageController.Instance.GetBallInstances().Clone() as Ball[];
        ExcludeSpecificBalls();

        // The count is fixed here, and isChecking is sized to match, so index i in both arrays
        // refers to the same ball for the rest of the run.
        ballListCount = ballInstances.Length;
        isChecking = new bool[ballListCount];
    }

    void Update()
    {
        CheckBallSpeed();
    }

    private void ExcludeSpecificBalls()
    {
        for (int i = ballInstances.Length; i > 0; i--)
        {
            foreach (var Name in excludedBalls)
            {
                if (ballInstances[i - 1].gameObject.name.Contains(Name))
                {
                    ballInstances[i - 1] = null;
                    break;
                }
            }
        }
    }

    private void CheckBallSpeed()
    {
        for (int i = 0; i < ballListCount; i++)
        {
            if (ballInstances[i] == null)
            {
                continue;
            }
            Ball ball = ballInstances[i];
            Rigidbody2D rb = ball.GetComponentInChildren<Rigidbody2D>();

            // Balls with zero gravity scale, kinematic bodies or a disabled Ball component are
            // ignored, both here and again after the wait.
            if (rb.gravityScale == 0 || rb.isKinematic || !ball.enabled) { continue; }

            float distance = (_player.transform.position - ball.transform.position).sqrMagnitude;

            // With the default sqrMinDistance of 2, a ball must be more than about 1.41 units from
            // the player to count.
            if (rb.velocity.sqrMagnitude < sqrMinVelocity && sqrMinDistance < distance && isChecking[i] == false)
            {
                StartCoroutine(CheckAgainAfterTime(ball, rb, i));
            }
        }
    }
    private IEnumerator CheckAgainAfterTime(Ball ball, Rigidbody2D rb, int index)
    {
        // Set before yielding so that later frames do not start another wait for this index; every
        // exit path clears it again.
        isChecking[index] = true;
        yield return new WaitForSeconds(checkTime);

        if (rb.gravityScale == 0 || rb.isKinematic || !ball.enabled) 
        {
            isChecking[index] = false;
            yield break; 
        }
        

        float distance = (_player.transform.position - ball.transform.position).sqrMagnitude;

        if (rb.velocity.sqrMagnitude < sqrMinVelocity && sqrMinDistance < distance)
        {
            // Uses -right of this transform when the player's sprite is flipped, otherwise right.
            Vector2 direction = _player.AnimationHandler.Renderer.flipX ? -transform.right : transform.right;
            TeleportBall(ball, direction);
        }

        isChecking[index] = false;
    }

    private void TeleportBall(Ball ball, Vector2 direction)
    {
        // If level geometry lies within castDistance on both sides, the ball stays where it is. If
        // only the chosen side is blocked, the opposite side is used.
        if (CheckForWall(direction) && CheckForWall(-direction))
        {
            return;
        }

        if (CheckForWall(direction))
        {
            direction = -direction;
        }

        teleportOut.transform.position = ball.transform.position;
        teleportOut.Play();
        RuntimeManager.PlayOneShot(_teleportOutSound, teleportOut.transform.position);

        // Velocity is zeroed before the move, so the ball appears at rest ballOffset units from
        // the player.
        ball.SetVelocity(Vector2.zero);
        Vector3 Offset = new Vector3(direction.x, direction.y, 0) * ballOffset;
        ball.transform.position = _player.transform.position + Offset;

        teleportIn.transform.position = ball.transform.position;
        teleportIn.Play();
        RuntimeManager.PlayOneShot(_teleportInSound, teleportIn.transform.position);
    }

    private bool CheckForWall(Vector2 direction)
    {
        // The ray starts at the player's position, not this chip's, and only hits colliders in the
        // level layer mask.
        RaycastHit2D hit = Physics2D.Raycast(_player.transform.position, direction, castDistance, levelElementsLayer);

        if (hit.collider != null)
        {
            return true;
        }

        return false;
    }
}

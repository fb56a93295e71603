/*
 * Teleports a ball between two linked portals. Each entry callback plays the enter sound, moves
 * the ball's rigidbody to the opposite portal, plays that side's burst and the exit sound, and
 * then starts a coroutine. The coroutine switches off the exit portal's collider for 0.4 seconds.
 * The two entry methods mirror each other with the sides swapped.
 */
using System.Collections;
using System.Collections.Generic;
using FMOD;
using FMODUnity;
using UnityEngine;

public class BallPortalPair : MonoBehaviour
{
    [SerializeField] Collider2D portalColL;
    [SerializeField] Collider2D portalColR;

    [SerializeField] Transform portalPosL;
    [SerializeField] Transform portalPosR;

    [SerializeField] ParticleSystem burstL;
    [SerializeField] ParticleSystem burstR;

    [SerializeField] private EventReference _ballEnter;
    [SerializeField] private EventReference _ballExit;

    public void EnteredPortalL(Collider2D collision)
    {
        if (collision.TryGetComponent(out Ball ball))
        {
            // Balls with a gravity scale of zero are skipped; only balls with a non-zero scale
            // teleport.
            if (ball.RBody.gravityScale != 0)
            {
                RuntimeManager.PlayOneShot(_ballEnter, portalPosL.position);
                // MovePosition moves the rigidbody to the right portal during the next physics
                // step instead of setting the transform directly.
                ball.RBody.MovePosition(portalPosR.transform.position);

                burstR.Play();
                // The velocity is passed back with the same components, so the ball leaves with
                // the direction and speed it had on entry.
                ball.SetVelocity(new Vector2(ball.RBody.velocity.x, ball.RBody.velocity.y));
                RuntimeManager.PlayOneShot(_ballExit, portalPosR.position);
                // false selects the right collider, which is the exit side here, so the arriving
                // ball cannot trigger it again for 0.4 seconds.
                StartCoroutine(WaitThenEnable(false));
            }
        }
    }
    public void EnteredPortalR(Collider2D collision)
    {
        if (collision.TryGetComponent(out Ball ball))
        {
            if (ball.RBody.gravityScale != 0)
            {
                RuntimeManager.PlayOneShot(_ballEnter, portalPosR.position);
                ball.RBody.MovePosition(portalPosL.transform.position);
                burstL.Play();
                ball.SetVelocity(new Vector2(ball.RBody.velocity.x, ball.RBody.velocity.y));
                RuntimeManager.PlayOneShot(_ballExit, portalPosL.position);
                // true selects the left collider, which is the exit side for this direction.
                StartCoroutine(WaitThenEnable(true));
            }
        }
    }


    /// <summary>
    /// Disables the chosen collider, waits 0.4 seconds of scaled time and then enables it again;
    /// true means the left side and false the right.
    /// </summary>
    IEnumerator WaitThenEnable(bool left)
    {
        if (left)
        {
            portalColL.enabled = false;
            yield return new WaitForSeconds(0.4f);
            portalColL.enabled = true;
        }
        else
        {
            portalColR.enabled = false;
            yield return new WaitForSeconds(0.4f);
            portalColR.enabled = true;
        }
    }
}

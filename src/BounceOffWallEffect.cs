/*
 * Whenever the ball hits a level element in damage mode, turns its velocity toward the player and
 * cuts the speed to 90 percent, so a speed of 20 becomes 18.
 */
using UnityEngine;

public class BounceOffWallEffect : BallChip
{
    private Vector2 bestVectorToPlayer;
    private Vector2 hitPos;

    public override void Setup()
    {

    }

    public override void ActionBind()
    {
        MyBall.LevelElementHit += OnWallHit;
    }

    public override void ActionUnBind()
    {
        MyBall.LevelElementHit -= OnWallHit;
    }

    private void Bounce()
    {
        bestVectorToPlayer = Vector2.zero;
        // The direction runs from the ball to the player's position at the moment of the hit.
        bestVectorToPlayer = PlayerBehaviour.Instance.transform.position - transform.position;
        MyBall.RBody.velocity = bestVectorToPlayer.normalized * MyBall.RBody.velocity.magnitude * 0.9f;
    }

    private void OnWallHit(Collision2D col)
    {
        hitPos = transform.position;
        Bounce();
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(hitPos, hitPos + bestVectorToPlayer);
    }
}

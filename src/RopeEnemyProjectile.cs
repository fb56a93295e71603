/*
 * Passes a player hit back to the RopeEnemy that fired the projectile, which RopeEnemy.Shoot sets
 * up after spawning it.
 */
using UnityEngine;

public class RopeEnemyProjectile : MonoBehaviour
{
    [HideInInspector] public RopeEnemy ropeEnemy;
    public void PlayerHit()
    {
        ropeEnemy.StickPlayerToGround();
    }
}

/*
 * On each enemy hit, the ball first speeds up through AccelerateSpeed(0.8f), then deals its
 * possibly critical damage to that Health.
 */
using UnityEngine;

public class NormalBallDmg : MonoBehaviour {
    [SerializeField] private Ball ball;

    private void Awake() {
        ball.EnemyHit += DoDmg;
    }

    private void DoDmg(Health health) {
        ball.AccelerateSpeed(0.8f);
        health.DecreaseHealth(ball.CalculateCritDamage(out var isCrit), isCrit, true);
    }

    private void OnDestroy() {
        ball.EnemyHit -= DoDmg;
    }
}

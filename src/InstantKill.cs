/*
 * Has a chance to kill an enemy outright on a hit. This happens only when the enemy is exactly a
 * MonsterHealth and it is the only MonsterHealth left in the scene. Setup detaches the chip's
 * children and reads the "chance" stat.
 */
using UnityEngine;

public class InstantKill : BallChip
{
    public int killChance;

    [SerializeField]
    private ParticleSystem particleSystem;

    public override void Setup()
    {
        // Children, such as the particle system, no longer move with this chip's transform.
        transform.DetachChildren();

        int v = StatNames.IndexOf("chance");
        if (v >= 0) killChance = StatValues[v];
    }

    public override void ActionBind()
    {
        MyBall.EnemyHit += OnEnemyHit;
    }

    public override void ActionUnBind()
    {
        MyBall.EnemyHit -= OnEnemyHit;
    }

    private void OnEnemyHit(Health health)
    {
        // GetType equality excludes subclasses of MonsterHealth. Random.Range(0, 100) gives 0 to
        // 99, so killChance 10 passes on 11 of 100 values.
        if (health.GetType() == typeof(MonsterHealth) && FindObjectsOfType<MonsterHealth>().Length <= 1
            && Random.Range(0, 100) <= killChance)
        {
            particleSystem.transform.position = MyBall.transform.position;
            particleSystem.Play();
            health.Die();
        }
    }
}

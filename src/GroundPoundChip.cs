/*
 * Slams the ball downward when, in damage mode, it hits a level element whose first contact normal
 * points down. The next level hit bounces it up at a random angle. Enemy hits during the slam deal
 * extra "damage" stat damage. Flags track damage mode and whether a slam is in progress, and the
 * ball's events update them.
 */
using UnityEngine;

/// <summary>
/// Chip to smash the enemies on the ground
/// </summary>
public class GroundPoundChip : BallChip
{
    [SerializeField]
    private ParticleSystem particleSystem;

    [SerializeField]
    private int _power = 500;

    [SerializeField]
    private float _afterPoundSpeed = 5;

    private int additionalDMG;
    private Vector2 _wallNormal;
    private bool _dmgMode;
    private bool _active;

    public override void Setup()
    {
        if (MyBall.GetComponentInChildren<WallCanon>() != null)
        {
            Debug.LogWarning("GroundPoundChip doesn't work on WallCanonBall! It get's simply deleted now.");
            // Destroy takes effect at the end of the frame, so the stat read below still runs.
            Destroy(gameObject);
        }
        int v = StatNames.IndexOf("damage");
        if (v >= 0) additionalDMG = StatValues[v];
    }

    public override void ActionBind()
    {
        MyBall.LevelElementHit += OnLevelElementsHit;
        MyBall.EnemyHit += OnEnemyHit;
        MyBall.EnterDmgMode += OnDamageModeStart;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind()
    {
        MyBall.LevelElementHit -= OnLevelElementsHit;
        MyBall.EnemyHit -= OnEnemyHit;
        MyBall.EnterDmgMode -= OnDamageModeStart;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }

    private void OnLevelElementsHit(Collision2D collision)
    {
        if (!_active && _dmgMode)
        {
            // Only the first contact point is checked.
            _wallNormal = collision.contacts[0].normal;

            if (_wallNormal.y < 0)
            {
                var rb = MyBall.RBody;
                // Setting the velocity to (0, -1) first means the force is added to a small
                // downward motion instead of the previous one. It also makes the particle
                // direction below straight up.
                rb.velocity = new Vector2(0, -1);
                rb.AddForce(Vector2.down * _power);
                MyBall.CheckVelocity();

                Effector.Instance.CamShake(0.15f, 6, 6);
                _active = true;
                BoostParticle(rb.velocity);
            }
        }
        else if (_active)
        {
            // Any level hit during a slam ends it, whether or not the ball is still in damage
            // mode. The direction (x, 1) with x from -1 to 1 gives a speed from 5 to about 7.07 at
            // the default of 5.
            MyBall.SetVelocity(new Vector2(Random.Range(-1f, 1f), 1) * _afterPoundSpeed);
            _active = false;
        }
    }

    void BoostParticle(Vector3 velocity)
    {
        // The particle system's up axis points against the ball's motion.
        particleSystem.transform.up = -velocity;
        particleSystem.Play();
    }

    private void OnEnemyHit(Health h)
    {
        if (_active)
        {
            h.DecreaseHealth(additionalDMG, true);
        }
    }

    private void OnDamageModeStart()
    {
        _dmgMode = true;
    }

    private void OnDamageModeEnd()
    {
        _dmgMode = false;
    }
}

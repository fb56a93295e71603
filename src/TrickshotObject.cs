/*
 * Ball add-on that becomes active when its ball is hit in mid-air. On an enemy hit that leaves the
 * enemy dead, it rolls for a coin drop. Any enemy hit, or the ball leaving damage mode,
 * deactivates it. Setup starts it inactive, and the bind methods attach and detach the ball
 * events.
 */
using UnityEngine;

public class TrickshotObject : BallChip
{
    private Ball _ball;
    private DropManager _dropManager;

    private bool _active;

    public float _dropChancePercent = 50f;

    private void Awake()
    {
        _ball = GetComponentInParent<Ball>();
        _dropManager = DropManager.Instance;
    }
    /// <summary>
    /// Each reactivation arms it for one enemy hit.
    /// </summary>
    private void OnEnable()
    {
        _active = true;
    }

    private void ExitDmgMode()
    {
        _active = false;
        gameObject.SetActive(false);
    }
    private void HitEnemy(Health h)
    {
        if(_active)
        {
            if(!h.IsAlive)
            {
                // Produces 0 to 99, so a chance of 50 drops on rolls 0 to 49, which is 50%.
                int i = Random.Range(0, 100);
                if(_dropChancePercent > i)         
                {
                    _dropManager.CoinDrop(gameObject.transform.position,1);
                    Debug.Log("DROP");
                }
                else
                {
                    Debug.Log("No DROP");
                }

            }

            // Disarms after the first enemy hit, whether or not the enemy died.
            _active = false;
            gameObject.SetActive(false);
        }
    }
    private void OnDestroy()
    {
        _ball.LeaveDmgMode -= ExitDmgMode;
        _ball.EnemyHit -= HitEnemy;
    }

    public override void Setup()
    {
        gameObject.SetActive(false);
    }

    public override void ActionBind()
    {
        _ball.LeaveDmgMode += ExitDmgMode;
        _ball.EnemyHit += HitEnemy;
    }

    public override void ActionUnBind()
    {
        _ball.LeaveDmgMode -= ExitDmgMode;
        _ball.EnemyHit -= HitEnemy;
    }
}

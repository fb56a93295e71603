/*
 * Speeds the ball up on level element hits, for at most TriggerCount hits after each exit from
 * damage mode, and plays a trail particle on every hit.
 */
using UnityEngine;

public class WallSpeedUp : BallChip
{
    [Header("Effect Settings")]
    [SerializeField] private float SpeedUpPercent;
    [SerializeField] private int TriggerCount;

    [SerializeField] ParticleSystem particleSystem;

    private int counter;
    private bool active;

    public override void Setup()
    {
        int index = StatNames.IndexOf("amount");
        if (index >= 0)
        {
            // The amount stat is a percentage, so 20 gives a factor of 1.2 for AccelerateSpeed.
            SpeedUpPercent = 1 + StatValues[index] / 100f;
        }

        index = StatNames.IndexOf("count");
        if (index >= 0)
        {
            TriggerCount = StatValues[index];
        }
    }

    public override void ActionBind()
    {
        MyBall.LevelElementHit += OnLevelElementsHit;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind()
    {
        MyBall.LevelElementHit -= OnLevelElementsHit;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }

    private void OnLevelElementsHit(Collision2D collision)
    {
        // active starts false, so nothing accelerates until damage mode has been left once; after
        // that, TriggerCount hits (for example 2) each accelerate.
        if (active)
        {
            MyBall.AccelerateSpeed(SpeedUpPercent);

            counter++;
            if (counter >= TriggerCount) { active = false; }
        }

        SpeedParticle();
    }

    private void SpeedParticle()
    {
        Rigidbody2D rb = MyBall.RBody;

        // The particle points opposite the direction of travel.
        particleSystem.transform.up = -rb.velocity;
        particleSystem.Play();
    }

    private void OnDamageModeEnd()
    {
        active = true;
        counter = 0;
    }
}

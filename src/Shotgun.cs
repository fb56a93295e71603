/*
 * Counts kicks and fires ShotgunDmg on every kickAmount-th kick, aimed along the line from the
 * player through the ball; a spark shows on the kick before it fires.
 */
using DG.Tweening;
using UnityEngine;

public class Shotgun : BallChip
{
    [SerializeField] private int kickAmount = 3;
    [SerializeField] private int damage = 20;
    [SerializeField] private ShotgunDmg shotgunDmg;

    [SerializeField] private GameObject sparkObject;
    [SerializeField] private FMODShotgunBallChipSoundController _soundController;
    private int kickCount;

    public override void Setup()
    {
        int index = StatNames.IndexOf("damage");
        if (index >= 0)
        {
            // The damage stat replaces the serialized default when present.
            damage = StatValues[index];
        }
    }

    public override void ActionBind()
    {
        MyBall.Kicked += HandleKick;
    }

    public override void ActionUnBind()
    {
        MyBall.Kicked -= HandleKick;
    }

    private void HandleKick()
    {
        kickCount++;
        _soundController.PlayShotgunKickSound(kickCount);
        
        // With kickAmount 3, kick 2 shows the spark, and kick 3 fires, resets the count and hides
        // the spark.
        if(kickCount == kickAmount - 1)
        {
            sparkObject.SetActive(true);
        }
        if (kickCount >= kickAmount)
        {
            SpawnShotgunDamage();
            kickCount = 0;
            sparkObject.SetActive(false);
        }
    }

    private void SpawnShotgunDamage()
    {
        shotgunDmg.transform.right = transform.position - PlayerBehaviour.Instance.transform.position;
        shotgunDmg.StartDamage(damage);
    }
}

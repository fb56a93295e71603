/*
 * Adds a wall-hit animation trigger on each flip to a slope-walking enemy, plus speed scaling for
 * rage mode and difficulty.
 */
using UnityEngine;

public class WalkBug : SlopeWalkFalling
{
    [SerializeField] private Animator anim;

    private string TRIGGER_HITWALL = "Hit Wall";

    [Header("RageMode")]
    [SerializeField] private float speedMultiply = 1.4f;

    protected override void Start()
    {
        base.Start();
        // Walking begins as soon as the base setup has run.
        isWalking = true;
    }
    public override void Flip()
    {
        base.Flip();

        anim.SetTrigger(TRIGGER_HITWALL);
    }

    protected override void RageModeStart()
    {
        moveSpeed *= speedMultiply;
        rotMoveSpeed *= speedMultiply;
        rotSpeed *= speedMultiply;
        anim.speed *= speedMultiply;
    }
    protected override void ApplyIndividualDifficultyScales()
    {
        // The percentage is twice AttackCooldownScale. Scale 10 gives 1 + 20/100 = 1.2, so
        // movement and animation run 20% faster.
        var multi = 1f + ((abstractStageController.difficultyStats.AttackCooldownScale * 2f) / 100f);

        moveSpeed *= multi;
        rotMoveSpeed *= multi;
        rotSpeed *= multi;

        anim.speed *= multi;
    }
    protected override void StunStart()
    {
        base.StunStart();
        // Freezes the animation during the stun. StunEnd sets the speed back to 1.
        anim.speed = 0;
    }
    protected override void StunEnd()
    {
        base.StunEnd();
        anim.speed = 1;
    }
}

/*
 * Ignores every damage overload while invincible, which it is from spawn until
 * spawnInvincibleDuration seconds after Start.
 */
using UnityEngine;

public class MonsterEventHealthInvincible : MonsterEventHealth
{
    [SerializeField] float spawnInvincibleDuration = 1f;
    bool isInvincible = true;

    protected override void Start() 
    {
        base.Start();
        // With a duration of zero or less no reset is scheduled, so damage stays blocked until
        // something calls ResetInvincibility.
        if (spawnInvincibleDuration > 0)
        {
			Invoke(nameof(ResetInvincibility), spawnInvincibleDuration);
		}
	}

    public override void DecreaseHealth(int value, bool hitEffects = true) 
    {
        // Blocked hits return before the base, so no damage text or hit effects appear.
        if (isInvincible) return;
        base.DecreaseHealth(value,hitEffects);
    }

    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        if (isInvincible) return;
        base.DecreaseHealth(value, direction, power, hitEffects);
    }
    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        if (isInvincible) return;
        base.DecreaseHealth(value, isCriticalHit, hitEffects);
    }
    public void ResetInvincibility()
    {
        isInvincible = false;
    }

}

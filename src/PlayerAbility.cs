/*
 * Base contract for player abilities. States call StartAbility on entry, wait GetDuration seconds
 * and call EndAbility on exit. HitBall and HitBallCharged let listeners react to ball hits.
 */
using Object = System.Object;
using UnityEngine;

public abstract class PlayerAbility : MonoBehaviour
{
    public System.Action<Ball> HitBall;
    public System.Action<Ball> HitBallCharged;
    public abstract void StartAbility();
    public abstract void EndAbility();
    public abstract float GetDuration();
    protected abstract void FlipModel(Vector3 Dir);
    public abstract void SetAbilityMultiplier(float multiply = 1f);
    public abstract void SetOverCharge(bool isOverCharge);
}

/*
 * Shared tuning asset read by the player states and abilities. Movement and jump rates are
 * per-second limits fed to Mathf.MoveTowards each fixed step. AttackDuration times the kick, and
 * normalKickVelocity is the base that SetAbilityMultiplier scales.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerControlSettings", menuName = "ScriptableObjects/Player/PlayerStats", order = 51)]
public class PlayerControlSettings : ScriptableObject
{

    public LayerMask GroundMask;
    [Header("MOVEMENT")]
    public float SqrtMoveTreshold = 0.3f;
    public float MaxSpeed = 10f;
    public float Acceleration = 120f;
    public float GroundDeceleration = 60f;
    public float AirDeceleration = 30f;
    public float GroundingForce = -1.5f;
    public float GroundCheckDistance = .01f;
    public float OneWayPlatformYThreshold = -0.3f;
    [Header("JUMP")]
    public float JumpPower = 10f;
    public float MaxFallSpeed = 40f;
    public float JumpDeceleration = 20f;
    public float FallAcceleration = 60f;
    /// <summary>
    /// Multiplies JumpDeceleration while jump is not held: 20 × 5 gives 100 per second.
    /// </summary>
    public float JumpEndEarlyGravityModifier = 5f;
    public float CoyoteTime = .1f;
    public float JumpBufferTime = .2f;
    [Header("Hit")]
    public float HitVelocity = 5f;
    public float InviolableeDuration = 0.5f;
    public float HitDuration = 0.1f;
    public float DodgeDuration = 0.3f;
    public float KnockbackDuration = 0.3f;

    [Header("ATTACKS")]
    public float AttackDuration = 0.2f;
    public float normalKickVelocity = 25f;
    public float StopBallUpVelocity = 4.5f;
    public float StopBallDuration = 0.3f;
}  

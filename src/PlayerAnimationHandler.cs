/*
 * Exposes the player's Animator and SpriteRenderer, plus the trigger names that states pass to
 * Animator.SetTrigger. Each string has to match a trigger parameter in the Animator controller.
 */
using UnityEngine;

public class PlayerAnimationHandler : MonoBehaviour
{
    [field: SerializeField] public Animator PlayerAnimator { get; private set; }
    [field: SerializeField] public SpriteRenderer Renderer {get; private set; }
    /// <summary>
    /// These are trigger names, not animator state names: PlayerState_RUN fires the "RUN" trigger
    /// but checks the current state against "Run".
    /// </summary>
    public static readonly string RUN = "RUN";
    public static readonly string JUMP = "JUMP";
    public static readonly string AIR_JUMP = "AIR_JUMP";
    public static readonly string FALL = "FALL";
    public static readonly string KICK = "KICK";
    public static readonly string POWER_KICK = "POWER_KICK";
    public static readonly string IDLE = "IDLE";
    public static readonly string DASH = "DASH";
    public static readonly string STOPBALL = "STOPBALL";
    public static readonly string UP_POWERKICK = "UP_POWERKICK";
    public static readonly string UP_KICK = "UP_KICK";
    public static readonly string DODGE = "DODGE";
}

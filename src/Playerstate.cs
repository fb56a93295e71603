/*
 * Lists player state IDs and transitions; each state has a START_ transition of matching name and
 * position.
 */
using UnityEngine;

public enum PlayerStateID
{
    IDLE,
    RUN,
    JUMP,
    FALL,
    KICK,
    HIT_KNOCKBACK,
    STOPBALL,
    DODGE
}

public enum PlayerStateTransition
{
    START_IDLE,
    START_RUN,
    START_JUMP,
    START_FALL,
    START_KICK,
    START_HIT_KNOCKBACK,
    START_STOPBALL,
    START_DODGE
}

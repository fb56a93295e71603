/*
 * Slows the player inside this trigger. On contact, MaxSpeed and JumpPower become multiples of the
 * control-settings values, and the Effector slow flag turns on. On exit, both values are restored
 * and the flag cleared.
 */
using UnityEngine;

public class SpeedByContact : PerformByContact
{
    [SerializeField]
    private float moveMultiplier = 0.5f;

    [SerializeField]
    private float jumpMultiplier = 0.5f;

    protected override void Perform(Collider2D other)
    {
        // With moveMultiplier 0.5 and a base MaxSpeed of 8, the player's MaxSpeed becomes 4.
        PlayerBehaviour.Instance.MaxSpeed = this.moveMultiplier * PlayerBehaviour.Instance.ControlSettings.MaxSpeed;
        PlayerBehaviour.Instance.JumpPower = this.jumpMultiplier * PlayerBehaviour.Instance.ControlSettings.JumpPower;
        Effector.Instance.Slow(true);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Any collider leaving resets the values, not only the player.
        PlayerBehaviour.Instance.MaxSpeed = PlayerBehaviour.Instance.ControlSettings.MaxSpeed;
        PlayerBehaviour.Instance.JumpPower = PlayerBehaviour.Instance.ControlSettings.JumpPower;
        Effector.Instance.Slow(false);
    }

    protected override void OnTriggerStay2D(Collider2D collision)
    {
        // Reapplies the slow only while both values still equal the base settings. After an exit
        // resets them, it runs once, not every physics step.
        if (PlayerBehaviour.Instance.MaxSpeed == PlayerBehaviour.Instance.ControlSettings.MaxSpeed &&
            PlayerBehaviour.Instance.JumpPower == PlayerBehaviour.Instance.ControlSettings.JumpPower && 
            collision.CompareTag("Player"))
        {
            PlayerBehaviour.Instance.MaxSpeed = this.moveMultiplier * PlayerBehaviour.Instance.ControlSettings.MaxSpeed;
            PlayerBehaviour.Instance.JumpPower = this.jumpMultiplier * PlayerBehaviour.Instance.ControlSettings.JumpPower;
            Effector.Instance.Slow(true);
        }
    }
}

/*
 * Unlocks an achievement when the scene's GumMachine raises OnEmpty, which BuyCapsule does after
 * the last locked item is bought. The handler unsubscribes first, so it acts once. Without an
 * active GumMachine, the observer deactivates its GameObject.
 */
using UnityEngine;

public class GumMachineEmptyObserver : AchievementObserver
{
    private GumMachine gumMachine;


    public override void Register()
    {
        gumMachine = FindObjectOfType<GumMachine>();
        if (gumMachine == null)
        {
            gameObject.SetActive(false);
            return;
        }
        gumMachine.OnEmpty += HandleEmpty;
    }

    public override void Unregister()
    {
        if (gumMachine != null)
        {
            gumMachine.OnEmpty -= HandleEmpty;
        }
    }

    private void HandleEmpty()
    {
        Unregister();
        AchievementSystem.Instance.Unlock(AchievementEntry);
        AchievementSystem.Instance.UnlockSteam(AchievementEntry);
    }
}
